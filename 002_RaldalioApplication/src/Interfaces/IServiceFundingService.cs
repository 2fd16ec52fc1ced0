using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service funding &amp; finance DTO service interface
/// Defines all operations for managing service funding &amp; finance within service lines
/// </summary>
public interface IServiceFundingService
{
    /// <summary>
    /// Get all finance data for a service line
    /// </summary>
    Task<ServiceLineFundingDto> GetFundingForLineAsync(int serviceLineId);

    /// <summary>
    /// Add a manual admin percentage entry (Standard or Manual type only)
    /// </summary>
    Task AddAdminPercentageAsync(int serviceLineId, AddAdminPercentageRequest request, bool isAdministrator);

    /// <summary>
    /// Delete an admin percentage entry by its ID
    /// </summary>
    Task<string> DeleteAdminPercentageAsync(int serviceLineId, int entryId);

    /// <summary>
    /// Save provider rates for a service line.
    /// <param name="actingUserId">The signed-in user.</param>
    /// </summary>
    Task<string> SetRatesAsync(int serviceLineId, SetRatesRequest request, bool isAdministrator,
        int actingUserId = 0);

    /// <summary>
    /// Save services purchased flags for a service line.
    /// </summary>
    Task<string> SetServicesPurchasedAsync(int serviceLineId, ServicePurchase purchases);

    /// <summary>
    /// The client's payment arrangements.
    /// </summary>
    Task<List<PaymentArrangementDto>> GetPaymentArrangementsAsync(int serviceClientId);

    /// <summary>
    /// Search payees for the payee picker.
    /// </summary>
    Task<List<PayeeSearchResultDto>> SearchPayeesAsync(int serviceClientId, string query,
        bool wholeIrdOnly = false);

    /// <summary>
    /// One payee as the payee picker shows it — or null if it does not
    /// exist here.
    /// </summary>
    Task<PayeeSearchResultDto?> GetPayeeAsync(int serviceClientId, int contractorId);

    /// <summary>
    /// Create a payment arrangement for a client.
    /// </summary>
    Task<int> CreatePaymentArrangementAsync(int serviceClientId,
        SavePaymentArrangementRequest request);

    /// <summary>
    /// Edit a payment arrangement.
    /// </summary>
    Task UpdatePaymentArrangementAsync(int id, SavePaymentArrangementRequest request);

    /// <summary>
    /// Set a payment arrangement's default purpose.
    /// </summary>
    Task SetPaymentArrangementDefaultPurposeAsync(int id, FundingPurpose purpose);

    /// <summary>
    /// Archive or reactivate a payment arrangement.
    /// </summary>
    Task SetPaymentArrangementArchivedAsync(int id, bool archived);

    /// <summary>
    /// Review a payment arrangement's finance details.
    /// </summary>
    Task ReviewPaymentArrangementAsync(int id, PaymentReviewRequest request);

    /// <summary>
    /// A named person deciding on a payment arrangement's finance details.
    /// </summary>
    Task DecideFinanceAsync(int id, FinanceDecisionRequest request);

    /// <summary>
    /// Correct a payment arrangement; returns the corrected field labels for
    /// the confirmation.
    /// </summary>
    Task<string?> CorrectPaymentArrangementAsync(int id,
        PaymentCorrectionRequest request);

    /// <summary>
    /// Correct a payee's contact details; returns the corrected field labels
    /// for the confirmation.
    /// </summary>
    Task<string?> CorrectPayeeContactAsync(int paymentInformationId,
        PayeeContactCorrectionRequest request);

    /// <summary>
    /// The payment arrangement's own review history.
    /// </summary>
    Task<List<PaymentReviewEventDto>> GetReviewHistoryAsync(int id);

    /// <summary>
    /// The planned purchases on a service line.
    /// </summary>
    Task<List<PlannedPurchaseDto>> GetPlannedPurchasesAsync(int serviceLineId);

    /// <summary>
    /// Add a planned purchase to a service line.
    /// </summary>
    Task<int> CreatePlannedPurchaseAsync(int serviceLineId,
        SavePlannedPurchaseRequest request);

    /// <summary>
    /// Update a planned purchase.
    /// </summary>
    Task UpdatePlannedPurchaseAsync(int id, SavePlannedPurchaseRequest request);
}
