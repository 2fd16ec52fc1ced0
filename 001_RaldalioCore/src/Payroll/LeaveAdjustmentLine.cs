namespace Raldalio.Core.Payroll;

/// <summary>
/// One line the leave calculation makes for a balance: who and which balance, the period it
/// brings the balance up to, the change to earned and accrued leave with the balances either
/// side of it, and what it is for.
/// </summary>
public sealed class LeaveAdjustmentLine
{
    public string FullName { get; init; } = string.Empty;
    public int UserId { get; init; }
    public int LeaveBalanceId { get; init; }
    public LeaveBalanceType Type { get; init; }
    public DateTime DateAdjusted { get; init; }
    public DateTime LastUpdated { get; init; }
    public DateTime UpdatedTo { get; init; }
    public double EarnedAdjustment { get; init; }
    public double EarnedOpeningBalance { get; init; }
    public double EarnedClosingBalance { get; init; }
    public double AccruedAdjustment { get; init; }
    public double AccruedOpeningBalance { get; init; }
    public double AccruedClosingBalance { get; init; }
    public string Description { get; init; } = string.Empty;
    public bool Entitlement { get; init; }
    public bool ManualAdjustment { get; init; }
    public bool NotEnoughLeave { get; init; }
    public bool UseAccrued { get; init; }
}
