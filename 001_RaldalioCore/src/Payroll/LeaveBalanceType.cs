/*
 * Leave balance types; the longer names alias AL4W and ALTHOL, so Holiday equals PublicHoliday.
 */
namespace Raldalio.Core.Payroll;

public enum LeaveBalanceType
{
    AL4W = 0,
    ALTHOL = 1,
    SICK = 2,
    ShiftWorkAnnual = AL4W,
    Holiday = ALTHOL,
    PublicHoliday = ALTHOL,
}
