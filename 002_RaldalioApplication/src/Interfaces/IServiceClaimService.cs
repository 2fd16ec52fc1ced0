using Raldalio.Application.DTOs.Services;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service claims DTO service interface
/// Defines all operations for managing service claims within service lines
/// </summary>
public interface IServiceClaimService
{
    /// <summary>
    /// Get all claim periods between funding start date and expiry date for a service line
    /// </summary>
    Task<List<ClaimPeriodSummaryDto>> GetClaimPeriodsForLineAsync(int serviceLineId);

    /// <summary>
    /// Claims issued against one service document.
    /// </summary>
    Task<ServiceDocumentClaimsDto> GetClaimsForDocumentAsync(int serviceDocumentId);

    /// <summary>
    /// A client's accrual claims across their service lines.
    /// </summary>
    Task<List<ServiceClaimListDto>> GetAccrualClaimsForClientAsync(int clientId);

    /// <summary>
    /// Claims with the same invoice reference at the same payee, for the
    /// duplicate warning before saving — the one being edited left out.
    /// </summary>
    Task<List<ServiceClaimListDto>> FindSameInvoiceAsync(int clientId,
        int paymentInformationId, string reference, int? exceptId);

    /// <summary>Create a new service claim</summary>
    Task<int> CreateClaimAsync(CreateServiceClaimRequest request);

    /// <summary>
    /// Whether a ledger line pays its provider, per the payment arrangement it
    /// names.
    /// </summary>
    Task<bool> PaysProviderAsync(int? paymentInformationId);

    /// <summary>Update an existing service claim</summary>
    Task UpdateClaimAsync(int id, UpdateServiceClaimRequest request);

    /// <summary>
    /// Accept a provider-portal claim — or return it for correction.
    /// </summary>
    Task ReviewClaimAsync(int id, ClaimReviewRequest request);

    /// <summary>
    /// Delete a service claim, returning which screen should open next.
    /// </summary>
    /// <param name="id">The claim.</param>
    /// <param name="reason">
    /// Why, when deleting a claim that carries a ledger transaction.
    /// </param>
    /// <param name="holdsDeleteKey">
    /// Whether the caller holds the delete key.
    /// </param>
    Task<ServiceClaimDeletion> DeleteClaimAsync(int id,
        string? reason = null, bool holdsDeleteKey = false);

    /// <summary>
    /// Issue a credit note against a claim.
    /// </summary>
    Task<int> CreditClaimAsync(int id, CreditClaimRequest request);
}
