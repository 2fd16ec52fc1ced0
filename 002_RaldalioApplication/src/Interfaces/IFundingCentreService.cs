using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Funding;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The Funding Centre's read queries — the old app's "Start live app for funding" surface, rebuilt
/// on the accepted tables. Every read is scoped (OperationalScope.cs): the query carries the caller's
/// ClientIds / VerifiedClientId, so a caregiver or a member never sees another person's row nor another contractor's
/// claim — the old app's e0/ClientAndDetails.cs read-modify-broad-list, with the broad list taken out.
///
/// Reads only. Nothing here mutates — the adjustment / move / reversal surface is <see cref="IFundingLedgerService"/>.
/// </summary>
public interface IFundingCentreService
{
    /// <summary>
    /// The scoped funding-authorisation index — authorisations on open or recently closed service documents.
    /// The chips are counts within that scope, never the whole database.
    /// </summary>
    Task<List<FundingAuthorisationRowDto>> GetAuthorisationsAsync();

    /// <summary>
    /// One person's own authorisations — the dashboard's "Your Support" panel and a person's record, basic tier, read
    /// on their own authorisation. <paramref name="clientIds"/> is the scope: the records the caller
    /// is verified as, which a person never signs in as. Empty where no record is linked.
    /// </summary>
    Task<List<FundingAuthorisationRowDto>> GetAuthorisationsForClientsAsync(IReadOnlyCollection<int> clientIds);

    /// <summary>
    /// A contractor's submitted claims, most recent first, by lifecycle state. A contractor
    /// sees only its own (the caller's contractors). Chip counts recompute from this list as filters change —
    /// the accepted dashboard's FireChipCounts (Raldalio 2/templates/Index.html).
    /// </summary>
    Task<List<FundingClaimRowDto>> GetClaimsAsync(DateTime from, DateTime to, int? contractorId = null);

    /// <summary>
    /// One submitted claim. A contractor reads only its own (the caller's contractors).
    /// </summary>
    Task<List<FundingClaimRowDto>> GetClaimAsync(int claimId);

    /// <summary>
    /// The contractors in scope — Child ConstantModule Public_I_CONTRACT_CON(ctrC,ctrN,ctrG,ctrA): "T_CONTRACTOR in my organisation or is public"
    /// (the org gate moves into the projection accepted run).
    /// </summary>
    Task<List<FundingContractorDto>> GetContractorsAsync();

    /// <summary>Whether the contractor is in scope (the one boolean question). Child ConstantModule Public_I_CONTRACT_CON(ctrC,ctrN,ctrG,ctrA).</summary>
    Task<bool> ContractorInScopeAsync(int contractorId);

    /// <summary>
    /// Payment Information — Child ConstantModule Public_F_ALLOCATED_FUNDS(alfC,alfN,alfG,alfA).LoadAllAsync: approved claims grouped by contractor into payment batches,
    /// one expandable line per claim. Collapsed by contractor — the one grouping the count check reads.
    /// </summary>
    Task<List<FundingPaymentRowDto>> GetPaymentInformationAsync();

    /// <summary>
    /// The scoped review queue — Child ConstantModule Public_T_SERVICE_CLAIM2_FOR_DATE_RANGE(srvC,srvN,srvG,srvA)_AndApp: submitted claims awaiting a system decision, with the
    /// exception notes that route each to approve / hold / reject.
    /// </summary>
    Task<List<FundingReviewRowDto>> GetReviewQueueAsync();

    /// <summary>
    /// The scoped payment queue — the "Payment" button / the awaiting-payment page: APPROVED
    /// claims, oldest first, every check attached. A claim with any exception note says hold; the people carrying it
    /// forward is the one release-able from here. Ordered — the page lists the order it pays in.
    /// </summary>
    Task<List<FundingClaimRowDto>> GetPaymentQueueAsync();

    /// <summary>
    /// Runs the contractor-claim checks against a draft the contractor has not saved: the same five
    /// checks <see cref="GetReviewQueueAsync"/> reads off a saved claim — through the one shared Core function — with
    /// the coverage preview added, so the draft never reaches a case the committed claim can't.
    /// </summary>
    Task<List<QueueCheck>> CheckDraftClaimAsync(DraftClaimCheckRequest draft);
}
