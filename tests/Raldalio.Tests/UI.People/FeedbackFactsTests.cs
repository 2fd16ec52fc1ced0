/*
 * Checks FeedbackFacts.RouteOf, which cuts a page address down to its path and at most one tab
 * parameter.
 */
using EvtaRel.UI.AppFeedback;

namespace Raldalio.Tests.UI.People;

public class FeedbackFactsTests
{
    /// <summary>
    /// A blank address gives /. The query and fragment go, and a doubled leading slash collapses.
    /// The tab name is matched without regard to case, a tab with no value is skipped, and the
    /// first tab with a value wins.
    /// </summary>
    [Theory]
    [InlineData(null, "/")]
    [InlineData("  ", "/")]
    [InlineData("shifts?x=1", "/shifts")]
    [InlineData("//people#top", "/people")]
    [InlineData("people?a=1&TAB=rota&tab=x", "/people?tab=rota")]
    [InlineData("people?tab&tab=hours#x", "/people?tab=hours")]
    public void RouteOf_keeps_the_path_and_only_the_first_tab(string? uri, string expected)
    {
        Assert.Equal(expected, FeedbackFacts.RouteOf(uri));
    }
}
