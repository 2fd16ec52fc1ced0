/*
 * Holds one day's payroll line as an immutable record; its init-only properties are set through
 * object initializers or copied with with-expressions, and it declares no behavior of its own.
 */
namespace Raldalio.Core.Payroll;

/// <summary>A day-split internal payroll line.</summary>
public sealed record PayLine
{
    public DateTime Date { get; init; }
    public string Irdno { get; init; }
    public string Factor { get; init; }
    public double Total { get; init; }
    public string Allowance { get; init; }
    public string Th { get; init; }
    public double BankHours { get; init; }
    public double RatePhw { get; init; }
    public string RateCode { get; init; }
    public string Name { get; init; }
    public string PayrollCode { get; init; }
    public PayLineKind Kind { get; init; }
    public int? StaffId { get; init; }
    public int? ShiftId { get; init; }
    public string VisitKey { get; init; }
    public int? PayCodeId { get; init; }
    public bool CodeFromServiceType { get; init; }
    /// <summary>
    /// Nullable like ExpenseId and the staff, shift and pay code ids, so a line with no such link
    /// can leave them unset.
    /// </summary>
    public PayExpenseSource? ExpenseSource { get; init; }
    public int? ExpenseId { get; init; }
}
