using ValraNix.Audit.Models;

namespace ValraNix.Audit.Interfaces
{
    /// <summary>
    /// Service interface for logging and querying audit entries.
    /// Inject this into your services or controllers to enable audit logging.
    /// </summary>
    public interface IAuditService
    {
        /// <summary>
        /// Logs a single audit entry asynchronously.
        /// This is the primary method for recording audit events.
        /// </summary>
        /// <param name="entry">The audit entry to log.</param>
        Task LogAsync(AuditEntry entry);

        /// <summary>
        /// Logs multiple audit entries in a single batch operation.
        /// More efficient than calling LogAsync multiple times.
        /// </summary>
        /// <param name="entries">The audit entries to log.</param>
        Task LogBatchAsync(IEnumerable<AuditEntry> entries);

        /// <summary>
        /// Retrieves audit history for a specific entity.
        /// Results are ordered by timestamp (most recent first).
        /// Useful for viewing the complete change history of a single record, such as an order or account.
        /// </summary>
        /// <param name="entityType">The type of entity (e.g., "Order", "Product").</param>
        /// <param name="entityId">The unique identifier of the entity, stored as a string to support composite keys.</param>
        /// <param name="limit">Maximum number of records to return (default 100).</param>
        /// <returns>List of audit entries for the specified entity, ordered by most recent first.</returns>
        Task<List<AuditEntry>> GetEntityHistoryAsync(string entityType, string entityId, int limit = 100);

        /// <summary>
        /// Retrieves audit history for a specific user.
        /// Shows all actions performed by the user across all entities.
        /// </summary>
        /// <param name="userId">The unique identifier of the user as a Guid.</param>
        /// <param name="limit">Maximum number of records to return (default 100).</param>
        /// <returns>List of audit entries for the specified user, ordered by most recent first.</returns>
        Task<List<AuditEntry>> GetUserHistoryAsync(Guid userId, int limit = 100);

        /// <summary>
        /// Retrieves all actions performed during a specific session.
        /// Useful for understanding what happened during a user's login session.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="limit">Maximum number of records to return (default 1000).</param>
        /// <returns>List of audit entries for the session, ordered chronologically.</returns>
        Task<List<AuditEntry>> GetSessionHistoryAsync(string sessionId, int limit = 1000);

        /// <summary>
        /// Retrieves audit history for a specific tenant.
        /// Critical for multi-tenant compliance and data isolation auditing.
        /// </summary>
        /// <param name="tenantId">The unique identifier of the tenant as a Guid.</param>
        /// <param name="limit">Maximum number of records to return (default 100).</param>
        /// <returns>List of audit entries for the specified tenant, ordered by most recent first.</returns>
        Task<List<AuditEntry>> GetTenantHistoryAsync(Guid tenantId, int limit = 100);

        /// <summary>
        /// Retrieves all audit entries that are part of a correlated operation.
        /// Useful for tracking multi-step operations or understanding cause and effect.
        /// </summary>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>List of correlated audit entries, ordered chronologically.</returns>
        Task<List<AuditEntry>> GetCorrelatedActionsAsync(string correlationId);

        /// <summary>
        /// Searches audit entries using flexible filtering options.
        /// Combines multiple filter criteria with AND logic for precise queries.
        /// </summary>
        /// <param name="action">Optional action type filter.</param>
        /// <param name="entityType">Optional entity type filter.</param>
        /// <param name="userId">Optional user filter.</param>
        /// <param name="tenantId">Optional tenant filter.</param>
        /// <param name="sessionId">Optional session filter.</param>
        /// <param name="correlationId">Optional correlation filter.</param>
        /// <param name="startDate">Optional start date for date range filtering.</param>
        /// <param name="endDate">Optional end date for date range filtering.</param>
        /// <param name="limit">Maximum number of records to return (default 100).</param>
        /// <returns>List of audit entries matching the specified criteria, ordered by most recent first.</returns>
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
}
