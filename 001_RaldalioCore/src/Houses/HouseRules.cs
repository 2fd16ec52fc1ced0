using System.Globalization;

namespace Raldalio.Core.Houses;

/// <summary>
/// The rules about placing residents in a house, kept in one place and away from presentation and the data layer.
/// </summary>
/// <remarks>
/// <b>Where capacity counts from</b> — a placement counts the day it begins, not the day before, and counts until the
/// day it ends. So someone leaving on the ninth still counts on the ninth, and someone moving in on the ninth does not
/// count on the eighth.
///
/// <b>Overlap</b> compares day to day rather than instant to instant: a placement ending on the ninth does not overlap
/// one beginning on the ninth.
///
/// <b>Capacity never blocks.</b> A house can hold more than its registered number; the rule is to warn.
/// </remarks>
public static class HouseRules
{
    /// <summary>
    /// Maximum text lengths for names, short codes, room labels, notes, absence notes and reasons.
    /// </summary>
    public const int NameMax = 100;
    public const int ShortCodeMax = 20;
    public const int RoomLabelMax = 50;
    public const int NoteMax = 1000;
    public const int AbsenceNoteMax = 2000;
    public const int ReasonMax = 500;

    /// <summary>How far ahead a scheduled move-in appears in the "moving in soon" reminder.</summary>
    public const int MoveInReminderDays = 7;

    /// <summary>How far ahead a planned absence appears in upcoming reminders.</summary>
    public const int UpcomingAbsenceDays = 7;

    /// <summary>
    /// How many days an absence can stay open, with no return date, before it shows in a reminder.
    /// </summary>
    public const int OpenAbsenceReminderDays = 14;

    /// <summary>
    /// Capacity is checked only to warn and never blocks, as the class remarks say.
    /// </summary>
    public const CapacityRule Capacity = CapacityRule.Warn;

    /// <summary>
    /// End-reason codes that placement logic compares against, so these values must match the
    /// stored codes.
    /// </summary>
    public const int EndReasonMove = 1;
    public const int EndReasonDeath = 4;

    /// <summary>
    /// Where a placement stands on <i>today's</i> date. An entry date later than today is a move-in that will take place,
    /// not a resident already there.
    /// </summary>
    public static PlacementState Placement(DateTime entry, DateTime? exit, DateTime today) =>
        entry.Date > today ? PlacementState.MovingIn
            : exit is null ? PlacementState.Current
            : exit.Value.Date > today ? PlacementState.CurrentPlannedExit
            : PlacementState.Ended;

    /// <summary>Whether a placement is alive at all — anything that has not ended.</summary>
    public static bool IsLive(PlacementState s) => s != PlacementState.Ended;

    /// <summary>Whether a placement counts against the house's occupancy — only a resident who is there now does.</summary>
    public static bool CountsInOccupancy(PlacementState s) =>
        s == PlacementState.Current || s == PlacementState.CurrentPlannedExit;

    /// <summary>
    /// What a room shows as. A scheduled move-in makes the room Reserved; a resident there makes it Occupied. Without
    /// either, the room's own availability decides.
    /// </summary>
    public static RoomState Room(RoomAvailability availability, PlacementState? holder) =>
        holder switch
        {
            PlacementState.MovingIn => RoomState.Reserved,
            PlacementState.Current or PlacementState.CurrentPlannedExit => RoomState.Occupied,
            _ => availability switch
            {
                RoomAvailability.Maintenance => RoomState.Maintenance,
                RoomAvailability.Reserved => RoomState.Reserved,
                _ => RoomState.Available,
            },
        };

    /// <summary>
    /// Where an absence stands now. A start with no time is from midnight of its day. A return with no time is through
    /// its whole last day.
    /// </summary>
    public static AbsenceState Absence(DateTime start, TimeSpan? startTime, DateTime? returnDate, TimeSpan? returnTime, DateTime now)
    {
        // A missing start time means midnight, so an absence starting today with no time is
        // already under way.
        var startsAt = start.Date + (startTime ?? TimeSpan.Zero);
        if (startsAt > now) return AbsenceState.Planned;

        // With no return date the person is still away.
        if (returnDate is null) return AbsenceState.Away;

        // A return with no time ends at midnight after the return day. A return date of the 9th
        // therefore still reads Away at any moment on the 9th.
        var endsAt = returnTime is TimeSpan t ? returnDate.Value.Date + t : returnDate.Value.Date.AddDays(1);
        return endsAt <= now ? AbsenceState.Returned : AbsenceState.Away;
    }

    /// <summary>Where one person's stint at one house stands today, from its own pair of dates.</summary>
    public static StintState Stint(DateTime start, DateTime? end, DateTime today) =>
        start.Date > today ? StintState.Starting
            : end is null ? StintState.Open
            : end.Value.Date > today ? StintState.Ending
            : StintState.Ended;

    /// <summary>
    /// What a house's certification stands at now. Expiry wins once it has passed, whatever was written.
    /// </summary>
    public static HouseCertificationStatus Certification(
        HouseCertificationStatus stored, DateTime? expiry, DateTime today) =>
        expiry is not null && expiry.Value.Date < today
            ? HouseCertificationStatus.Expired
            : stored;

    /// <summary>Whether two periods share any day. Day to day, so one running to the ninth does not overlap one starting then.</summary>
    public static bool StaysOverlap(DateTime aEntry, DateTime? aExit, DateTime bEntry, DateTime? bExit) =>
        aEntry.Date < (bExit?.Date ?? DateTime.MaxValue)
        && bEntry.Date < (aExit?.Date ?? DateTime.MaxValue);

    /// <summary>Whether two absences share any day — the same rule as stays.</summary>
    public static bool AbsencesOverlap(DateTime aStart, DateTime? aReturn, DateTime bStart, DateTime? bReturn) =>
        aStart.Date < (bReturn?.Date ?? DateTime.MaxValue)
        && bStart.Date < (aReturn?.Date ?? DateTime.MaxValue);

    /// <summary>Whether someone is away on a given day.</summary>
    public static bool AwayOnDay(DateTime start, DateTime? returnDate, DateTime day) =>
        start.Date <= day.Date && (returnDate is null || returnDate.Value.Date >= day.Date);

    /// <summary>How long someone has been in the house, in months, or years and months.</summary>
    public static string StayLength(DateTime entry, DateTime today)
    {
        // A future entry shows its date, e.g. "Moving in 9 Mar", instead of a length.
        if (entry.Date > today) return "Moving in " + entry.ToString("d MMM", CultureInfo.InvariantCulture);
        // 30.44 is the average number of days in a month. For example, 400 days gives floor(13.14)
        // = 13 months, which shows as "1y 1m". The first 30 days show as "0 months".
        var months = (int)Math.Floor((today - entry.Date).TotalDays / 30.44);
        if (months < 12) return months == 1 ? "1 month" : $"{months} months";
        return $"{months / 12}y {months % 12}m";
    }

    /// <summary>How full a house is, said as the register says it rather than as a percentage.</summary>
    public static string Occupancy(int current, int capacity) => $"{current} of {capacity}";

    /// <summary>
    /// The house's fill in one phrase. Past capacity outranks everything; at capacity it is full; otherwise pending
    /// move-ins are named, or else the free places.
    /// </summary>
    public static string OccupancyWord(int current, int movingIn, int capacity)
    {
        // Over capacity is tested first, so a house above its limit never reads as having free
        // places. If it did, capacity minus current would be negative.
        if (current > capacity) return "Over capacity";
        if (current == capacity) return "Full";
        return movingIn > 0 ? $"{movingIn} moving in" : $"{capacity - current} free";
    }

    /// <summary>
    /// Whether taking this booking would put the house over its capacity on any day. A stay ending on a day no longer
    /// counts on that day, so an exit and entry on the same day leave the house no fuller.
    /// </summary>
    public static bool ExceedsCapacity(int capacity, DateTime entry, DateTime? exit,
        IEnumerable<(DateTime Entry, DateTime? Exit)> others)
    {
        // Only stays sharing a day with the candidate can add to its count, so all other stays are
        // left out before counting.
        var overlapping = others.Where(o => StaysOverlap(o.Entry, o.Exit, entry, exit)).ToList();

        // The count can only rise at an entry, so checking the candidate's own start and every later overlapping start
        // is enough.
        var days = overlapping.Select(o => o.Entry.Date).Append(entry.Date).Distinct()
                              .Where(d => d >= entry.Date);
        // The 1 is the candidate itself. A stay whose exit falls on the day is not counted, e.g.
        // capacity 1 with another stay leaving on the 9th and this one entering on the 9th gives 1
        // + 0 = 1, which is not over. A capacity of zero or less flags every booking.
        return days.Any(day =>
            1 + overlapping.Count(o => o.Entry.Date <= day && (o.Exit is null || o.Exit.Value.Date > day)) > capacity);
    }

    /// <summary>Trims user-entered text and collapses runs of spaces within it. Null for empty.</summary>
    public static string? Clean(string? s)
    {
        // Only the space character is collapsed. Tabs and newlines inside the text stay as they
        // are, although Trim removes them at the ends.
        var trimmed = (s ?? "").Trim();
        // For example, "  Rose   Cottage " becomes "Rose Cottage", and input that is only
        // whitespace becomes null.
        return trimmed.Length == 0 ? null : string.Join(' ', trimmed.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }
}
