/*
 * Wraps the server's service-claim, funding-ledger, claim-generation and invoice-run endpoints for
 * the rest of the client. Every method builds its request with CreateAuthenticatedRequest, sends
 * it on the shared _httpClient and reads the reply in one of two ways. Read methods hand the
 * response to UnwrapApiResponseAsync and swap a null result for an empty list or default object,
 * and several first map a 404 to null. Action methods parse the ApiResponse envelope themselves
 * and return a (result, error) pair, so a server refusal comes back as text rather than as an
 * exception. Most invoice actions share InvoiceActAsync, which returns the refreshed run detail
 * after each change.
 */
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Community;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Payments;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Offline;
using Raldalio.Core.Enums;
using Polly;
using Polly.Extensions.Http;

namespace Raldalio.Client;

/// <summary>
/// HTTP client for communicating with the Raldalio API server
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, Raldalio.Client.Offline.Items.IReceiptVerifier, Raldalio.Client.Offline.Items.IHeldNoteSender, Raldalio.Client.Offline.Items.IHeldJournalSender
{
    /// <summary>
    /// Returns null on 404 so callers can tell a missing document apart from other failures, which
    /// go to UnwrapApiResponseAsync with the message below.
    /// </summary>
    public async Task<SupportProjectionDto?> GetSupportProjectionAsync(int serviceDocumentId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/serviceclaims/document/{serviceDocumentId}/projected");
        var response = await _httpClient.SendAsync(request);
        // The status check has to come before unwrapping; otherwise a 404 would go through the
        // same failure handling as any other error instead of giving null.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<SupportProjectionDto>(
            response, "Failed to work out what is not claimed yet");
    }

    public async Task<List<ServiceClaimListDto>> GetAccrualClaimsForClientAsync(int clientId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/serviceclaims/client/{clientId}/accrual");
        var response = await _httpClient.SendAsync(request);
        // A null unwrap result becomes an empty list, so callers can iterate without a null check.
        return await UnwrapApiResponseAsync<List<ServiceClaimListDto>>(
                   response, "Failed to retrieve the accrual statement")
               ?? new List<ServiceClaimListDto>();
    }

    /// <summary>
    /// Passing the null literal can only bind to the int? overload, so this call reaches the
    /// private worker and sends no exceptId.
    /// </summary>
    public Task<List<ServiceClaimListDto>> FindSameInvoiceAsync(
        int clientId, int paymentInformationId, string reference)
        => FindSameInvoiceAsync(clientId, paymentInformationId, reference, null);

    /// <summary>
    /// The cast to int? matters: without it the call would match this same int overload and recurse
    /// forever.
    /// </summary>
    public Task<List<ServiceClaimListDto>> FindSameInvoiceAsync(
        int clientId, int paymentInformationId, string reference, int exceptId)
        => FindSameInvoiceAsync(clientId, paymentInformationId, reference, (int?)exceptId);

    /// <summary>
    /// Shared worker for both public overloads; exceptId is optional and is added to the query only
    /// when it has a value.
    /// </summary>
    private async Task<List<ServiceClaimListDto>> FindSameInvoiceAsync(
        int clientId, int paymentInformationId, string reference, int? exceptId)
    {
        // For example, exceptId 42 gives "&exceptId=42", and null gives an empty string, so the
        // parameter is left out.
        var vary = exceptId is { } id ? $"&exceptId={id}" : string.Empty;
        // The reference is escaped because it is free text; "A/1 2" is sent as "A%2F1%202", so
        // slashes and spaces cannot break the query.
        var request = CreateAuthenticatedRequest(HttpMethod.Get,
            $"api/serviceclaims/client/{clientId}/same-invoice" +
            $"?paymentInformationId={paymentInformationId}&reference={Uri.EscapeDataString(reference)}" + vary);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<ServiceClaimListDto>>(
                   response, "Failed to check the invoice number")
               ?? new List<ServiceClaimListDto>();
    }

    public async Task<List<FundingMovementDto>> GetLedgerMovementsAsync(int serviceDocumentId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/funding/ledger/document/{serviceDocumentId}");
        var response = await _httpClient.SendAsync(request);
        // Ledger movements for one service document; an empty list stands in when the unwrap gives
        // null.
        return await UnwrapApiResponseAsync<List<FundingMovementDto>>(
                   response, "Failed to retrieve the ledger")
               ?? new List<FundingMovementDto>();
    }

    /// <summary>
    /// take defaults to 8 and is always sent; the search text is optional.
    /// </summary>
    public async Task<FundedAuthorisationSearchDto> SearchFundedAuthorisationsAsync(
        string? query, int take = 8)
    {
        var url = $"api/funding/ledger/authorisations?take={take}";
        // A null, empty or whitespace-only query is left out entirely, so the server receives only
        // take, e.g. "authorisations?take=8".
        if (!string.IsNullOrWhiteSpace(query))
            url += "&q=" + Uri.EscapeDataString(query);
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        // A null result becomes a new, empty search DTO rather than null, matching the
        // non-nullable return type.
        return await UnwrapApiResponseAsync<FundedAuthorisationSearchDto>(
                   response, "Failed to search service authorisations")
               ?? new FundedAuthorisationSearchDto();
    }

    /// <summary>
    /// Same 404-to-null pattern as GetSupportProjectionAsync, here for a single authorisation.
    /// </summary>
    public async Task<FundedAuthorisationDto?> GetFundedAuthorisationAsync(int serviceDocumentId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/funding/ledger/authorisations/{serviceDocumentId}");
        var response = await _httpClient.SendAsync(request);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<FundedAuthorisationDto>(
            response, "Failed to open the service authorisation");
    }

    public async Task<List<GenerationPassDto>> GetGenerationPassesAsync()
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, "api/payments/generation/passes");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<GenerationPassDto>>(
                   response, "Failed to retrieve the generation passes")
               ?? new List<GenerationPassDto>();
    }

    /// <summary>
    /// One pass with its detail; a 404 gives null while the list call above gives an empty list on
    /// a null result.
    /// </summary>
    public async Task<GenerationPassDetailDto?> GetGenerationPassAsync(int passId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/generation/passes/{passId}");
        var response = await _httpClient.SendAsync(request);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<GenerationPassDetailDto>(
            response, "Failed to retrieve the generation pass");
    }

    public async Task<List<GenerationReadyDto>> GetGenerationReadinessAsync()
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, "api/payments/generation/readiness");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<GenerationReadyDto>>(
                   response, "Failed to read what is ready to generate")
               ?? new List<GenerationReadyDto>();
    }

    /// <summary>
    /// Reads a proposal only; nothing is committed until CommitGenerationAsync posts for the same
    /// kind.
    /// </summary>
    public async Task<GenerationProposalDto?> ProposeGenerationAsync(GenerationKind kind)
    {
        // The enum is cast to int, so the path carries its numeric value rather than its name.
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/generation/propose/{(int)kind}");
        var response = await _httpClient.SendAsync(request);
        // There is no 404 check here, so every failure, a missing proposal included, goes through
        // UnwrapApiResponseAsync.
        return await UnwrapApiResponseAsync<GenerationProposalDto>(
            response, "Failed to work out what this pass would commit");
    }

    /// <summary>
    /// This lookup and the two that follow each fetch one claim view, keyed in turn by service
    /// line, service claim and generation line id, and each maps 404 to null.
    /// </summary>
    public async Task<GenerationClaimDetailDto?> GetSupportClaimDetailAsync(int serviceLineId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/generation/propose/support/{serviceLineId}");
        var response = await _httpClient.SendAsync(request);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<GenerationClaimDetailDto>(
            response, "Failed to read this claim");
    }

    public async Task<GenerationLineDto?> GetClaimRunLineAsync(int serviceClaimId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/generation/claims/{serviceClaimId}/line");
        var response = await _httpClient.SendAsync(request);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<GenerationLineDto>(
            response, "Failed to read this claim");
    }

    public async Task<GenerationClaimDetailDto?> GetCommittedClaimDetailAsync(int generationLineId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/generation/lines/{generationLineId}");
        var response = await _httpClient.SendAsync(request);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<GenerationClaimDetailDto>(
            response, "Failed to read this claim");
    }

    /// <summary>
    /// Returns either the created pass or an error message, never both; the error prefers the
    /// server's own message.
    /// </summary>
    public async Task<(GenerationPassDto? Pass, string? Error)> CommitGenerationAsync(
        GenerationKind kind, GenerationCommitRequest? commit = null)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/payments/generation/commit/{(int)kind}");
        // A null commit is replaced by an empty GenerationCommitRequest, so a JSON body is always
        // sent; this call uses JsonContent's default serializer options, not _jsonOptions.
        request.Content = JsonContent.Create(commit ?? new GenerationCommitRequest());

        var response = await _httpClient.SendAsync(request);
        ApiResponse<GenerationPassDto>? parsed = null;
        // Any read failure, such as a non-JSON or empty body, is swallowed and leaves parsed null,
        // so the fallback message is used below.
        try
        {
            parsed = await response.Content
                .ReadFromJsonAsync<ApiResponse<GenerationPassDto>>(_jsonOptions);
        }
        catch { /* fall through to the HTTP status */ }

        // Success needs all three: a 2xx status, IsSuccess true and non-null Data. A 200 reply
        // with IsSuccess false still counts as an error.
        if (response.IsSuccessStatusCode && parsed is { IsSuccess: true, Data: not null })
            return (parsed.Data, null);

        // An error status whose body parsed still returns the server's Message; only an unreadable
        // body falls back to the fixed text.
        return (null, parsed?.Message ?? "The claims could not be created");
    }
    // ----- Invoice runs -----------------------------------------------------

    public async Task<List<InvoiceRunDto>> GetInvoiceRunsAsync()
    {
        // Lists all invoice runs; an empty list stands in for a null unwrap result.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/payments/invoices/runs");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<InvoiceRunDto>>(
                   response, "Failed to retrieve the invoice runs")
               ?? new List<InvoiceRunDto>();
    }

    public async Task<InvoiceRunDetailDto?> GetInvoiceRunAsync(int runId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/payments/invoices/runs/{runId}");
        var response = await _httpClient.SendAsync(request);
        // A 404 means no such run and gives null; other errors go to the unwrap.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<InvoiceRunDetailDto>(
            response, "Failed to retrieve the invoice run");
    }

    /// <summary>
    /// Claims behind one invoice line, keyed by line id rather than run id.
    /// </summary>
    public async Task<List<InvoiceLineClaimDto>> GetInvoiceLineClaimsAsync(int lineId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/invoices/lines/{lineId}/claims");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<InvoiceLineClaimDto>>(
                   response, "Failed to retrieve the claims behind that line")
               ?? new List<InvoiceLineClaimDto>();
    }

    /// <summary>
    /// Unlike the claims call, this one has no empty fallback and no 404 check, so it may return
    /// null.
    /// </summary>
    public async Task<InvoiceLineShiftsDto?> GetInvoiceLineShiftsAsync(int lineId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/invoices/lines/{lineId}/shifts");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<InvoiceLineShiftsDto>(
            response, "Failed to retrieve the shifts behind that line");
    }

    public async Task<InvoiceSetupDto> GetInvoiceSetupAsync(Raldalio.Core.Enums.InvoiceStream stream)
    {
        // The stream enum is interpolated directly, so the path carries its name, not its number
        // as in ProposeGenerationAsync.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/payments/invoices/setup/{stream}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<InvoiceSetupDto>(
                   response, "Failed to read the invoice run's setup")
               ?? new InvoiceSetupDto { Stream = stream };
    }

    public async Task<InvoiceNumberClashDto> CheckInvoiceNumberAsync(string number, int? exceptRunId)
    {
        // The number is escaped as free text; exceptRunId is added only when it has a value, e.g.
        // run 7 gives "&exceptRunId=7".
        var url = $"api/payments/invoices/number-check?number={Uri.EscapeDataString(number)}"
                  + (exceptRunId.HasValue ? $"&exceptRunId={exceptRunId.Value}" : string.Empty);
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<InvoiceNumberClashDto>(
                   response, "Failed to check the invoice number")
               ?? new InvoiceNumberClashDto();
    }

    /// <summary>
    /// The request body is serialised as JSON; the reply is the run detail that results.
    /// </summary>
    public Task<(InvoiceRunDetailDto? Run, string? Error)> GenerateInvoiceRunAsync(
        InvoiceGenerateRequest body)
        => InvoiceActAsync(HttpMethod.Post, "api/payments/invoices/generate", body,
            "Failed to generate the invoice run");

    /// <summary>
    /// Sends no body; the run id in the path is all the server gets.
    /// </summary>
    public Task<(InvoiceRunDetailDto? Run, string? Error)> InvoiceRunAsync(int runId)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/runs/{runId}/invoice", null,
            "Failed to invoice the run");

    public Task<(InvoiceRunDetailDto? Run, string? Error)> TopUpInvoiceRunAsync(
        int runId, InvoiceTopUpRequest body)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/runs/{runId}/top-up", body,
            "Failed to generate the top-up");

    public Task<(InvoiceRunDetailDto? Run, string? Error)> CatchUpInvoiceRunAsync(
        int runId, InvoiceCatchUpRequest body)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/runs/{runId}/catch-up", body,
            "Failed to generate the catch-up");

    /// <summary>
    /// Always sends a body, even when reason is null, because the wrapping request object itself is
    /// never null.
    /// </summary>
    public Task<(InvoiceRunDetailDto? Run, string? Error)> ExcludeInvoiceLineAsync(
        int lineId, string? reason)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/lines/{lineId}/exclude",
            new InvoiceLineDecisionRequest { Reason = reason },
            "Failed to take the line off");

    public Task<(InvoiceRunDetailDto? Run, string? Error)> MoveEndedServiceShiftsAsync(int alertId)
        => InvoiceActAsync(HttpMethod.Post,
            $"api/payments/invoices/alerts/{alertId}/move-shifts", null,
            "Failed to move the shifts");

    /// <summary>
    /// The flag picks both the endpoint and the fallback message: true posts to "add", false to
    /// "leave-off".
    /// </summary>
    public Task<(InvoiceRunDetailDto? Run, string? Error)> AddInvoiceLineToInvoiceAsync(
        int lineId, bool add)
        => InvoiceActAsync(HttpMethod.Post,
            add ? $"api/payments/invoices/lines/{lineId}/add"
                : $"api/payments/invoices/lines/{lineId}/leave-off",
            null, add ? "Failed to add the line" : "Failed to leave the line off");

    /// <summary>
    /// Same pattern: true posts to "bank", false to "unbank", each with its own fallback text.
    /// </summary>
    public Task<(InvoiceRunDetailDto? Run, string? Error)> BankInvoiceLineForTopUpAsync(
        int lineId, bool bank)
        => InvoiceActAsync(HttpMethod.Post,
            bank ? $"api/payments/invoices/lines/{lineId}/bank"
                 : $"api/payments/invoices/lines/{lineId}/unbank",
            null, bank ? "Failed to bank the hours" : "Failed to take the hours out of the bank");

    public Task<(InvoiceRunDetailDto? Run, string? Error)> PutBackInvoiceLineAsync(int lineId)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/lines/{lineId}/put-back", null,
            "Failed to put the line back");

    /// <summary>
    /// Write-off of banked hours and write-off of a line's credit are separate endpoints under the
    /// same line id.
    /// </summary>
    public Task<(InvoiceRunDetailDto? Run, string? Error)> WriteOffBankedHoursAsync(int lineId)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/lines/{lineId}/write-off-bank", null,
            "Failed to write the banked hours off");

    public Task<(InvoiceRunDetailDto? Run, string? Error)> WriteOffInvoiceLineAsync(int lineId)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/lines/{lineId}/write-off", null,
            "Failed to write the credit off");

    /// <summary>
    /// Returns null on success and an error message otherwise, the reverse of the tuple methods,
    /// which return the value first.
    /// </summary>
    public async Task<string?> DiscardInvoiceDraftAsync(int runId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Delete, $"api/payments/invoices/runs/{runId}");
        var response = await _httpClient.SendAsync(request);

        ApiResponse<bool>? parsed = null;
        // A body that cannot be read leaves parsed null, and the fixed text is used.
        try { parsed = await response.Content.ReadFromJsonAsync<ApiResponse<bool>>(_jsonOptions); }
        catch { }

        // Only IsSuccess is checked; the bool in Data is not looked at, so a successful envelope
        // carrying false still counts as discarded.
        return response.IsSuccessStatusCode && parsed is { IsSuccess: true }
            ? null
            : parsed?.Message ?? "Failed to throw the draft away";
    }

    public async Task<List<InvoiceExportFileDto>> ExportInvoiceRunAsync(int runId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/invoices/runs/{runId}/export");
        var response = await _httpClient.SendAsync(request);
        // Export files for one run; an empty list stands in when the unwrap gives null.
        return await UnwrapApiResponseAsync<List<InvoiceExportFileDto>>(
                   response, "Failed to export the invoice")
               ?? new List<InvoiceExportFileDto>();
    }

    public async Task<List<EglInvoiceDto>> GetEglInvoicesAsync(int runId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/invoices/runs/{runId}/egl-invoices");
        var response = await _httpClient.SendAsync(request);
        // Same empty-list fallback, for the run's EGL invoices.
        return await UnwrapApiResponseAsync<List<EglInvoiceDto>>(
                   response, "Failed to read the EGL invoices")
               ?? new List<EglInvoiceDto>();
    }

    /// <summary>
    /// Uses the same envelope parsing as InvoiceActAsync but for a timesheet DTO, returning the
    /// server message or a fixed fallback.
    /// </summary>
    public async Task<(InvoiceRunTimesheetDto? Timesheet, string? Error)> GetInvoiceRunTimesheetAsync(int runId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/payments/invoices/runs/{runId}/timesheet");
        var response = await _httpClient.SendAsync(request);
        ApiResponse<InvoiceRunTimesheetDto>? parsed = null;
        try { parsed = await response.Content.ReadFromJsonAsync<ApiResponse<InvoiceRunTimesheetDto>>(_jsonOptions); }
        catch { }
        return response.IsSuccessStatusCode && parsed is { IsSuccess: true, Data: not null }
            ? (parsed.Data, null)
            : (null, parsed?.Message ?? "Failed to read the run's timesheet");
    }

    /// <summary>
    /// Posts the funder file for a dry-run preview; ApplyFunderFileAsync sends the same request
    /// type to record it.
    /// </summary>
    public async Task<(FunderFilePreviewDto? Preview, string? Error)> PreviewFunderFileAsync(
        FunderFileRequest body)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post,
            "api/payments/invoices/funder-file/preview");
        // Unlike CommitGenerationAsync, this body is serialised with _jsonOptions.
        request.Content = JsonContent.Create(body, options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        ApiResponse<FunderFilePreviewDto>? parsed = null;
        try { parsed = await response.Content.ReadFromJsonAsync<ApiResponse<FunderFilePreviewDto>>(_jsonOptions); }
        catch { }
        return response.IsSuccessStatusCode && parsed is { IsSuccess: true, Data: not null }
            ? (parsed.Data, null)
            : (null, parsed?.Message ?? "Failed to read the funder's file");
    }

    public Task<(InvoiceRunDetailDto? Run, string? Error)> ApplyFunderFileAsync(
        FunderFileRequest body)
        => InvoiceActAsync(HttpMethod.Post, "api/payments/invoices/funder-file", body,
            "Failed to record the funder's file");

    /// <summary>
    /// The route may be null; it is still sent, wrapped in an InvoiceRouteRequest whose Route is
    /// null.
    /// </summary>
    public Task<(InvoiceRunDetailDto? Run, string? Error)> SetInvoiceLineRouteAsync(
        int lineId, RejectionRoute? route)
        => InvoiceActAsync(HttpMethod.Post,
            $"api/payments/invoices/lines/{lineId}/route",
            new Raldalio.Application.DTOs.Funding.InvoiceRouteRequest { Route = route },
            "Failed to record what happens to the line");

    /// <summary>
    /// Posts the re-invoice request against an existing run and returns the run detail the server
    /// sends back.
    /// </summary>
    public Task<(InvoiceRunDetailDto? Run, string? Error)> ReinvoiceRunAsync(
        int runId, InvoiceReinvoiceRequest body)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/runs/{runId}/reinvoice",
            body, "Failed to draft the re-invoice");

    public Task<(InvoiceRunDetailDto? Run, string? Error)> SetInvoiceLineDatesAsync(
        int lineId, InvoiceLineDatesRequest body)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/lines/{lineId}/dates",
            body, "Failed to change the line's dates");

    public Task<(InvoiceRunDetailDto? Run, string? Error)> SetInvoiceLineAmountAsync(
        int lineId, InvoiceLineAmountRequest body)
        => InvoiceActAsync(HttpMethod.Post, $"api/payments/invoices/lines/{lineId}/amount",
            body, "Failed to change the line's amount");

    /// <summary>
    /// Shared path for invoice actions: build, send, then turn the ApiResponse envelope into either
    /// the updated run or an error string.
    /// </summary>
    private async Task<(InvoiceRunDetailDto? Run, string? Error)> InvoiceActAsync(
        HttpMethod method, string url, object? body, string fallback)
    {
        var request = CreateAuthenticatedRequest(method, url);
        // With no body the request has no content at all, which is how the body-less actions post.
        if (body is not null)
            request.Content = JsonContent.Create(body, body.GetType(), options: _jsonOptions);

        var response = await _httpClient.SendAsync(request);
        ApiResponse<InvoiceRunDetailDto>? parsed = null;
        // A non-JSON reply such as an HTML error page throws here; it is swallowed so the status
        // check below still gives an answer.
        try { parsed = await response.Content.ReadFromJsonAsync<ApiResponse<InvoiceRunDetailDto>>(_jsonOptions); }
        catch { /* not JSON -- fall through to the HTTP status */ }

        // Success needs a 2xx status, IsSuccess true and non-null Data. Otherwise the server's
        // Message wins over the caller's fallback, which is used only when nothing parsed.
        return response.IsSuccessStatusCode && parsed is { IsSuccess: true, Data: not null }
            ? (parsed.Data, null)
            : (null, parsed?.Message ?? fallback);
    }
}
