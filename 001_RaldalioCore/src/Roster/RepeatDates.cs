namespace Raldalio.Core.Roster;

/// <summary>
/// A repeating booking's days, pulled out of <see cref="SeriesFactsService"/>
/// because the page's own "what would it be" and the service's "how many
/// are there" must agree on the same days. It is one asking from two
/// places; if they drifted, the page would say five bookings and the
/// service would create six.
/// </summary>
public static class RepeatDates
{
    /// <summary>
    /// The days a repeating booking falls on, in order, from the first day
    /// up to its end date or the horizon, whichever comes sooner, and no
    /// more than its count or, where it gives none, the most allowed.
    /// </summary>
    public static IReadOnlyList<DateTime> Days(DateTime first, SeriesRuleType rule, int interval, byte weekDays,
        byte? dayOfMonth, byte? weekOfMonth, byte? month, DateTime? endDate, int? count, int most,
        DateTime horizon)
    {
        // The interval is held to at least one so a zero or negative interval cannot reach the
        // rule as a step.
        var last = new Entities.Tenant.Roster.ApptSeriesVersion
        {
            AnchorDate = first.Date,
            RuleType = rule,
            Interval = (short)Math.Max(1, interval),
            WeekDays = weekDays,
            DayOfMonth = dayOfMonth,
            WeekOfMonth = weekOfMonth,
            Month = month
        };
        // The end is the earlier of the end date and the horizon, by date alone.
        var end = endDate?.Date is { } to && to < horizon.Date ? to : horizon.Date;
        // A given count is clamped to between 1 and the most allowed, so 0 still yields the first
        // day and 500 yields no more than most.
        var total = count is { } c ? Math.Clamp(c, 1, most) : most;
        // The first day is always in the list, whether or not the rule would itself fall on it,
        // and counts toward the total.
        var days = new List<DateTime> { first.Date };
        for (var d = first.Date.AddDays(1); d <= end && days.Count < total; d = d.AddDays(1))
            if (SeriesRules.Falls(last, d)) days.Add(d);
        return days;
    }
}
