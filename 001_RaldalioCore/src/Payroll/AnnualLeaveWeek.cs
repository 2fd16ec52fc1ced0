namespace Raldalio.Core.Payroll;

/// <summary>
/// The shared shape of the annual leave rules: the Monday week, a worker's
/// normal week, and how much of a leave date range is worth.
/// </summary>
/// <remarks>
/// Match the same-named members of LeaveCalculation.cs (the HR workbook) and
/// AnnualLeaveFix.sql (the correction sweep): the three keep their own storage,
/// and these decide together how a week and a range are counted.
/// </remarks>
public static class AnnualLeaveWeek
{
    /// <summary>Common practice: four earlier weeks set a normal week.</summary>
    public const int WeeksBefore = 4;

    /// <summary>Furthest a roster run may pull the calibre back from the week it is worked out for.</summary>
    public const int RunReachWeeks = 8;

    /// <summary>
    /// How far the correction's read looks back: the furthest a run can pull
    /// the calibre back, plus the weeks that set the normal week beneath it.
    /// </summary>
    public const int ReadBackWeeks = 12;

    /// <summary>The Monday that starts the week a date falls in.</summary>
    public static DateTime MondayOf(DateTime d) => d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7));

    /// <summary>The date the correction's read opens, whatever it is handed.</summary>
    public static DateTime ReadFrom(DateTime from) => MondayOf(from).AddDays(-7 * ReadBackWeeks);

    /// <summary>The date the correction's read closes, whatever it is handed.</summary>
    public static DateTime ReadTo(DateTime to) => MondayOf(to).AddDays(7);

    /// <summary>Common practice: the average of the four paid weeks before this one, or this week's own paid hours when more. Weeks with leave just before it push those four weeks back, at most RunReachWeeks.</summary>
    public static double NormalWeek(DateTime monday, Func<DateTime, double> paidHoursInWeek, Func<DateTime, bool> leaveInWeek)
    {
        // Any weekday passed in is normalised, so callers may hand a date rather than a Monday.
        monday = MondayOf(monday);
        var from = monday;
        // Each leave week directly before skips back one more week, up to 8, so leave does not
        // drag the average down.
        for (var i = 0; i < RunReachWeeks && leaveInWeek(from.AddDays(-7)); i++) from = from.AddDays(-7);
        double normal = 0;
        // Averages the four weeks before the shifted start, e.g. 40, 40, 30, 30 gives 35.
        for (var week = 1; week <= WeeksBefore; week++) normal += paidHoursInWeek(from.AddDays(-7 * week));
        // The week's own paid hours win when higher, e.g. 35 average and 38 this week gives 38.
        return Math.Max(normal / WeeksBefore, paidHoursInWeek(monday));
    }

    /// <summary>How many weeks of leave the leave is worth: each Monday week counts its leave hours against the worker's
    /// normal week (40 hours when salaried), at most one week.
    /// leave is each day's paid hours; paidHoursInWeek is the worker's paid hours in a week.</summary>
    public static double Spent(IEnumerable<(DateTime Start, double Hours)> leave, Func<DateTime, double> paidHoursInWeek, Func<DateTime, bool> leaveInWeek, bool salaried)
    {
        double spent = 0;
        foreach (var week in leave.Where(l => l.Hours > 0).GroupBy(l => MondayOf(l.Start)))
        {
            var taken = week.Sum(l => l.Hours);
            // Salaried workers always use a fixed 40-hour week.
            var normal = salaried ? 40 : NormalWeek(week.Key, paidHoursInWeek, leaveInWeek);
            // A zero normal week counts any leave as one whole week; otherwise e.g. 20 of 40 hours
            // counts 0.5, capped at 1.
            spent += normal > 0 ? Math.Min(1, taken / normal) : 1;
        }
        // Rounded to two places so callers comparing balances see stable values.
        return Math.Round(spent, 2);
    }
}
