/*
 * Checks when a fault watch touches a selection. It touches when one of its rows comes from one of
 * the selection's sources, or when the watch is cut short, or when the selection has no sources at
 * all.
 */
using EvtaRel.UI.Platform;
using Raldalio.Application.DTOs.Management;

namespace Raldalio.Tests.UI.Forms;

public class FaultWatchRulesTests
{
    /// <summary>
    /// Builds one row per source, indexed from zero, and gives the count as the number of sources.
    /// </summary>
    private static FaultWatch Watch(bool truncated, params string[] sources) =>
        new(1, sources.Length, sources.Select((s, i) => new FaultWatchRow(i, s, "sig", DateTime.UtcNow, false)).ToList(), truncated);

    [Theory]
    [InlineData(false, "portal", true)]
    [InlineData(false, "jobs", false)]
    [InlineData(true, "jobs", true)]
    public void A_watch_touches_a_selection_when_one_of_its_sources_reported_or_the_watch_was_cut_short(bool truncated, string source, bool touches)
    {
        // Sources match without regard to case: a lowercase portal row touches the Portal source.
        var portal = new FaultSelection("portal", "Portal", null, ["Portal"]);

        Assert.Equal(touches, FaultWatchRules.TouchesSelection(Watch(truncated, source), portal));
    }

    [Fact]
    public void A_selection_without_sources_takes_every_report() =>
        Assert.True(FaultWatchRules.TouchesSelection(Watch(false, "jobs"), new FaultSelection("all", "Everything", null, [])));
}
