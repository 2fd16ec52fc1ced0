using Raldalio.Core;
using Raldalio.Core.Entities.Master;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// What <see cref="ISessionService.CreateSessionAsync"/> produced: the
/// session, and its cloud PIN and message.
/// </summary>
public sealed record OpenedSession(UserSession Session, string? CloudPin, string? CloudMessage);

/// <summary>
/// A session's lifecycle: opening, checking, touching and ending it, one at a time or for all of a
/// user's sessions. CreateSessionAsync returns the cloud PIN and message alongside the session
/// rather than setting them on it, so a caller reads them from OpenedSession; ValidateSessionAsync
/// gives only a yes or no, where CheckSessionAsync also says why a session is not active.
/// </summary>
public interface ISessionService
{
    /// <summary>
    /// Create a new session for a user.
    /// </summary>
    /// <returns>What the open produced — see <see cref="OpenedSession"/>.</returns>
    Task<OpenedSession> CreateSessionAsync(
        Guid userAccountId,
        Guid tenantId,
        string? ipAddress = null,
        string? userAgent = null,
        SessionType sessionType = SessionType.Web,
        bool isSuperAdmin = false);

    /// <summary>
    /// End a session (logout)
    /// </summary>
    Task EndSessionAsync(Guid sessionId);

    /// <summary>
    /// Get session by ID (used by middleware)
    /// </summary>
    Task<UserSession?> GetSessionAsync(Guid sessionId);

    /// <summary>
    /// Validate session is still active
    /// </summary>
    Task<bool> ValidateSessionAsync(Guid sessionId);

    /// <summary>
    /// The standing of a session — active, or why it is not.
    /// </summary>
    Task<SessionStanding> CheckSessionAsync(Guid sessionId);

    /// <summary>
    /// Update last activity timestamp
    /// </summary>
    Task UpdateActivityAsync(Guid sessionId, string? ipAddress = null);

    /// <summary>
    /// Get all active sessions for a user
    /// </summary>
    Task<List<UserSession>> GetActiveSessionsAsync(Guid userAccountId);

    /// <summary>
    /// Terminate all sessions for a user (force logout)
    /// </summary>
    Task<int> TerminateUserSessionsAsync(Guid userAccountId);

    /// <summary>
    /// Log out every one of the user's other sessions, leaving
    /// <paramref name="keepSessionId"/> alone when given.
    /// </summary>
    /// <returns>How many were ended.</returns>
    Task<int> TerminateOtherSessionsAsync(Guid userAccountId, Guid? keepSessionId);
}
