using System.Text.RegularExpressions;

namespace Raldalio.Core.Payroll;

/*payroll-comparison: a pure comparison of what two consecutive fortnights cost.
  No database access on this path — the figures arrive already grouped by person,
  so "what changed" is computable from the pay lines alone.*/

/*One person's run figures: hours, lines, km and reimbursements, plus the leave,
  holiday-worked and unpaid-leave splits and the count of cash-outs.*/
public sealed record PayFigures(
    double Hours, int Lines, double Km, decimal Reimbursements,
    double LeaveHours, double HolidayHours, int CashOuts, double UnpaidHours = 0)
{
    public static PayFigures None { get; } = new(0, 0, 0, 0, 0, 0, 0, 0);
}

/// <summary>
/// Started and Terminated are optional; MinValue is also treated as no date when reasons are found.
/// </summary>
public sealed record PayComparisonPerson(int Id, string Name, string Code, DateTime? Started, DateTime? Terminated);

/*One person's pair of runs plus the minimum a row needs to show. Stores values,
  not components, so the reason finder can be tested without materialising people
  or staff rows at all.*/
public sealed record PayComparisonRow(PayComparisonPerson Person, PayFigures This, PayFigures Last,
    IReadOnlyList<PayChangeReason> Reasons)
{
    public double HoursDifference => Math.Round(This.Hours - Last.Hours, 2);

    /// <summary>
    /// No percent when last run had no hours, so a starter going from 0 to 40 hours is never
    /// flagged by percentage.
    /// </summary>
    public double? HoursPercent => Last.Hours > 0 ? Math.Round((This.Hours - Last.Hours) / Last.Hours * 100, 1) : null;

    public int Flag => PayComparison.FlagOf(HoursPercent);
}

/*Compares two fortnights' pay runs person by person.

      isLeave / isHolidayWorked : the caller says which hour-carrying lines are
                   leave and which are holiday worked.
      isUnpaid   : hour-carrying lines it marks count as UnpaidHours instead of
                   Hours.*/
public static class PayComparison
{
    public const double FlagPercent = 20;

    /*A description is classified cash-out by whole words, however it is cased and
      however it hyphenates.*/
    private static readonly Regex CashOutWords = new(@"\bcash(?:ed|ing)?[\s-]*(?:out|up)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public static bool IsCashOut(string? description) =>
        description is { Length: > 0 } d && CashOutWords.IsMatch(d);

    /// <summary>
    /// A null percent falls to the default arm and gives 0. With FlagPercent 20, a move from 50 to
    /// 60 hours is 20.0 and flags 1; 50 to 59 is 18.0 and flags 0.
    /// </summary>
    public static int FlagOf(double? percent) => percent switch
    {
        >= FlagPercent => 1,
        <= -FlagPercent => -1,
        _ => 0
    };

    /*Worked and travel lines are the ones that carry hours.*/
    public static bool CarriesHours(PayLine line) =>
        line.Kind is PayLineKind.Shift or PayLineKind.Travel;

    /*The window of a fortnight's run: the day after the fortnight's end, to fifteen
      days on. A pure date range: its test needs no database.*/
    public static (DateTime From, DateTime Through) RunWindow(PayFortnight fortnight) =>
        (fortnight.End.Date.AddDays(1), fortnight.End.Date.AddDays(15));

    /*Which fortnight's run is in view: the earliest whose end lies after the lock
      fence, and -- with no lock at all -- simply the run that just ended.*/
    public static PayFortnight NextRun(IReadOnlyList<PayFortnight> fortnights,
        DateTime? payrollLock, DateTime today)
    {
        if (payrollLock is not { } fence)
            return PayPeriods.LastEnded(fortnights, today);

        // With a lock, the chosen run is the first fortnight ending strictly after the lock date;
        // a fortnight ending on the lock day itself counts as already locked.
        return fortnights.Where(f => f.End.Date > fence.Date).MinBy(f => f.Start)!;
    }

    /*One flat pass over the lines, folded by person with a dictionary and built once
      into the immutable records.*/
    public static Dictionary<int, PayFigures> Figures(IEnumerable<PayLine> lines,
        Func<PayLine, bool> isLeave, Func<PayLine, bool> isHolidayWorked,
        IReadOnlyDictionary<int, int>? cashOuts = null, Func<PayLine, bool>? isUnpaid = null)
    {
        var hours = new Dictionary<int, (double Hours, int Lines, double Km, decimal Reimbursements,
            double LeaveHours, double HolidayHours, double UnpaidHours)>();

        foreach (var line in lines)
        {
            // Lines without a staff id belong to nobody and are dropped from every figure.
            if (line.StaffId is not { } person)
                continue;

            // The tuple is a value type, so the updated copy must be written back below or the
            // line is lost.
            var h = hours.GetValueOrDefault(person);

            // Unpaid is tested before the plain hours branch, so an unpaid worked or travel line
            // adds to UnpaidHours and never to Hours, LeaveHours or HolidayHours; it still counts
            // toward Lines.
            if (CarriesHours(line) && (isUnpaid?.Invoke(line) ?? false))
            {
                h.UnpaidHours += line.Total;
                h.Lines++;
            }
            else if (CarriesHours(line))
            {
                h.Hours += line.Total;
                h.Lines++;
                // Leave and holiday-worked hours are subsets of Hours, not extra to it; a line can
                // count toward both if both predicates accept it.
                if (isLeave(line)) h.LeaveHours += line.Total;
                if (isHolidayWorked(line)) h.HolidayHours += line.Total;
            }
            else if (line.Kind == PayLineKind.Mileage)
                h.Km += line.Total;
            else if (line.Kind == PayLineKind.Reimbursement)
                h.Reimbursements += (decimal)Math.Round(line.Total, 2);

            hours[person] = h;
        }

        // Rounding happens once on the totals, not per line: 0.333 three times gives 1.0 here
        // rather than 0.99.
        var figures = hours.ToDictionary(
            p => p.Key,
            p => new PayFigures(Math.Round(p.Value.Hours, 2), p.Value.Lines,
                Math.Round(p.Value.Km, 1), p.Value.Reimbursements,
                Math.Round(p.Value.LeaveHours, 2), Math.Round(p.Value.HolidayHours, 2),
                cashOuts?.GetValueOrDefault(p.Key) ?? 0,
                Math.Round(p.Value.UnpaidHours, 2)));

        /*A person whose only entry for the fortnight was a cash-out is still a
          comparable row.*/
        foreach (var (person, count) in cashOuts ?? new Dictionary<int, int>())
        {
            // People already folded from lines took their count above; only cash-out-only people
            // are added here, and a zero count adds nobody.
            if (count > 0 && !figures.ContainsKey(person))
                figures[person] = PayFigures.None with { CashOuts = count };
        }

        return figures;
    }

    /*Whether a person shows as a row at all. Hours is not the whole of pay — any
      changed figure, or a cash-out in either run, makes the row.*/
    public static bool Differs(PayFigures @this, PayFigures last) =>
        @this.Hours != last.Hours || @this.Lines != last.Lines || @this.Km != last.Km
        || @this.Reimbursements != last.Reimbursements
        || @this.LeaveHours != last.LeaveHours || @this.HolidayHours != last.HolidayHours
        || @this.UnpaidHours != last.UnpaidHours
        || @this.CashOuts > 0 || last.CashOuts > 0;

    /*Evidence, not diagnosis: the reasons cite start and end dates inside either
      fortnight and the figures that changed.*/
    public static IReadOnlyList<PayChangeReason> ReasonsFor(PayComparisonPerson person,
        PayFigures @this, PayFigures last, PayFortnight thisFortnight, PayFortnight lastFortnight)
    {
        var reasons = new List<PayChangeReason>();

        if (Inside(person.Started, thisFortnight)) reasons.Add(PayChangeReason.Starter);
        else if (Inside(person.Started, lastFortnight)) reasons.Add(PayChangeReason.StartedLastFortnight);

        if (Inside(person.Terminated, thisFortnight)) reasons.Add(PayChangeReason.Leaver);
        else if (Inside(person.Terminated, lastFortnight)) reasons.Add(PayChangeReason.LeftLastFortnight);

        if (@this.HolidayHours != last.HolidayHours) reasons.Add(PayChangeReason.HolidaysWorked);
        // A cash-out in either run is cited even when the counts are equal, matching why Differs
        // keeps the row.
        if (@this.CashOuts > 0 || last.CashOuts > 0) reasons.Add(PayChangeReason.CashOut);
        if (@this.LeaveHours != last.LeaveHours) reasons.Add(PayChangeReason.Leave);
        if (@this.UnpaidHours != last.UnpaidHours) reasons.Add(PayChangeReason.UnpaidLeave);

        return reasons;
    }

    private static bool Inside(DateTime? date, PayFortnight fortnight) =>
        date is { } d && d != DateTime.MinValue
        && d.Date >= fortnight.Start.Date && d.Date <= fortnight.End.Date;

    /*Joins the two runs by person, keeps those whose figures differ, orders them by
      the size of the hours move.*/
    public static IReadOnlyList<PayComparisonRow> Compare(IEnumerable<PayComparisonPerson> people,
        IReadOnlyDictionary<int, PayFigures> thisFigures, IReadOnlyDictionary<int, PayFigures> lastFigures,
        PayFortnight thisFortnight, PayFortnight lastFortnight) =>
        people
            .Select(p => (Person: p,
                          This: thisFigures.GetValueOrDefault(p.Id) ?? PayFigures.None,
                          Last: lastFigures.GetValueOrDefault(p.Id) ?? PayFigures.None))
            .Where(x => Differs(x.This, x.Last))
            .Select(x => new PayComparisonRow(x.Person, x.This, x.Last,
                ReasonsFor(x.Person, x.This, x.Last, thisFortnight, lastFortnight)))
            .OrderByDescending(r => Math.Abs(r.HoursDifference))
            .ThenBy(r => r.Person.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.Person.Id)
            .ToList();

    /*The "T O T A L" row: sums every figure of the figures given.*/
    public static PayFigures Total(IEnumerable<PayFigures> figures) =>
        figures.Aggregate(PayFigures.None, (a, f) => new PayFigures(
            Math.Round(a.Hours + f.Hours, 2), a.Lines + f.Lines,
            Math.Round(a.Km + f.Km, 1), a.Reimbursements + f.Reimbursements,
            Math.Round(a.LeaveHours + f.LeaveHours, 2), Math.Round(a.HolidayHours + f.HolidayHours, 2),
            a.CashOuts + f.CashOuts, Math.Round(a.UnpaidHours + f.UnpaidHours, 2)));
}
