/*
 * Checks the leave recalculation wording: the tile line for one balance type, and the gap between
 * a balance now and its corrected figure.
 */
using EvtaRel.UI.Payroll;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Core.Payroll;

namespace Raldalio.Tests.UI.Manager;

public class LeaveRecalcWordsTests
{
    private static LeaveRecalcRowDto Row(int user, double change, RecalcState state) =>
        new() { UserId = user, Type = LeaveBalanceType.AL4W, AccruedChange = change, State = state };

    [Fact]
    public void The_tile_counts_only_ready_rows_and_says_what_waits()
    {
        // Rows 1 and 2 are ready: the change of -0.5 counts as over and the change of 1.25 as
        // short. Row 3 waits to be decided and stays out of those counts.
        var data = new LeaveRecalculatedDto
        {
            Staff =
            [
                new() { UserId = 1, Balances = [new() { Type = LeaveBalanceType.AL4W, Now = 5 }] },
                new() { UserId = 2, Balances = [new() { Type = LeaveBalanceType.AL4W, Now = 3 }] },
                new() { UserId = 3, Balances = [new() { Type = LeaveBalanceType.AL4W, Now = 2 }] },
            ],
            Rows = [Row(1, -0.5, RecalcState.Ready), Row(2, 1.25, RecalcState.Ready), Row(3, 4, RecalcState.ToDecide)],
        };

        var (value, sub) = LeaveRecalcWords.Tile(data, LeaveBalanceType.AL4W);

        Assert.Equal("1 over · 1 short", value);
        Assert.Contains("0.50", sub);
        Assert.Contains("1.25", sub);
        Assert.Contains("1 to decide", sub);
    }

    [Theory]
    [InlineData(5, 5.0004, null)]
    [InlineData(5, 4.5, "0.50 over")]
    [InlineData(5, 6, "1.00 short")]
    public void The_gap_is_read_to_half_a_thousandth(double now, double corrected, string? said) =>
        Assert.Equal(said, LeaveRecalcWords.Gap(now, corrected));
}
