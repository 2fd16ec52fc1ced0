using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Roster;

/// <summary>
/// <b>Take a whole day off work</b> and <b>Record sick leave</b>: the reasons and their words,
/// the spans recorded, the pay-period lock, and the leave type sick leave is booked against.
/// </summary>
public static class OffSickRules
{
    /// <summary>
    /// The most days a run of whole days off may add after its first day.
    /// </summary>
    public const int MaxMoreDays = 13;

    /// <summary>
    /// Half a day is four hours.
    /// </summary>
    public const double HalfDayHours = 4d;
    /// <summary>
    /// The longest span, in hours, that FromTime records.
    /// </summary>
    public const double MaxHours = 24d;

    /// <summary>
    /// The words shown when the time falls in a locked pay period; see InLock.
    /// </summary>
    public const string LockedWords = "That time is in a pay period payroll has already locked. Ask payroll to record it.";
    public const string RemoveLabel = "Remove this sick leave";
    public const string NotRemovableWords = "Only sick leave recorded on the roster, and still standing, can be removed here. Open its Leave form to cancel it.";
    public const string RemoveLockedWords = "That sick leave is in a pay period payroll has already locked. Ask payroll to change it.";
    public const string HalfDayNotSalariedWords = "A half day is for staff on a salary. Pick the shift instead.";
    public const string NoSickTypeWords = "There is no sick leave type in Reference › Leave types, so sick leave cannot be recorded.";
    public const string NothingWords = "No rostered shifts in this time: the sick leave is recorded, and nothing comes off the roster.";

    /// <summary>
    /// The staff-meeting reason has no entry in Reasons, so it is named here; any reason not in
    /// Reasons reads "Taken off".
    /// </summary>
    public static string Label(OffReason reason) =>
        reason == OffReason.StaffMeeting
            ? "Staff meeting"
            : Reasons.FirstOrDefault(r => r.reason == reason).label ?? "Taken off";

    /// <summary>
    /// The reason the work left over is recorded under, for each reason for taking the day off.
    /// </summary>
    public static OpenReason OpenReasonOf(OffReason reason) => reason switch
    {
        OffReason.Sick         => OpenReason.Leave,
        OffReason.CannotCome   => OpenReason.CannotCome,
        OffReason.ManagerMoved => OpenReason.ManagerMoved,
        OffReason.ClientAsked  => OpenReason.ClientAsked,
        OffReason.StaffMeeting => OpenReason.StaffMeeting,
        _                      => OpenReason.WorkerRemoved,
    };

    /// <summary>The word on the rostered day for the reason its work moved off.</summary>
    public static string GhostWord(OpenReason? reason) => reason switch
    {
        OpenReason.CannotCome   => "Cannot come",
        OpenReason.NoShow       => "Did not come",
        OpenReason.Termination  => "Left",
        OpenReason.Handover     => "Handed over",
        OpenReason.ManagerMoved => "Moved",
        OpenReason.ClientAsked  => "Client asked",
        OpenReason.StaffMeeting => "Staff meeting",
        OpenReason.Leave        => "On leave",
        _                       => "Taken off",
    };

    /// <summary>
    /// The span a half-day sick leave records: 9am to 1pm on the day.
    /// </summary>
    public static (DateTime start, DateTime end) HalfDay(DateTime from) =>
        (from.Date.AddHours(9), from.Date.AddHours(13));

    /// <summary>
    /// A span of so many hours from a typed time: the start rounded down to the quarter hour, the
    /// length rounded to the quarter hour, at least 15 minutes and at most a day.
    /// </summary>
    public static (DateTime start, DateTime end) FromTime(DateTime at, double hours)
    {
        // Floors to the quarter hour: 9:10 becomes 9:00, never a later time.
        DateTime start = at.Date.AddMinutes(Math.Floor(at.TimeOfDay.TotalMinutes / 15d) * 15);
        // Length in quarter hours, kept between 1 and 96: 2.1 hours is 8 quarters (2 hours), and 0
        // hours still gives 15 minutes.
        double n = Math.Clamp(Math.Round(hours * 4), 1, MaxHours * 4);
        return (start, start.AddMinutes(n * 15));
    }

    /// <summary>
    /// How long a span starting then is by default: up to 5pm but at most eight hours for a
    /// salaried member of staff, up to midnight otherwise; never under a quarter hour.
    /// </summary>
    public static double DefaultHours(DateTime at, bool salaried)
    {
        // Only the rounded start is used; the one-hour length is ignored.
        DateTime from = FromTime(at, 1).start;
        double hours = salaried
            ? Math.Min((from.Date.AddHours(17) - from).TotalHours, 8d)
            : (from.Date.AddDays(1) - from).TotalHours;
        // A start at or after 5pm gives a salaried span of zero or less, so it is lifted to a
        // quarter hour.
        return Math.Max(0.25, hours);
    }

    /// <summary>
    /// Whether a shift starting then falls inside a pay period payroll has <i>locked</i>.
    /// <para>
    /// <c>lockedTo</c> is <b>inclusive at its edge</b>: <c>start == lockedTo</c> is in the lock.
    /// </para>
    /// </summary>
    public static bool InLock(DateTime start, DateTime? lockedTo) =>
        lockedTo.HasValue && start <= lockedTo.Value;

    /// <summary>
    /// The whole days taken: <paramref name="from"/> and this many days after it, ending at the
    /// last second of the last day. <paramref name="moreDays"/> is clamped to 0 (one day) up to
    /// <see cref="MaxMoreDays"/>, so the end is never before the start.
    /// </summary>
    public static (DateTime start, DateTime end) Days(DateTime from, int moreDays, DateTime today)
    {
        // The time of day on the first day is dropped, so a run always starts at midnight.
        DateTime start = from.Date;
        DateTime end = start.AddDays(Math.Clamp(moreDays, 0, MaxMoreDays));
        // The end is the last second of the last day, not the next midnight: one day from 8 May
        // ends at 23:59:59 on 8 May.
        return LeaveFormRules.Window(start, end.AddDays(1).AddSeconds(-1));
    }

    /// <summary>
    /// The days taken, in words: "Today" or "Thu 8 May" for one day, "Thu 8 May to Fri 16 May"
    /// for a run. An end exactly at midnight belongs to the day before.
    /// </summary>
    public static string DaysWords(DateTime start, DateTime end, DateTime today)
    {
        // Only the second part is lowercased, so a run reads "Thu 8 May to today".
        string Part(DateTime d) => d.Date == today.Date
            ? "Today" : d.ToString("ddd d MMM", System.Globalization.CultureInfo.InvariantCulture);
        // An end at exactly midnight closes the day before; a run ending 9 May 00:00 reads as
        // ending 8 May.
        DateTime last = end.TimeOfDay == TimeSpan.Zero ? end.Date.AddDays(-1) : end.Date;
        return last <= start.Date
            ? Part(start)
            : $"{Part(start)} to {Part(last).Replace("Today", "today")}";
    }

    /// <summary>
    /// The leave type sick leave books against: the first active one that spends the sick
    /// balance, or failing that the first active paid one whose name reads as sick.
    /// </summary>
    public static ApptLeaveType? SickType(IEnumerable<ApptLeaveType> types)
    {
        // Ordered by sort order then id so the choice is the same however the types arrive.
        List<ApptLeaveType> active = [.. types.Where(t => t.IsActive).OrderBy(t => t.SortOrder).ThenBy(t => t.Id)];
        // A type that spends the sick balance wins over a name match, even when the named type
        // sorts earlier.
        return active.FirstOrDefault(t => t.SpendsBalance.GetValueOrDefault() == Payroll.LeaveBalanceType.SICK)
               ?? active.FirstOrDefault(t => t.Paid && t.Name.Contains("sick", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Whether a shift marked sick at review is cut: only when the worker had checked in and had
    /// clients to see.
    /// </summary>
    public static bool SickAtReviewCuts(bool checkedIn, int clients) => checkedIn && clients > 0;

    /// <summary>
    /// The reasons offered for taking a day off, with their words; the order here is the order
    /// shown.
    /// </summary>
    public static IReadOnlyList<(OffReason reason, string label)> Reasons { get; } =
    [
        (OffReason.Sick, "Sick"),
        (OffReason.CannotCome, "Cannot come"),
        (OffReason.ManagerMoved, "Manager moved them"),
        (OffReason.ClientAsked, "Client asked"),
    ];
}
