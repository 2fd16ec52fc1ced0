/*
 * Checks the server screen's wording rules: the slowness band for a duration in milliseconds, how
 * a duration is said, how the previous process stop is described, and what a stall's holder reads
 * as under each list scope.
 */
using EvtaRel.UI.Platform;
using Raldalio.Application.DTOs.Management;

namespace Raldalio.Tests.UI.Forms;

public class ServerRulesTests
{
    [Theory]
    [InlineData(null, null)]
    [InlineData(4_999, null)]
    [InlineData(5_000, "Slow")]
    [InlineData(30_000, "Very slow")]
    public void Band_starts_at_slow_and_turns_very_slow_at_thirty_seconds(int? ms, string? label)
        => Assert.Equal(label, ServerRules.Band(ms)?.Label);

    [Theory]
    [InlineData(-5, "0ms")]
    [InlineData(999, "999ms")]
    [InlineData(56_000, "56s")]
    [InlineData(295_000, "4m 55s")]
    [InlineData(13_200_000, "3h 40m")]
    public void Duration_is_said_in_its_unit(int ms, string said)
        => Assert.Equal(said, ServerRules.Duration(ms));

    [Theory]
    [InlineData(ProcessStopKind.Unclean, true, "Did not stop cleanly")]
    [InlineData(ProcessStopKind.Clean, false, "Clean stop before it")]
    [InlineData(ProcessStopKind.None, false, "First start on record")]
    public void Only_an_unclean_stop_is_abnormal(ProcessStopKind kind, bool abnormal, string said)
    {
        Assert.Equal(abnormal, ServerRules.PreviousStopIsAbnormal(kind));
        Assert.Equal(said, ServerRules.PreviousStop(kind));
    }

    [Fact]
    public void A_limited_scope_never_says_nothing_held_a_stall()
    {
        var stall = new StallRow(1, DateTime.UtcNow, null, 1, 1, 9_000, null, null, null, null, false, false, null, null, 2);
        Assert.Equal("Not visible from here", ServerRules.HeldBy(stall, ProcessListScope.Limited));
        Assert.Equal("Nothing held it", ServerRules.HeldBy(stall, ProcessListScope.Full));
    }
}
