/*
 * A refusal carrying a fixed error code and the list of rules behind it.
 */
namespace Raldalio.Application.Exceptions;

public sealed class PayCodesRefusedException(string message, IReadOnlyList<string> rules) : InvalidOperationException(message)
{
    public const string ErrorCode = "PAY_CODES";

    public IReadOnlyList<string> Rules { get; } = rules;
}
