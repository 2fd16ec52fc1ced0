/*
 * What a pay source yielded: lines, not paid, or no line.
 */
namespace Raldalio.Core.Payroll;

public enum PaySourceVerdict
{
    Lines = 1,
    NotPaid = 2,
    NoLine = 3,
}
