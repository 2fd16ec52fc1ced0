/*
 * Where a recalculation stands, with Ready as the zero default.
 */
namespace Raldalio.Core.Payroll;

public enum RecalcState
{
    Ready = 0,
    ToDecide = 1,
    CheckFirst = 2,
}
