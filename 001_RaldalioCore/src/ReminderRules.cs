using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core;

/// <summary>
/// The queue's own plain rules, which need no database, so they can be tested and the screens
/// read off the same arithmetic.
/// </summary>
public static class ReminderRules
{
    /// <summary>
    /// The largest monthly interval a reminder offers, and the number of months a yearly
    /// reminder runs on.
    /// </summary>
    public const int MaxEveryMonths = 12;

    /// <summary>
    /// How long an undated reminder sits on the queue before it reads as stale, for somebody who
    /// has never chosen otherwise. Days since it was entered, not since it was due.
    /// </summary>
    public const int DefaultStaleDays = 14;

    /// <summary>
    /// The next date a repeating reminder falls due after today.
    /// </summary>
    /// <param name="due">When it was first due.</param>
    /// <param name="repeat">How often.</param>
    /// <param name="today">Today, inside the caller's own calendar.</param>
    /// <param name="everyMonths">The numeric interval, which only Monthly uses.</param>
    /// <returns>The next date it falls due.</returns>
    public static DateTime Roll(
        DateTime due, ReminderRepeat repeat, DateTime today, int? everyMonths = null)
    {
        // Dropping the time of day means a due at 09:00 on today's date still counts as not after
        // today, and the result is a bare date.
        due = due.Date;
        today = today.Date;

        // A month is counted out of the months between the two, which steps by the calendar's own
        // length from a fixed start rather than going month to month, so a reminder dated the 31st
        // comes round again on the 28th in February and back to the 31st in March, the way a
        // calendar reminder is expected to.
        if (repeat is ReminderRepeat.Monthly or ReminderRepeat.Quarterly or ReminderRepeat.Yearly)
        {
            // A quarter goes round once every three months, which makes it the same arithmetic as
            // a three-month interval rather than a separate kind.
            var months = repeat switch
            {
                ReminderRepeat.Monthly => EveryMonths(repeat, everyMonths) ?? 1,
                ReminderRepeat.Quarterly => 3,
                _ => MaxEveryMonths,
            };

            // Each step is worked from the original due, never from the last result. A monthly
            // reminder due 31 January gives 28 or 29 February, then 31 March. Stepping from
            // February's result would stay on the 28th.
            var steps = 1;
            // The result is always strictly after today, even when the first due is still ahead.
            // Due 1 December and rolled on 1 November, monthly, it gives 1 January.
            var rolled = due.AddMonths(months);
            while (rolled <= today)
                rolled = due.AddMonths(months * ++steps);

            // months comes from EveryMonths, so a Monthly interval outside 2 to 12 rolls by one
            // month.
            return rolled;
        }

        // Weekly, Never and any unrecognised repeat all step by seven days. Repeats is what keeps
        // Never off the list.
        var days = repeat switch
        {
            ReminderRepeat.Daily => 1,
            ReminderRepeat.Fortnightly => 14,
            ReminderRepeat.FourWeekly => 28,
            _ => 7,
        };

        // Fixed-length steps cannot drift, so each step adds to the last. Due Monday the 1st,
        // weekly, on the 15th: the 8th and the 15th are not after today, so it gives the 22nd.
        var next = due.AddDays(days);
        // The loop runs once per interval that has passed, so a daily reminder years overdue steps
        // through every day.
        while (next <= today)
            next = next.AddDays(days);

        return next;
    }

    /// <summary>
    /// The interval a Monthly repeat goes round by, when it is more than one month and inside the
    /// limit <see cref="MaxEveryMonths"/> names; otherwise <c>null</c>. Every other repeat is fixed
    /// by what the name says.
    /// </summary>
    public static int? EveryMonths(ReminderRepeat repeat, int? months)
        => repeat == ReminderRepeat.Monthly
           && months is > 1 and <= MaxEveryMonths
            ? months
            : null;

    /// <summary>
    /// Whether a reminder goes back on the list once settled: only a dated reminder that repeats.
    /// </summary>
    public static bool Repeats(DateTime? due, ReminderRepeat repeat)
        => due is not null && repeat != ReminderRepeat.Never;

    /// <summary>
    /// The coming Friday, which is where a reminder left for this week goes.
    /// </summary>
    public static DateTime ThisWeek(DateTime today)
    {
        today = today.Date;
        var days = (DayOfWeek.Friday - today.DayOfWeek + 7) % 7;

        // Asked on the Friday itself it is the next Friday rather than today.
        return today.AddDays(days == 0 ? 7 : days);
    }

    /// <summary>
    /// The last day of this month, which is where a reminder left for this month goes.
    /// </summary>
    public static DateTime ThisMonth(DateTime today)
        => new(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month));

    /// <summary>
    /// The stale-day choices the settings offer, shared so the settings page and the reminders
    /// dropdown list the same counts. A stored value outside them falls back to
    /// <see cref="DefaultStaleDays"/> when read.
    /// </summary>
    public static readonly IReadOnlyList<int> StaleChoices = [0, 7, DefaultStaleDays, 30];

    /// <summary>
    /// The stored stale-day setting as a day count to measure against, falling back to the default
    /// when nothing or something unknown is stored. Zero is a real choice and means never expire.
    /// </summary>
    public static int StaleDays(int? stored)
        => stored is { } days && StaleChoices.Contains(days) ? days : DefaultStaleDays;

    /// <summary>
    /// Whole days since a reminder was entered, counted on the date rather than the clock so a
    /// reminder entered today is zero days old whatever the time is.
    /// </summary>
    public static int DaysSinceAdded(DateTime addedAt, DateTime today)
        => Math.Max(0, (today.Date - addedAt.Date).Days);

    /// <summary>
    /// Whether a reminder with no date has sat on the queue long enough to read as stale, having
    /// been raised at least <paramref name="staleDays"/> ago. A dated reminder never goes stale,
    /// and zero exempts everything, so choosing zero turns the expiry off.
    /// </summary>
    public static bool IsStale(DateTime? due, DateTime addedAt, DateTime today, int staleDays)
        => due is null && staleDays > 0 && DaysSinceAdded(addedAt, today) >= staleDays;
}
