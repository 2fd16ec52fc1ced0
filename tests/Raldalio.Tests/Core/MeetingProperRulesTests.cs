/*
 * Checks meeting rules. An agenda warns when its item minutes outrun the meeting, an open action
 * is overdue after its due day, and the agenda listing marks the item itself while leaving out
 * apologies.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;

namespace Raldalio.Tests.Core;

/// <summary>A meeting's agenda, proposals and actions (job 41).</summary>
public class MeetingProperRulesTests
{
    private static readonly DateTime Start = new(2026, 8, 10, 9, 0, 0);

    /// <summary>
    /// The items null, 0 and 60 fill a one-hour meeting exactly, since a null item adds nothing; 60
    /// plus 1 gives a warning of one minute over.
    /// </summary>
    [Theory]
    [InlineData(60, null)]
    [InlineData(61, "The items add up to 61 min, 1 min more than the meeting's 60 min")]
    public void The_agenda_warns_only_when_it_runs_past_the_end(int second, string? warning) =>
        Assert.Equal(warning, MeetingProperRules.AgendaOverLength([null, 0, second], Start, Start.AddHours(1)));

    [Fact]
    public void A_meeting_with_no_end_runs_two_hours()
    {
        // With no end the meeting is taken as two hours, so 120 minutes fits and 121 warns.
        Assert.Null(MeetingProperRules.AgendaOverLength([120], Start, null));
        Assert.NotNull(MeetingProperRules.AgendaOverLength([121], Start, null));
    }

    /// <summary>
    /// "Now" is 10 hours after the start: due yesterday is overdue, due today is not, and a Done
    /// action never is.
    /// </summary>
    [Theory]
    [InlineData(MeetingActionState.Open, -1, true)]
    [InlineData(MeetingActionState.Open, 0, false)]
    [InlineData(MeetingActionState.Done, -1, false)]
    public void An_open_action_is_overdue_after_its_due_day(MeetingActionState state, int dueIn, bool overdue) =>
        Assert.Equal(overdue, MeetingProperRules.Overdue(state, Start.AddDays(dueIn), Start.AddHours(10)));

    [Fact]
    public void The_agenda_lists_the_item_itself_marked_and_leaves_out_the_apologies()
    {
        // Apologies, flagged true, is dropped, so the item itself (id 3, Budget) sits at index 1
        // of the agenda.
        var (agenda, mark) = MeetingProperRules.AgendaWithSelf([(1, "Apologies", true), (2, "Rota", false), (3, "Budget", false)], 3);
        Assert.Equal(["Rota", "Budget"], agenda);
        Assert.Equal(1, mark);
    }
}
