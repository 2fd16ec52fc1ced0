namespace Raldalio.Application.Interfaces
{
    using Raldalio.Core.Enums;

    /// <summary>
    /// Service for recording team audit events.
    /// Provides immutable audit trail for team changes.
    /// </summary>
    public interface ITeamAuditService
    {
        /// <summary>
        /// Projects a committed team change entry into this tenant's history.
        /// Idempotent — every application node consuming one write's broadcast runs this, and only the
        /// first insert wins. Carries no actor identity in the description: who-questions are answered
        /// by joining the change entry's operation id, found by category.
        /// </summary>
        Task ProjectAsync(
            Guid auditEntryId,
            int teamId,
            string category,
            int? actorUserId,
            DateTime occurredAt,
            string? displayText = null);

        /// <summary>
        /// Gets team audit history for a specific team.
        /// </summary>
        /// <param name="teamId">The team ID.</param>
        /// <param name="limit">Maximum number of records to return (default 50).</param>
        Task<List<TeamAuditDto>> GetTeamHistoryAsync(int teamId, int limit = 50);

        /// <summary>
        /// Gets all team audit records with optional team visibility filter.
        /// </summary>
        /// <param name="limit">Maximum number of records to return (default 100).</param>
        /// <param name="teamIds">
        /// Optional. When non-null, only returns audits whose TeamID is in this set. Pass the
        /// caller's BREADTH=O visible team ids to enforce cross-team visibility on the platform-
        /// shared audit trail. Pass null for SysAdmin or unrestricted callers.
        /// </param>
        Task<List<TeamAuditDto>> GetAllAuditsAsync(int limit = 100, IReadOnlyCollection<int>? teamIds = null);

        /// <summary>
        /// Records a team audit event.
        /// </summary>
        /// <param name="teamId">The team ID affected.</param>
        /// <param name="auditType">The type of audit event.</param>
        /// <param name="actorUserId">User performing the action (null for system actions).</param>
        /// <param name="description">Optional description or reason for the change.</param>
        /// <param name="oldValue">Previous value before change.</param>
        /// <param name="newValue">New value after change.</param>
        Task RecordAsync(
            int teamId,
            TeamAuditType auditType,
            int? actorUserId,
            string? description,
            string? oldValue = null,
            string? newValue = null);
    }
}
