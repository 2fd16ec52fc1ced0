using Raldalio.Core.Enums;

namespace Raldalio.Core.Plan;

/// <summary>
/// Works out how close a goal's pushed target is to being met, from the diary.
/// </summary>
/// <remarks>
/// <para>
/// A goal on a plan version carries a frequency the plan was written against, and
/// <c>Raldalio.mvc</c> writes it when the version is pushed. The worker's plan screen
/// shows a percentage. This is the same arithmetic, kept in Core so it can be tested
/// and so the portal and the native app cannot disagree about it.
/// </para>
/// <para>
/// The count is days that had an entry, in a window. Days, not entries: several entries
/// on one day are one day of the target being worked on.
/// </para>
/// </remarks>
public static class GoalFrequencyRules
{
    /// <summary>The period a goal line carries. <c>null</c> from the column means the keyword was never set.</summary>
    public static MyPlanFrequencyPeriod PeriodOf(MyPlanFrequencyPeriod? period)
        => period ?? MyPlanFrequencyPeriod.Week;

    /// <summary>
    /// How many weeks the target runs over when the goals page watches it, four when
    /// nobody put another length on it.
    /// </summary>
    public const int DefaultWindowWeeks = 4;

    /// <summary>
    /// How many weeks the count runs over: the plan's own, or four when the line carries none.
    /// </summary>
    public static int WindowOf(int? windowWeeks)
        => windowWeeks is null or <= 0 ? DefaultWindowWeeks : windowWeeks.Value;

    /// <summary>The first day that can count against a window, so nothing outside it is read.</summary>
    public static DateTime WindowStart(DateTime today, int windowWeeks)
        => today.Date.AddDays(-7 * windowWeeks);

    /// <summary>What a target asks across the window.</summary>
    /// <remarks>A day is times seven for each week of the window, a week is times once for each.
    /// A fortnight is half of that; a month a quarter.</remarks>
    public static decimal Expected(int times, MyPlanFrequencyPeriod period, int windowWeeks)
        => period switch
        {
            MyPlanFrequencyPeriod.Day => (decimal)times * windowWeeks * 7,
            MyPlanFrequencyPeriod.Fortnight => (decimal)times * windowWeeks / 2,
            MyPlanFrequencyPeriod.Month => (decimal)times * windowWeeks / 4,
            _ => (decimal)times * windowWeeks
        };

    /// <summary>
    /// The percentage a worker sees for one goal.
    /// </summary>
    /// <returns><c>null</c> when the line carries no target, which is the everyday case:
    /// the keyword is a real column with no default, and most goal lines never had it set.
    /// The screen shows nothing for those.</returns>
    public static Rate? Of(
        int? times,
        MyPlanFrequencyPeriod? period,
        int? windowWeeks,
        IEnumerable<(DateTime EntryDate, int ProjectId)> entries,
        DateTime today)
    {
        // A zero or negative count is treated the same as no target.
        if (times is null or <= 0)
        {
            return null;
        }

        var p = PeriodOf(period);
        var window = WindowOf(windowWeeks);
        // The start is inclusive: a 4-week window read on 29 Mar counts entries from 1 Mar.
        var from = WindowStart(today, window);
        // Only entries whose project passes PlanAlertRules.Counts are read. Dates are collapsed,
        // so three entries on one day count once.
        var days = entries
            .Where(e => e.EntryDate >= from && PlanAlertRules.Counts(e.ProjectId))
            .Select(e => e.EntryDate.Date)
            .Distinct()
            .Count();

        // Three a fortnight over 4 weeks expects 6. Two a month over 4 weeks expects 2.
        return new Rate(times.Value, p, window, days, Expected(times.Value, p, window));
    }

    /// <summary>What the target works out to for the home card, alongside the count.</summary>
    public static string Words(Rate rate)
        => $"{rate.Days} {(rate.Days == 1 ? "day" : "days")} with an entry in the last "
           + $"{(rate.WindowWeeks == 1 ? "week" : $"{rate.WindowWeeks} weeks")}, against {Number(rate.Expected)} asked for";

    /// <summary>
    /// At most one decimal place, so 1.5 shows as "1.5" and 6 as "6". The fixed culture keeps the
    /// separator the same on every device.
    /// </summary>
    private static string Number(decimal value) => value.ToString("0.#", NzCulture.Nz);

    /// <summary>
    /// One goal's frequency progress.
    /// </summary>
    public sealed record Rate(int Times, MyPlanFrequencyPeriod Period, int WindowWeeks, int Days, decimal Expected)
    {
        /// <summary>Days over what was asked, capped at one. A target reached is a target reached.</summary>
        public decimal Fraction => Expected > 0 ? Math.Min(1m, Days / Expected) : 0m;

        /// <summary>
        /// Five days against 6 expected is 0.833, shown as 83. An exact half rounds up.
        /// </summary>
        public int Percent => (int)Math.Round(Fraction * 100, MidpointRounding.AwayFromZero);

        /// <summary>
        /// A target expecting zero is never on target, even with days recorded.
        /// </summary>
        public bool OnTarget => Expected > 0 && Days >= Expected;
    }
}
