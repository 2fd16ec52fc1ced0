namespace Raldalio.Application.Exceptions;

/// <summary>
/// The signed-in person has not been granted the right to close a service
/// on this organisation.
///
/// It stays an error rather than a quiet nothing. Somebody with no place on
/// paper is copied in every time, the closure finds nothing to close, and
/// the person is told the exit was recorded — while the file says they are
/// still with the organisation, and the page they close puts them on
/// carries on loading. A flag that has not been turned on is not somebody
/// having asked to do nothing.
/// </summary>
public sealed class ServiceExitForbiddenException(string message) : Exception(message)
{
    /// <summary>
    /// Its code is FORBIDDEN, and it derives from Exception, so it is not caught by handlers for
    /// InvalidOperationException.
    /// </summary>
    public const string ErrorCode = "FORBIDDEN";
}
