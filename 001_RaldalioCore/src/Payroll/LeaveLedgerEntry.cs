namespace Raldalio.Core.Payroll;

/// <summary>
/// One row of a leave balance's history as the recalculation reads it: when it was written, the
/// days it counted (left empty, or before 1900, for a row that counted none), what it changed, and
/// whether somebody entered it by hand.
/// </summary>
public sealed record LeaveLedgerEntry
{
    public int Id { get; init; }
    public DateTime At { get; init; }
    public DateTime? CountedFrom { get; init; }
    public DateTime? CountedTo { get; init; }
    public double EntitledBefore { get; init; }
    public double AccruedBefore { get; init; }
    public double EntitledChange { get; init; }
    public double AccruedChange { get; init; }
    public string Description { get; init; } = string.Empty;
    public bool ByHand { get; init; }
}
