using Raldalio.Core.Audit;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// Service for recording user audit events.
    /// Provides immutable audit trail for staff lifecycle changes.
    /// </summary>
    public interface IUserAuditService
    {
        /// <summary>
        /// Records a user audit event.
        /// </summary>
        /// <param name="userId">The user ID affected.</param>
        /// <param name="auditType">The type of audit event.</param>
        /// <param name="performedByUserId">User performing the action (null for system actions).</param>
        /// <param name="description">Optional description or notes about the change.</param>
        /// <param name="reason">Reason for the change (for lifecycle transitions). NOT NULL in DB.</param>
        /// <param name="relatedEntityId">Optional related entity ID.</param>
        /// <param name="relatedEntityType">Optional related entity type.</param>
        Task RecordAsync(
            int userId,
            UserAuditType auditType,
            int? performedByUserId,
            string? description = null,
            string? reason = null,
            int? relatedEntityId = null,
            string? relatedEntityType = null,
            string? oldValue = null,
            string? newValue = null,
            AuditActionSource source = default,
            Guid? operationId = null);

        /// <summary>
        /// Gets user audit history for a specific user.
        /// </summary>
        /// <param name="userId">The user ID.</param>
        /// <param name="limit">Maximum number of records to return (default 50).</param>
        Task<List<UserAuditDto>> GetUserHistoryAsync(int userId, int limit = 50);

        /// <summary>
        /// Gets all user audit records (for admin view).
        /// </summary>
        /// <param name="limit">Maximum number of records to return (default 100).</param>
        Task<List<UserAuditDto>> GetAllAuditsAsync(int limit = 100);

        /// <summary>
        /// Every record one operation wrote, in the order it wrote them.
        ///
        /// This is how a screen can bring back what it did: the operation id is the common thread
        /// across everything the operation wrote, including history it added to another person's
        /// record along the way.
        /// </summary>
        Task<List<UserAuditDto>> GetByOperationIdAsync(Guid operationId);

        /// <summary>
        /// Gets the People log — every visible-areas-shaped staff_audit row, any target,
        /// newest first. Caller supplies the visibility filter as a list of allowed
        /// ProfileAreas; service maps each to its UserAuditType mask.
        /// </summary>
        /// <param name="visibleAreas">Areas the caller can see (matches log_audit_can_view).</param>
        /// <param name="limit">Maximum number of rows.</param>
        /// <param name="userId">Optional target-staff filter — restrict rows to one person.</param>
        /// <param name="subjects">Optional multi-staff target filter (a team/selection); combines with userId.</param>
        /// <param name="doneByUserId">
        /// Optional <para><b>"changed by" filter</b> — the viewer's person and nobody alse, or null for
        /// nobody in particular.</para>
        /// <para><b>NOT done to the action's <c>UserId</c></b> (the audit field naming its own person), because that
        /// is almost every entry — the one who acted is not the one the action is done to —
        /// so it would always return nothing.</para>
        /// <para>Of the two columns that name a person, this is the one the viewer's own action fills: an
        /// entry whose <c>User_Type</c> is <c>staff</c> sets exactly one of the two, for the two
        /// different things a "staff member" is in the Users table. A viewer's
        /// own action names the viewer, so one who is both a client and a staff member
        /// still shows a reason they changed their own client record.</para>
        /// </param>
        Task<PeopleLogDto> GetPeopleLogAsync(
            IReadOnlyList<ProfileArea> visibleAreas,
            int limit = 500,
            int? userId = null,
            IReadOnlyCollection<int>? subjects = null,
            int? doneByUserId = null);
    }
}
