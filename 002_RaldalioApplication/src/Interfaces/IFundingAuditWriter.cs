using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The service that writes audit records. It is public so every later phase
/// can take a dependency on it, and every call site asks "did every change
/// that touches funds have a record written" as one compile-time question.
///
/// It writes nothing but audit records. It does not update balances, does
/// not move an adjustment, does not open or close anything — a calling phase
/// performs that change through its own service, and then calls this. The
/// two things deliberately stay apart, so the mutation is exactly what was
/// decided and the record of it is exactly what the audit document describes.
///
/// Financial-month gating is enforced by AuditLogger's IFinancialMonthGate
/// dependency at open and close, not re-checked here: every change that can
/// touch funds is gated once, because there is one path and no second way in.
///
/// Tenant isolation: tenants are separate databases, so
/// there is no TenantId to supply. The single record service is still the
/// single, auditable path that writes it.
///
/// Tests mock this interface rather than the underlying record appenders.
/// </summary>
public interface IFundingAuditWriter
{
    /// <summary>
    /// Records one already-fully-populated occurrence and returns the
    /// AuditEntryId under which it was committed.
    ///
    /// Every adjustment event runs under one such record with Category =
    /// Adjustment, so no balance change is writable except through this path.
    /// The claim-number sequence does
    /// not call this — it has no reason and no acting user, so it writes one
    /// table directly.
    /// </summary>
    /// <exception cref="InvalidOperationException">When the ledger's running balance at service <paramref name="record"/>'s <c>ServiceClientId</c> does not equal the sum of its <see cref="AdjustmentLogEntry"/> rows — that client's ledger has diverged and needs reconciling before another write is accepted. Scoped to the one client the entry is about, so one client's balance never decides whether another client's write goes through.</exception>
    /// <remarks>
    /// Financial-month gating is not a second call site here: AuditLogger's
    /// own open and close paths consult IFinancialMonthGate before they
    /// write, and this is the only place those two run. That is enforced by
    /// there being no other way to build an AuditEntry someone would send to
    /// AuditRepository.AddAsync.
    /// </remarks>
    Task<Guid> RecordAsync(FundingAuditRecord record);

    /// <summary>
    /// Resolves the service client an event is about, for projection into
    /// AuditLog.ServiceClientId. Exposed so a caller that is about to record
    /// an event can do so without re-deciding which chain it belongs to.
    ///
    /// Not a second recording seam — it writes nothing and takes no reason.
    /// Recording stays this interface's single responsibility.
    /// ContractorResolutionAdjustment has no client: it is a balance
    /// correction against the ledgers, which record no client anywhere.
    /// </summary>
    Task<int?> ResolveClientAsync(string entityType, int? entityId);
}
