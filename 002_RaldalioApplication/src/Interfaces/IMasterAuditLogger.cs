namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service interface for master audit logging.
/// Records all provider-level actions that occur outside tenant databases.
/// </summary>
public interface IMasterAuditLogger
{
    /// <summary>
    /// Log a failed login attempt.
    /// </summary>
    /// <param name="email">Email address associated with the attempt</param>
    /// <param name="reason">Reason for failure (e.g., "invalid_password", "account_inactive")</param>
    /// <param name="ipAddress">The IP the attempt came from, read at the endpoint boundary. Null forwards as the service's NA.</param>
    Task LogLoginFailedAsync(string email, string reason, string? ipAddress = null);

    /// <summary>
    /// Log the creation of a user account.
    /// </summary>
    Task LogUserAccountCreatedAsync(Guid userAccountId, string email, string createdBy);

    /// <summary>
    /// Log the deactivation of a user account.
    /// </summary>
    Task LogUserAccountDeactivatedAsync(
        Guid userAccountId,
        string email,
        string deactivatedBy,
        string? reason);

    /// <summary>
    /// Log the reactivation of a user account.
    /// </summary>
    Task LogUserAccountReactivatedAsync(Guid userAccountId, string email, string reactivatedBy);

    /// <summary>
    /// Log tenant creation.
    /// </summary>
    Task LogTenantCreatedAsync(Guid tenantId, string tenantName, string createdBy);

    /// <summary>
    /// Log tenant status change (active/inactive/archived).
    /// </summary>
    Task LogTenantStatusChangedAsync(
        Guid tenantId,
        string tenantName,
        string oldStatus,
        string newStatus,
        string changedBy,
        string? reason = null);

    /// <summary>
    /// Log access grant (user access to tenant).
    /// </summary>
    Task LogAccessGrantedAsync(
        Guid userAccountId,
        string email,
        Guid tenantId,
        string tenantName,
        string grantedBy);

    /// <summary>
    /// Log access revocation (user removed from tenant).
    /// </summary>
    Task LogAccessRevokedAsync(
        Guid userAccountId,
        string email,
        Guid tenantId,
        string tenantName,
        string revokedBy,
        string? reason = null);
}
