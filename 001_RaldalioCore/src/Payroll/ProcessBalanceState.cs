namespace Raldalio.Core.Payroll;

/// <summary>A stored balance as a processed adjustment changes it.</summary>
public sealed class ProcessBalanceState
{
    public double Accrual { get; set; }
    public double Earned { get; set; }
    public DateTime LastUpdated { get; set; }
}
