using System.Globalization;

namespace Raldalio.Core.Payroll;

/// <summary>
/// Back-pay for shifts that were corrected after the pay period they belong to.
/// Each late run is paid as hours at its rate and added to the wage lines as an
/// arrears line.
/// </summary>
public static class PayArrears
{
    /// <summary>The arrears factors for the two supplier pay codes.</summary>
    public const string Sil  = "PayArrears-SIL";
    public const string Quavavan = "PayArrears-QUAVAVAN";

    /// <summary>
    /// Which arrears factor belongs to a pay code, by its name.
    ///
    /// <para>Null when the pay code is not one of the two supplier ones.</para>
    /// </summary>
    public static string? FactorOf(string? payCodeName) => payCodeName?.Trim() switch
    {
        var n when string.Equals(n, "Supported Living",              StringComparison.OrdinalIgnoreCase) => Sil,
        var n when string.Equals(n, "Choices in Community Living",   StringComparison.OrdinalIgnoreCase) => Quavavan,
        _ => null,
    };

    /// <summary>The wage for these hours at this rate, rounded to the cent.</summary>
    public static decimal Amount(double hours, decimal rate)
        => Math.Round((decimal)hours * rate, 2, MidpointRounding.AwayFromZero);

    public sealed record Late(
        string Key,
        int? ShiftId, int StaffId,
        DateTime Start, double Hours,
        string PayCodeName,
        string Factor,
        decimal Rate)
    {
        /// <summary>
        /// This rounds half away from zero. For example, 2.5 h at 21.35 is 53.375, which becomes
        /// 53.38.
        /// </summary>
        public decimal Amount => PayArrears.Amount(Hours, Rate);
    }

    /// <summary>A one-line description of a late run.</summary>
    public static string Words(Late l)
        => $"{l.Factor}, {Money(l.Amount)} ({l.Hours:0.##} h at {Money(l.Rate)})";

    /// <summary>
    /// The invariant culture keeps the separators fixed, and "$" is a literal symbol here, not a
    /// culture-dependent one.
    /// </summary>
    private static string Money(decimal amount)
        => amount.ToString("$#,##0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// Adds the arrears wages to a list of ordinary wage lines.
    ///
    /// Each goes straight under the same person's last non-reimbursement line, so
    /// the block stays together. A person with no line of their own gets theirs
    /// before the first reimbursement, or at the end when there is none, in order
    /// of person code.
    ///
    /// A run naming a person who is not in the staff list is left out.
    /// </summary>
    public static IReadOnlyList<PayLine> WithLines(
        IReadOnlyList<PayLine> lines, IReadOnlyList<Late> late, IReadOnlyList<PayStaff> staff, DateTime end)
    {
        // This hands back the caller's own list, not a copy, so the result may be the same
        // instance as the input.
        if (late.Count == 0) return lines;
        // This throws if two staff rows share an Id.
        var people = staff.ToDictionary(s => s.Id);
        var w = lines.ToList();
        // Runs for unknown staff are dropped here. After that, people[...] lookups always succeed.
        foreach (var g in late.Where(l => people.ContainsKey(l.StaffId)).GroupBy(l => l.StaffId)
                              .OrderBy(g => people[g.Key].Code, StringComparer.OrdinalIgnoreCase).ThenBy(g => g.Key))
        {
            var person = people[g.Key];
            // Both indices are searched again for each person because earlier inserts shift
            // positions in w.
            int last = w.FindLastIndex(l => l.StaffId == person.Id && l.Kind != PayLineKind.Reimbursement);
            int reimb = w.FindIndex(l => l.Kind == PayLineKind.Reimbursement);
            // A person without lines goes just before the first reimbursement. Because groups come
            // in code order, each such block lands after the ones inserted before it, which keeps
            // the code order.
            int at = last >= 0 ? last + 1 : reimb >= 0 ? reimb : w.Count;
            // The order within a person is by start, then by ordinal key, so equal starts still
            // give a stable result.
            w.InsertRange(at, g.OrderBy(l => l.Start).ThenBy(l => l.Key, StringComparer.Ordinal)
                .Select(l => new PayLine
                {
                    Date = end.Date,
                    Irdno = person.Code, Name = PaySauceReport.DisplayName(person),
                    PayrollCode = l.PayCodeName, Factor = l.Factor,
                    Total = (double)l.Amount,
                    Kind = PayLineKind.Arrears, StaffId = person.Id, ShiftId = l.ShiftId,
                    VisitKey = l.Key,
                }));
        }
        return w;
    }
}
