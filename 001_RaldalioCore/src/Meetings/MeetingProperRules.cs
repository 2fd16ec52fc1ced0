using System.Globalization;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Meetings;

/// <summary>
/// The pure rules of a meeting proper (a team meeting with an agenda, proposals, minutes and
/// actions): the defaults of each type, when proposals close, how long the agenda runs and
/// when an action is overdue. No database, no clock: the caller hands these today.
/// </summary>
public static class MeetingProperRules
{
    /// <summary>The switches a new meeting of one type starts with.</summary>
    public sealed record Defaults(bool ProposalsOn, bool MinutesOn, bool GuestsMayJoin,
        bool MoreTimeOnRequest, bool LateJoin, MeetingOwnScore OwnScore);

    /// <summary>A team meeting takes proposals and minutes and keeps to its own people; a
    /// presentation is open to guests and runs its quiz with more time and late joining.</summary>
    public static Defaults DefaultsFor(MeetingType type) => type == MeetingType.TeamMeeting
        ? new Defaults(true, true, false, false, true, MeetingOwnScore.NotKept)
        : new Defaults(false, false, true, true, true, MeetingOwnScore.OwnPhoneOnly);

    /// <summary>A meeting's type in words.</summary>
    public static string TypeWord(MeetingType type) => type == MeetingType.TeamMeeting ? "Team meeting" : "Presentation";

    /// <summary>How long before the meeting proposals may close, in hours, with their words.</summary>
    public static readonly IReadOnlyList<(int Hours, string Label)> CloseChoices =
        [.. new[] { 12, 24, 48, 168 }.Select(h => (h, CloseWord(h)))];

    /// <summary>When proposals close, as a time before the meeting: "A day before".</summary>
    public static string CloseWord(int hours) => hours switch
    {
        <= 0 => "When it starts",
        24 => "A day before",
        168 => "A week before",
        _ when hours % 24 == 0 => $"{hours / 24} days before",
        1 => "An hour before",
        _ => $"{hours} hours before",
    };

    /// <summary>Whether an item's minutes are open for writing before anyone asks: the items
    /// that are talked over (a discussion, a decision, the matters arising).</summary>
    public static bool MinutesOpenByDefault(MeetingItemKind kind) =>
        kind is MeetingItemKind.Discussion or MeetingItemKind.Decision or MeetingItemKind.OpenMatters;

    /// <summary>The planned minutes as kept: none for a blank or zero, at most four hours.</summary>
    public static int? PlannedMinutes(int? minutes) => minutes is > 0 ? Math.Min(minutes.Value, 240) : null;

    /// <summary>
    /// The warning when the items' planned minutes run past the meeting's end, or null when they
    /// fit. The meeting's length is the one <see cref="MeetingRules.EndFor"/> gives.
    /// </summary>
    public static string? AgendaOverLength(IEnumerable<int?> plannedMinutes, DateTime startsAt, DateTime? endsAt)
    {
        var planned = plannedMinutes.Sum(m => m ?? 0);
        var length = (int)Math.Round((MeetingRules.EndFor(startsAt, endsAt) - startsAt).TotalMinutes);
        return planned <= length
            ? null
            : $"The items add up to {planned} min, {planned - length} min more than the meeting's {length} min";
    }

    /// <summary>
    /// The agenda as a discussion or decision slide shows it: every item but the apologies slides,
    /// this one included, and the line of this item marked (null when it is not listed).
    /// </summary>
    public static (IReadOnlyList<string> Agenda, int? Mark) AgendaWithSelf(
        IReadOnlyList<(int Id, string Title, bool Proper)> topics, int itemId)
    {
        var agenda = new List<string>();
        int? mark = null;
        foreach (var (id, title, proper) in topics)
        {
            if (id == itemId) mark = agenda.Count;
            else if (proper) continue;
            agenda.Add(title);
        }
        return (agenda, mark);
    }

    /// <summary>A matter arising as one line: "3. Order the hoist · due 4 Mar".</summary>
    public static string ArisingLine(int number, string what, DateTime dueOn) =>
        $"{number}. {what} · due {dueOn.ToString("d MMM", CultureInfo.InvariantCulture)}";

    /// <summary>Whether an action not yet done is past its due day.</summary>
    public static bool Overdue(MeetingActionState state, DateTime dueOn, DateTime today) =>
        state != MeetingActionState.Done && dueOn.Date < today.Date;
}
