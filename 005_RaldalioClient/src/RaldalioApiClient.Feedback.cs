/*
 * Client-side HTTP calls for claim read reports with their invoice PDFs, app feedback and its
 * notes, help questions, funding ledger entries, service claims and payment arrangements. Each
 * method builds a request with CreateAuthenticatedRequest and attaches a JSON body where there is
 * one. It sends the request through the shared _httpClient and passes the response to
 * UnwrapApiResponseAsync or ValidateApiResponseAsync, along with the message to use if the call
 * fails. Where a file goes with a record, the record is posted first and the id the server returns
 * names the upload; a failed invoice upload deletes the record again, while a failed screen
 * picture only makes PictureSent false. Ledger posts go through PostForReferenceAsync and
 * PostForRefusalAsync instead, which read the server's message themselves and return it as text.
 */
using System.Net;
using Raldalio.Client.Offline.Items;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.Help;
using Raldalio.Application.Interfaces;

namespace Raldalio.Client;

/// <summary>
/// HTTP implementation of the application interface.
/// </summary>
public partial class RaldalioApiClient : IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender, ICommunityApi
{
    #region Claim PDF messages

    /// <summary>Claim read reports that are waiting to be read.</summary>
    public async Task<List<ClaimReadReportDto>> GetClaimReadReportsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/claim-read-reports");
        var response = await _httpClient.SendAsync(request);

        // A null payload is turned into an empty list, so callers can loop over the result without
        // checking for null.
        return await UnwrapApiResponseAsync<List<ClaimReadReportDto>>(response, "Failed to retrieve the unread claims")
               ?? new List<ClaimReadReportDto>();
    }

    /// <summary>Reports an invoice PDF and uploads the file with it.</summary>
    public async Task<int> ReportClaimReadAsync(CreateClaimReadReportRequest report, byte[] pdf)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/claim-read-reports");
        request.Content = JsonContent.Create(report);
        var response = await _httpClient.SendAsync(request);

        // The record must exist before the upload, because its id is the key the PDF is filed
        // under in UploadDocumentAsync.
        var id = await UnwrapApiResponseAsync<int>(response, "The invoice was not reported");

        // If the file does not go up, the record does not stay either:
        // a record with no invoice has nothing behind it
        try
        {
            await UploadDocumentAsync("ClaimReadReport", id.ToString(), "Invoice", report.FileName, "application/pdf", pdf);
        }
        catch
        {
            try
            {
                // Deletes the record just created, using the id returned above, so no report is
                // left without its invoice.
                var undo = CreateAuthenticatedRequest(HttpMethod.Delete, ApiEndpoints.ClaimReadReports.ById(id));
                await _httpClient.SendAsync(undo);
            }
            catch
            {
                // Removing the record is best effort; the upload failure is rethrown below
            }
            // A bare throw rethrows the upload's exception with its stack, so the caller sees why
            // the file failed and never sees the deletion error.
            throw;
        }

        return id;
    }

    /// <summary>Fills this report's answers from its claim</summary>
    public async Task SetClaimReadAnswersFromClaimAsync(int reportId, ClaimReadAnswersFromClaimRequest answers)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.ClaimReadReports.AnswersFromClaim(reportId));
        request.Content = JsonContent.Create(answers);
        var response = await _httpClient.SendAsync(request);

        // Only success or failure matters here, so the response is validated and no payload is
        // read.
        await ValidateApiResponseAsync(response, "The claim's values were not added to the report");
    }

    /// <summary>Saves the report's sheet</summary>
    public async Task UpdateClaimReadReportAsync(int reportId, UpdateClaimReadReportRequest update)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.ClaimReadReports.ById(reportId));
        request.Content = JsonContent.Create(update);
        var response = await _httpClient.SendAsync(request);

        await ValidateApiResponseAsync(response, "The report was not saved");
    }

    /// <summary>
    /// Returns the report as the server holds it after the check, so the caller can refresh its
    /// copy from the reply.
    /// </summary>
    public async Task<ClaimReadReportDto> CheckClaimReadReportAsync(int reportId, CheckClaimReadReportRequest check)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.ClaimReadReports.Check(reportId));
        request.Content = JsonContent.Create(check);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<ClaimReadReportDto>(response, "The read was not recorded");
    }

    #endregion

    #region App feedback

    /// <summary>Raised from the client side, by the person who hit the problem.</summary>
    public async Task<(int Id, bool PictureSent)> SendFeedbackAsync(SendFeedbackRequest feedback, byte[]? picture)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/app-feedback");
        request.Content = JsonContent.Create(feedback);
        var response = await _httpClient.SendAsync(request);

        // The feedback is already stored once this returns; everything after it only concerns the
        // picture.
        var id = await UnwrapApiResponseAsync<int>(response, "The feedback was not sent");
        // A null or zero-length picture skips the upload entirely and reports PictureSent as
        // false.
        if (picture is null || picture.Length <= 0)
            return (id, false);

        try
        {
            // The file name is built from the new feedback id, so feedback 17 uploads as
            // screen-17.png.
            await UploadDocumentAsync("FeedbackReport", id.ToString(), "Screen",
                $"screen-{id}.png", "image/png", picture);
            return (id, true);
        }
        catch
        {
            // The note itself arrived. The picture is a bonus; never block the person
            return (id, false);
        }
    }

    /// <summary>The feedback this person has sent</summary>
    public async Task<List<FeedbackSentDto>> GetMyFeedbackAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/app-feedback/mine");
        var response = await _httpClient.SendAsync(request);

        // As with the other list reads, a null payload becomes an empty list.
        return await UnwrapApiResponseAsync<List<FeedbackSentDto>>(response, "Your feedback did not load")
               ?? new List<FeedbackSentDto>();
    }

    #region Ask Raldalio and the handbook

    /// <summary>Whether asking a question is available</summary>
    public async Task<bool> HelpAskAvailableAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/help/ask");
        var response = await _httpClient.SendAsync(request);

        // The server's boolean answer is returned as is; a failed call goes through
        // UnwrapApiResponseAsync with the message below.
        return await UnwrapApiResponseAsync<bool>(response, "Ask Raldalio did not answer");
    }

    /// <summary>
    /// Asks the question.
    /// </summary>
    public async Task<AskHelpAnswer> AskHelpAsync(AskHelpRequest ask, CancellationToken cancellationToken = default)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/help/ask");
        // AsksClaude is applied to the request before the body is set, so whatever it adds is sent
        // with the question.
        AsksClaude(request);
        request.Content = JsonContent.Create(ask);
        // The cancellation token reaches only the send; the read of the answer in
        // UnwrapApiResponseAsync below is not given it.
        var response = await _httpClient.SendAsync(request, cancellationToken);

        return await UnwrapApiResponseAsync<AskHelpAnswer>(response, "Raldalio did not answer. Try again in a moment.");
    }

    /// <summary>What this person has asked before</summary>
    public async Task<List<HelpConversationDto>> GetMyHelpConversationsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/help/conversations");
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<List<HelpConversationDto>>(response, "Your earlier questions did not load")
               ?? new List<HelpConversationDto>();
    }

    /// <summary>Is the answer right.</summary>
    public async Task RateHelpAnswerAsync(int conversationId, RateHelpRequest rate)
    {
        // The conversation id goes into the route from ApiEndpoints.Help.Rate, and the rating
        // itself travels in the body.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Help.Rate(conversationId));
        request.Content = JsonContent.Create(rate);
        var response = await _httpClient.SendAsync(request);

        await ValidateApiResponseAsync(response, "That was not saved");
    }

    #endregion

    /// <summary>
    /// Reads every feedback report from the same route that SendFeedbackAsync posts to, but with
    /// GET; a null payload becomes an empty list.
    /// </summary>
    public async Task<List<FeedbackReportDto>> GetFeedbackReportsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/app-feedback");
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<List<FeedbackReportDto>>(response, "Failed to retrieve the feedback")
               ?? new List<FeedbackReportDto>();
    }

    /// <summary>
    /// Loads one report by id, using the same route that AnswerFeedbackAsync writes to with PUT.
    /// </summary>
    public async Task<FeedbackReportDto> GetFeedbackReportAsync(int reportId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.AppFeedback.ById(reportId));
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<FeedbackReportDto>(response, "The report did not load");
    }

    /// <summary>
    /// The answer is saved with a PUT to the report's own route, and the updated report comes back
    /// for the caller to show.
    /// </summary>
    public async Task<FeedbackReportDto> AnswerFeedbackAsync(int reportId, AnswerFeedbackRequest answer)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.AppFeedback.ById(reportId));
        request.Content = JsonContent.Create(answer);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<FeedbackReportDto>(response, "The answer was not saved");
    }

    /// <summary>
    /// Both filters are optional, and only those that are given are added to the query string.
    /// </summary>
    public async Task<FeedbackWatch> WatchFeedbackAsync(int? afterId, DateTime? activitySince = null)
    {
        var query = new List<string>();
        // For example, afterId 42 with no time gives api/app-feedback/watch?afterId=42, and with
        // neither value the bare watch path is used.
        if (afterId is int newest)
            query.Add($"afterId={newest}");
        // SpecifyKind only relabels the value as UTC without converting it, so the caller must
        // already pass UTC; the round-trip format with a trailing Z and the invariant culture keep
        // the text the same on every machine.
        if (activitySince is DateTime since)
            query.Add("activitySince=" + Uri.EscapeDataString(DateTime.SpecifyKind(since, DateTimeKind.Utc)
                .ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", System.Globalization.CultureInfo.InvariantCulture)));

        var url = query.Count == 0 ? "api/app-feedback/watch" : "api/app-feedback/watch?" + string.Join('&', query);
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<FeedbackWatch>(response, "Failed to read what feedback has arrived");
    }

    /// <summary>My own side of one report</summary>
    public async Task<FeedbackMineDto> GetMyFeedbackReportAsync(int reportId)
    {
        // MineOne addresses the person's own view of the report, which is separate from the ById
        // route the reports list uses.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.AppFeedback.MineOne(reportId));
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<FeedbackMineDto>(response, "Your report did not load");
    }

    /// <summary>Change the wording of this person's own report</summary>
    public async Task<FeedbackMineDto> ChangeMyFeedbackAsync(int reportId, ChangeFeedbackRequest change)
    {
        // The change is a PUT to the same MineOne route that GetMyFeedbackReportAsync reads, and
        // the updated view is returned.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.AppFeedback.MineOne(reportId));
        request.Content = JsonContent.Create(change);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<FeedbackMineDto>(response, "The change was not saved");
    }

    /// <summary>
    /// Adds a note, with an optional screen picture, to this person's own report, and returns the
    /// new note's id with whether the picture went up.
    /// The note goes first; the picture joins it after, the way a first report's does,
    /// because the picture belongs to the note it accompanies.
    /// </summary>
    public async Task<(int NoteId, bool PictureSent)> AddToMyFeedbackAsync(
        int reportId, AddFeedbackNoteRequest note, byte[]? picture, bool stillHappening = false)
    {
        // stillHappening chooses the endpoint: the still-happening route when true, the plain
        // notes route otherwise, with the same body either way.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, stillHappening
            ? ApiEndpoints.AppFeedback.MineStillHappening(reportId)
            : ApiEndpoints.AppFeedback.MineNotes(reportId));
        request.Content = JsonContent.Create(note);
        var response = await _httpClient.SendAsync(request);

        var id = await UnwrapApiResponseAsync<int>(response, "It was not added");
        // A null or empty picture returns straight away with PictureSent false, the same rule
        // SendFeedbackAsync follows.
        if (picture is null || picture.Length <= 0)
            return (id, false);

        try
        {
            // The picture is filed against the note id and named with both ids, so note 12 on
            // report 5 uploads as screen-5-12.png.
            await UploadDocumentAsync("FeedbackNote", id.ToString(), "Screen",
                $"screen-{reportId}-{id}.png", "image/png", picture);
            return (id, true);
        }
        catch
        {
            // The note itself arrived; the picture is the bonus
            return (id, false);
        }
    }

    /// <summary>Take this person's own report back, and say why</summary>
    public async Task<FeedbackMineDto> WithdrawMyFeedbackAsync(int reportId, WithdrawFeedbackRequest withdraw)
    {
        // Withdrawing is a POST carrying the reason, and the person's updated view of the report
        // is returned.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.AppFeedback.MineWithdraw(reportId));
        request.Content = JsonContent.Create(withdraw);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<FeedbackMineDto>(response, "It was not withdrawn");
    }

    /// <summary>Send this person's own report again</summary>
    public async Task<FeedbackMineDto> SendMyFeedbackAgainAsync(int reportId)
    {
        // No body is sent; the report id in the route is all the server gets.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.AppFeedback.MineSendAgain(reportId));
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<FeedbackMineDto>(response, "It was not sent again");
    }

    /// <summary>
    /// One call covers both directions: cleared true clears the listed reports and false puts them
    /// back, and the error message follows the same flag.
    /// </summary>
    public async Task<int> ClearFeedbackAsync(IReadOnlyList<int> reportIds, bool cleared)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/app-feedback/clear");
        // The ids and the flag are wrapped in a ClearFeedbackRequest, and the server's integer
        // reply is returned unchanged.
        request.Content = JsonContent.Create(new ClearFeedbackRequest(reportIds, cleared));
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<int>(response,
            cleared ? "The reports were not cleared" : "The reports were not put back");
    }

    /// <summary>
    /// Answers are sent in one POST, and the server's summary of the import is returned as an
    /// ImportFeedbackAnswersResult.
    /// </summary>
    public async Task<ImportFeedbackAnswersResult> ImportFeedbackAnswersAsync(ImportFeedbackAnswersRequest answers)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/app-feedback/answers");
        request.Content = JsonContent.Create(answers);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<ImportFeedbackAnswersResult>(response, "The answers were not imported");
    }

    /// <summary>
    /// Returns the integer the server sends for the person's new feedback answers.
    /// </summary>
    public async Task<int> GetMyNewFeedbackAnswersAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/app-feedback/mine/new");
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<int>(response, "The new answers to your feedback were not counted");
    }

    /// <summary>May this person mark a report urgent</summary>
    public async Task<bool> MayMarkFeedbackUrgentAsync()
    {
        // Any failure to ask reads as "no"
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/app-feedback/urgent");
            var response = await _httpClient.SendAsync(request);
            // A failure status returns false before unwrapping, so the failure message below is
            // never used for it.
            if (!response.IsSuccessStatusCode)
                return false;

            return await UnwrapApiResponseAsync<bool>(response, "Whether you may mark feedback urgent was not read");
        }
        catch (Exception)
        {
            // Exceptions from the send or from the unwrap both end here, so this method never
            // throws and callers can treat false as not allowed.
            return false;
        }
    }

    /// <summary>
    /// This is a POST with no body, and the server's integer reply is returned.
    /// </summary>
    public async Task<int> MarkMyFeedbackSeenAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/app-feedback/mine/seen");
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<int>(response, "Your feedback's answers were not marked as read");
    }

    /// <summary>
    /// Marks just one report, through the MineOneSeen route, and returns the server's boolean
    /// reply.
    /// </summary>
    public async Task<bool> MarkMyFeedbackReportSeenAsync(int id)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.AppFeedback.MineOneSeen(id));
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<bool>(response, "The answer to your feedback was not marked as read");
    }

    #endregion


    /// <summary>
    /// Ledger adjustments, reversals and receipts use PostForReferenceAsync, so the caller gets
    /// either a reference number or the message to show, never both.
    /// </summary>
    public Task<(string? ReferenceNumber, string? Refusal)> CreateAdjustmentAsync(Raldalio.Application.DTOs.Funding.CreateAdjustmentRequest request)
        => PostForReferenceAsync("api/funding/ledger/adjustments", request, "Failed to raise the adjustment");

    public Task<(string? ReferenceNumber, string? Refusal)> ReverseAdjustmentAsync(int adjustmentId, Raldalio.Application.DTOs.Funding.ReverseAdjustmentRequest request)
        => PostForReferenceAsync($"api/funding/ledger/adjustments/{adjustmentId}/reverse", request, "Failed to reverse the adjustment");

    /// <summary>
    /// The claim move and the deposit actions below use PostForRefusalAsync, where null means
    /// recorded and any text is the reason it was not.
    /// </summary>
    public Task<string?> MoveClaimAsync(int claimId, Raldalio.Application.DTOs.Funding.MoveClaimRequest request)
        => PostForRefusalAsync($"api/funding/ledger/claims/{claimId}/move", request);

    public Task<(string? ReferenceNumber, string? Refusal)> CreateReceiptAsync(Raldalio.Application.DTOs.Funding.CreateReceiptRequest request)
        => PostForReferenceAsync("api/funding/ledger/receipts", request, "Failed to record the receipt");

    /// <summary>
    /// Returns null when the server has no deposit for this client.
    /// </summary>
    public async Task<Raldalio.Application.DTOs.Funding.ClientDepositDto?> GetDepositAsync(int clientId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/funding/ledger/deposit/{clientId}");
        var response = await _httpClient.SendAsync(request);
        // Nothing recorded is a normal answer, not a failure
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Funding.ClientDepositDto>(response, "Failed to retrieve the deposit");
    }

    public Task<string?> RecordDepositAsync(int clientId, Raldalio.Application.DTOs.Funding.RecordDepositRequest request)
        => PostForRefusalAsync($"api/funding/ledger/deposit/{clientId}/record", request);

    public Task<string?> RefundDepositAsync(int clientId, Raldalio.Application.DTOs.Funding.RefundDepositRequest request)
        => PostForRefusalAsync($"api/funding/ledger/deposit/{clientId}/refund", request);

    public Task<string?> RecordDepositExitDecisionAsync(int clientId, Raldalio.Application.DTOs.Funding.RecordDepositExitDecisionRequest request)
        => PostForRefusalAsync($"api/funding/ledger/deposit/{clientId}/exit-decision", request);

    /// <summary>
    /// Posts to a ledger endpoint whose answer is a reference number on success, the office's
    /// own words on a refusal (which no failure status marks), and one sentence otherwise.
    /// </summary>
    private async Task<(string? ReferenceNumber, string? Refusal)> PostForReferenceAsync<TRequest>(
        string url, TRequest body, string fallback)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, url);
        request.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        // reply stays null if the body is not the expected JSON, and the return below then falls
        // back to the fixed sentence.
        ApiResponse<string?>? reply = null;
        try { reply = await response.Content.ReadFromJsonAsync<ApiResponse<string?>>(_jsonOptions); }
        catch { /* a nonsense body is handled below */ }

        // All three must hold to count as success: a success status, IsSuccess true, and a
        // non-empty reference; a 200 that carries an empty Data still goes to the refusal branch.
        if (response.IsSuccessStatusCode && reply is { IsSuccess: true } && reply.Data is string reference && reference.Length > 0)
            return (reference, null);

        // The server's message is used whenever the body could be read, even under a failure
        // status; for example, a 500 with an unreadable body gives (null, fallback).
        return (null, reply?.Message ?? fallback);
    }

    private async Task<string?> PostForRefusalAsync<TRequest>(string url, TRequest body)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, url);
        request.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        ApiResponse<bool>? reply = null;
        // ApiResponse of bool is read only for its IsSuccess flag and its Message; the boolean
        // Data itself is never looked at.
        try { reply = await response.Content.ReadFromJsonAsync<ApiResponse<bool>>(_jsonOptions); }
        catch { /* a nonsense body comes back as its status */ }

        // Success needs both a success status and IsSuccess true; a 200 with IsSuccess false
        // returns the server's Message, and an unreadable body returns the fixed sentence.
        return response.IsSuccessStatusCode && reply is { IsSuccess: true }
            ? null
            // A refusal by the server is a statement, not a failure: read it whether or
            // not the status marks one
            : reply?.Message ?? "That could not be recorded.";
    }

    /// <summary>
    /// The server's integer reply is returned to the caller unchanged.
    /// </summary>
    public async Task<int> CreateClaimAsync(CreateServiceClaimRequest createRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/serviceclaims");
        request.Content = JsonContent.Create(createRequest);

        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<int>(response, "Failed to record the claim");
    }

    /// <summary>
    /// The claim id goes in the route and the changes in the body; nothing is returned beyond
    /// success or an error from the validation.
    /// </summary>
    public async Task UpdateClaimAsync(int claimId, UpdateServiceClaimRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/serviceclaims/{claimId}");
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to update the claim");
    }

    public async Task DeleteClaimAsync(int claimId, string? reason = null)
    {
        // With no reason, the DELETE goes out with no body at all.
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/serviceclaims/{claimId}");
        // The reason rides in the body: it can be sentences long
        if (!string.IsNullOrEmpty(reason))
            request.Content = JsonContent.Create(new DeleteServiceClaimRequest { Reason = reason });

        // The same call is used with or without a body, and ValidateApiResponseAsync decides
        // success from the response.
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to delete the claim");
    }
    /// <summary>
    /// Payment arrangements are looked up by the service client's id in the route.
    /// </summary>
    public async Task<List<PaymentArrangementDto>> GetPaymentArrangementsAsync(int serviceClientId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/paymentarrangements/client/{serviceClientId}");
        var response = await _httpClient.SendAsync(request);

        // This returns whatever UnwrapApiResponseAsync gives; unlike the feedback lists above, it
        // does not turn null into an empty list.
        return await UnwrapApiResponseAsync<List<PaymentArrangementDto>>(response, "Failed to retrieve payees");
    }

    /// <summary>
    /// The funding overview is read with one GET that has no parameters.
    /// </summary>
    public async Task<List<Raldalio.Application.DTOs.Funding.FundingAuthorisationRowDto>> GetFundingAuthorisationsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/funding/authorisations");
        var response = await _httpClient.SendAsync(request);

        // The rows are returned as they were unwrapped from the response, with no fallback to an
        // empty list.
        return await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Funding.FundingAuthorisationRowDto>>(response, "Failed to retrieve the funding overview");
    }
}
