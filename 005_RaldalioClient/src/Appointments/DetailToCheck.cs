namespace Raldalio.Client.Appointments;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

/// <summary>
/// The wording of exceptions on staff time while a shift awaits its check — something
/// the person can still change — so Work For Me reads in the same voice while a worker
/// can still fix it, without exceptions taking over from the sentences.
/// </summary>
public static class DetailToCheck
{
    public const string AttendanceSection = "Check-in and check-out";
    public const string DecisionSection   = "What happened";

    /// <summary>
    /// Every exception on a shift, each already written as the sentence to read — so
    /// what a person sees while to-be-checked is what they will see when the shift is
    /// checked, written once.
    /// </summary>
    public static IReadOnlyList<DetailCheckItem> Items(
        ApptShiftDetailDto d, DateTime now, bool routinesApart = false)
    {
        // Whether the attendance part is shown decides where a check-in item jumps; without it,
        // attendance items fall back to the outcome point, or to none.
        var att  = DetailAttendance.Shows(d, now);
        // Only someone who can decide gets a jump to the outcome; otherwise a decision item
        // carries no jump.
        var mine = d.CanDecide;
        // An empty note counts as no note, so no blank quote is ever placed beside an item.
        var note = d.Attendance?.Note is { Length: > 0 } n ? n : null;

        // Items keep the order of the exceptions, so the first check-in item is the one that gets
        // the note.
        var items = new List<DetailCheckItem>();
        foreach (var e in Worded(d, routinesApart))
        {
            var decision = IsDecision(e.Code);
            // The point an item goes opens at. Editable fields live where they are changed.
            var jump = !decision && att ? "att" : mine ? "oc" : null;
            // Put what they said beside the first item about check-in.
            var said = !decision
                    && note is not null
                    && items.All(i => i.Said is null)
                ? note
                : null;
            // An explanation written for the person checking, beside the item it
            // explains: the missed check-out says where a tap came from.
            var reading = e.Code == ShiftException.MissedCheckOut ? MissedCheckOutReading(d) : null;
            // Refusal and no-show go under the decision heading; every other code, including
            // unknown ones, goes under check-in and check-out.
            items.Add(new(e.Text, decision ? DecisionSection : AttendanceSection, jump, said, reading));
        }
        return items;
    }

    /// <summary>The manager's reading of a missed check-out, written for the card
    /// that names it: when the phone said they had gone, and what the phone said
    /// about where it was.</summary>
    public static string? MissedCheckOutReading(ApptShiftDetailDto d)
    {
        // The latest check-out tap by phone time that has not been withdrawn; several taps give
        // one reading, none gives null.
        var tap = d.Taps?.Where(t => t.Kind == AttendanceKind.CheckOut && !t.Withdrawn)
            .MaxBy(t => t.DeviceAt);
        if (tap is null) return null;

        var left = "Phone at " + RosterView.Clock(tap.DeviceAt);
        // When GPS is not shown, the reading says only that the location was read, never the place
        // itself.
        if (d.Attendance?.GpsShown != true) return left + ": its location was read";
        // A fix of false says no place was known, adding the phone's reason when it gave one; a
        // null fix still names the place.
        return left + (tap.HasFix is false ? " could not say where it was" + (tap.NoFixReason is { Length: > 0 } why ? ": " + why : "")
                                           : ": " + DetailTaps.Place(tap));
    }

    /// <summary>
    /// The same account grouped by where it is checked: each heading comes once, whatever
    /// happened there, and the spoken note is shown under the first thing it touches.
    /// </summary>
    public static IReadOnlyList<DetailCheckGroup> Groups(
        ApptShiftDetailDto d, DateTime now, bool routinesApart = false)
        => Items(d, now, routinesApart)
            .GroupBy(i => (i.Section, i.Jump))
            .Select(g => new DetailCheckGroup(
                g.Key.Section,
                g.Key.Jump,
                g.Select(i => i.Text).ToList(),
                g.Select(i => i.Said).FirstOrDefault(s => s is not null),
                g.Select(i => i.Phone).OfType<string>().ToList()))
            .ToList();

    /// <summary>True when the shift has routines the manager can now verify by hand.</summary>
    public static bool RoutinesToCheck(ApptShiftDetailDto d)
        => d.RoutineChecks.Count > 0 && d.Exceptions.Any(x => ShiftRoutines.IsRoutine(x.Code));

    /// <summary>
    /// The exceptions to word; while the routines stand apart and there are routines
    /// to check, the routine exceptions are left out of the list.
    /// </summary>
    private static IEnumerable<ApptExceptionDto> Worded(ApptShiftDetailDto d, bool routinesApart)
        => routinesApart && RoutinesToCheck(d)
            ? d.Exceptions.Where(x => !ShiftRoutines.IsRoutine(x.Code))
            : d.Exceptions;

    /// <summary>True when there is something about arriving and leaving to check.</summary>
    public static bool AttendanceToCheck(ApptShiftDetailDto d)
        => d.Card.AwaitsReview && d.Exceptions.Any(x => !IsDecision(x.Code));

    /// <summary>True when the person's own note sits beside something to check.</summary>
    public static bool NoteInToCheck(ApptShiftDetailDto d, bool routinesApart = false)
        => d.Attendance?.Note is { Length: > 0 }
            && Worded(d, routinesApart).Any(x => !IsDecision(x.Code));

    /// <summary>
    /// Only these two codes are decisions; adding another outcome-type code here moves it out of
    /// the attendance section.
    /// </summary>
    private static bool IsDecision(ShiftException code)
        => code is ShiftException.RefusedSupport or ShiftException.NoShow;
}
