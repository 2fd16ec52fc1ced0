/*
 * Same shape as the other pay-run refusal: a message plus a constant code.
 */
namespace Raldalio.Application.Exceptions;

public sealed class PayRunOrderRefusedException(string message) : InvalidOperationException(message)
{
    public const string ErrorCode = "PAY_RUN_ORDER";
}
