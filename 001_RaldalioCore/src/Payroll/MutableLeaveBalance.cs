namespace Raldalio.Core.Payroll;

/// <summary>A balance's running amounts while the lines for it are worked out; each line opens
/// on what the one before closed on.</summary>
public sealed class MutableLeaveBalance
{
    public double Accrual { get; set; }
    public double Earned { get; set; }
}
