/*
 * Checks the pure fault-screen rules: how Selections orders its picks from per-source totals, and
 * how Narrow and ServerIgnoredTheFilter judge a report list against one pick. Selections always
 * ends with the everything pick, so the tests take the first pick as this app and the last as
 * everything.
 */
using EvtaRel.UI.Platform;
using Raldalio.Application.DTOs.Management;

namespace Raldalio.Tests.UI.Forms;

public class FaultRulesTests
{
    [Fact]
    public void Selections_put_this_app_first_others_by_total_and_everything_last()
    {
        // The wpf row is not listed among the others, and the blank key is dropped; Jobs at 7
        // comes before Portal at 3.
        var keys = FaultRules.Selections(
        [
            new("Portal", 3, 0, null), new("wpf", 9, 0, null), new(" ", 50, 0, null), new("Jobs", 7, 0, null),
        ]).Select(s => s.Key);

        Assert.Equal(new[] { FaultRules.AppKey, "Jobs", "Portal", FaultRules.EverythingKey }, keys);
    }

    [Fact]
    public void Narrow_keeps_the_selection_s_sources_and_flags_a_server_that_ignored_it()
    {
        var app = FaultRules.Selections([])[0];
        // Two of the three sources belong to the app pick, so the Portal report shows the server
        // sent rows back unfiltered; the everything pick never counts as ignored.
        CrashReportDto[] raw = [new() { Source = "WPF-API" }, new() { Source = "Portal" }, new() { Source = "wpf" }];

        Assert.Equal(2, FaultRules.Narrow(raw, app).Count);
        Assert.True(FaultRules.ServerIgnoredTheFilter(app, raw));
        Assert.False(FaultRules.ServerIgnoredTheFilter(FaultRules.Selections([])[^1], raw));
    }
}
