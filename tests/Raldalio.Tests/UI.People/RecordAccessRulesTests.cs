/*
 * Checks RecordAccessRules.FromServer, which turns an access end time and a reason into an
 * AccessBasis, or into null when there is no end.
 */
using EvtaRel.UI.Profile;

namespace Raldalio.Tests.UI.People;

/// The profile takes the server's standing reason as its basis (UserProfile.TakeServerBasis).
public class RecordAccessRulesTests
{
    [Fact]
    public void No_standing_reason_gives_no_basis() =>
        Assert.Null(RecordAccessRules.FromServer(null, "Covering a shift"));

    [Fact]
    public void A_reason_to_the_last_year_does_not_count_down()
    {
        // With an end of DateTime.MaxValue the basis carries no end, and the blank reason is
        // replaced with fixed words.
        var basis = RecordAccessRules.FromServer(DateTime.MaxValue, "");
        Assert.Equal(new AccessBasis("the reason you gave", null), basis);
    }

    [Fact]
    public void A_reason_with_an_end_counts_down_to_it()
    {
        var end = new DateTime(2026, 3, 4, 17, 0, 0);
        // Any other end is kept as given, and the reason stays unchanged.
        Assert.Equal(new AccessBasis("Covering a shift", end), RecordAccessRules.FromServer(end, "Covering a shift"));
    }
}
