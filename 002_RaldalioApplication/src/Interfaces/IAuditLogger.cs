using ValraNix.Audit.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// High-level audit logging interface for Raldalio application
/// Provides convenient methods for common Raldalio auditing scenarios
///
/// This abstraction exists so that:
/// - Application layer doesn't depend on HTTP context (portable across web/desktop/mobile)
/// - Audit logic can be centralized and reused
/// - Easy to swap implementations (database, file, etc.)
/// - Clean separation between domain and infrastructure concerns
/// </summary>
public interface IAuditLogger
{
    /// <summary>
    /// Log an audit event
    /// </summary>
    /// <param name="action">The action being performed (Create, Update, Delete, etc.)</param>
    /// <param name="entityType">Type of entity (e.g., "User", "Document", "Client")</param>
    /// <param name="entityId">The entity's ID</param>
    /// <param name="description">Human-readable description</param>
    /// <param name="oldValues">Values before change (for updates/deletes)</param>
    /// <param name="newValues">Values after change (for creates/updates)</param>
    /// <param name="correlationId">Correlation ID for request tracking</param>
    Task LogAsync(
        AuditAction action,
        string entityType,
        object entityId,
        string description,
        object? oldValues = null,
        object? newValues = null,
        string? correlationId = null);

    /// <summary>
    /// Log user login success
    /// </summary>
    Task LogLoginSuccessAsync(Guid userAccountId, string email);

    /// <summary>
    /// Log user login failure
    /// </summary>
    Task LogLoginFailedAsync(string email, string reason);

    /// <summary>
    /// Log user logout
    /// </summary>
    Task LogLogoutAsync();

    /// <summary>
    /// Log tenant selection
    /// </summary>
    Task LogTenantSelectedAsync(Guid tenantId, string tenantName);

    /// <summary>
    /// Log custom action
    /// </summary>
    Task LogCustomAsync(string action, string entityType, object entityId, string description, object? oldValues = null, object? newValues = null);
}
