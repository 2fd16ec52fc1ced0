using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Roster;

public static class LeaveFormRules
{
    public const int PublicHolidayLegacyType = 7;
    public const string ParentalLeaveName = "Parental Leave";
    public const string TakenByLeaveReason = "Taken by leave";
    public const string ImportReasonSuffix = " (import)";

    //An end at midnight on a later day means that whole day
    public static (DateTime Start, DateTime End) Window(DateTime start, DateTime end)
    {
        // For example, 3 March 09:00 to 5 March 00:00 runs until 5 March 23:59:59.
        if (end.TimeOfDay == TimeSpan.Zero && start.Date != end.Date)
            return (start, end.Date.AddDays(1).AddSeconds(-1));

        //a date alone names the day, not the dot: Saturday 00:00
        //means until Saturday 23:59, not to the instant it begins
        if (start.Date == end.Date && start.TimeOfDay == end.TimeOfDay)
            return (start.Date, end.Date.AddDays(1).AddSeconds(-1));

        // Any other end is taken as it is, and an end before the start is not changed.
        return (start, end);
    }

    //A holiday more than a week into the leave counts as leave
    public static bool HolidayIsLeave(DateTime leaveStart, DateTime holiday) =>
        (holiday.Date - leaveStart.Date).TotalDays > 7;

    public static bool HolidayTakenNotLeave(LeaveTarget target, DateTime windowStart, DateTime day) =>
        target.HolidayFirst || (target.UnpaidHolidayWeek && !HolidayIsLeave(windowStart, day));

    public const int LeaveFormType = 2;

    public const int UnpaidHolidayDays = 7;

    public record LeaveTarget(int LegacyTypeId, int? LeaveTypeId, bool PublicHoliday, bool OpensCover,
        bool HolidayFirst = false, bool UnpaidHolidayWeek = false);

    //Legacy code 7 matches no leave type: it is a public holiday
    public static LeaveTarget? TargetOf(
        IReadOnlyDictionary<int, ApptLegacyTypeMap> map, int legacyTypeId, string legacyTypeName)
    {
        // Every type except parental leave can open shifts for cover. The name must match exactly,
        // case included.
        var worker = !string.Equals(legacyTypeName, ParentalLeaveName, StringComparison.Ordinal);

        if (legacyTypeId == PublicHolidayLegacyType)
            return new LeaveTarget(legacyTypeId, null, true, worker);

        // A type with no mapping, or whose mapping was removed, has no target.
        if (!map.TryGetValue(legacyTypeId, out var entry) || entry.Removed)
            return null;
        if (entry.LeaveTypeId is { } leave)
            return new LeaveTarget(legacyTypeId, leave, false, worker);
        // A holiday taken counts as a public holiday only when it names a work kind.
        if (entry.HolidayDecision == HolidayDecision.Taken && entry.WorkKindId is not null)
            return new LeaveTarget(legacyTypeId, null, true, worker);
        return null;
    }

    public enum FormState { Draft, Open, Closed }

    public enum FormOutcome { Approved = 1, Rejected = 2, Completed = 3, Cancelled = 4, Withdrawn = 5 }

    public enum Decision
    {
        None,
        Approve,
        Cancel,
        Record
    }

    public static Decision DecisionOf(int formState, int? outcome, int? handled)
    {
        // A form that is not closed, or closed with no outcome, needs nothing.
        if (formState != (int)FormState.Closed || outcome is not { } value)
            return Decision.None;

        // An outcome that has already been handled asks for nothing more.
        if (handled == value)
            return Decision.None;

        return (FormOutcome)value switch
        {
            FormOutcome.Approved => handled is null ? Decision.Approve : Decision.None,
            FormOutcome.Cancelled or FormOutcome.Withdrawn =>
                handled == (int)FormOutcome.Approved ? Decision.Cancel : Decision.Record,
            _ => Decision.Record
        };
    }

    public enum SplitFit { Whole, Splits, TooShort, Outside }

    //A cut falls on the nearest quarter hour
    public const int SplitStepMinutes = 15;

    public static DateTime Quarter(DateTime at)
    {
        // Rounds to the nearest quarter, a midpoint going up: 09:07:30 becomes 09:15 and 09:07
        // becomes 09:00. A time near midnight can round to 00:00 of the next day.
        var minutes = (int)Math.Round(at.TimeOfDay.TotalMinutes / SplitStepMinutes, MidpointRounding.AwayFromZero);
        return at.Date.AddMinutes(minutes * SplitStepMinutes);
    }

    public static SplitFit CutOf(
        RosteredShift shift, DateTime windowStart, DateTime windowEnd, out TakenPart? cut) =>
        CutOf(shift.Start, shift.End, windowStart, windowEnd, out cut);

    //The stretch of a shift that falls inside the window, if the
    //shift has to be split to take it
    public static SplitFit CutOf(
        DateTime start, DateTime end, DateTime windowStart, DateTime windowEnd, out TakenPart? cut)
    {
        cut = null;
        if (start >= windowStart && end <= windowEnd)
            return SplitFit.Whole;

        // A window edge is rounded only where it falls inside the shift. Any end already inside
        // the window stays as it is.
        var from = start < windowStart ? Quarter(windowStart) : start;
        var to = end > windowEnd ? Quarter(windowEnd) : end;

        // Rounding may push a cut past the shift's own ends, so it is clamped back inside the
        // shift.
        if (from < start) from = start;
        if (to > end) to = end;

        if (to <= from)
            return SplitFit.Outside;
        // Once rounded and clamped, a cut may cover the whole shift, so nothing needs splitting.
        if (from == start && to == end)
            return SplitFit.Whole;

        //Neither the taken piece nor what is left of the shift may
        //be shorter than a quarter hour
        var minimum = TimeSpan.FromMinutes(SplitStepMinutes);
        // With 15 minutes as the limit, a shift from 09:00 to 10:00 with the window ending at
        // 09:50 is too short, since only 10 minutes would be left after the cut.
        if (to - from < minimum || (from > start && from - start < minimum) || (to < end && end - to < minimum))
            return SplitFit.TooShort;

        cut = new TakenPart(from, to);
        return SplitFit.Splits;
    }

    //The parts a cut leaves: the stretch before, the taken one
    //in between, and the stretch after
    public static List<(DateTime Start, DateTime End, bool Taken)> Pieces(
        DateTime start, DateTime end, TakenPart taken)
    {
        var parts = new List<(DateTime Start, DateTime End, bool Taken)>();

        // A cut that starts at the shift's start, or ends at its end, leaves no empty piece on
        // that side.
        if (taken.Start > start) parts.Add((start, taken.Start, false));
        parts.Add((taken.Start, taken.End, true));
        if (taken.End < end) parts.Add((taken.End, end, false));

        return parts;
    }

    public enum ShiftTake
    {
        Removed = 1,
        OpenSeat = 2,
        HolidayTaken = 3,
        Rest = 4,
        ByHand = 5,
        Worked = 6,
        Covered = OpenSeat,
        Taken = HolidayTaken,
        Covering = OpenSeat,
        /// <summary>The hours the worker keeps on a split shift: not leave.</summary>
        Keeps = 7,
    }

    public enum Restore
    {
        Leave,
        Unremove,
        Reclaim,
        Holiday
    }

    //What stands on a shift today
    public record Prior(ShiftState State, int? WorkerId, HolidayDecision? Holiday);

    //The reason text this form writes on a shift it removed, also
    //when written by an import
    public static bool IsTakenByLeave(string? removeReason) =>
        removeReason is not null &&
        (removeReason == TakenByLeaveReason ||
         (removeReason.StartsWith(TakenByLeaveReason, StringComparison.Ordinal) &&
          removeReason.EndsWith(ImportReasonSuffix, StringComparison.Ordinal) &&
          !removeReason.Contains("deleted in PC3", StringComparison.Ordinal)));

    public enum RequestClose { Remove, Decline }

    public static RequestClose CloseOfRequest(int outcome) =>
        outcome == 1 ? RequestClose.Remove : RequestClose.Decline;

    //A shift removed by a leave, or blocked by one
    public static bool IsLeaveShadow(string? removeReason) =>
        removeReason is not null &&
        (removeReason.StartsWith(TakenByLeaveReason, StringComparison.Ordinal) ||
         removeReason.StartsWith("Blocked", StringComparison.Ordinal));

    public sealed record RosteredShift(
        string Key, DateTime Start, DateTime End, int? ClientId,
        AppointmentStatus Status, bool Removed, bool Payable, bool OpensForCover, bool CoveredByAnother,
        HolidayDecision? Holiday, bool CheckedIn = false, bool WorkedDuringLeave = false);

    //One shift this form will change and what the change is,
    //plus the stretch of it that becomes absence when it is split
    public sealed record Take(RosteredShift Shift, ShiftTake How, TakenPart? Piece = null)
    {
        public DateTime AbsenceStart => Piece?.Start ?? Shift.Start;
        public DateTime AbsenceEnd => Piece?.End ?? Shift.End;

        //A holiday taken writes no absence: the worker is
        //answering the day as it came
        public bool WritesAbsence => How != ShiftTake.HolidayTaken;
    }

    //The stretch of one shift inside its window
    public sealed record TakenPart(DateTime Start, DateTime End);

    //The whole request's window and the shifts, by key, that
    //stay whole rather than being split
    public sealed record Splitting(
        DateTime WindowStart, DateTime WindowEnd, IReadOnlySet<string> Whole)
    {
        public static Splitting Default(DateTime windowStart, DateTime windowEnd) =>
            new(windowStart, windowEnd, new HashSet<string>());
    }

    public static List<Take> Plan(
        LeaveTarget target, DateTime windowStart, DateTime windowEnd,
        IEnumerable<RosteredShift> shifts, DateTime now, IReadOnlySet<DateTime> holidayDates,
        DateTime? lockedTo = null, Splitting? splitting = null)
    {
        var plan = new List<Take>();

        // The order is fixed by start time and then by key, so the same input always gives the
        // same plan.
        foreach (var shift in shifts
            .Where(s => s.Start < windowEnd && s.End > windowStart)
            .OrderBy(s => s.Start).ThenBy(s => s.Key, StringComparer.Ordinal))
        {
            // Shifts that are removed, deleted, unpaid or worked during the leave are never
            // changed.
            if (shift.Removed || shift.Status == AppointmentStatus.Deleted || !shift.Payable || shift.WorkedDuringLeave)
                continue;

            // Shifts that start at or before the lock time are left alone.
            if (lockedTo is { } locked && shift.Start <= locked)
                continue;

            var onTheDot = holidayDates.Contains(shift.Start.Date);
            var answered = onTheDot && target.UnpaidHolidayWeek &&
                           HolidayIsLeave(windowStart, shift.Start.Date);
            // A locked shift is skipped unless it falls on a holiday past the leave's first week
            // under an unpaid holiday week, and that holiday is already marked taken.
            if (shift.Status == AppointmentStatus.Locked && (!answered ||
                shift.Holiday != HolidayDecision.Taken))
                continue;

            //A holiday the worker takes rather than spends as leave
            if (target.PublicHoliday || (onTheDot && HolidayTakenNotLeave(target, windowStart, shift.Start.Date)))
            {
                // If the holiday is already marked taken, nothing is added, so planning the same
                // form twice adds no second take.
                if (shift.Holiday != HolidayDecision.Taken)
                    plan.Add(new Take(shift, ShiftTake.HolidayTaken));
                continue;
            }

            TakenPart? piece = null;
            if (splitting is not null)
            {
                var fit = CutOf(shift, splitting.WindowStart, splitting.WindowEnd, out var cut);
                if (fit == SplitFit.Outside)
                    continue;
                // A checked-in shift is always split, even when its key is listed as staying
                // whole.
                if (fit == SplitFit.Splits && (shift.CheckedIn || !splitting.Whole.Contains(shift.Key)))
                    piece = cut;
            }

            // A shift is opened for cover only if the part given up starts after now, has a
            // client, is not on a holiday and is not covered by another worker. Otherwise it is
            // removed.
            var coverable = shift.OpensForCover && target.OpensCover &&
                            (piece?.Start ?? shift.Start) > now &&
                            shift.ClientId is not null && !onTheDot && !shift.CoveredByAnother;

            plan.Add(new Take(shift,
                coverable ? ShiftTake.OpenSeat : ShiftTake.Removed,
                piece));
        }

        return plan;
    }

    public static List<TakenPart> Uncovered(
        DateTime start, DateTime end, IEnumerable<TakenPart> covered)
    {
        var gaps = new List<TakenPart>();
        var from = start;

        foreach (var part in covered.Where(c => c.Start < end && c.End > start).OrderBy(c => c.Start))
        {
            if (part.Start > from) gaps.Add(new TakenPart(from, part.Start));
            // Parts may overlap or sit inside one another, so the point reached only moves
            // forward. A part lying inside one already counted leaves no gap.
            if (part.End > from) from = part.End;
        }

        if (from < end) gaps.Add(new TakenPart(from, end));
        return gaps;
    }

    public static bool OverlapsLock(DateTime start, DateTime end, DateTime? lockStart, DateTime? lockEnd) =>
        lockStart is { } open && lockEnd is { } close && start <= close && end >= open;

    public static Restore RestoreOf(ShiftTake how, ShiftState state,
        int? workerId, OpenReason? openReason, int? vacatedWorkerId, string? removeReason, HolidayDecision? holiday, int personId) => how switch
        {
            //Only a shift this form itself removed is put back
            ShiftTake.Removed when state == ShiftState.Removed
                                   && IsTakenByLeave(removeReason)
                => Restore.Unremove,

            ShiftTake.OpenSeat when state == ShiftState.Planned && workerId is null &&
                                     openReason == OpenReason.Leave && vacatedWorkerId == personId => Restore.Reclaim,

            ShiftTake.HolidayTaken when state != ShiftState.Removed &&
                                         holiday == HolidayDecision.Taken => Restore.Holiday,

            _ => Restore.Leave
        };
}
