/*
 * An InvalidOperationException carrying a message and a constant code that callers can match on.
 */
namespace Raldalio.Application.Exceptions;

public sealed class PayrollLockRefusedException(string message) : InvalidOperationException(message)
{
    public const string ErrorCode = "PAYROLL_LOCK";
}
