namespace Raldalio.Core.Payroll;

/// <summary>One leave balance as the calculation reads it: its kind, its amounts, the date it is
/// updated to, and its history.</summary>
public sealed class LeaveCalcBalance
{
    public int Id { get; init; }
    public LeaveBalanceType Type { get; init; }
    public double Accrual { get; init; }
    public double Earned { get; init; }
    public DateTime LastUpdated { get; init; }
    public IReadOnlyList<LeaveLedgerEntry> History { get; init; } = [];
}
