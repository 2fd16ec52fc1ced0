using Raldalio.Core.Payroll;
using System;

namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// One row of the produced file, in Ordinal order within its run.
/// </summary>
public class PayRunLine
{
    /// <summary>
    /// The line's own key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The PayRun this line belongs to.
    /// </summary>
    public int RunId { get; set; }

    /// <summary>
    /// Position in the file; keeps the written order when lines are read back.
    /// </summary>
    public int Ordinal { get; set; }

    /// <summary>
    /// The shift day the worked time belongs to, not the day the file was run.
    /// </summary>
    public DateTime LineDate { get; set; }

    /// <summary>The worker's IRD number, as RawText — the same tax identifier the bought scheme pays by; the system never uses it.</summary>
    public string Irdno { get; set; }

    /// <summary>
    /// The ninth field, verbatim: in every fixture it reads
    /// today's date while the worked time is on the SHIFT DAY, so it is the
    /// day the file was run — and the third-party user's own "factor". Not
    /// in LineDate; the two are deliberately different dates.
    /// </summary>
    public string Factor { get; set; }

    /// <summary>
    /// Double, like the file's field, so it is not interchangeable with the run's decimal totals
    /// without rounding.
    /// </summary>
    public double Total { get; set; }

    /// <summary>
    /// Kept as text, as the file carries it.
    /// </summary>
    public string Allowance { get; set; }

    /// <summary>
    /// Kept as text, as the file carries it.
    /// </summary>
    public string Th { get; set; }

    /// <summary>
    /// Double, like the file's own field.
    /// </summary>
    public double BankHours { get; set; }

    /// <summary>The staff member's base pay — double, like the file's field.</summary>
    public double RatePhw { get; set; }

    /// <summary>
    /// Kept as text, as the file carries it.
    /// </summary>
    public string RateCode { get; set; }

    /// <summary>
    /// The name printed on the line; no link to a staff record is made from it.
    /// </summary>
    public string Name { get; set; }

    /// <summary>The staff member's payroll reference, VERBATIM — the core never validates it.</summary>
    public string PayrollCode { get; set; }

    /// <summary>One open claim per kind per base: the at-most-one index lets several SUSPENDED rows coexist in open states.</summary>
    public PayLineKind Kind { get; set; }

    /// <summary>
    /// Nullable: a line may be matched to no staff member.
    /// </summary>
    public int? StaffId { get; set; }

    /// <summary>
    /// Nullable: a line may be made from no shift.
    /// </summary>
    public int? ShiftId { get; set; }

    /// <summary>
    /// Kept as text, as given.
    /// </summary>
    public string VisitKey { get; set; }

    /// <summary>Null = no code — a fresh refusal awaiting its mark, an OPEN Reject Kept, or a claim a reject never reached.</summary>
    public int? PayCodeId { get; set; }

    /// <summary>True where the code came from the round-trip rule.</summary>
    public bool CodeFromServiceType { get; set; }

    /// <summary>
    /// Why the line pays once per base instead of once per the base's own
    /// rule (see <see cref="PayExpenseSource"/>). Null for every other kind
    /// and for every line an OLDER run holds — read null as RatePerKm,
    /// which layout version 1 was the only engine to compute.
    /// </summary>
    public PayExpenseSource? ExpenseSource { get; set; }

    /// <summary>The shift a KM/Travel/Mileage line was made from; Null for every other kind.</summary>
    public int? ExpenseId { get; set; }
}
