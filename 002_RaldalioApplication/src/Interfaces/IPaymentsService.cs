using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The money out to a plan's nominee.
/// </summary>
public interface IPaymentsService
{
    /// <summary>The claims awaiting a decision, one row each.</summary>
    Task<List<FundingClaimRowDto>> GetQueueAsync();

    /// <summary>Batched: one row per claim decided. The auto
    /// rule is read claim by claim: decided once when the
    /// nominee's record is built, not on each pass.</summary>
    Task<List<int>> ConfirmAsync(ConfirmClaimsRequest request);

    /// <summary>The whole of a service ahead of time.</summary>
    Task<List<int>> PayInAdvanceAsync(int claimId, AdvanceClaimRequest request);

    /// <summary>
    /// Writes the credit against the claim and marks
    /// the claim <c>'Paid, waiting for credit'</c> in one step.
    /// </summary>
    Task ApplyCreditAsync(int creditId, int claimId);

    /// <summary>
    /// Put the credit back in the pool and return the
    /// claim to <c>'Credit available'</c> in one step, for when the
    /// wrong credit gets applied to a claim.
    /// </summary>
    Task RemoveCreditAsync(int creditId);

    /// <summary>Review rule moved to <c>'Hold claims for review'</c>.</summary>
    Task HoldAsync(int claimId, HoldClaimRequest request);

    /// <summary>Review to queued in one step.</summary>
    Task ReleaseAsync(int claimId);

    Task SetReviewRuleAsync(int paymentInformationId, SetClaimReviewRuleRequest request);

    /// <summary>
    /// Constitution investment woulds non-payment as 'Deny.',
    /// so this is the one with a reason attached.
    /// </summary>
    Task DenyAsync(int claimId, DenyClaimRequest request);

    /// <summary>
    /// A correction of a claim that has already been decided. The reasons for correcting travel in
    /// the request, in the same way that DenyAsync and HoldAsync carry theirs.
    /// </summary>
    Task CorrectAsync(int claimId, CorrectClaimRequest request);

    /// <summary>
    /// The pool of direct credits, read as a whole. It takes no id.
    /// </summary>
    Task<DirectCreditPoolDto> GetPoolAsync();
    Task<List<DirectCreditRowDto>> GetDirectCreditsAsync();
    /// <summary>
    /// Takes the id that OpenDirectCreditAsync returns.
    /// </summary>
    Task<DirectCreditRecordDto> GetDirectCreditAsync(int id);

    Task<int> OpenDirectCreditAsync();

    /// <summary>
    /// Returns an int, just as OpenDirectCreditAsync does. Callers should use the returned value
    /// rather than assume it is the id they passed in.
    /// </summary>
    Task<int> UpdateDirectCreditAsync(int id);
    /// <summary>
    /// Builds the bank file for one direct credit. RunAsync and CancelBankFileAsync then move that
    /// credit's state on from there.
    /// </summary>
    Task<BankFileDto> MakeBankFileAsync(int id);

    /// <summary>Points the bank's records at what the file
    /// recorded, then asks Payments what is still open.</summary>
    Task RunAsync(int id, RunDirectCreditRequest? request = null);

    /// <summary>Wrong file, state returns to 'Made'.</summary>
    Task CancelBankFileAsync(int id, CancelBankFileRequest request);

    /// <summary>
    /// The old system's request does not whatever else is on the
    /// credit, and a credit that came back unpaid has already come
    /// off it, so marking it paid again must not knock payments twice
    /// off what is left over.
    /// </summary>
    Task<RunAsMadeResultDto> RunAsMadeAsync(int id, RunAsMadeRequest request);

    /// <summary>Read-only review queue.</summary>
    Task<List<PaidTwiceClaimDto>> GetPaidTwiceAsync();
}
