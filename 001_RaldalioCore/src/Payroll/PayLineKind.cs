/*
 * Kinds of pay line; Leave, BreakPaid and Expense follow Arrears, taking 6, 7 and 8.
 */
namespace Raldalio.Core.Payroll;

public enum PayLineKind
{
    Shift = 0,
    Cell = 1,
    Mileage = 2,
    Reimbursement = 3,
    Travel = 4,
    Arrears = 5,
    // the kinds PayLine.cs held
    Leave,
    BreakPaid,
    Expense,
}
