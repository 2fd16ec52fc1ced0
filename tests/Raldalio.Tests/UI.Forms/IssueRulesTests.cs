/*
 * Checks how an issue's state label and sort order follow from its new flag and its fixed-in and
 * back-on versions, and which version is suggested as the fix.
 */
using EvtaRel.UI.Platform;
using Raldalio.Application.DTOs.Management;

namespace Raldalio.Tests.UI.Forms;

public class IssueRulesTests
{
    private static FaultIssue Issue(string[] versions, bool isNew = false, string? fixedIn = null, string? backOn = null) =>
        new("sig", "Ex", "msg", 1, "R-1", 1, 1, 1, 0, DateTime.Today, DateTime.Today, [], [], versions, isNew, fixedIn, backOn);

    /// <summary>
    /// Back sorts first at 0, then New, Known and Fixed.
    /// </summary>
    [Theory]
    [InlineData(true, "1.1.29", "1.1.34", "Back", 0)]
    [InlineData(true, "1.1.29", null, "Fixed", 3)]
    [InlineData(true, null, null, "New", 1)]
    [InlineData(false, null, null, "Known", 2)]
    public void State_puts_a_fix_that_failed_again_first(bool isNew, string? fixedIn, string? backOn, string state, int order)
    {
        var issue = Issue([], isNew, fixedIn, backOn);
        Assert.Equal(state, IssueRules.State(issue));
        Assert.Equal(order, IssueRules.StateOrder(issue));
    }

    [Fact]
    public void Suggested_fix_is_the_build_after_the_newest_version_seen()
    {
        // A v prefix and a -beta suffix are read past and junk is skipped, so 1.1.34 is newest and
        // its patch plus one gives 1.1.35. A set fixed-in version wins, even when it is older.
        Assert.Equal("1.1.35", IssueRules.SuggestedFixVersion(Issue(["1.1.9", "v1.1.34-beta", "junk"])));
        Assert.Equal("1.0.2", IssueRules.SuggestedFixVersion(Issue(["1.2.0"], fixedIn: "1.0.2")));
    }
}
