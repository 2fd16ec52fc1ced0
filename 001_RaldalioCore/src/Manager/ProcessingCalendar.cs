namespace Raldalio.Core.Manager;

using System.Globalization;

/// <summary>Processing calendar: the recurring administrative tasks that keep the books, when each falls DUE, and which are already
/// DONE for the current cycle.
///
/// The calendar holds a task open until it is recorded done <b>for the current cycle</b> — a done mark is keyed to the period the task was
/// <i>due</i> in, not the calendar day it was ticked. So a weekly task closes once <i>this week's</i> row is marked; a fortnightly one once
/// <i>this fortnight's</i> is. Miss it all fortnight and it stays overdue until then.
///
/// Fortnightly tasks carry their own weekday: contractor pay falls on the Tuesday and Thursday of the pay week, QUAVAVAN &amp; EGL invoicing on
/// the Thursday after the fortnight, and loading the contractor claims on its last Friday.
///
/// This is a projection, never a scheduler. Nothing here runs unattended; it only says what is outstanding and who is meant to be doing it.</summary>
public static class ProcessingCalendar
{
    /// <summary>How many days either side of today a task's cycle still counts as current.</summary>
    public const int LookbackDays = 7;

    /// <summary>How far ahead the home-page preview looks.</summary>
    public const int PreviewDays = 7;

    /// <summary>The recurring tasks, each with its cadence rule, cycle step and cycle key.</summary>
    public static readonly IReadOnlyList<ProcessingTask> Tasks =
    new List<ProcessingTask>
    {
        new("admin-claims", "Admin claims", "Generate the administration draw",
            "Mon · weekly", "Payments · Generate", "/payments?tab=generate",
            (t,_) => PreviousOrSame(t, DayOfWeek.Monday), 7, d => "week-" + IsoWeekKey(d), PayWeek: 1),
        new("support-claims", "Support claims", "Generate the week just finished",
            "Tue · weekly", "Payments · Generate", "/payments?tab=generate",
            (t,_) => PreviousOrSame(t, DayOfWeek.Tuesday), 7, d => "week-" + IsoWeekKey(d), PayWeek: 1),
        new("lock-payroll", "Lock payroll", "Close the period to changes",
            "Mon · weekly", "Payroll", "/payroll",
            (t,_) => PreviousOrSame(t, DayOfWeek.Monday), 7, d => "week-" + IsoWeekKey(d), PayWeek: 1,
            AutoMark: false),
        new("invoicing-sil", "Invoicing — SIL", "Invoice the funder for the period",
            "First Tue · 4-weekly", "Payments · Invoices", "/payments?tab=invoices",
            (t,p) => WalkBack(NextOrSame(p.PeriodStart ?? t, DayOfWeek.Tuesday), t, 28), 28, d => "sil-" + Iso(d), PayWeek: 1),

        // The two pay days are one task, with a cycle key per day.
        new("pay-contractors", "Pay contractors", "Build and send the direct credit",
            "Tue & Thu · pay week", "Payments · Direct credits", "/payments?tab=credits",
            // Due on the pay week's Tuesday, moving to its Thursday once the Tuesday has passed.
            (t,p) => { var due = WalkBack(PayWeekDay(p, t, DayOfWeek.Tuesday), t, 14);
                // Thursday is two days after the Tuesday. It takes over once the Tuesday has
                // passed, so from the Wednesday onward the Thursday is
                // the due day and its "-thu" key is what closes it.
                return t.Date > due ? due.AddDays(2) : due; },
            14, d => "fortnight-" + Iso(d) + (d.DayOfWeek == DayOfWeek.Thursday ? "-thu" : "-tue"), PayWeek: 1,
            Days: new[] { DayOfWeek.Tuesday, DayOfWeek.Thursday }),
        // One task, two streams: QUAVAVAN and EGL are invoiced together.
        new("quavavan-egl", "QUAVAVAN & EGL invoicing", "Invoice both streams for the fortnight",
            "Thu · fortnightly", "Payments · Invoices", "/payments?tab=invoices",
            (t,p) => WalkBack(NextOrSame((p.FortnightEnd ?? t) .AddDays(1), DayOfWeek.Thursday), t, 14), 14,
            d => "fortnight-" + Iso(d), PayWeek: 1),
        new("quavavan-contractors", "Load QUAVAVAN contractors", "Import the fortnight's contractor claims",
            "Fri · fortnightly", "Funding · Processed claims", "/funding?tab=claims",
            (t,p) => WalkBack(PreviousOrSame(p.FortnightEnd ?? t, DayOfWeek.Friday), t, 14), 14, d => "fortnight-" + Iso(d), PayWeek: 1,
            AutoMark: false),
        new("myob-creditors", "Load MYOB creditors", "Export creditors to the accounting system",
            "12th · monthly", "Payments · Direct credits", "/payments?tab=credits",
            (t,_) => DayOfMonth(t, 12), 0, MonthKey, PayWeek: 1,
            AutoMark: false),
        new("hop-card-audit", "Audit hop cards", "Check travel-card use against claims",
            "Non-processing week", "Funding · Processed claims", "/funding?tab=claims",
            (t,p) => { var d = (p.FortnightStart ?? t).Date; while (d > t) d = d.AddDays(-14); return d; }, 14, d => "fortnight-" + Iso(d), PayWeek: 1,
            AutoMark: false),
        // View-only: a fortnightly check with no page of its own; not auto-marked.
        new("staff-hours", "Staff hours against contract", "Check who is working under or over their contracted hours",
            "Mon · fortnightly", null, null,
            (t,p) => WalkBack(NextOrSame(p.FortnightStart ?? t, DayOfWeek.Monday), t, 14), 14, d => "fortnight-" + Iso(d), PayWeek: 1,
            AutoMark: false),
        // A monthly check: one mark per month.
        new("leave-balances", "Leave balances", "Check who is carrying more than six weeks",
            "20th · monthly", null, null,
            (t,_) => DayOfMonth(t, 20), 0, MonthKey, PayWeek: 1,
            AutoMark: false),
        // A quarterly maintenance check - vans, property and the like.
        new("vehicle-property", "Vehicle and property checks", "Check WOF, rego and service dates across the fleet",
            "Quarterly", null, null,
            (t,_) => new DateTime(t.Year, ((t.Month - 1) / 3) * 3 + 1, 1), 0, d => $"quarter-{d:yyyy}-Q{((d.Month - 1) / 3) + 1}", PayWeek: 3,
            AutoMark: false),
    };

    /// <summary>The old per-day keys → the task each now names, so a pay day recorded under its own key still counts for "Pay contractors".</summary>
    public static readonly IReadOnlyDictionary<string, string> LegacyKeys = new Dictionary<string, string>
        { ["pay-contractors-tue"] = "pay-contractors", ["pay-contractors-thu"] = "pay-contractors" };

    /// <summary>State of one task "as at today", for the cycle it is currently due in.
    ///
    /// <paramref name="done"/> is the recorded completions, keyed by the host as (taskKey, cycleKey). A task is closed when its CURRENT cycle is
    /// recorded — one done for an earlier cycle does not close it. <paramref name="last"/> is the most recent recorded completion for display:
    /// the date it was ticked and, for periodic tasks, the figure recorded with it.</summary>
    public static ProcessingRunState StateOf(ProcessingTask task, DateTime today, ProcessingPeriod period,
        IReadOnlySet<(string Key, string Cycle)> done, (DateTime Date, int? Value)? last)
    {
        // Time of day is dropped so that comparisons and day counts are made on calendar days
        // only.
        today = today.Date;
        var cleared = task.DueFor(today, period).Date;            // current cycle — what counts as doing it now
        var prior = task.Step(cleared, -1);                       // the cycle before it

        // A task never recorded starts from its next cycle; otherwise a cycle that closed within the lookback stays due until it is marked.
        var due = last == null && !done.Any(d => d.Key == task.Key)
            ? (cleared <= today ? task.Step(cleared, 1) : cleared)
            : (prior >= today.AddDays(-LookbackDays) ? prior : cleared);
        // Walks past cycles already recorded done, so a marked cycle yields the next one. The cap
        // of 12 steps stops the loop if every key it tries is in the set; after 12 it returns
        // whatever cycle it reached, even if that one is done.
        for (var g = 0; g < 12 && done.Contains((task.Key, task.CycleKeyOf(due))); g++) due = task.Step(due, 1);

        // The figure is the number of days until due; it is negative when overdue.
        return new ProcessingRunState(task, due, task.CycleKeyOf(due), (due - today).Days, last?.Date, last?.Value);
    }

    /// <summary>The cycle key a recorded row marks: the cycle due as at the date it was recorded. Accurate whenever the task runs on its
    /// cadence.</summary>
    public static string CycleKeyForRecord(ProcessingTask task, DateTime recordedOn, ProcessingPeriod period)
        => task.CycleKeyOf(task.DueFor(recordedOn.Date, period).Date);

    /// <summary>The cycle key a run is logged against. Starts at the first cycle on or after the lookback edge before the run date and walks
    /// forward to the first one not yet taken, which is then added to <paramref name="taken"/>.</summary>
    public static string CycleKeyForRun(ProcessingTask task, DateTime ranOn, ProcessingPeriod period, ISet<string> taken)
    {
        // Runs may be logged up to LookbackDays late, so matching starts a week before the run
        // date rather than at the run date itself.
        var edge = ranOn.Date.AddDays(-LookbackDays);
        var d = task.DueFor(edge, period).Date;
        while (d < edge) d = task.Step(d, 1);
        while (task.Step(d, -1) >= edge) d = task.Step(d, -1);
        // Skips cycle keys already taken by earlier runs in the same batch, so two runs close to
        // each other close consecutive cycles rather than the same one. The 400-step cap bounds
        // the walk if the set covers every key it reaches.
        for (var g = 0; g < 400 && taken.Contains(task.CycleKeyOf(d)); d = task.Step(d, 1), g++) { }
        var key = task.CycleKeyOf(d);
        taken.Add(key);
        return key;
    }

    /// <summary>The pay period as at a date: the four-week period from its start, and the fortnight of it that today falls in — the second
    /// once fourteen days have passed, else the first. With no period start every date is null. The pay week is 1 or 2.</summary>
    public static ProcessingPeriod PeriodFor(DateTime today, DateTime? periodStart, DateTime? periodEnd, int payWeek = 1)
    {
        // Any pay week other than 2 is treated as 1.
        payWeek = payWeek == 2 ? 2 : 1;
        if (periodStart == null)
            return new ProcessingPeriod(null, null, null, null, payWeek);
        var ps = periodStart.Value.Date;
        // From day 14 of the period on, the current fortnight is the second one. For example, with
        // a start of the 1st, the 15th onward falls in the second fortnight, which ends at
        // PeriodEnd or, without one, at day 27 (the 28th).
        var open = today.Date >= ps.AddDays(14);
        var fs = open ? ps.AddDays(14) : ps;
        var fe = open ? (periodEnd.HasValue ? periodEnd.Value.Date : ps.AddDays(27)) : ps.AddDays(13);
        return new ProcessingPeriod(ps, periodEnd.HasValue ? periodEnd.Value.Date : ps.AddDays(27), fs, fe, payWeek);
    }

    /// <summary>The weekday in the fortnight's pay week: its first occurrence from the fortnight start, a week later in pay week 2.</summary>
    static DateTime PayWeekDay(ProcessingPeriod period, DateTime today, DayOfWeek day)
    {
        // With no fortnight start, the pay day is counted from today, so the result floats with
        // the date rather than anchoring to a period.
        var start = period.FortnightStart ?? today;
        var d = NextOrSame(start, day);
        return d.AddDays(period.PayWeek == 2 ? 7 : 0);
    }

    /// <summary>
    /// Steps a projected due date back by whole cycles until it is no more than LookbackDays past
    /// today. For example, a due date 20 days ahead with a 14-day step comes back to 6 days ahead.
    /// A date already in range is returned unchanged, even if it lies far in the past.
    /// </summary>
    static DateTime WalkBack(DateTime due, DateTime today, int step)
    {
        while (due > today.Date.AddDays(LookbackDays)) due = due.AddDays(-step);
        return due;
    }

    // ---- cadence rules ----

    /// <summary>Most recent occurrence of <paramref name="day"/> that is on or before <paramref name="from"/>.</summary>
    static DateTime PreviousOrSame(DateTime from, DayOfWeek day)
        => from.Date.AddDays(-(((int)from.DayOfWeek - (int)day + 7) % 7));

    /// <summary>
    /// Returns the first occurrence of the given day on or after the date. Adding 7 before taking
    /// the remainder keeps the offset in 0 to 6 when the day number is smaller than the date's
    /// weekday.
    /// </summary>
    static DateTime NextOrSame(DateTime from, DayOfWeek day)
        => from.Date.AddDays((((int)day - (int)from.DayOfWeek) + 7) % 7);

    /// <summary>The most recent <paramref name="day"/> of a month that is on or before <paramref name="t"/>.</summary>
    static DateTime DayOfMonth(DateTime t, int day)
    {
        // Day numbers 29 to 31 would throw in short months; the tasks here use only the 12th and
        // the 20th.
        var d = new DateTime(t.Year, t.Month, day);
        // Before the day is reached this month, the cycle is last month's. For example, on 5 March
        // the 12th rule gives 12 February.
        return t.Date >= d ? d : d.AddMonths(-1);
    }

    // ---- cycle keys ----

    static string MonthKey(DateTime d) => "month-" + d.ToString("yyyy-MM", CultureInfo.InvariantCulture);
    /// <summary>
    /// Invariant culture keeps cycle keys identical whatever the machine's locale, since they are
    /// matched as stored strings.
    /// </summary>
    static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>The ISO-8601 week a date lands in, year and week, so the key is the same on every machine and at the turn of the year.</summary>
    static string IsoWeekKey(DateTime date)
    {
        // ISO weeks can belong to a neighbouring year; for example, 1 January may fall in week 52
        // or 53 of the year before. Taking the year from ISOWeek.GetYear, not date.Year, keeps the
        // key consistent across the turn of the year.
        var week = ISOWeek.GetWeekOfYear(date);
        return $"{ISOWeek.GetYear(date)}-W{week:D2}";
    }
}

/// <summary>A pay period: the four-week period, the fortnight of it that is current, and which week of the fortnight is the pay week.</summary>
public sealed record ProcessingPeriod(
    DateTime? PeriodStart, DateTime? PeriodEnd, DateTime? FortnightStart, DateTime? FortnightEnd, int PayWeek = 1)
{
    /// <summary>Which week of the fortnight today falls in, 1 or 2 — the second from day 7 after FortnightStart; null with no
    /// fortnight.</summary>
    public int? WeekOf(DateTime today)
        => FortnightStart == null ? null : (today.Date - FortnightStart.Value).Days >= 7 ? 2 : 1;

    /// <summary>
    /// Returns null when there is no fortnight start, so callers can tell "unknown" apart from "not
    /// the pay week".
    /// </summary>
    public bool? IsPayWeek(DateTime today) => WeekOf(today) is int w ? w == PayWeek : null;
}
