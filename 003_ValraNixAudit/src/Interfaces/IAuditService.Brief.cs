using ValraNix.Audit.Models;

namespace ValraNix.Audit.Interfaces;

/// <summary>
/// Contract only: no implementation is shown, so ordering, filtering and storage behaviour come
/// from the implementing class. Defaults differ: session history allows 1000 entries where other
/// queries allow 100, and GetCorrelatedActionsAsync takes no limit, so a large workflow returns
/// every match. In SearchAsync, a null argument is an omitted filter, not a match on null.
/// </summary>
public interface IAuditService
{
    /// <summary>
    /// Log a single audit entry
    /// </summary>
    Task LogAsync(AuditEntry entry);

    /// <summary>
    /// Log multiple audit entries in batch (for performance)
    /// </summary>
    Task LogBatchAsync(IEnumerable<AuditEntry> entries);

    /// <summary>
    /// Query audit history by entity
    /// </summary>
    Task<List<AuditEntry>> GetEntityHistoryAsync(string entityType, string entityId, int limit = 100);

    /// <summary>
    /// Query audit history by user
    /// </summary>
    Task<List<AuditEntry>> GetUserHistoryAsync(Guid userId, int limit = 100);

    /// <summary>
    /// Query audit history by session
    /// </summary>
    Task<List<AuditEntry>> GetSessionHistoryAsync(string sessionId, int limit = 1000);

    /// <summary>
    /// Query audit history by tenant
    /// </summary>
    Task<List<AuditEntry>> GetTenantHistoryAsync(Guid tenantId, int limit = 100);

    /// <summary>
    /// Query audit entries by correlation ID (all actions in same workflow)
    /// </summary>
    Task<List<AuditEntry>> GetCorrelatedActionsAsync(string correlationId);

    /// <summary>
    /// Search audit entries with flexible criteria
    /// </summary>
    Task<List<AuditEntry>> SearchAsync(
        string? action = null,
        string? entityType = null,
        Guid? userId = null,
        Guid? tenantId = null,
        string? sessionId = null,
        string? correlationId = null,
        DateTime? startDate = null,
        DateTime? endDate = null,
        int limit = 100);
}
