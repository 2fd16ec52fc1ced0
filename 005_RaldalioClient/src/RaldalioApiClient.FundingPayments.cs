/*
 * Wraps the server's funding, payments, direct-credit and payment-arrangement HTTP endpoints as
 * typed async methods on the shared API client. Every method follows the same three steps: build a
 * request with CreateAuthenticatedRequest, send it through the shared _httpClient, then hand the
 * response and a failure message to UnwrapApiResponseAsync (when a value is returned) or to
 * ValidateApiResponseAsync (when only success matters). Request bodies are serialised to JSON with
 * JsonContent.Create, and route ids come either from inline strings or from the
 * ApiEndpoints.Funding and ApiEndpoints.Payments helpers. The methods keep no state between calls,
 * and nothing here enforces an order among them.
 */
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Client.Offline.Items;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    #region Funding claims

    /// <summary>Reads the claims that have been processed in a date range.</summary>
    public async Task<List<Raldalio.Application.DTOs.Funding.FundingClaimRowDto>> GetFundingClaimsAsync(
        DateTime? from = null, DateTime? to = null)
    {
        // An empty collection from ParseQueryString is used because its ToString yields a
        // URL-encoded "key=value&key=value" string, so only the dates actually given end up in the
        // query.
        var query = System.Web.HttpUtility.ParseQueryString(string.Empty);
        // Only the calendar day is sent, so any time of day on from or to is dropped; for example,
        // a from with a 17:30 time still sends just its yyyy-MM-dd form.
        if (from.HasValue) query["from"] = from.Value.ToString("yyyy-MM-dd");
        if (to.HasValue) query["to"] = to.Value.ToString("yyyy-MM-dd");
        // The "?" is added only when at least one date was set; with neither date the URL stays
        // bare, and with only to set it becomes "api/funding/claims?to=" followed by the day.
        var url = query.Count > 0 ? $"api/funding/claims?{query}" : "api/funding/claims";

        // GET with no body; the range filtering is left to the server, and this method passes
        // through whatever list comes back.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(httpRequest);
        // The result of UnwrapApiResponseAsync is returned as is; the string is the failure text
        // for this call.
        var claims = await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Funding.FundingClaimRowDto>>(response, "Failed to retrieve processed claims");

        return claims;
    }

    public async Task<List<Raldalio.Application.DTOs.Funding.FundingClaimRowDto>> GetFundingClaimRowsAsync(int claimId)
    {
        // Reads the rows of a single claim by id from the same claims route used for the
        // date-range list, so both calls yield the same row type.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, $"api/funding/claims/{claimId}");
        var response = await _httpClient.SendAsync(httpRequest);
        var rows = await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Funding.FundingClaimRowDto>>(response, "Failed to read the claim again");

        return rows;
    }

    public async Task<List<Raldalio.Application.DTOs.Funding.FundingContractorDto>> GetFundingContractorsAsync()
    {
        // Plain GET with no parameters; the whole contractor list comes back in one call.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/funding/contractors");
        var response = await _httpClient.SendAsync(httpRequest);
        var contractors = await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Funding.FundingContractorDto>>(response, "Failed to retrieve contractors");

        return contractors;
    }

    public async Task<Raldalio.Application.DTOs.Funding.ProviderRecordDto?> GetProviderRecordAsync()
    {
        // The provider record has no id in the route, so the server decides which record this
        // refers to.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/funding/provider");
        var response = await _httpClient.SendAsync(httpRequest);

        // The return type is nullable, so callers must handle a null record rather than assume one
        // exists.
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Funding.ProviderRecordDto>(
            response,
            "Failed to read the provider record");
    }

    /// <summary>The provider's legal record.</summary>
    public async Task UpdateProviderLegalAsync(UpdateProviderLegalRequest legal)
    {
        // Replaces the legal part of the provider record with a PUT; the bank and contact methods
        // below follow the same shape on their own sub-routes.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, "api/funding/provider/legal");
        // The request object is serialised as JSON into the body; nothing is returned, so success
        // is judged only by ValidateApiResponseAsync.
        httpRequest.Content = JsonContent.Create(legal);
        var response = await _httpClient.SendAsync(httpRequest);
        // No value is read back, so a caller wanting the saved record must call
        // GetProviderRecordAsync again.
        await ValidateApiResponseAsync(response, "The provider record was not saved");
    }

    /// <summary>The provider's bank account.</summary>
    public async Task UpdateProviderBankAsync(UpdateProviderBankRequest bank)
    {
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, "api/funding/provider/bank");
        httpRequest.Content = JsonContent.Create(bank);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The provider's bank account was not changed");
    }

    /// <summary>The remittance contact.</summary>
    public async Task UpdateProviderContactAsync(UpdateProviderContactRequest contact)
    {
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, "api/funding/provider/contact");
        httpRequest.Content = JsonContent.Create(contact);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The remittance contact was not saved");
    }

    /// <summary>Correct a contractor's name.</summary>
    public async Task<string> UpdateContractorIdentityAsync(int contractorId, UpdateContractorIdentityRequest identity)
    {
        // The contractor id is placed in the route by ApiEndpoints.Funding.ContractorIdentity,
        // while the new name travels in the JSON body.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.Funding.ContractorIdentity(contractorId));
        httpRequest.Content = JsonContent.Create(identity);
        var response = await _httpClient.SendAsync(httpRequest);

        // The server's string result is passed back, and a null result becomes an empty string so
        // callers never receive null.
        return await UnwrapApiResponseAsync<string>(response, "The contractor's name was not corrected") ?? string.Empty;
    }

    /// <summary>Correct a contractor's contact details.</summary>
    public async Task<string> UpdateContractorContactAsync(int contractorId, UpdateContractorContactRequest contact)
    {
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.Funding.ContractorContact(contractorId));
        httpRequest.Content = JsonContent.Create(contact);
        var response = await _httpClient.SendAsync(httpRequest);

        // Same null-to-empty rule as the identity correction: a missing string result comes back
        // as string.Empty.
        return await UnwrapApiResponseAsync<string>(response, "The contractor's contact details were not corrected") ?? string.Empty;
    }

    /// <summary>Record a credit against a claim.</summary>
    public async Task<int> CreditClaimAsync(int claimId, Raldalio.Application.DTOs.Services.CreditClaimRequest credit)
    {
        // Unlike the other funding calls, this posts to the service-claims route, with the claim
        // id in the path and the credit details in the body.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, $"api/serviceclaims/{claimId}/credit");
        httpRequest.Content = JsonContent.Create(credit);
        var response = await _httpClient.SendAsync(httpRequest);

        // The int from the server is returned to the caller, who can use it to refer to the credit
        // afterwards, for example in ApplyCreditAsync or RemoveCreditAsync.
        return await UnwrapApiResponseAsync<int>(response, "The credit was not recorded");
    }

    /// <summary>The claims of one contractor.</summary>
    public async Task<List<Raldalio.Application.DTOs.Funding.FundingClaimRowDto>> GetFundingContractorClaimsAsync(int contractorId)
    {
        // The contractor's claims are listed from a route built by
        // ApiEndpoints.Funding.ContractorClaims, returning the same row type as the date-range
        // query.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.Funding.ContractorClaims(contractorId));
        var response = await _httpClient.SendAsync(httpRequest);
        var claims = await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Funding.FundingClaimRowDto>>(response, "Failed to retrieve the contractor's claims");

        return claims;
    }

    /// <summary>The payments queue.</summary>
    public async Task<List<Raldalio.Application.DTOs.Funding.FundingClaimRowDto>> GetPaymentQueueAsync()
    {
        // The payments queue is a fixed GET with no filter, returned as funding claim rows.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/payments/queue");
        var response = await _httpClient.SendAsync(httpRequest);
        var queue = await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Funding.FundingClaimRowDto>>(response, "Failed to retrieve the payments queue");

        return queue;
    }

    /// <summary>Confirm or de-confirm processed claims.</summary>
    public async Task<int> ConfirmClaimsAsync(Raldalio.Application.DTOs.Funding.ConfirmClaimsRequest confirm)
    {
        // Confirming and taking back a confirmation share one endpoint; the direction is carried
        // by confirm.Confirm inside the JSON body.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/payments/confirm");
        httpRequest.Content = JsonContent.Create(confirm);
        var response = await _httpClient.SendAsync(httpRequest);

        // The failure message is chosen from confirm.Confirm, so a true flag reports that the
        // claims were not confirmed and a false flag reports that the confirmation was not taken
        // back.
        return await UnwrapApiResponseAsync<int>(response, confirm.Confirm ? "The claims were not confirmed" : "The confirmation was not taken back");
    }

    /// <summary>Payments — approve a claim to be paid in advance.</summary>
    public async Task PayClaimInAdvanceAsync(int claimId, Raldalio.Application.DTOs.Funding.AdvanceClaimRequest advance)
    {
        // Advance approval posts the claim id in the route and the advance details in the body;
        // nothing is returned.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.Advance(claimId));
        httpRequest.Content = JsonContent.Create(advance);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The claim was not approved to be paid in advance");
    }

    /// <summary>Payments — put a claim on hold.</summary>
    public async Task HoldClaimAsync(int claimId, Raldalio.Application.DTOs.Funding.HoldClaimRequest hold)
    {
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.Hold(claimId));
        httpRequest.Content = JsonContent.Create(hold);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The claim was not held");
    }

    /// <summary>Payments — release a claim from hold.</summary>
    public async Task ReleaseClaimAsync(int claimId)
    {
        // Release posts with no body at all, so the claim id in the route is the only input.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.Release(claimId));
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The claim was not released");
    }

    /// <summary>Payments — apply a credit to a claim.</summary>
    public async Task ApplyCreditAsync(int creditId, int claimId)
    {
        // The credit id goes in the route, and the target claim goes in the body.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.ApplyCredit(creditId));
        // The claim id is wrapped in a fresh ApplyCreditRequest built here, so callers pass plain
        // ids instead of building the DTO themselves.
        httpRequest.Content = JsonContent.Create(new Raldalio.Application.DTOs.Funding.ApplyCreditRequest { ClaimId = claimId });
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The credit was not applied");
    }

    /// <summary>Payments — take a credit off its claim.</summary>
    public async Task RemoveCreditAsync(int creditId)
    {
        // Removal needs only the credit id and sends no body, so the claim the credit sat on is
        // not named by this call.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.RemoveCredit(creditId));
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The credit was not taken off its claim");
    }

    /// <summary>Deny a claim.</summary>
    public async Task DenyClaimAsync(int claimId, Raldalio.Application.DTOs.Funding.DenyClaimRequest deny)
    {
        // Denial carries its details in a DenyClaimRequest body; success is checked, but no result
        // is read back.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.Deny(claimId));
        httpRequest.Content = JsonContent.Create(deny);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The claim was not denied");
    }

    /// <summary>Correct a processed claim.</summary>
    public async Task CorrectClaimAsync(int claimId, Raldalio.Application.DTOs.Funding.CorrectClaimRequest correction)
    {
        // The correction posts a CorrectClaimRequest for a processed claim, keyed by the claim id
        // in the route.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.Correct(claimId));
        httpRequest.Content = JsonContent.Create(correction);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The claim was not corrected");
    }

    public async Task SetClaimReviewRuleAsync(int paymentInformationId, Raldalio.Application.DTOs.Funding.SetClaimReviewRuleRequest rule)
    {
        // The review rule is keyed by a payment-information id, not a claim id, and is replaced
        // with a PUT.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.Payments.ReviewRule(paymentInformationId));
        httpRequest.Content = JsonContent.Create(rule);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The review rule was not changed");
    }

    /// <summary>What is waiting to be put on a direct credit.</summary>
    public async Task<Raldalio.Application.DTOs.Funding.DirectCreditPoolDto?> GetDirectCreditPoolAsync()
    {
        // Reads the pool of items waiting to go on a direct credit; the result is nullable, so an
        // absent pool arrives as null.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/payments/pool");
        var response = await _httpClient.SendAsync(httpRequest);

        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Funding.DirectCreditPoolDto>(response, "Failed to read what is waiting to be paid");
    }

    public async Task<List<Raldalio.Application.DTOs.Funding.DirectCreditRowDto>> GetDirectCreditsAsync()
    {
        // The same route that lists direct credits with GET opens a new one with POST in
        // OpenDirectCreditAsync.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/payments/direct-credits");
        var response = await _httpClient.SendAsync(httpRequest);
        var credits = await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Funding.DirectCreditRowDto>>(response, "Failed to retrieve the direct credits");

        return credits;
    }

    public async Task<Raldalio.Application.DTOs.Funding.DirectCreditRecordDto?> GetDirectCreditAsync(int id)
    {
        // One direct credit is read by id through ApiEndpoints.Payments.DirectCredit; the record
        // may come back null.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.Payments.DirectCredit(id));
        var response = await _httpClient.SendAsync(httpRequest);

        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Funding.DirectCreditRecordDto>(response, "Failed to open the direct credit");
    }

    /// <summary>Open a direct credit.</summary>
    public async Task<int> OpenDirectCreditAsync()
    {
        // POST with no body; the server decides what goes on the new direct credit, and the int it
        // returns is passed back to the caller.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/payments/direct-credits");
        var response = await _httpClient.SendAsync(httpRequest);

        return await UnwrapApiResponseAsync<int>(response, "The direct credit was not opened");
    }

    public async Task<int> UpdateDirectCreditAsync(int directCreditId)
    {
        // Update also sends no body, just the direct-credit id in the route, and returns the
        // server's int result.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.UpdateDirectCredit(directCreditId));
        var response = await _httpClient.SendAsync(httpRequest);

        return await UnwrapApiResponseAsync<int>(response, "The direct credit was not updated");
    }

    /// <summary>Make the bank file for a direct credit.</summary>
    public async Task<Raldalio.Application.DTOs.Funding.BankFileDto?> MakeBankFileAsync(int directCreditId)
    {
        // Making the bank file is a POST that returns a BankFileDto, which may be null, rather
        // than raw bytes.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.BankFile(directCreditId));
        var response = await _httpClient.SendAsync(httpRequest);

        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Funding.BankFileDto>(response, "The bank file was not made");
    }

    public async Task RunDirectCreditAsync(
        int directCreditId,
        Raldalio.Application.DTOs.Funding.RunDirectCreditRequest run)
    {
        // Running a direct credit posts a RunDirectCreditRequest; only success or failure is
        // observed.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.Run(directCreditId));
        httpRequest.Content = JsonContent.Create(run);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The direct credit was not run");
    }

    /// <summary>Cancel a made bank file.</summary>
    public async Task CancelBankFileAsync(int directCreditId, Raldalio.Application.DTOs.Funding.CancelBankFileRequest cancel)
    {
        // Cancelling a made bank file carries its details in a CancelBankFileRequest, keyed by the
        // direct-credit id.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Payments.CancelBankFile(directCreditId));
        httpRequest.Content = JsonContent.Create(cancel);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The bank file was not cancelled");
    }

    public async Task<List<Raldalio.Application.DTOs.Funding.FundingPaymentRowDto>> GetFundingPaymentInformationAsync()
    {
        // Lists payment information as FundingPaymentRowDto rows; the ids in these rows are the
        // kind SetClaimReviewRuleAsync takes.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/funding/payment-information");
        var response = await _httpClient.SendAsync(httpRequest);
        var payments = await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Funding.FundingPaymentRowDto>>(response, "Failed to retrieve payment information");

        return payments;
    }

    /// <summary>Rows for the funding review queue.</summary>
    public async Task<List<Raldalio.Application.DTOs.Funding.FundingReviewRowDto>> GetFundingReviewQueueAsync()
    {
        // The review queue is a fixed GET returning FundingReviewRowDto rows.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/funding/review");
        var response = await _httpClient.SendAsync(httpRequest);
        var queue = await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Funding.FundingReviewRowDto>>(response, "Failed to retrieve the review queue");

        return queue;
    }

    /// <summary>
    /// A claim being filed, offered to the queue's checks before it is saved.
    /// </summary>
    /// <remarks>
    /// Marked <see cref="HttpConfig.ChangesNothingOption"/> even though it is a POST.
    /// </remarks>
    public async Task<List<Raldalio.Core.Funding.QueueCheck>?> CheckDraftClaimAsync(Raldalio.Application.DTOs.Funding.DraftClaimCheckRequest draft)
    {
        // The draft goes in the body of a POST, and the result is the list of queue checks rather
        // than a saved claim.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/funding/claims/checks");
        httpRequest.Content = JsonContent.Create(draft);
        // The flag is stored on this request's Options, where message handlers inside _httpClient
        // can read it; it is not part of the JSON body sent to the server.
        httpRequest.Options.Set(HttpConfig.ChangesNothingOption, true);
        var response = await _httpClient.SendAsync(httpRequest);

        // The result is nullable, so callers must tell a null list apart from an empty list of
        // checks.
        return await UnwrapApiResponseAsync<List<Raldalio.Core.Funding.QueueCheck>>(response, "The claim's checks did not run");
    }
    #endregion

    #region Payment arrangements (Funding)

    public async Task<List<PayeeSearchResultDto>> SearchPayeesAsync(int serviceClientId, string query)
    {
        // A null query is turned into an empty string before escaping, and reserved characters are
        // percent-encoded, so "a b&c" is sent as "a%20b%26c".
        var url = $"api/paymentarrangements/client/{serviceClientId}/search" + $"?query={Uri.EscapeDataString(query ?? string.Empty)}";
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<List<PayeeSearchResultDto>>(response, "Failed to search payees");
    }

    public async Task<PayeeSearchResultDto?> GetPayeeAsync(int serviceClientId, int contractorId)
    {
        // The payee lookup needs both the service-client id and the contractor id in the route.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, $"api/paymentarrangements/client/{serviceClientId}/payee/{contractorId}");
        var response = await _httpClient.SendAsync(httpRequest);
        // A 404 is checked before unwrapping, so a missing payee comes back as null instead of
        // going down the failure path.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }

        // Every other status, success or error, is left to UnwrapApiResponseAsync.
        return await UnwrapApiResponseAsync<PayeeSearchResultDto>(response, "Failed to read the payee");
    }

    public async Task<int> CreatePaymentArrangementAsync(int serviceClientId, SavePaymentArrangementRequest saveRequest)
    {
        // A new arrangement is created under the service client in the route, and the int returned
        // to the caller is what the update and review methods take as arrangementId.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, $"api/paymentarrangements/client/{serviceClientId}");
        httpRequest.Content = JsonContent.Create(saveRequest);
        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<int>(response, "Failed to save the payee");
    }

    public async Task UpdatePaymentArrangementAsync(int arrangementId, SavePaymentArrangementRequest saveRequest)
    {
        // An update uses the same SavePaymentArrangementRequest as create, but is keyed by the
        // arrangement id and sent with PUT.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/paymentarrangements/{arrangementId}");
        httpRequest.Content = JsonContent.Create(saveRequest);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "Failed to update the payee");
    }

    public async Task SetPaymentArrangementDefaultPurposeAsync(int arrangementId, FundingPurpose purpose)
    {
        // The enum is sent as its integer value, so a purpose whose underlying value is 2 is sent
        // as "?purpose=2"; renumbering FundingPurpose changes what reaches the server.
        var url = $"api/paymentarrangements/{arrangementId}/default-purpose" + $"?purpose={(int)purpose}";
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, url);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "Failed to set the payee's default funding purpose");
    }

    public async Task SetPaymentArrangementArchivedAsync(int arrangementId, bool archived)
    {
        // Lower-case "true" or "false" is written out explicitly, because bool.ToString would give
        // "True" or "False".
        var url = $"api/paymentarrangements/{arrangementId}/archived" + $"?archived={(archived ? "true" : "false")}";
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, url);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "Failed to update the payee");
    }

    public async Task ReviewPaymentArrangementAsync(int arrangementId, PaymentReviewRequest reviewRequest)
    {
        // The review decision goes in the body; this call and the finance decision below report
        // the same failure message.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, $"api/paymentarrangements/{arrangementId}/review");
        httpRequest.Content = JsonContent.Create(reviewRequest);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The decision was not recorded");
    }

    public async Task DecidePaymentFinanceAsync(int arrangementId, FinanceDecisionRequest decision)
    {
        // The finance decision posts to its own sub-route but reuses the review call's failure
        // text, so an error alone does not show which of the two calls failed.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, $"api/paymentarrangements/{arrangementId}/finance");
        httpRequest.Content = JsonContent.Create(decision);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The decision was not recorded");
    }

    public async Task CorrectPaymentArrangementAsync(int arrangementId, PaymentCorrectionRequest correction)
    {
        // The arrangement correction is a POST with a PaymentCorrectionRequest body, not a PUT
        // like the full update.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, $"api/paymentarrangements/{arrangementId}/correction");
        httpRequest.Content = JsonContent.Create(correction);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The correction was not saved");
    }

    public async Task CorrectPayeeContactAsync(int arrangementId, PayeeContactCorrectionRequest correction)
    {
        // Contact corrections for the payee are keyed by the arrangement id, not by the contractor
        // id.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, $"api/paymentarrangements/{arrangementId}/payee-contact");
        httpRequest.Content = JsonContent.Create(correction);
        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The contractor's details were not saved");
    }

    public async Task<List<PaymentReviewEventDto>> GetPaymentReviewHistoryAsync(int arrangementId)
    {
        // The review history is read back as PaymentReviewEventDto entries for one arrangement.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, $"api/paymentarrangements/{arrangementId}/review-history");
        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<List<PaymentReviewEventDto>>(response, "Failed to read the review history");
    }

    #endregion
}
