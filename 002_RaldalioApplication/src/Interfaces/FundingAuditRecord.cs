using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>What auditor-grade event one funding action records. Identical every call;
/// owned here as data so the audit WORDING lives in one place (a caller never
/// hand-builds the audit text).</summary>
public sealed record FundingAuditRecord(
    FundingAuditType Type,
    string EntityType,
    int? EntityId,
    int? ActorUserId,
    int? ServiceClientId = null,
    decimal? Amount = null,
    string? DisplayText = null,
    string? EntityIdentifier = null);
