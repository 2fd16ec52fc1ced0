using Raldalio.Core.Enums;

namespace Raldalio.Application.Exceptions;

/// <summary>
/// Thrown when a PerUser-plane operation is invoked on a request without an
/// authenticated user in context. These operations cannot be performed without a UserId
/// to filter rows by and stamp UpdatedBy with.
///
/// This is a server contract violation, not a user-facing condition. Code paths that
/// reach this should be fixed — a missing sign-in check or a background task that
/// forgot to set user context — rather than handling the exception as an expected
/// outcome.
/// </summary>
public class MissingUserContextException : Exception
{
    /// <summary>
    /// Raised when a per-user operation runs without a signed-in user. It is meant to be fixed
    /// where it is raised, not caught as an expected outcome.
    /// </summary>
    private const string DefaultMessage = "No signed-in user for this request.";

    public MissingUserContextException() : base(DefaultMessage)
    {
    }

    public MissingUserContextException(string message) : base(message)
    {
    }
}
