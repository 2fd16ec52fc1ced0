/*
 * Works out corrections to leave balances by setting what the ledger recorded against what the
 * statutory rules give, returning RecalcChange records with notes. Annual reworks each parsed
 * accrual row with unpaid leave past a week left out. It puts each gap into current accrual or
 * outstanding entitlement by whether a rollover came later, and nets out recalculations already
 * recorded under AnnualPrefix. AnnualRollovers catches up anniversaries no run moved, drawing on a
 * running accrual remainder, while Sick and Alternative do the same for sick days and old-system
 * alternative holidays. FindingOf turns holiday decisions into the HolidayFinding values that
 * Alternative filters and sorts on.
 */
using Raldalio.Core.Roster;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Payroll;

/// <summary>
/// What a balance should have been by the Holidays Act, shown against what it is,
/// so that the gap can be sent to the pay run as a correction.
/// s16(2)(b): a day is not employment if unpaid leave longer than a week had been
///       absent for it.
/// </summary>
public static class LeaveRecalculation
{
    /// <summary>
    /// Group 1 is the weeks counted and group 2 the optional unpaid weeks; Annual adds both, so
    /// "Accrual for 2 weeks (0.5 weeks of unpaid" gives 2.5 weeks before the new rule is applied.
    /// </summary>
    private static readonly Regex AccrualWords =
        new(@"^Accrual for ([\d.]+) weeks(?: \(([\d.]+) weeks of unpaid)?", RegexOptions.CultureInvariant);

    /// <summary>
    /// Annual also finds earlier recalculations by this prefix, so changing the text stops them
    /// being netted off and the same correction is raised again.
    /// </summary>
    public const string AnnualPrefix = "Recalculated under the Holidays Act s16";

    /// <summary>
    /// Alternative searches history for this prefix plus the period text to avoid raising the same
    /// over-credit twice.
    /// </summary>
    public const string OverPrefix = "Recalculated: alternative days credited for no public holiday worked";

    /// <summary>
    /// Treats null and any date in or before 1900 as missing, so default dates such as year 1 fail.
    /// </summary>
    private static bool Real(DateTime? d) => d is { Year: > 1900 };

    private static string Day(DateTime d) => d.ToString("d MMM yyyy", CultureInfo.InvariantCulture);

    private static string Figure(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Matches "rollover" and "rolled over" in any case, with or without a capital R.
    /// </summary>
    private static bool IsRollover(LeaveLedgerEntry e) =>
        e.Description.Contains("ollover", StringComparison.OrdinalIgnoreCase) ||
        e.Description.Contains("olled over", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The last day a pay run covers: a counted-to at midnight after the first day
    /// ends the period on the day before.
    /// </summary>
    public static DateTime LastDayOf(LeaveLedgerEntry row)
    {
        var t = row.CountedTo!.Value;
        // Both dates must be set. A run from 1 Mar to 15 Mar 00:00 ends on 14 Mar; a counted-to at
        // midnight on the first day itself stays on that day.
        return t.TimeOfDay == TimeSpan.Zero && t.Date > row.CountedFrom!.Value.Date
            ? t.Date.AddDays(-1)
            : t.Date;
    }

    /// <summary>
    /// The accrual. Each pay run's accrual is worked out again with only the unpaid
    /// leave past the first week of each break left out, and set against what the
    /// run recorded.
    /// </summary>
    public static RecalcChange? Annual(
        DateTime? employmentStart, LeaveCalcBalance balance,
        IReadOnlyList<LeaveSpan> unpaid, DateTime today)
    {
        var history = balance.History;
        // Without a point to count from there is nothing to recalculate.
        if (LeaveStatutoryRules.HistoryFrom(history) is not { } countFrom) return null;
        var breaks = LeaveStatutoryRules.UnpaidBreaks(unpaid);
        double outstanding = 0, current = 0, notAccrued = 0;
        foreach (var row in history)
        {
            // Hand entries and rows without real dates are not pay-run accruals and are skipped.
            if (row.ByHand || !Real(row.CountedFrom) || !Real(row.CountedTo)) continue;
            var words = AccrualWords.Match(row.Description);
            if (!words.Success) continue;
            var weeks = double.Parse(words.Groups[1].Value, CultureInfo.InvariantCulture) +
                (words.Groups[2].Success ? double.Parse(words.Groups[2].Value, CultureInfo.InvariantCulture) : 0);
            // Capped at the period's weeks, so a long break cannot take off more than the row
            // covered.
            var here = Math.Min(weeks, LeaveStatutoryRules.NotAccruedWeeks(breaks,
                countFrom, row.CountedFrom.Value, LastDayOf(row)));
            // The factor equals 1/13. With weeks 2.5, here 0.5 and a recorded 0.2, the change is
            // round(2/13, 3) - 0.2 = 0.154 - 0.2 = -0.046.
            var change = Math.Round(0.07692307692307693 * (weeks - here), 3) - row.AccruedChange;
            // Rows within half a thousandth are treated as right, and their not-accrued weeks are
            // not added to the total either.
            if (Math.Abs(change) < .0005) continue;

            notAccrued += here;
            // A rollover recorded after this row means its accrual has already reached
            // entitlement, so the gap belongs to outstanding.
            if (history.Any(e => e.At > row.At && IsRollover(e))) outstanding += change;
            else current += change;
        }
        // Recalculations already recorded are taken off.
        foreach (var row in history.Where(
            e => e.Description.StartsWith(AnnualPrefix, StringComparison.Ordinal)))
        {
            // Earlier corrections cancel in the same columns they were written to, so running this
            // again yields zero and returns null.
            current -= row.AccruedChange;
            outstanding -= row.EntitledChange;
        }
        outstanding = Math.Round(outstanding, 3);
        current = Math.Round(current, 3);
        if (Math.Abs(outstanding) < .0005 && Math.Abs(current) < .0005) return null;

        // Only breaks begun by today are reported.
        var past = breaks.Where(b => b.First <= today.Date).ToList();
        var watch = new List<string>();
        // Notes are written only for breaks long enough to be left out that end on or after the
        // counting start.
        foreach (var b in past.Where(b => b.LeftOut && b.Last >= countFrom.Date))
        {
            watch.Add($"Unpaid leave {Day(b.First)} to {Day(b.Last)}, {b.Days} days: longer than a week, so the " +
                $"{(b.NotCountedDays == 1 ? "1 day after its first week is" : $"{b.NotCountedDays} days after its first week are")}" +
                $" not counted as employment (s16(2)(b)).");
        }
        // Anniversaries less than 365 days after the start, or not yet due, get no note.
        if (employmentStart is { } start)
            foreach (var (due, moved) in LeaveStatutoryRules.MovedAnniversaries(
                past, start, countFrom, countFrom, today.AddYears(1)))
                if (due <= today.Date)
                    if (moved != due && (due - start.Date).TotalDays >= 365)
                        watch.Add($"Annual leave due {Day(due)} is due {Day(moved)} instead.");
        // When no weeks were left out, the whole change comes from giving back accrual removed
        // earlier.
        if (notAccrued < .0005)
            watch.Add("Accrual taken off under the earlier rule (a week of unpaid leave free each year) is given back: each break is tested on its own.");

        return new RecalcChange(
            LeaveBalanceType.AL4W,
            current,
            outstanding,
            notAccrued >= .0005
                ? AnnualPrefix + ": " + Figure(notAccrued) + " weeks of unpaid leave longer than a week not accrued on"
                : AnnualPrefix + ": accrual given back, no break of unpaid leave longer than a week",
            watch);
    }

    /// <summary>
    /// Anniversaries whose accrual no pay run moved from accrued to entitled, up to
    /// four weeks at each, with the anniversary moved for unpaid leave.
    /// </summary>
    public static List<RecalcChange> AnnualRollovers(
        DateTime? employmentStart, LeaveCalcBalance balance,
        IReadOnlyList<LeaveSpan> unpaid, DateTime today)
    {
        var changes = new List<RecalcChange>();
        var history = balance.History;
        // Needs both a start date and a point to count from; otherwise the list is empty.
        if (employmentStart is not { } start || LeaveStatutoryRules.HistoryFrom(history) is not { } s16) return changes;
        var start0 = start.Date;
        var stamp = balance.LastUpdated.Date;
        var breaks = LeaveStatutoryRules.UnpaidBreaks(unpaid).Where(b => b.First <= today.Date).ToList();
        // Every move draws on this remainder, so the total moved never exceeds the accrual
        // balance.
        var remaining = Math.Round(balance.Accrual, 3);
        for (var year = start0.Year + 1; year <= today.Year; year++)
        {
            var anniversary = LeaveAdjustmentRules.GetAdjustedAnniversaryDate(start0, year);
            // An adjusted anniversary less than a year after the start is not a real anniversary.
            if ((anniversary - start0).TotalDays < 365) continue;
            if (anniversary < s16.Date) continue;
            var due = LeaveStatutoryRules.MovedTo(breaks, s16, anniversary);
            // An anniversary still in the future, or past the balance date, is not due yet.
            if (due > today.Date || due > stamp) continue;
            // Skipped if the history already names this anniversary or a rollover followed it.
            if (LeaveStatutoryRules.Names(history, anniversary) ||
                LeaveStatutoryRules.RolledOverAfter(history, anniversary)) continue;
            // The first accrual row whose period covers the due date shows how much was accrued
            // then.
            var at = history.FirstOrDefault(r =>
                !r.ByHand && Real(r.CountedFrom) && Real(r.CountedTo) && AccrualWords.IsMatch(r.Description) &&
                r.CountedFrom!.Value.Date <= due && LastDayOf(r) >= due);
            if (at is null) continue;
            // With 3.2 accrued before, 0.3 accrued in the row and 2 remaining, the move is 2;
            // remaining drops to 0, so later anniversaries skip at the next check.
            var move = Math.Round(Math.Min(4, Math.Min(at.AccruedBefore + at.AccruedChange, remaining)), 3);
            if (move < .0005) continue;
            remaining -= move;
            var notes = new List<string> { "Annual leave due " + Day(due) + " was not moved from accrued to entitled by any pay run." };
            if (start.TimeOfDay != TimeSpan.Zero && year == start0.Year + 1)
                notes.Add("The start date carries a time of day (" + start.ToString("h:mm tt", CultureInfo.InvariantCulture).ToLowerInvariant() +
                    "), so the run counted the first anniversary as short of a year.");
            notes.Add(Figure(move) + " weeks were accrued then (up to 4 weeks move).");
            // The accrued column falls by the amount that the entitled column gains.
            changes.Add(new RecalcChange(LeaveBalanceType.AL4W, -move, move,
                due == anniversary
                    ? string.Create(CultureInfo.InvariantCulture, $"Annual Leave Rollover caught up ({anniversary:yyyy-MM-dd})")
                    : string.Create(CultureInfo.InvariantCulture, $"Annual Leave Rollover caught up ({anniversary:yyyy-MM-dd}, moved to {due:yyyy-MM-dd} for unpaid leave)"),
                notes));
        }
        return changes;
    }

    /// <summary>
    /// Sick leave due at anniversaries and not given, as of the day after the
    /// balance date.
    /// </summary>
    public static RecalcChange? Sick(DateTime? employmentStart, LeaveCalcBalance balance)
    {
        if (employmentStart is not { } start || balance.History.Count == 0) return null;
        // Owed leave is judged as at the day after the balance date.
        var asOf = balance.LastUpdated.Date.AddDays(1);
        if (LeaveStatutoryRules.SickOwed(start, balance.History, asOf) is not { } owed) return null;
        var notes = owed.Item2.Select(d => "Sick leave due " + Day(d) + " was not given.").ToList();
        notes.Add("Each anniversary gives 10 days, never taking the balance past 20 (s65, s66).");
        return new RecalcChange(LeaveBalanceType.SICK, 0, owed.Item1,
            LeaveStatutoryRules.SickCatchUpDescription(owed.Item2), notes);
    }

    /// <summary>
    /// Old-system alternative holidays, from the worked holidays the pay run can
    /// see, against the ones it did credit.
    /// </summary>
    public static List<RecalcChange> Alternative(
        LeaveCalcBalance? balance, DateTime countFrom,
        IReadOnlyList<HolidayWorked> worked)
    {
        // A null balance gives an empty history, so every worked holiday in range is a candidate.
        var history = balance?.History ?? [];
        // Holidays already credited by name are left out of the pool.
        var named = history.Select(e => AlternativeDays.CreditedOn(e.Description))
            .OfType<DateTime>().ToHashSet();
        // One entry per holiday date is kept, the one with the lowest Finding, and the pool is
        // sorted by date.
        var pool = worked
            .Where(h => h.Holiday >= countFrom.Date && h.Holiday < AlternativeDays.From &&
                        !named.Contains(h.Holiday))
            .GroupBy(h => h.Holiday).Select(g => g.OrderBy(h => h.Finding).First())
            .OrderBy(h => h.Holiday).ToList();
        // Pay-run credits with no holiday date in their text must be matched to holidays by their
        // period.
        var runCredits = history.Where(
            e => !e.ByHand && e.EntitledChange > 0 && Real(e.CountedFrom) && Real(e.CountedTo) &&
                e.Description.StartsWith("Alternat", StringComparison.Ordinal) &&
                AlternativeDays.CreditedOn(e.Description) is null).ToList();
        var manual = history.Where(
            e => e.ByHand && e.EntitledChange > 0 && AlternativeDays.CreditedOn(e.Description) is null).ToList();
        var changes = new List<RecalcChange>();

        foreach (var row in runCredits)
        {
            // Holidays inside this run's period that may be owed are taken lowest Finding first,
            // then by date.
            var day = pool.Where(h => h.Holiday >= row.CountedFrom!.Value.Date && h.Holiday <= LastDayOf(row) &&
                    h.Finding != HolidayFinding.NotOwed)
                .OrderBy(h => h.Finding).ThenBy(h => h.Holiday).ToList();
            var given = (int)Math.Round(row.EntitledChange);
            // Matched holidays leave the pool, so no later credit or new-credit step can claim
            // them again.
            foreach (var h in day.Take(given)) pool.Remove(h);
            // Credits beyond the holidays found: 2 given with 1 found leaves 1 to take off.
            var mistake = given - Math.Min(given, day.Count);
            if (mistake > 0 && !history.Any(e =>
                e.Description.StartsWith(OverPrefix, StringComparison.Ordinal) &&
                e.Description.Contains(Period(row), StringComparison.Ordinal)))
                changes.Add(new RecalcChange(LeaveBalanceType.ALTHOL, 0, -mistake,
                    OverPrefix + " (" + Period(row) + ")",
                    [
                        $"The old system credited {given} {(given == 1 ? "day" : "days")} for the pay period {Period(row)}, and {(day.Count == 0 ? "no" : day.Count.ToString(CultureInfo.InvariantCulture))} public holiday worked is found in it.",
                        "Check before taking it off: a holiday shift may have been moved or removed since.",
                    ], RecalcState.CheckFirst));
        }

        // Holidays the runs did not cover each become a one-day credit.
        foreach (var h in pool.Where(h => h.Finding != HolidayFinding.NotOwed))
        {
            var notes = new List<string> { h.Evidence };
            var state = h.Finding is HolidayFinding.Owed or HolidayFinding.PatternYes
                ? RecalcState.Ready : RecalcState.ToDecide;
            if (h.Finding is HolidayFinding.PatternYes or HolidayFinding.PatternNo)
                notes.Add("Not marked Worked or not their day: an alternative day is owed only if the holiday was " +
                    "otherwise their working day (s12, s56). Tick it to add the day.");
            // A hand-added credit on or after the holiday may already cover it; one such row can
            // flag several holidays.
            if (manual.FirstOrDefault(e => e.At.Date >= h.Holiday) is { } added)
            {
                state = RecalcState.CheckFirst;
                notes.Add($"Alternative leave was added by hand on {Day(added.At)} (\"{added.Description}\"): " +
                    "check it was not for this holiday.");
            }
            changes.Add(new RecalcChange(LeaveBalanceType.ALTHOL, 0, 1,
                AlternativeDays.Description(new EarnedHoliday(h.Holiday, h.Name)), notes, state, h.Holiday));
        }
        return changes;
    }

    /// <summary>
    /// Uses the raw counted-to date, not LastDayOf, so the text matches earlier OverPrefix rows
    /// exactly.
    /// </summary>
    private static string Period(LeaveLedgerEntry row) =>
        row.CountedFrom!.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " to " +
            row.CountedTo!.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// One decision per holiday: any employee who marked it Worked owes the day;
    /// where every decision is Taken nothing is owed; otherwise the work
    /// pattern decides.
    /// </summary>
    public static HolidayFinding FindingOf(IEnumerable<Raldalio.Core.Roster.HolidayDecision?> decisions, int patternCount)
    {
        var all = decisions.ToList();
        // A single Worked outweighs every other decision.
        if (all.Any(d => d == Raldalio.Core.Roster.HolidayDecision.Worked)) return HolidayFinding.Owed;
        // A null decision is not Taken, so a mix of Taken and null falls through to the pattern;
        // an empty list does too.
        if (all.Count > 0 && all.All(d => d is Raldalio.Core.Roster.HolidayDecision.Taken))
            return HolidayFinding.NotOwed;
        // A pattern count of 7 or more gives PatternYes, since 7 * 2 = 14 > 13; 6 gives 12 and
        // PatternNo.
        return patternCount * 2 > 13 ? HolidayFinding.PatternYes : HolidayFinding.PatternNo;
    }
}
