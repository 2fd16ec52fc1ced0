using System.Globalization;

namespace Raldalio.Core.Payroll;

/// <summary>
/// The statutory leave rules in code. Sick leave is granted ten days at a
/// time on each anniversary and capped at twenty. An unpaid break longer
/// than a week moves the annual-leave year on by the days it leaves out.
/// </summary>
public static class LeaveStatutoryRules
{
    public const double SickGrantDays = 10d;
    public const double SickCap = 20d;
    public const int WeekDays = 7;

    public static readonly DateTime SettledTo = new(2026, 11, 9);

    /// <summary>
    /// The day a row counts to. A by-hand row carries none: it counts on
    /// the day it was entered.
    /// </summary>
    internal static DateTime CountedDate(LeaveLedgerEntry e) =>
        !e.ByHand && Real(e.CountedTo) ? e.CountedTo!.Value : e.At;

    /// <summary>
    /// The unpaid spans from the settled date on, clipped to start no
    /// earlier than it.
    /// </summary>
    public static IEnumerable<LeaveSpan> FromSettled(IEnumerable<LeaveSpan> unpaid, DateTime settledTo) =>
        unpaid.Where(s => s.End > settledTo)
              .Select(s => s.Start < settledTo ? s with { Start = settledTo } : s);


    /// <summary>
    /// Where the leave history begins, when it does.
    /// </summary>
    public static DateTime? HistoryFrom(IReadOnlyList<LeaveLedgerEntry> history)
    {
        var first = history.Select(DateOf).Where(d => Real(d)).ToList();
        return first.Count == 0 ? null : first.Min();
    }

    /// <summary>
    /// Dates in 1900 or earlier, including DateTime.MinValue, are treated as absent.
    /// </summary>
    static bool Real(DateTime? d) => d is { Year: > 1900 };
    static DateTime DateOf(LeaveLedgerEntry e) => Real(e.CountedFrom) ? e.CountedFrom!.Value : e.At;

    /// <summary>
    /// Whether any entry already on the ledger names the anniversary.
    /// </summary>
    public static bool Names(IEnumerable<LeaveLedgerEntry> history, DateTime anniversary)
    {
        // This matches the "(yyyy-MM-dd" form written by SickCatchUpDescription. The invariant
        // culture keeps the digits and separators fixed whatever the thread culture.
        var key = "(" + anniversary.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return history.Any(e => e.Description.Contains(key, StringComparison.Ordinal));
    }

    /// <summary>
    /// A grant of sick days, old-format or new.
    /// </summary>
    public static bool IsSickGrant(LeaveLedgerEntry e) =>
        e.Description.StartsWith("Sick Leave Entitlement", StringComparison.Ordinal)
        || (e.ByHand && e.EntitledChange > 0
            && (e.Description.Contains("rollover", StringComparison.OrdinalIgnoreCase)
                || e.Description.Contains("rolled over", StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// What sick entitlement the employee is owed for anniversaries that
    /// were never granted, and which anniversaries those are.
    ///
    /// Each anniversary from the start of the history grants up to ten
    /// days, no more than what keeps the balance at the cap, counting what
    /// was earned before it, every other entry up to it and what earlier
    /// anniversaries granted. The sick grants already on the ledger are
    /// taken off. With a settled date, the sick grants before it count as
    /// already earned and the anniversaries start from it.
    /// Null when nothing is owed.
    /// </summary>
    public static (double Days, List<DateTime> Missed)? SickOwed(
        DateTime employmentStart, IReadOnlyList<LeaveLedgerEntry> history,
        DateTime before, DateTime? settledTo = null)
    {
        if (HistoryFrom(history) is not { } from) return null;

        var ordered = history.OrderBy(e => e.At).ThenBy(e => e.Id).ToList();
        // This takes the opening entitlement of the earliest dated row and falls back to the first
        // row. The history is not empty here, because HistoryFrom returned a date.
        var firstEarned = (ordered.FirstOrDefault(e => Real(e.At)) ?? ordered[0]).EntitledBefore;

        var grants = ordered.Where(IsSickGrant).ToList();

        var settled = 0.0;
        // A settled date only takes over when it falls after the history's start. Grants counted
        // before it are folded into the earned balance so they are not subtracted a second time.
        if (settledTo is { } to && to > from)
        {
            from = to;
            settled = grants.Where(g => CountedDate(g) < to).Sum(g => g.EntitledChange);
            grants = [.. grants.Where(g => CountedDate(g) >= to)];
        }

        var others = ordered.Where(e => !IsSickGrant(e))
            .Select(e => (At: CountedDate(e), G: e.EntitledChange))
            .ToList();

        var emitted = new List<(DateTime At, double G)>();
        foreach (var d in LeaveAdjustmentRules.GetSickEntitlementAnniversaries(employmentStart, from, before)
                     .Where(d => d >= from && d < before))
        {
            // The balance at anniversary d is the first entry's opening entitlement, plus the
            // settled grants, plus every non-grant change counted on or before d, plus what the
            // earlier anniversaries in this loop granted.
            var earned = firstEarned + settled
                + others.Where(o => o.At <= d).Sum(o => o.G)
                + emitted.Sum(l => l.G);
            // Each anniversary grants at most ten days and never past the cap. With earned 14, it
            // grants min(10, 20 − 14) = 6. A balance already at or over the cap grants 0, rounded
            // to three places.
            emitted.Add((d, Math.Round(Math.Max(0, Math.Min(SickGrantDays, SickCap - earned)), 3)));
        }

        var owed = Math.Round(
            emitted.Sum(l => l.G) - grants.Sum(g => g.EntitledChange), 3);
        // The tolerance absorbs rounding left over from summing three-place values. A result of
        // zero or less means nothing is owed.
        if (owed <= 0.0005) return null;

        var missed = emitted.Where(l => l.G > 0 && !Names(grants, l.At)).Select(l => l.At).ToList();
        // A grant whose description has no "(2" names no anniversary, so it is matched to one by
        // date instead of by the name checked in Names.
        foreach (var g in grants.Where(g => !g.Description.Contains("(2", StringComparison.Ordinal)))
        {
            var end = Real(g.CountedTo) ? g.CountedTo!.Value : g.At;
            // Each grant clears the latest missed anniversary on or before its end date. When none
            // is that early, it clears the first missed one. When the list is already empty,
            // Remove finds nothing.
            var cleared = missed.Where(d => d <= end).DefaultIfEmpty(missed.FirstOrDefault()).Last();
            missed.Remove(cleared);
        }
        // When every missed date was cleared but days are still owed, this reports the last
        // anniversary that granted anything. Owed > 0 here means at least one emitted grant is
        // positive, so Last finds one.
        if (missed.Count == 0) missed = [emitted.Last(l => l.G > 0).At];
        return (owed, missed);
    }

    /// <summary>The description a sick catch-up books.</summary>
    public static string SickCatchUpDescription(IEnumerable<DateTime> missed) =>
        "Sick Leave Entitlement caught up ("
        + string.Join(", ", missed.Select(d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))) + ")";

    /// <summary>
    /// A run of unpaid calendar days. A run longer than a week is left
    /// out, from its eighth day on.
    /// </summary>
    public sealed record UnpaidBreak(DateTime First, DateTime Last)
    {
        public int Days => (Last - First).Days + 1;
        public bool LeftOut => Days > 7;
        /// <summary>
        /// The first seven days of a break still count, so the left-out part starts on the eighth.
        /// A 10-day break leaves out 3 days.
        /// </summary>
        public DateTime NotCountedFrom => First.AddDays(7);
        public int NotCountedDays => Math.Max(Days - 7, 0);

        /// <summary>Days of this break the span [from..to] still counts.</summary>
        public int DaysIn(DateTime from, DateTime to)
        {
            // This clips the left-out part of the break to the span, inclusive at both ends. A
            // break with no left-out part yields 0.
            var a = NotCountedFrom > from.Date ? NotCountedFrom : from.Date;
            var b = Last < to.Date ? Last : to.Date;
            return b < a ? 0 : (b - a).Days + 1;
        }
    }

    /// <summary>
    /// The breaks in the unpaid leave history, every one of them, short
    /// ones included. Runs that only a weekend separates are one break.
    /// </summary>
    public static List<UnpaidBreak> UnpaidBreaks(IEnumerable<LeaveSpan> spans)
    {
        var days = new SortedSet<DateTime>();
        // Span ends are exclusive, and empty or reversed spans add no days. The set removes days
        // that overlap between spans.
        foreach (var s in spans) if (s.End > s.Start)
            for (var d = s.Start.Date; d < s.End; d = d.AddDays(1)) days.Add(d);

        var breaks = new List<UnpaidBreak>();
        foreach (var d in days)
            if (breaks.Count > 0 && Joins(breaks[^1].Last, d))
                breaks[^1] = breaks[^1] with { Last = d };
            else breaks.Add(new UnpaidBreak(d, d));
        return breaks;
    }

    /// <summary>
    /// The unpaid spans, plus a span over each gap between unpaid days
    /// when every day in the gap is one the employee usually has off.
    /// </summary>
    public static List<LeaveSpan> JoinedAcrossDaysOff(
        IEnumerable<LeaveSpan> unpaid, IReadOnlySet<DateTime> busy)
    {
        var spans = unpaid.ToList();
        var days = new SortedSet<DateTime>();
        foreach (var s in spans)
            for (var d = s.Start.Date; d < s.End; d = d.AddDays(1)) days.Add(d);

        DateTime? last = null;
        foreach (var day in days)
        {
            if (last is { } a)
            {
                var gap = (day - a).Days;
                // Gaps of at most a week only; a gap that is nothing but a
                // weekend already joins.
                if (gap > 1 && gap <= 7 && !Joins(a, day)
                    && Enumerable.Range(1, gap - 1).Select(i => a.AddDays(i)).All(g => UsualDayOff(g, busy)))
                    spans.Add(new LeaveSpan(a.AddDays(1), day));
            }
            last = day;
        }
        return spans;
    }

    /// <summary>
    /// Whether the employee usually has the day off: not busy that day, and
    /// either a weekend or, with work somewhere in the 91 days before, a
    /// weekday the employee's pattern seldom works.
    /// </summary>
    static bool UsualDayOff(DateTime day, IReadOnlySet<DateTime> busy)
    {
        if (busy.Contains(day)) return false;

        if (day.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday) return true;
        // A weekday counts only when there was work in the prior 91 days and the pattern count
        // times 2 is at most 13. That means a count of 6 or less.
        return Enumerable.Range(1, 91).Any(i => busy.Contains(day.AddDays(-i)))
            && AlternativeDays.PatternCount(day, busy) * 2 <= 13;
    }

    static bool Joins(DateTime last, DateTime next)
    {
        for (var d = last.AddDays(1); d < next; d = d.AddDays(1))
            if (d.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday)) return false;
        return true;
    }

    /// <summary>
    /// The left-out days of the breaks that are left out, between a date
    /// and another — run per break.
    /// </summary>
    public static int LeftOutDays(IReadOnlyList<UnpaidBreak> breaks, DateTime countFrom, DateTime to) =>
        breaks.Where(b => b.LeftOut).Sum(b => b.DaysIn(countFrom, to));

    /// <summary>
    /// The weeks of left-out unpaid days from the later of the start and
    /// the date counting began, up to the end.
    /// </summary>
    public static double NotAccruedWeeks(
        IReadOnlyList<UnpaidBreak> breaks, DateTime countFrom, DateTime start, DateTime end)
    {
        var from = start.Date > countFrom.Date ? start.Date : countFrom.Date;
        return LeftOutDays(breaks, from, end) / 7.0;
    }

    /// <summary>
    /// The anniversary moved on by the left-out days before it.
    /// </summary>
    public static DateTime MovedTo(
        IReadOnlyList<UnpaidBreak> breaks, DateTime countFrom, DateTime anniversary)
    {
        var to = anniversary;
        // A move can carry the anniversary past further left-out days, so this repeats until the
        // date stops changing. Each pass counts left-out days up to the day before the current
        // guess. It stops after 1000 passes even if the date is still moving.
        for (var i = 0; i < 1000; i++)
        {
            var next = anniversary.AddDays(LeftOutDays(breaks, countFrom, to.AddDays(-1)));
            if (next == to) break;
            to = next;
        }
        return to;
    }

    /// <summary>
    /// Every anniversary from the date counting began, with where it moves
    /// to, when the moved date falls in the window.
    /// </summary>
    public static List<(DateTime Manual, DateTime Moved)> MovedAnniversaries(
        IReadOnlyList<UnpaidBreak> breaks, DateTime employmentStart, DateTime countFrom,
        DateTime from, DateTime to)
    {
        var all = new List<(DateTime, DateTime)>();
        // This runs one year past the window's end because an anniversary moved forward can land
        // inside the window.
        for (var y = employmentStart.Year + 1; y <= to.Year + 1; y++)
        {
            var manual = LeaveAdjustmentRules.GetAdjustedAnniversaryDate(employmentStart, y);
            if (manual < countFrom.Date) continue;
            var moved = MovedTo(breaks, countFrom, manual);
            if (moved >= from.Date && moved <= to) all.Add((manual, moved));
        }
        return all;
    }

    /// <summary>
    /// Whether anything was rolled over in the 300 days from the
    /// anniversary.
    /// </summary>
    public static bool RolledOverAfter(IEnumerable<LeaveLedgerEntry> history, DateTime anniversary) =>
        history.Any(e => e.At >= anniversary && e.At < anniversary.AddDays(300)
            && (e.Description.Contains("ollover", StringComparison.OrdinalIgnoreCase)
                || e.Description.Contains("olled over", StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// The annual-leave year, moved by the unpaid breaks that are left out.
    /// null when there is nothing to move: the employee has no start date,
    /// there is no date counting began, or no left-out break reaches that
    /// date. Show the manual anniversary then.
    /// </summary>
    public static AnnualYear? AnnualYearOf(
        DateTime? employmentStart, IEnumerable<LeaveSpan> unpaid, DateTime? countFrom)
    {
        if (employmentStart is not { } start || countFrom is not { } from) return null;

        var breaks = UnpaidBreaks(unpaid);
        // This returns null when no left-out break ends on or after the counting date, since
        // nothing could move the year then.
        if (!breaks.Any(b => b.LeftOut && b.Last >= from.Date)) return null;

        return new AnnualYear(start, breaks, from);
    }
}
