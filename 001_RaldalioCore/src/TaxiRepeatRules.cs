using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Roster;

namespace Raldalio.Core;

// What books repeat: the days a weekly taxi repeat falls on, why a repeat cannot be booked, and
// how far a lengthened one runs.
public static class TaxiRepeatRules
{
    // How far a repeat runs, and how far apart its weeks sit. A day a taxi is booked every
    // day of a year is what this is for; two years of bookings is what nobody means.
    public const int MaxDays = 366;
    /// <summary>
    /// Refusal allows every 1 to 4 weeks; Rule clamps to the same range, so a value that slips past
    /// Refusal still builds a rule.
    /// </summary>
    public const int MaxEveryWeeks = 4;

    public const string MoveOneAtATime = "The later bookings take this change, but each stays on its own day. To move the day, change this booking alone, or cancel the later ones and add the repeat again.";

    public const string EndedEarlier = "The repeat now ends earlier";

    // The days the repeat falls on between the first and the last, in "DateTime.DayOfWeek"
    // order - Sunday is 0 - so a bitmask and SeriesRules.Falls agree without translation.
    public static IReadOnlyList<DateTime> Dates(
        DateTime first, DateTime last, byte weekDays, int everyWeeks, IReadOnlySet<DateTime>? skip = null)
    {
        var dates = new List<DateTime>();
        // 127 masks the seven day bits; the top bit alone selects no day, and no day gives an
        // empty list.
        if ((weekDays & 127) == 0)
            return dates;  // "Pick the days the taxi comes."

        // The same answer the roster's own rule gives (SeriesRules.Falls), so the taxi a date
        // came from and the bookings a save adds cannot disagree.
        var rule = Rule(first, weekDays, everyWeeks);

        // Walks day by day; MaxDays keeps this to about 366 passes when Refusal is applied first.
        for (var day = first.Date; day <= last.Date; day = day.AddDays(1))
            if (SeriesRules.Falls(rule, day) && (skip is null || !skip.Contains(day)))
                dates.Add(day);  // `skip` holds the days that are not booked

        return dates;
    }

    // Why this repeat cannot be booked, or null if it can.
    public static string? Refusal(
        DateTime first, DateTime? last, byte weekDays, int everyWeeks, IReadOnlySet<DateTime>? skip = null)
    {
        // The checks run in order, and the first that fails is the one the person reads.
        if ((weekDays & 127) == 0)
            return "Pick the days the taxi comes.";
        if (everyWeeks is < 1 or > MaxEveryWeeks)
            return $"A taxi repeats every week, or every 2, 3 or {MaxEveryWeeks} weeks.";
        if (last is not { } until)
            return "Give the last day the taxi comes.";
        if (until.Date < first.Date)
            return "The last day is before the first pick-up.";
        // Counts whole days between the dates, so first plus 366 days passes and plus 367 is
        // refused.
        if ((until.Date - first.Date).Days > MaxDays)
            return "A repeat runs up to a year from the first pick-up. Add it again after that.";
        // the same test Add and Extend apply, against the dates that would really have bookings
        if (Dates(first, until, weekDays, everyWeeks) is not { Count: > 0 })
            return "No pick-up falls between the first day and the last.";
        // Two passes, so a run with no pattern days and one whose days are all skipped give
        // different reasons.
        if (Dates(first, until, weekDays, everyWeeks, skip) is not { Count: > 0 })  // the same days with the holidays dropped
            return OnlyHolidays;
        return null;
    }

    // The reason a repeat's save gives when every pick-up day in the run falls on a holiday and so
    // none is booked: the run is refused rather than turned into no repeat at all.
    public const string OnlyHolidays = "Every pick-up day between them is a public holiday. Turn on Book on public holidays if the taxi comes on them.";

    // The same rule as Refusal(), for a repeat being lengthened: the day the repeat now ends has
    // to come after this taxi, and within a year of it.
    public static string? EndRefusal(DateTime bookingDay, DateTime until) =>
        until.Date < bookingDay.Date
            ? "The last day is before this taxi. To stop the repeat here, cancel this booking and the later ones."
            : (until.Date - bookingDay.Date).Days > MaxDays
                ? "A repeat runs up to a year from this taxi. Add it again after that."
                : null;

    // The taxi days a lengthened repeat adds: every day it now falls on after the one being looked
    // at, and after the last day it already had.
    public static IReadOnlyList<DateTime> Added(
        DateTime first, DateTime currentLast, DateTime bookingDay, DateTime until,
        byte weekDays, int everyWeeks, IReadOnlySet<DateTime>? skip = null) =>
        Dates(first, until, weekDays, everyWeeks, skip).Where(d => d > currentLast.Date && d > bookingDay.Date).ToList();

    // The last day a repeat's pattern actually has at or before `until`. Clamped so an "until"
    // before this taxi day gives back this taxi day itself.
    public static DateTime LastFor(
        DateTime first, DateTime bookingDay, DateTime until, byte weekDays, int everyWeeks,
        IReadOnlySet<DateTime>? skip = null)
    {
        // Empty when no pattern day falls at or before until.
        var ds = Dates(first, until, weekDays, everyWeeks, skip);
        var last = ds.Count == 0 ? bookingDay.Date : ds[^1];
        // Never earlier than the booking day, so a shortened repeat keeps the booking that
        // shortened it.
        return last < bookingDay.Date ? bookingDay.Date : last;
    }

    // How a repeat reads on its own, in the words the roster's series use - what the fields say
    // while somebody is still ticking days.
    public static string Describe(byte weekDays, int everyWeeks, DateTime first) =>
        SeriesRules.Describe(Rule(first, weekDays, everyWeeks));

    /// <summary>
    /// Any bits above the seven days are dropped and the interval is clamped, so this always builds
    /// a weekly rule the roster can read.
    /// </summary>
    private static ApptSeriesVersion Rule(DateTime first, byte weekDays, int everyWeeks) => new()
    {
        RuleType = SeriesRuleType.Weekly,
        Interval = (short)Math.Clamp(everyWeeks, 1, MaxEveryWeeks),
        WeekDays = (byte)(weekDays & 127),
        AnchorDate = first.Date,
    };
}
