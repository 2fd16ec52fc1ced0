/*
 * Derives from Exception, not InvalidOperationException, so handlers catching only the latter will
 * not catch it.
 */
namespace Raldalio.Application.Exceptions;

public sealed class ReissueCannotMoveException(string message) : Exception(message)
{
    public const string ErrorCode = "REISSUE_CANNOT_MOVE";
}
