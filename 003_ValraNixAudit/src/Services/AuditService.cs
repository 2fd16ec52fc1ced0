using ValraNix.Audit.Interfaces;
using ValraNix.Audit.Models;
using Microsoft.EntityFrameworkCore;

namespace ValraNix.Audit.Services
{
    /// <summary>
    /// Service for logging and querying audit entries using Entity Framework Core.
    /// Inject this into any service or controller that needs audit capabilities.
    /// </summary>
    public class AuditService : IAuditService
    {
        /// <summary>
        /// Any DbContext works, but its model must include AuditEntry through
        /// ConfigureAuditEntities, or Set&lt;AuditEntry&gt; fails at runtime.
        /// </summary>
        private readonly DbContext _context;

        public AuditService(DbContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Logs a single audit entry asynchronously.
        /// </summary>
        public async Task LogAsync(AuditEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));

            // Entries built without the builder are checked here too, but TenantId is not checked,
            // so Guid.Empty is accepted silently.
            if (string.IsNullOrWhiteSpace(entry.Action))
                throw new ArgumentException("Action is required and cannot be empty.", nameof(entry));

            if (string.IsNullOrWhiteSpace(entry.EntityType))
                throw new ArgumentException("EntityType is required and cannot be empty.", nameof(entry));

            // Ensure timestamp and ID are set
            if (entry.Timestamp == default)
                entry.Timestamp = DateTime.UtcNow;

            // Fills the gaps left in entries built without the builder. Builder entries already
            // carry both values.
            if (entry.Id == Guid.Empty)
                entry.Id = Guid.NewGuid();

            _context.Set<AuditEntry>().Add(entry);
            // Saves every pending change tracked by the shared context, not just this entry.
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Logs multiple audit entries in a single batch operation.
        /// More efficient than calling LogAsync multiple times.
        /// </summary>
        public async Task LogBatchAsync(IEnumerable<AuditEntry> entries)
        {
            if (entries == null)
                throw new ArgumentNullException(nameof(entries));

            // Materialized once so a lazy sequence is enumerated only a single time.
            var entryList = entries.ToList();
            if (!entryList.Any())
                return;

            // Every entry missing a timestamp in the batch gets the same instant.
            var now = DateTime.UtcNow;
            foreach (var entry in entryList)
            {
                if (entry.Timestamp == default)
                    entry.Timestamp = now;

                if (entry.Id == Guid.Empty)
                    entry.Id = Guid.NewGuid();
            }

            _context.Set<AuditEntry>().AddRange(entryList);
            // One SaveChanges call writes the whole batch. If it fails, no entry from the batch is
            // saved, within EF Core's transaction.
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Retrieves audit history for a specific entity.
        /// Results are ordered by timestamp (most recent first).
        /// </summary>
        public async Task<List<AuditEntry>> GetEntityHistoryAsync(string entityType, string entityId, int limit = 100)
        {
            if (string.IsNullOrWhiteSpace(entityType))
                throw new ArgumentException("EntityType cannot be null or empty.", nameof(entityType));

            if (string.IsNullOrWhiteSpace(entityId))
                throw new ArgumentException("EntityId cannot be null or empty.", nameof(entityId));

            // limit goes straight to Take, so zero returns an empty list. The EntityId match is
            // exact, so the caller's string must match the stored ToString form.
            return await _context.Set<AuditEntry>()
                .AsNoTracking()
                .Where(e => e.EntityType == entityType && e.EntityId == entityId)
                .OrderByDescending(e => e.Timestamp)
                .Take(limit)
                .ToListAsync();
        }

        /// <summary>
        /// Retrieves audit history for a specific user.
        /// Shows all actions performed by the user.
        /// </summary>
        public async Task<List<AuditEntry>> GetUserHistoryAsync(Guid userId, int limit = 100)
        {
            // Matches UserId only. Actions done by this user while impersonating someone else are
            // stored under RealUserId and do not appear here.
            return await _context.Set<AuditEntry>()
                .AsNoTracking()
                .Where(e => e.UserId == userId)
                .OrderByDescending(e => e.Timestamp)
                .Take(limit)
                .ToListAsync();
        }

        /// <summary>
        /// Retrieves all actions performed during a specific session.
        /// Useful for understanding what happened during a user's login session.
        /// </summary>
        public async Task<List<AuditEntry>> GetSessionHistoryAsync(string sessionId, int limit = 1000)
        {
            if (string.IsNullOrWhiteSpace(sessionId))
                throw new ArgumentException("SessionId cannot be null or empty.", nameof(sessionId));

            // Sorted oldest first to replay the session in order, unlike the newest-first history
            // queries.
            return await _context.Set<AuditEntry>()
                .AsNoTracking()
                .Where(e => e.SessionId == sessionId)
                .OrderBy(e => e.Timestamp)
                .Take(limit)
                .ToListAsync();
        }

        /// <summary>
        /// Retrieves audit history for a specific tenant.
        /// Critical for multi-tenant compliance and analysis.
        /// </summary>
        public async Task<List<AuditEntry>> GetTenantHistoryAsync(Guid tenantId, int limit = 100)
        {
            return await _context.Set<AuditEntry>()
                .AsNoTracking()
                .Where(e => e.TenantId == tenantId)
                .OrderByDescending(e => e.Timestamp)
                .Take(limit)
                .ToListAsync();
        }

        /// <summary>
        /// Retrieves all audit entries that are part of a correlated operation.
        /// Useful for tracking multi-step operations or understanding cause and effect.
        /// </summary>
        public async Task<List<AuditEntry>> GetCorrelatedActionsAsync(string correlationId)
        {
            if (string.IsNullOrWhiteSpace(correlationId))
                throw new ArgumentException("CorrelationId cannot be null or empty.", nameof(correlationId));

            // No limit is applied, so every matching row is loaded.
            return await _context.Set<AuditEntry>()
                .AsNoTracking()
                .Where(e => e.CorrelationId == correlationId)
                .OrderBy(e => e.Timestamp)
                .ToListAsync();
        }

        /// <summary>
        /// Searches audit entries using flexible filtering options.
        /// Combines multiple filter criteria with AND logic.
        /// </summary>
        public async Task<List<AuditEntry>> SearchAsync(
            string? action = null,
            string? entityType = null,
            Guid? userId = null,
            Guid? tenantId = null,
            string? sessionId = null,
            string? correlationId = null,
            DateTime? startDate = null,
            DateTime? endDate = null,
            int limit = 100)
        {
            // Filters are added only for supplied values. With no arguments, this returns the
            // latest entries across all tenants.
            var query = _context.Set<AuditEntry>().AsNoTracking();

            // Blank or whitespace strings are treated as no filter rather than as a match on
            // empty.
            if (!string.IsNullOrWhiteSpace(action))
                query = query.Where(e => e.Action == action);

            if (!string.IsNullOrWhiteSpace(entityType))
                query = query.Where(e => e.EntityType == entityType);

            if (userId.HasValue)
                query = query.Where(e => e.UserId == userId.Value);

            if (tenantId.HasValue)
                query = query.Where(e => e.TenantId == tenantId.Value);

            if (!string.IsNullOrWhiteSpace(sessionId))
                query = query.Where(e => e.SessionId == sessionId);

            if (!string.IsNullOrWhiteSpace(correlationId))
                query = query.Where(e => e.CorrelationId == correlationId);

            if (startDate.HasValue)
                query = query.Where(e => e.Timestamp >= startDate.Value);

            // Inclusive. A date-only endDate at midnight leaves out later entries from that day.
            if (endDate.HasValue)
                query = query.Where(e => e.Timestamp <= endDate.Value);

            return await query
                .OrderByDescending(e => e.Timestamp)
                .Take(limit)
                .ToListAsync();
        }
    }
}
