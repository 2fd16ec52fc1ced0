/*
 * Wraps the server's funding, taxi, one-client, consent, service-exit and service-document
 * endpoints as typed async calls. Almost every method follows the same sequence. It builds a
 * request with CreateAuthenticatedRequest, attaches any body as JSON, and sends it on the shared
 * _httpClient. It then hands the response to UnwrapApiResponseAsync when data comes back, or to
 * ValidateApiResponseAsync when none does, passing the failure text for that action. A few reads
 * turn a 404 or any failed status into null before unwrapping. The second exit approval reads the
 * response envelope itself so it can build the exception from its fields.
 */
using Raldalio.Application.DTOs.Auth;
using Microsoft.Extensions.Configuration;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Web;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Interfaces;
using Raldalio.Client.Offline.Items;
using Polly;
using Polly.Retry;
using Serilog;
using Raldalio.Application.DTOs.Taxis;

namespace Raldalio.Client;

public partial class RaldalioApiClient
{
	#region Funding

	public async Task<FunderBillingDto> GetFunderBillingAsync(int clientId, int documentId, int? lineId)
	{
		// The line filter is appended only when lineId has a value. For example, client 4 and
		// document 9 give "api/clients/4/funder-billing?documentId=9" with no line, and
		// "...documentId=9&lineId=3" when lineId is 3.
		var url = $"api/clients/{clientId}/funder-billing?documentId={documentId}" + (lineId is { } l ? $"&lineId={l}" : string.Empty);
		var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
		var response = await _httpClient.SendAsync(request);
		// The text passed here is the failure message for this action; reading the result is left
		// entirely to UnwrapApiResponseAsync.
		return await UnwrapApiResponseAsync<FunderBillingDto>(response, "Failed to load the funder billing");
	}
	#endregion

	#region Taxis
	//// Taxi companies — the Company page's admin-maintained list.

	public async Task<List<TaxiCompanyDto>> GetTaxiCompaniesAsync()
	{
		// Takes no parameters, so it reads the one company list kept on the server.
		var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/taxis/companies");
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<List<TaxiCompanyDto>>(response, "Failed to load the taxi companies");
	}

	public async Task<TaxiCompanyDto> AddTaxiCompanyAsync(SaveTaxiCompanyRequest company)
	{
		var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/taxis/companies");
		// The whole save request becomes the JSON body, so add and update share one request shape.
		request.Content = JsonContent.Create(company);
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<TaxiCompanyDto>(response, "Failed to add the taxi company");
	}

	public async Task<TaxiCompanyDto> UpdateTaxiCompanyAsync(int companyId, SaveTaxiCompanyRequest company)
	{
		// The company is chosen by the id in the path, while its new values travel in the body.
		var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/taxis/companies/{companyId}");
		request.Content = JsonContent.Create(company);
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<TaxiCompanyDto>(response, "Failed to change the taxi company");
	}

	public async Task ArchiveTaxiCompanyAsync(int companyId)
	{
		// Archiving is a POST to a sub-path with no body rather than a DELETE, and
		// RestoreTaxiCompanyAsync reverses it through the matching restore path.
		var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/taxis/companies/{companyId}/archive");
		var response = await _httpClient.SendAsync(request);
		// No data is expected back, so the response is only validated.
		await ValidateApiResponseAsync(response, "Failed to archive the taxi company");
	}

	public async Task RestoreTaxiCompanyAsync(int companyId)
	{
		// The mirror of ArchiveTaxiCompanyAsync, with the same empty POST on a restore sub-path.
		var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/taxis/companies/{companyId}/restore");
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to bring the taxi company back");
	}

	#endregion

	#region One client

	/// <summary>
	///     Starts single-client working for the given user. It controls the
	///     app itself rather than changing anyone's data.
	/// </summary>
	public async Task<OneClientMatchDto> StartOneClientAsync(int userId)
	{
		var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/one-client/start");
		// The user id is sent in a StartOneClientRequest body rather than in the path.
		request.Content = JsonContent.Create(new StartOneClientRequest(userId));
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<OneClientMatchDto>(response, "Failed to open the client");
	}

	/// <summary>
	///     Asks the server who this person's shift is with today.
	/// </summary>
	public async Task<OneClientFromShiftDto> OneClientFromShiftAsync()
	{
		// This is a POST with no body, so the server works out the shift from the authenticated
		// caller alone.
		var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/one-client/from-shift");
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<OneClientFromShiftDto>(response, "Failed to read your shift");
	}

	/// <summary>Stops single-client working on the server too.</summary>
	public async Task StopOneClientAsync()
	{
		var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/one-client/stop");
		var response = await _httpClient.SendAsync(request);
		// The bool in the envelope is discarded, so this call is awaited only for its handling of
		// the response.
		await UnwrapApiResponseAsync<bool>(response, "Failed to open the whole app");
	}

	#endregion

	#region Consents

	public async Task<ClientConsentsDto> GetClientConsentsAsync(int clientId)
	{
		// Returns all of one client's consents in a single DTO.
		var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/clients/{clientId}/consents");
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<ClientConsentsDto>(response, "Failed to load the client's consents");
	}

	public async Task<ClientConsentDto> AddClientConsentAsync(int clientId, SaveClientConsentRequest consent)
	{
		// The client is named in the path and the consent details go in the body.
		var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/clients/{clientId}/consents");
		request.Content = JsonContent.Create(consent);
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<ClientConsentDto>(response, "Failed to add the consent");
	}

	public async Task<ClientConsentDto> UpdateClientConsentAsync(int clientId, int consentId, SaveClientConsentRequest consent)
	{
		// Both the client and the consent ids are in the path, so a consent is addressed only
		// through its client.
		var request = CreateAuthenticatedRequest(
			HttpMethod.Put, $"api/clients/{clientId}/consents/{consentId}");
		request.Content = JsonContent.Create(consent);
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<ClientConsentDto>(response, "Failed to change the consent");
	}

	public async Task WithdrawClientConsentAsync(int clientId, int consentId, WithdrawClientConsentRequest withdraw)
	{
		// Withdrawal is a POST carrying its own request body rather than a DELETE, so the details
		// of the withdrawal reach the server.
		var request = CreateAuthenticatedRequest(
			HttpMethod.Post, $"api/clients/{clientId}/consents/{consentId}/withdraw");
		request.Content = JsonContent.Create(withdraw);
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to withdraw the consent");
	}

	#endregion

	#region Client taxis

	public async Task<ClientTaxisDto> GetClientTaxisAsync(int clientId)
	{
		// Reads the client's taxi information as one ClientTaxisDto.
		var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/clients/{clientId}/taxis");
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<ClientTaxisDto>(response, "Failed to load the client's taxis");
	}

	public async Task<TaxiAccountDto> AddTaxiAccountAsync(int clientId, SaveTaxiAccountRequest account)
	{
		// Accounts live under the client's taxis path, and the new account is sent as the body.
		var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/clients/{clientId}/taxis/accounts");
		request.Content = JsonContent.Create(account);
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<TaxiAccountDto>(response, "Failed to add the taxi account");
	}

	public async Task<TaxiAccountDto> UpdateTaxiAccountAsync(int clientId, int accountId, SaveTaxiAccountRequest account)
	{
		// Sends the full save request for the account named by both ids.
		var request = CreateAuthenticatedRequest(
			HttpMethod.Put, $"api/clients/{clientId}/taxis/accounts/{accountId}");
		request.Content = JsonContent.Create(account);
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<TaxiAccountDto>(response, "Failed to change the taxi account");
	}

	public async Task ArchiveTaxiAccountAsync(int clientId, int accountId)
	{
		// This is an empty POST to the account's archive sub-path, and only its status is checked.
		var request = CreateAuthenticatedRequest(
			HttpMethod.Post, $"api/clients/{clientId}/taxis/accounts/{accountId}/archive");
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to archive the taxi account");
	}

	/// <summary>
	/// Archives the voucher cards taken off the account, each in the state it left in.
	/// </summary>
	public async Task UpdateTaxiAccountCardsAsync(int clientId, int accountId, List<TaxiVoucherCardRequest> cards)
	{
		// The body is the whole list serialized as one JSON array in a single PUT; an empty list
		// still sends "[]".
		var request = CreateAuthenticatedRequest(
			HttpMethod.Put, $"api/clients/{clientId}/taxis/accounts/{accountId}/cards");
		request.Content = JsonContent.Create(cards);
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to archive the taxi account's cards");
	}

	public async Task<int> AddTaxiBookingAsync(int clientId, SaveTaxiBookingRequest booking)
	{
		// Returns the int carried in the envelope's data for the recorded booking.
		var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/clients/{clientId}/taxis/bookings");
		request.Content = JsonContent.Create(booking);
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<int>(response, "Failed to record the taxi booking");
	}

	public async Task UpdateTaxiBookingAsync(int clientId, int bookingId, SaveTaxiBookingRequest booking)
	{
		// Unlike adding a booking, no value is read back, so the response is only validated.
		var request = CreateAuthenticatedRequest(
			HttpMethod.Put, $"api/clients/{clientId}/taxis/bookings/{bookingId}");
		request.Content = JsonContent.Create(booking);
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to change the taxi booking");
	}

	public async Task CancelTaxiBookingAsync(int clientId, int bookingId, CancelTaxiBookingRequest cancel)
	{
		// Cancelling posts a CancelTaxiBookingRequest to the cancel sub-path, so the booking is
		// changed through its own action rather than deleted.
		var request = CreateAuthenticatedRequest(
			HttpMethod.Post, $"api/clients/{clientId}/taxis/bookings/{bookingId}/cancel");
		request.Content = JsonContent.Create(cancel);
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to cancel the taxi booking");
	}

	#endregion

	#region Service Exits

	public async Task ApproveServiceLineExitAsync(int serviceLineId)
	{
		// This overload posts to the same path as the one below but sends no body and returns
		// nothing.
		var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/servicelines/{serviceLineId}/approve-exit");
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to approve the exit");
	}

	/// <summary>
	///     Approve an exit and get back the NASC claim email's details.
	///     A failed status or a failure envelope throws the exception built
	///     from the response; an unreadable body on a successful status
	///     gives null.
	/// </summary>
	public async Task<ApprovedExitDto?> ApproveServiceLineExitAsync(int serviceLineId, ApproveExitRequest approveRequest)
	{
		// Uses the same endpoint as the parameterless overload, but sends the approval details and
		// expects the claim email's details back.
		var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/servicelines/{serviceLineId}/approve-exit");
		request.Content = JsonContent.Create(approveRequest);
		var response = await _httpClient.SendAsync(request);

		// Starts as null so that a body that cannot be read leaves it null instead of failing.
		ApiResponse<ApprovedExitDto>? apiResponse = null;
		try
		{
			// The envelope is read before the status is checked, so an error response's message,
			// correlation id and error code can go into the exception. The empty catch swallows
			// any read or parse failure, such as an empty or non-JSON body.
			apiResponse = await response.Content.ReadFromJsonAsync<ApiResponse<ApprovedExitDto>>(_jsonOptions);
		}
		catch
		{
		}

		// The request fails on a non-success status, or on a success status whose envelope says
		// IsSuccess is false. A success status with an unreadable body gives a null apiResponse
		// and does not fail here.
		if (!response.IsSuccessStatusCode || apiResponse is { IsSuccess: false })
		{
			// Each envelope field passes as null when nothing was read, and the fixed text is
			// handed over alongside them.
			throw BuildApiException(response,
				apiResponse?.Message,
				apiResponse?.CorrelationId,
				"Failed to approve the exit",
				apiResponse?.ErrorCode);
		}

		// Null either when the body could not be read or when the envelope carried no data.
		return apiResponse?.Data;
	}

	public async Task<ExitMailDraftDto?> GetServiceLineExitMailAsync(int serviceLineId)
	{
		var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/servicelines/{serviceLineId}/exit-mail");
		var response = await _httpClient.SendAsync(request);
		// The nullable type parameter lets an envelope without data come back as null.
		return await UnwrapApiResponseAsync<ExitMailDraftDto?>(response, "Failed to build the NASC email");
	}

	#endregion

	#region Service Documents

	public async Task<ServiceDocumentDetailDto?> GetServiceDocumentByIdAsync(int documentId)
	{
		var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/servicedocuments/{documentId}");
		var response = await _httpClient.SendAsync(request);

		// A 404 becomes null before unwrapping, so a missing document is not treated as a failure.
		// Any other status still goes through UnwrapApiResponseAsync.
		if (response.StatusCode == HttpStatusCode.NotFound)
			return null;

		return await UnwrapApiResponseAsync<ServiceDocumentDetailDto?>(response, "Failed to retrieve the document");
	}

	#endregion

	/// <summary>
	///     The service's renewal template for a line's renewal dialog.
	///     Null when the request does not succeed.
	/// </summary>
	public async Task<RenewalTemplateDto?> GetRenewalTemplateAsync(int serviceLineId)
	{
		var request = CreateAuthenticatedRequest(HttpMethod.Get,
			$"api/servicedocuments/service-line/{serviceLineId}/renewal-template");
		var response = await _httpClient.SendAsync(request);
		// Any non-success status, not only 404, gives null without unwrapping. Only a successful
		// response is read.
		return response.IsSuccessStatusCode
			? await UnwrapApiResponseAsync<RenewalTemplateDto?>(response, "Failed to retrieve the renewal template")
			: null;
	}

	/// <summary>
	///     The residential rate card for a service line on a given day,
	///     optionally for one document. Null when the request does not
	///     succeed.
	/// </summary>
	public async Task<ResidentialRateCardDto?> GetResidentialRatesAsync(int serviceLineId, DateTime day,
		int? documentId = null)
	{
		var url = string.Format(System.Globalization.CultureInfo.InvariantCulture,
			"api/servicedocuments/service-line/{0}/residential-rates?day={1:yyyy-MM-dd}{2}",
			serviceLineId, day, documentId == null ? "" : "&documentId=" + documentId);
		var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
		var response = await _httpClient.SendAsync(request);
		// As with the renewal template, a failed status gives null rather than reaching
		// UnwrapApiResponseAsync.
		return response.IsSuccessStatusCode
			? await UnwrapApiResponseAsync<ResidentialRateCardDto?>(response, "Failed to read the residential rates")
			: null;
	}

	public async Task<int> CreateServiceDocumentAsync(CreateServiceDocumentRequest createRequest)
	{
		// Returns the int carried in the envelope's data after the create.
		var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/servicedocuments");
		request.Content = JsonContent.Create(createRequest);
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<int>(response, "Failed to save the document");
	}

	public async Task UpdateServiceDocumentAsync(int documentId, UpdateServiceDocumentRequest updateRequest)
	{
		// Uses PUT on the document's own path and expects no data back.
		var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/servicedocuments/{documentId}");
		request.Content = JsonContent.Create(updateRequest);
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to save the document");
	}

	/// <summary>
	///     The editor's combined save for a past dated change: the edit and
	///     the re-issue or move that deals with the charges already
	///     delivered, as one unit.
	/// </summary>
	public async Task<ReissueMoveResultDto?> ReissueAndMoveAsync(int documentId, ReissueMoveRequest reissue)
	{
		// The edit and its re-issue or move go in a single request, so the server receives them
		// together.
		var request = CreateAuthenticatedRequest(
			HttpMethod.Post, $"api/servicedocuments/{documentId}/reissue-move");
		request.Content = JsonContent.Create(reissue);
		var response = await _httpClient.SendAsync(request);
		// The nullable result type lets a response without data come back as null.
		return await UnwrapApiResponseAsync<ReissueMoveResultDto?>(
			response, "The re-issue was not saved");
	}

	/// <summary>
	///     One service line's overlaps, for its history panel's Service
	///     overlaps section. A failure propagates.
	/// </summary>
	public async Task<List<ServiceOverlapDto>> GetServiceLineOverlapsAsync(int serviceLineId)
	{
		// Unlike the null-returning reads above, this call has no status check of its own, so
		// every response is unwrapped.
		var request = CreateAuthenticatedRequest(HttpMethod.Get,
			$"api/servicedocuments/service-line/{serviceLineId}/overlaps");
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<List<ServiceOverlapDto>>(response,
			"Failed to read this line's overlaps");
	}

	/// <summary>
	///     Resolves an overlap between the earlier document and another.
	/// </summary>
	public async Task ResolveServiceOverlapAsync(int earlierDocumentId, ResolveServiceOverlapRequest resolveRequest)
	{
		// Only the earlier document is named in the path; the other side of the overlap must be
		// identified in the request body.
		var request = CreateAuthenticatedRequest(HttpMethod.Post,
			$"api/servicedocuments/{earlierDocumentId}/resolve-overlap");
		request.Content = JsonContent.Create(resolveRequest);
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to resolve the overlap");
	}

	/// <summary>
	///     Delete a service document.
	/// </summary>
	public async Task DeleteServiceDocumentAsync(int documentId)
	{
		// Uses a plain HTTP DELETE on the document's path, unlike the archive actions, which post
		// to a sub-path.
		var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/servicedocuments/{documentId}");
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to delete the document");
	}

	public async Task<ServiceLineFundingDto?> GetServiceLineFundingAsync(int serviceLineId)
	{
		var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/servicelines/{serviceLineId}/funding");
		var response = await _httpClient.SendAsync(request);

		// A 404 means no funding was found and gives null, following the same rule as
		// GetServiceDocumentByIdAsync.
		if (response.StatusCode == HttpStatusCode.NotFound)
			return null;

		return await UnwrapApiResponseAsync<ServiceLineFundingDto?>(response, "Failed to retrieve funding");
	}

	public async Task<List<PlannedPurchaseDto>> GetPlannedPurchasesAsync(int serviceLineId)
	{
		// Reads the list under the service line's own path.
		var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/servicelines/{serviceLineId}/planned-purchases");
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<List<PlannedPurchaseDto>>(response,
			"Failed to retrieve the planned purchases");
	}

	public async Task<int> CreatePlannedPurchaseAsync(int serviceLineId, SavePlannedPurchaseRequest requestBody)
	{
		// Purchases are created under their service line's path.
		var request = CreateAuthenticatedRequest(HttpMethod.Post,
			$"api/servicelines/{serviceLineId}/planned-purchases");
		request.Content = JsonContent.Create(requestBody);
		var response = await _httpClient.SendAsync(request);
		// Returns the int carried in the envelope's data after the create.
		return await UnwrapApiResponseAsync<int>(response, "Failed to record the planned purchase");
	}

	public async Task UpdatePlannedPurchaseAsync(int purchaseId, SavePlannedPurchaseRequest requestBody)
	{
		// Purchases are updated by their own id alone, without the service line in the path.
		var request = CreateAuthenticatedRequest(HttpMethod.Put,
			$"api/servicelines/planned-purchases/{purchaseId}");
		request.Content = JsonContent.Create(requestBody);
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to change the planned purchase");
	}

	public async Task AddAdminPercentageAsync(int serviceLineId, AddAdminPercentageRequest addRequest)
	{
		// The request is posted to the line's funding sub-path, and no data is read back.
		var request = CreateAuthenticatedRequest(HttpMethod.Post,
			$"api/servicelines/{serviceLineId}/funding/admin-percentage");
		request.Content = JsonContent.Create(addRequest);
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to add the administration percentage");
	}

	public async Task SetServicesPurchasedAsync(int serviceLineId, ServicePurchase purchases)
	{
		var request = CreateAuthenticatedRequest(HttpMethod.Put,
			$"api/servicelines/{serviceLineId}/funding/services-purchased");
		// The caller's ServicePurchase value is wrapped in a SetServicesPurchasedRequest, so the
		// body is that object, not the bare value.
		request.Content = JsonContent.Create(new SetServicesPurchasedRequest { Purchases = purchases });
		var response = await _httpClient.SendAsync(request);
		await ValidateApiResponseAsync(response, "Failed to record the services purchased");
	}

	public async Task<List<ClaimPeriodSummaryDto>> GetClaimPeriodsForLineAsync(int serviceLineId)
	{
		// Claim periods come from the service-claims routes, keyed by the service line.
		var request = CreateAuthenticatedRequest(HttpMethod.Get,
			$"api/serviceclaims/service-line/{serviceLineId}/periods");
		var response = await _httpClient.SendAsync(request);
		return await UnwrapApiResponseAsync<List<ClaimPeriodSummaryDto>>(response,
			"Failed to retrieve claim periods");
	}

	public async Task<ServiceDocumentClaimsDto?> GetClaimsForDocumentAsync(int serviceDocumentId)
	{
		var request = CreateAuthenticatedRequest(HttpMethod.Get,
			$"api/serviceclaims/document/{serviceDocumentId}");
		var response = await _httpClient.SendAsync(request);

		// A document with no claims record gives null on 404, while other failures still go
		// through UnwrapApiResponseAsync.
		if (response.StatusCode == HttpStatusCode.NotFound)
			return null;

		return await UnwrapApiResponseAsync<ServiceDocumentClaimsDto?>(response, "Failed to retrieve claims");
	}
}
