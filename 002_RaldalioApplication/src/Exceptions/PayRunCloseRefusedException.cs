/*
 * A message-only refusal whose code is a const, so it can be read without an instance.
 */
namespace Raldalio.Application.Exceptions;

public sealed class PayRunCloseRefusedException(string message) : InvalidOperationException(message)
{
    public const string ErrorCode = "PAY_RUN_CLOSE";
}
