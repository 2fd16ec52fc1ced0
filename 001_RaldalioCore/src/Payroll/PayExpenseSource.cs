/*
 * Which source an expense came from, with Legacy as the zero default.
 */
namespace Raldalio.Core.Payroll;

public enum PayExpenseSource
{
    Legacy = 0,
    Next = 1,
}
