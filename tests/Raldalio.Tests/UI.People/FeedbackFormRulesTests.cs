/*
 * Checks FeedbackFormRules. Words builds the text sent with a piece of feedback, and CanSend
 * decides whether the form may go. Box turns two dragged corners into a marked area of the
 * picture, in units from 0 to 1.
 */
using EvtaRel.UI.AppFeedback;
using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.UI.People;

public class FeedbackFormRulesTests
{
    /// <summary>
    /// Only a bug report appends the trimmed expectation, after a blank line and a heading. A blank
    /// expectation, or an Idea, leaves the words as they are.
    /// </summary>
    [Theory]
    [InlineData(FeedbackKind.Bug, " It froze ", " It to save ", "It froze\n\nWhat I expected:\nIt to save")]
    [InlineData(FeedbackKind.Bug, "It froze", "  ", "It froze")]
    [InlineData(FeedbackKind.Idea, "A button", "dropped", "A button")]
    public void Words_add_what_was_expected_to_a_report_only(FeedbackKind kind, string happened, string expected, string words)
        => Assert.Equal(words, FeedbackFormRules.Words(happened, expected, kind, FeedbackOpening.Problem));

    [Fact]
    public void An_Ask_opening_sends_without_words_and_names_its_question()
    {
        // An Ask opening can be sent with blank words, and its trimmed question becomes the text
        // even for a bug. A Problem opening cannot be sent blank.
        var ask = FeedbackOpening.FromConversation(7, 2, " How do I book? ");
        Assert.True(FeedbackFormRules.CanSend("  ", ask));
        Assert.False(FeedbackFormRules.CanSend("  ", FeedbackOpening.Problem));
        Assert.Equal("Sent from Ask Raldalio: How do I book?", FeedbackFormRules.Words("", "", FeedbackKind.Bug, ask));
    }

    /// <summary>
    /// Each case here gives no box: a drag only 0.004 wide, a click with no size, and a corner that
    /// is NaN.
    /// </summary>
    [Theory]
    [InlineData(0.5, 0.5, 0.504, 0.9)]
    [InlineData(0.2, 0.2, 0.2, 0.2)]
    [InlineData(double.NaN, 0, 1, 1)]
    public void A_click_a_sliver_or_a_bad_corner_is_no_box(double x1, double y1, double x2, double y2)
        => Assert.Null(FeedbackFormRules.Box(x1, y1, x2, y2));

    /// <summary>
    /// The corners span 0.2 to 1.2 across and -0.1 to 0.5 down. Clamping them to the 0–1 picture
    /// gives a left of 0.2 and a top of 0, and 0.8 is the clamped width.
    /// </summary>
    [Fact]
    public void A_box_is_clamped_to_the_picture_from_any_corner()
        => Assert.Equal(new FeedbackBox(0.2, 0, 0.8, 0.5), FeedbackFormRules.Box(1.2, 0.5, 0.2, -0.1));
}
