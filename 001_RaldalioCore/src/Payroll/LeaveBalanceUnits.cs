/*
 * Units a leave balance is counted in, with Hours as the zero default.
 */
namespace Raldalio.Core.Payroll;

public enum LeaveBalanceUnits
{
    Hours = 0,
    Days = 1,
    Weeks = 2,
}
