/*
 * The kinds of source a pay line can come from, numbered from 1.
 */
namespace Raldalio.Core.Payroll;

public enum PaySourceKind
{
    Pc3Appointment = 1,
    Shift = 2,
    Leave = 3,
    Expense = 4,
}
