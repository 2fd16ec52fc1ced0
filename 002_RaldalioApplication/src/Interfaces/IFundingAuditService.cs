namespace Raldalio.Application.Interfaces;

/// <summary>
/// Reads and writes the financial audit trail added in v2.7.14.
///
/// One immutable record per financially meaningful event, kept in their own
/// tables, projected into the projection every source already writes. The
/// projection stays the single rendering path; given the audit row and the
/// thing it describes, the projected text is recomputable exactly.
///
/// The genuinely mechanical check on what the source tables hold: an event
/// that changes funds must have a record, and a record must rebuild itself
/// from where the facts live. One audit table in the app database;
/// CurrentUserService, CorrelationService, PasswordService unchanged.
///
/// What it never does:
///   - true up an accepted table because its own authoring path did not write
///     through — that is the not-undecided claim resolution
///   - stand in for a decision — the adjustment is the decision's only output
///     and its only mutation of state
///
/// ResolveServiceClientIdAsync and ProjectAsync are infrastructure the producer phases
/// call into; they carry no business rule.
/// </summary>
public interface IFundingAuditService
{
    /// <summary>Projects one already-recorded event into AuditLog. Recorders call this once, right after they have appended their own row.</summary>
    Task ProjectAsync(
        Guid auditEntryId,
        string category,
        string entityType,
        int? entityId,
        int? serviceClientId,
        decimal? amount,
        int? actorUserId,
        DateTime occurredAt,
        string? displayText = null);

    /// <summary>
    /// Newest entries of the funding audit log. limit caps the rows returned and defaults to 300.
    /// </summary>
    Task<List<FundingAuditDto>> GetFundingLogAsync(int limit = 300);

    /// <summary>
    /// Infrastructure the producer phases call into, carrying no business rule. Null where the
    /// event belongs to no client, for example a contractor resolution adjustment.
    /// </summary>
    Task<int?> ResolveServiceClientIdAsync(string entityType, int? entityId);
}
