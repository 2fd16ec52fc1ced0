/*
 * Checks that a reopening is complete only with a known reason, and that Other needs a non-blank
 * note, which is read trimmed.
 */
using Raldalio.Application.Plan;

namespace Raldalio.Tests.Application;

public class PlanReopenReasonsTests
{
    [Theory]
    [InlineData(PlanReopenReasons.Mistake, null, true, "Ended by mistake")]
    [InlineData(PlanReopenReasons.Other, "  They asked again  ", true, "They asked again")]
    [InlineData(PlanReopenReasons.Other, " ", false, "Something else")]
    [InlineData("unknown", "note", false, null)]
    public void A_reopening_needs_a_known_reason_and_other_needs_words(string key, string? note, bool complete, string? reads)
    {
        Assert.Equal(complete, PlanReopenReasons.IsComplete(key, note));
        Assert.Equal(reads, PlanReopenReasons.Reads(key, note));
    }
}
