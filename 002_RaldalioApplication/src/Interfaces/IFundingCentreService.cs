using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Funding;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The Funding Centre's read queries (PLAN-28.md Phase 8) — the old app's "Start live app for funding" surface, rebuilt
/// on the accepted tables. Every read is scoped (C4.5.1, OperationalScope.cs): the query carries the caller's
/// ClientIds / VerifiedClientId, so a caregiver or a member never sees another person's row nor another contractor's
/// claim — the old app's e0/ClientAndDetails.cs read-modify-broad-list, with the broad list taken out.
///
/// Reads only. Nothing here mutates (PLAN-28.md Phase 8.6) — the adjustment / move / reversal surface is PLAN-33.
/// </summary>
public interface IFundingCentreService
{
    /// <summary>
    /// The scoped funding-authorisation index — authorisations on open or recently closed service documents (PLAN-28.md
    /// Phase 8.1). The chips are counts within that scope, never the whole database (PLAN-27.md Phase 3.5).
    /// </summary>
    Task<List<FundingAuthorisationRowDto>> GetAuthorisationsAsync();

    /// <summary>
    /// One person's own authorisations — the dashboard's "Your Support" panel and a person's record, basic tier, read
    /// on their own authorisation (PLAN-35 Phase 3). <paramref name="clientIds"/> is the scope: the records the caller
    /// is verified as, which a person never signs in as. Empty where no record is linked.
    /// </summary>
    Task<List<FundingAuthorisationRowDto>> GetAuthorisationsForClientsAsync(IReadOnlyCollection<int> clientIds);

    /// <summary>
    /// A contractor's submitted claims, most recent first, by lifecycle state (PLAN-28.md Phase 8.2, 8.5). A contractor
    /// sees only its own (the caller's contractors, C4.5.1). Chip counts recompute from this list as filters change —
    /// the accepted dashboard's FireChipCounts (Raldalio 2/templates/Index.html §3.12).
    /// </summary>
    Task<List<FundingClaimRowDto>> GetClaimsAsync(DateTime from, DateTime to, int? contractorId = null);

    /// <summary>
    /// One submitted claim (PLAN-31.md Phase 1.2). A contractor reads only its own (the caller's contractors, C4.5.1).
    /// </summary>
    Task<List<FundingClaimRowDto>> GetClaimAsync(int claimId);

    /// <summary>
    /// The contractors in scope (PLAN-28.md Phase 8.4) — Child ConstantModule Public_I_CONTRACT_CON(ctrC,ctrN,ctrG,ctrA): "T_CONTRACTOR in my organisation or is public"
    /// (the org gate moves into the projection accepted run, PLAN-28.md Phase 9).
    /// </summary>
    Task<List<FundingContractorDto>> GetContractorsAsync();

    /// <summary>Whether the contractor is in scope (PLAN-28.md Phase 8.4 — the one boolean question). Child ConstantModule Public_I_CONTRACT_CON(ctrC,ctrN,ctrG,ctrA).</summary>
    Task<bool> ContractorInScopeAsync(int contractorId);

    /// <summary>
    /// Payment Information — Child ConstantModule Public_F_ALLOCATED_FUNDS(alfC,alfN,alfG,alfA).LoadAllAsync: approved claims grouped by contractor into payment batches
    /// (PLAN-31.md §1), one expandable line per claim. Collapsed by contractor — the one grouping the count check reads
    /// (PLAN-31.md §4).
    /// </summary>
    Task<List<FundingPaymentRowDto>> GetPaymentInformationAsync();

    /// <summary>
    /// The scoped review queue — Child ConstantModule Public_T_SERVICE_CLAIM2_FOR_DATE_RANGE(srvC,srvN,srvG,srvA)_AndApp: submitted claims awaiting a system decision, with the
    /// exception notes that route each to approve / hold / reject (PLAN-28.md Phase 8.3).
    /// </summary>
    Task<List<FundingReviewRowDto>> GetReviewQueueAsync();

    /// <summary>
    /// The scoped payment queue (PLAN-28.md Phase 8.5) — the "Payment" button / the awaiting-payment page: APPROVED
    /// claims, oldest first, every check attached. A claim with any exception note says hold; the people carrying it
    /// forward is the one release-able from here (PLAN-32.md §5). Ordered — the page lists the order it pays in.
    /// </summary>
    Task<List<FundingClaimRowDto>> GetPaymentQueueAsync();

    /// <summary>
    /// Runs the contractor-claim checks against a draft the contractor has not saved (PLAN-31.md §3): the same five
    /// checks <see cref="GetReviewQueueAsync"/> reads off a saved claim — through the one shared Core function — with
    /// the coverage preview added, so the draft never reaches a case the committed claim can't.
    /// </summary>
    Task<List<QueueCheck>> CheckDraftClaimAsync(DraftClaimCheckRequest draft);
}
