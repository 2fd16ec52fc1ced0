namespace Raldalio.Core.Payroll;

/// <summary>
/// What one pay run settles, keyed for the expense reconciliation. An expense in the file
/// Settles only its own key; one that did not make the file keeps its approved state and
/// travels to the next one.
///
/// The two stores key their expense ids differently; that is why the key is one string
/// built from both source and id. Queried in one join across a store boundary it would
/// match the first legacy claim and the first Next one with the same number against every
/// worked shift, and close expenses that were never in the file. PaySauce never reads it.
/// </summary>
public static class PayRunLedger
{
    /// <summary>
    /// Gives one Source per shift and one per expense claim, shifts first, each with its verdict
    /// for this pay run. A line that matches nothing is left out.
    /// </summary>
    public static IReadOnlyList<Source> Sources(
        IReadOnlyList<PayShift> shifts,
        IReadOnlySet<string> leaveKeys,
        IReadOnlyList<PayExpense> expenses,
        IReadOnlyList<PayLine> lines)
    {
        var paidVisits = lines
            .Where(l => l.VisitKey is not null)
            .Select(l => l.VisitKey!)
            .ToHashSet(StringComparer.Ordinal);

        var paidShifts = lines
            .Where(l => l.ShiftId is not null)
            .Select(l => l.ShiftId!.Value)
            .ToHashSet();

        // An expense line must carry ExpenseSource whenever it carries ExpenseId; the
        // null-forgiving read throws otherwise.
        var paidExpenses = lines
            .Where(l => l.ExpenseId is not null)
            .Select(l => ExpenseKey(l.ExpenseSource!.Value, l.ExpenseId!.Value))
            .ToHashSet(StringComparer.Ordinal);

        var result = new List<Source>(shifts.Count + expenses.Count);
        foreach (var s in shifts)
        {
            if (s.Native is { } visit)
            {
                // A visit this file pays for settles by its own key, whatever shift carried it.
                var verdict = paidVisits.Contains(visit.Key) ? PaySourceVerdict.Lines
                    : visit.Paid ? PaySourceVerdict.NoLine
                    : PaySourceVerdict.NotPaid;
                // Leave is only a change of kind; the verdict is worked out the same way. A shift
                // id of zero or below is stored as null.
                result.Add(new Source(leaveKeys.Contains(visit.Key) ? PaySourceKind.Leave : PaySourceKind.Shift,
                    visit.Key, s.Id > 0 ? s.Id : null, s.StaffId, s.Start, verdict));
            }
            else
            {
                // A shift with no Native visit is keyed by its own id and is Paid unless this file
                // has a line for that shift; it never comes out Remains.
                result.Add(new Source(PaySourceKind.Pc3Appointment, s.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    s.Id, s.StaffId, s.Start,
                    paidShifts.Contains(s.Id) ? PaySourceVerdict.Lines : PaySourceVerdict.NoLine));
            }
        }

        foreach (var e in expenses)
        {
            var key = ExpenseKey(e.Source, e.Id);
            // A claim with no claimant is recorded against staff 0.
            result.Add(new Source(PaySourceKind.Expense, key, null, e.ClaimantId ?? 0, null,
                paidExpenses.Contains(key) ? PaySourceVerdict.Lines : PaySourceVerdict.NotPaid));
        }

        return result;
    }

    /// <summary>
    /// Example: visit claim 42 gives "legacy:42" and mileage claim row 42 gives "next:42", so equal
    /// numbers from the two stores never match. Any source other than OtherMileage counts as legacy.
    /// </summary>
    public static string ExpenseKey(PayExpenseSource source, int id) =>
        (source == PayExpenseSource.OtherMileage ? "next:" : "legacy:") + id.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public static string Hash(byte[] bytes) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes)).ToLowerInvariant();

    /// <summary>
    /// StaffPaid counts only staff with a shift line, so someone paid only expenses is not counted.
    /// Hours adds travel to worked hours, and reimbursements are added up as decimal.
    /// </summary>
    public static Totals TotalsOf(IReadOnlyList<PayLine> lines) => new(
        lines.Count,
        lines.Where(l => l.ShiftId is not null).Select(l => l.StaffId).Distinct().Count(),
        lines.Where(l => l.Kind is PayLineKind.Shift or PayLineKind.Travel).Sum(l => l.Total),
        lines.Where(l => l.Kind == PayLineKind.Mileage).Sum(l => l.Total),
        lines.Where(l => l.Kind == PayLineKind.Reimbursement).Sum(l => (decimal)l.Total));

    public sealed record Source(PaySourceKind Kind, string Key, int? ShiftId, int StaffId, DateTime? Start, PaySourceVerdict Verdict);

    public sealed record Totals(int Lines, int StaffPaid, double Hours, double Km, decimal Reimbursements);
}
