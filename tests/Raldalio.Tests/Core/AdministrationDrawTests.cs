/*
 * Checks that a weekly administration draw whose processed date already reaches the document end
 * returns a zero amount with the NothingToDraw skip.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Tests.Core;

public class AdministrationDrawTests
{
    [Fact]
    public void A_weekly_draw_processed_to_the_document_end_draws_nothing_more()
    {
        var end = new DateTime(2026, 3, 30);
        var result = AdministrationDraw.Draw(new AdministrationDrawInput(5200, new DateTime(2026, 1, 5), end, new DateTime(2026, 1, 5),
            end, end.AddDays(7), end.AddDays(7), 0, AdminFrequency.Weekly, _ => 10));
        Assert.Equal(0, result.Amount);
        Assert.Equal(AdministrationDraw.NothingToDraw, result.Skip);
    }
}
