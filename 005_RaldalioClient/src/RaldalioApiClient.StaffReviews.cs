using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Search;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Offline.Items;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Training;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Teams;

namespace Raldalio.Client;

/// <summary>
/// HTTP client for the Raldalio API.
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    /// <summary>
    /// Search client content at every visibility.
    /// </summary>
    public async Task<ContentSearchDto?> SearchContentAsync(
        string term,
        CancellationToken cancellationToken = default)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get,
            $"api/search/content?q={Uri.EscapeDataString(term)}");
        var response = await _httpClient.SendAsync(request, cancellationToken);
        return await UnwrapApiResponseAsync<ContentSearchDto>(
            response, "The search of notes and plans did not come back");
    }

    /// <summary>
    /// Decline an exit record that was recorded in error.
    /// </summary>
    public async Task<DeclinedExitDto?> DeclineServiceLineExitAsync(
        int serviceLineId,
        DeclineExitRequest declineRequest)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post,
            $"api/servicelines/{serviceLineId}/decline-exit");
        request.Content = JsonContent.Create(declineRequest);
        // This call passes no cancellation token, unlike SearchContentAsync, so once sent it
        // cannot be cancelled by the caller.
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<DeclinedExitDto>(response, "The exit was not declined");
    }

    /// <summary>
    /// Set whether a service's hours count on their own, or only when the list that takes them is marked.
    /// </summary>
    public async Task<ServiceTypeAssessmentsDto?> SetServiceTypeCountsOnHoursAsync(int serviceTypeId,
        bool counts)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Put, $"api/reference-catalog/servicetype/assessment/{serviceTypeId}/counts-on-hours");
        // Only the flag is sent. The reply is the service type's whole assessment, so callers can
        // refresh from it directly.
        request.Content = JsonContent.Create(new SetServiceTypeCountsOnHoursRequest { Counts = counts });
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ServiceTypeAssessmentsDto>(response, "Counts on Hours was not saved");
    }

    /// <summary>
    /// Set whether leaving a service ends one of its agreements.
    /// </summary>
    public async Task<ServiceTypeAssessmentsDto?> SetServiceTypeDocumentEndAsync(int serviceTypeId,
        bool? hours, bool? claims)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Put, $"api/reference-catalog/servicetype/assessment/{serviceTypeId}/document-end");
        // Either flag may be null, which sends a JSON null for that agreement. What null means to
        // the server is not decided here.
        request.Content = JsonContent.Create(new SetServiceTypeDocumentEndRequest { Hours = hours, Claims = claims });
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ServiceTypeAssessmentsDto>(response, "After the service authorisation ends was not saved");
    }

    ///<summary>
    /// Get the journals a staff member wrote, from the client caseload feed's own rows.
    ///</summary>
    public async Task<List<CaseloadFeedItemDto>?> GetJournalsWrittenByAsync(
        int authorId, int? take = null)
    {
        // The author ID is formatted with the invariant culture so the path never picks up
        // culture-specific digits.
        var url = string.Format(CultureInfo.InvariantCulture, "api/caseload/feed/written-by/{0}", authorId);
        // The take parameter is added only when a value is given; without it the server applies
        // its own default count.
        if (take.HasValue)
            url += $"?take={take.Value.ToString(CultureInfo.InvariantCulture)}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<CaseloadFeedItemDto>>(response, "The journals did not load");
    }

    /// <summary>
    /// Get one staff member's reviews, for the staff member card.
    /// </summary>
    public async Task<StaffReviewPersonDto?> GetStaffReviewPersonAsync(int userId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get,
            $"api/staff-reviews/people/{userId.ToString(CultureInfo.InvariantCulture)}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<StaffReviewPersonDto>(
            response, "Failed to read this person's reviews");
    }

    /// <summary>
    /// Get the staff reviews that fall due.
    /// </summary>
    public async Task<StaffReviewsDueDto?> GetStaffReviewsDueAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/staff-reviews/due");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<StaffReviewsDueDto>(response, "Failed to read the reviews due");
    }

    /// <summary>
    /// Open a review that has been brought forward, before its date.
    /// </summary>
    public async Task<OpenStaffReviewResultDto?> OpenStaffReviewAsync(int reviewId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post,
            $"api/staff-reviews/{reviewId.ToString(CultureInfo.InvariantCulture)}/open");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<OpenStaffReviewResultDto>(response, "The review did not open");
    }

    /// <summary>
    /// Read back the evidence for a staff review.
    /// </summary>
    public async Task<StaffReviewEvidenceDto?> GetStaffReviewEvidenceAsync(int reviewId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/staff-reviews/{reviewId.ToString(CultureInfo.InvariantCulture)}/evidence");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<StaffReviewEvidenceDto>(response, "Failed to read the review's evidence");
    }

    /// <summary>
    /// Reads the agency's rules for staff reviews.
    /// </summary>
    public async Task<StaffReviewSettingsDto?> GetStaffReviewSettingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/settings/staff-reviews");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<StaffReviewSettingsDto>(response,
            "Failed to get the staff reviews settings");
    }

    /// <summary>
    /// Changes the agency's rules for staff reviews.
    /// </summary>
    /// <remarks>
    /// Raises with the server's reason on a refusal, because a rejected change must say why.
    /// </remarks>
    public async Task<StaffReviewSettingsDto?> UpdateStaffReviewSettingsAsync(
        UpdateStaffReviewSettingsRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/settings/staff-reviews");
        request.Content = JsonContent.Create(updateRequest);
        var response = await _httpClient.SendAsync(request);
        // The server's reason is read before unwrapping, so a refused change throws
        // HttpRequestException with that reason instead of taking UnwrapApiResponseAsync's usual
        // failure path. The generic message is used only when no reason can be extracted.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(
                await ExtractErrorMessageAsync(response, "The staff reviews settings were not saved"));
        }

        return await UnwrapApiResponseAsync<StaffReviewSettingsDto>(response,
            "The staff reviews settings were not saved");
    }

    #region Staff review folders

    /// <summary>
    /// The template has a single {0} slot for the review ID, formatted invariantly. For example,
    /// ("api/staff-reviews/{0}/send", 42) gives "api/staff-reviews/42/send".
    /// </summary>
    private static string ReviewUrl(string template, int reviewId)
        => string.Format(CultureInfo.InvariantCulture, template, reviewId);

    /// <summary>
    /// One workflow write, with the token for this account and a refusal's reason surfaced.
    /// </summary>
    private async Task<FormMoveResultDto?> ReviewMoveAsync(
        HttpMethod method, string url, object? body, string failure)
    {
        var request = CreateAuthenticatedRequest(method, url);
        // A null body sends the request with no content at all. The runtime type is passed so a
        // derived request class serialises all of its own fields rather than only those of the
        // declared type.
        if (body != null)
            request.Content = JsonContent.Create(body, body.GetType());
        // Single send only.
        request.Options.Set(HttpConfig.NoRetryOption, true);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<FormMoveResultDto>(response, failure);
    }

    /// <summary>
    /// Where a review stands and what its actor may do.
    /// </summary>
    public async Task<StaffReviewWorkflowDto?> GetStaffReviewWorkflowAsync(int reviewId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, ReviewUrl("api/staff-reviews/{0}/workflow", reviewId));
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<StaffReviewWorkflowDto>(
            response, "Failed to read where the review stands");
    }

    /// <summary>Send the review to the reviewee's manager.</summary>
    public Task<FormMoveResultDto?> SendStaffReviewAsync(int reviewId, SendStaffReviewRequest request)
        => ReviewMoveAsync(HttpMethod.Post, ReviewUrl("api/staff-reviews/{0}/send", reviewId),
            request, "The review was not sent");

    /// <summary>Take the review back.</summary>
    public Task<FormMoveResultDto?> TakeBackStaffReviewAsync(int reviewId)
        => ReviewMoveAsync(HttpMethod.Post, ReviewUrl("api/staff-reviews/{0}/take-back", reviewId),
            null, "The review was not taken back");

    /// <summary>
    /// The reviewer approves a review and seals it.
    /// </summary>
    public Task<FormMoveResultDto?> ApproveStaffReviewAsync(int reviewId,
        ApproveStaffReviewRequest? request = null)
        => ReviewMoveAsync(HttpMethod.Post,
            ReviewUrl("api/staff-reviews/{0}/approve", reviewId),
            request, "The review was not approved");

    /// <summary>The reviewer sends a review back, with the reason, for correction.</summary>
    public Task<FormMoveResultDto?> ReturnStaffReviewAsync(int reviewId, string note)
        => ReviewMoveAsync(HttpMethod.Post, ReviewUrl("api/staff-reviews/{0}/return", reviewId),
            new ReturnStaffReviewRequest { Note = note }, "The review was not returned");

    /// <summary>Record or clear the date of the review's meeting.</summary>
    public Task<FormMoveResultDto?> SetStaffReviewMeetingAsync(int reviewId, DateTime? meetingOn)
        => ReviewMoveAsync(HttpMethod.Put, ReviewUrl("api/staff-reviews/{0}/meeting", reviewId),
            new StaffReviewMeetingRequest { MeetingOn = meetingOn }, "The meeting date was not saved");

    /// <summary>Remove the review, with the reason needed to file it.</summary>
    public Task<FormMoveResultDto?> RemoveStaffReviewAsync(
        int reviewId, RemoveStaffReviewRequest request)
        => ReviewMoveAsync(HttpMethod.Post, ReviewUrl("api/staff-reviews/{0}/remove", reviewId),
            request, "The review was not removed");

    /// <summary>
    /// Record the review's signatures.
    /// </summary>
    public Task<FormMoveResultDto?> SignStaffReviewAsync(int reviewId,
        SignStaffReviewRequest request)
        => ReviewMoveAsync(HttpMethod.Post,
            ReviewUrl("api/staff-reviews/{0}/sign", reviewId),
            request, "The signatures were not saved");

    /// <summary>
    /// File a signed copy that arrived by post or in person.
    /// </summary>
    /// <remarks>
    /// The one multipart write among the review actions, like <see cref="AddStaffReviewFileAsync"/>.
    /// </remarks>
    public async Task<FormMoveResultDto?> FileStaffReviewSignedCopyAsync(
        int reviewId, string fileName, byte[] pdf)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post,
            ReviewUrl("api/staff-reviews/{0}/signed-copy", reviewId));
        // Like AddStaffReviewFileAsync, the PDF goes up as a file part under MailFileField, which
        // is the same part name message attachments use, so the server reads both from one field.
        var content = new MultipartFormDataContent();
        var pdfContent = new ByteArrayContent(pdf);
        pdfContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/pdf");
        content.Add(pdfContent, MailFileField, fileName);
        request.Content = content;
        // A scanned copy can run to tens of megabytes over a slow link.
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        request.Options.Set(HttpConfig.NoRetryOption, true);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<FormMoveResultDto>(
            response, "The signed copy was not filed");
    }

    /// <summary>
    /// Record that the review went ahead on paper.
    /// </summary>
    public Task<FormMoveResultDto?> RecordStaffReviewOnPaperAsync(
        int reviewId, RecordStaffReviewOnPaperRequest request)
        => ReviewMoveAsync(HttpMethod.Post,
            ReviewUrl("api/staff-reviews/{0}/on-paper", reviewId),
            request, "The review was not recorded");

    /// <summary>
    /// File a signed copy of the review.
    /// </summary>
    /// <remarks>
    /// The bytes post as a multipart file part, never inline.
    /// </remarks>
    public async Task<StaffReviewFileResultDto?> AddStaffReviewFileAsync(
        int reviewId, string fileName, string? contentType, byte[] bytes)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, ReviewUrl("api/staff-reviews/{0}/files", reviewId));
        var content = new MultipartFormDataContent();
        var part = new ByteArrayContent(bytes);
        // A missing, empty or whitespace-only content type falls back to application/octet-stream,
        // so the file part always carries a media type.
        part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(
            string.IsNullOrWhiteSpace(contentType)
                ? "application/octet-stream"
                : contentType);
        // Same part name as message attachments.
        content.Add(part, MailFileField, fileName);
        request.Content = content;
        // A scan can run to tens of megabytes over a slow link.
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        request.Options.Set(HttpConfig.NoRetryOption, true);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<StaffReviewFileResultDto>(
            response, "The copy was not filed");
    }

    /// <summary>
    /// Remove a filed copy.
    /// </summary>
    public Task<FormMoveResultDto?> RemoveStaffReviewFileAsync(int reviewId, Guid documentId)
        => ReviewMoveAsync(HttpMethod.Delete,
            string.Format(CultureInfo.InvariantCulture,
                "api/staff-reviews/{0}/files/{1}", reviewId, documentId),
            null, "The copy was not removed");

    #endregion

    /// <summary>
    /// Read the staging answer as the standard envelope, or null when anything refuses: not
    /// JSON at all (a host's static error page) or a JSON body in some other shape.
    /// </summary>
    private ApiResponse<StagedUploadDto>? StagedEnvelope(byte[] body)
    {
        // Returning null is the single signal that the body was not a usable envelope. An empty
        // body returns null before deserialising, and only JSON or unsupported-type errors are
        // caught, so other exceptions still propagate.
        try
        {
            // Deserialize also returns null when the body is the JSON literal null, so callers
            // have to treat null as "no envelope" in every case.
            return body.Length == 0
                ? null
                : JsonSerializer.Deserialize<ApiResponse<StagedUploadDto>>(body, _jsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException)
        {
            return null;
        }
    }

    // -- Surveys in your community --------------------------------

    /// <summary>Read the surveys this account holds.</summary>
    public Task<SurveyListDto?> GetSurveysAsync()
        => SendJsonAsync<SurveyListDto>(HttpMethod.Get, "api/forms/surveys",
            null, "Failed to read the surveys");

    /// <summary>Read who a survey would go to from this account.</summary>
    public Task<SurveySendSetupDto?> GetSurveySetupAsync()
        => SendJsonAsync<SurveySendSetupDto>(HttpMethod.Get, "api/forms/surveys/setup",
            null, "Failed to read who a survey can go to");

    /// <summary>Send a survey.</summary>
    public Task<SurveyWriteResultDto?> SendSurveyAsync(SendSurveyRequest request)
        => SendJsonAsync<SurveyWriteResultDto>(HttpMethod.Post, "api/forms/surveys",
            request, "The survey was not sent");

    /// <summary>Read one survey's results.</summary>
    public Task<SurveyResultsDto?> GetSurveyResultsAsync(int sendId)
        => SendJsonAsync<SurveyResultsDto>(HttpMethod.Get, Id("api/forms/surveys/{0}", sendId),
            null, "Failed to read the survey's answers");

    /// <summary>Remind the people who have not answered.</summary>
    public Task<SurveyWriteResultDto?> RemindSurveyAsync(int sendId)
        => SendJsonAsync<SurveyWriteResultDto>(HttpMethod.Post, Id("api/forms/surveys/{0}/remind", sendId),
            null, "The reminder was not sent");

    /// <summary>Close a survey against further answers.</summary>
    public Task<SurveyWriteResultDto?> CloseSurveyAsync(int sendId)
        => SendJsonAsync<SurveyWriteResultDto>(HttpMethod.Post, Id("api/forms/surveys/{0}/close", sendId),
            null, "The survey was not closed");

    /// <summary>List the caller's own surveys still to be answered.</summary>
    public Task<List<SurveyInviteDto>?> GetMySurveysAsync()
        => SendJsonAsync<List<SurveyInviteDto>>(HttpMethod.Get, "api/forms/surveys/mine",
            null, "Failed to read your surveys");

    /// <summary>Step a survey back for now; not refused.</summary>
    public Task<SurveyWriteResultDto?> SurveyNotNowAsync(int sendId)
        => SendJsonAsync<SurveyWriteResultDto>(HttpMethod.Post, Id("api/forms/surveys/{0}/not-now", sendId),
            null, "Not now was not saved");

    /// <summary>Send the caller's answers.</summary>
    public Task<SurveyWriteResultDto?> AnswerSurveyAsync(int sendId, AnswerSurveyRequest request)
        => SendJsonAsync<SurveyWriteResultDto>(HttpMethod.Post, Id("api/forms/surveys/{0}/answer", sendId),
            request, "Your answers were not sent");

    // -- System teams --------------------------------

    /// <summary>
    /// Read the teams the agency administers and who is in each.
    /// </summary>
    public async Task<List<SystemTeamDto>?> GetSystemTeamsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/system-teams");
        var response = await _httpClient.SendAsync(request);
        // The reading is new; a host that has not yet carried it has no teams to show.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return new List<SystemTeamDto>();
        return await UnwrapApiResponseAsync<List<SystemTeamDto>>(response, "The system teams did not load");
    }

    /// <summary>
    /// Find the staff the picker may add to a team, by name.
    /// </summary>
    /// <remarks>
    /// GET with a query string: a search that changes nothing.
    /// </remarks>
    public async Task<List<SystemTeamPersonDto>?> FindSystemTeamStaffAsync(string? search)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.SystemTeams.Staff(search));
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<SystemTeamPersonDto>>(
            response, "Staff could not be found");
    }

    /// <summary>
    /// Replace who is in one of the agency's teams - the inclusive set.
    /// </summary>
    /// <remarks>
    /// The answer is the team itself, with the new membership.
    /// </remarks>
    public async Task<SystemTeamDto?> SaveSystemTeamMembersAsync(int role, List<int> userIds)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.SystemTeams.Members(role));
        // PUT replaces the whole membership. Anyone not listed in userIds is removed from the
        // team, and an empty list empties it. _jsonOptions is passed so the body follows the
        // client's own naming rules.
        request.Content = JsonContent.Create(new SystemTeamMembersRequest { UserIds = userIds }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<SystemTeamDto>(response, "Who is in the team was not saved");
    }

    #region Test people

    /// <summary>
    /// Filed clients a test person may be attached to.
    /// </summary>
    public async Task<List<TestClientChoiceDto>?> GetTestClientsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/access/test-people/clients");
        var response = await _httpClient.SendAsync(request);
        // The access check runs before unwrapping, so a refusal surfaces with the permission
        // message instead of the generic load failure.
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to make test people.");
        // A null result from the unwrap becomes an empty list, so callers get a list even when the
        // answer carries no data.
        return await UnwrapApiResponseAsync<List<TestClientChoiceDto>>(
            response, "Failed to read the test clients") ?? new List<TestClientChoiceDto>();
    }

    #endregion

    #region Training record

    /// <summary>
    /// TrainingAt works like ReviewUrl: one invariant {0} slot, so record 7 gives
    /// "api/training/records/7".
    /// </summary>
    private static string TrainingAt(string format, int id)
        => string.Format(CultureInfo.InvariantCulture, format, id);

    /// <summary>Read the agency's Training record, grouped by person.</summary>
    public Task<TrainingCentreDto?> GetTrainingCentreAsync()
        => SendJsonAsync<TrainingCentreDto>(HttpMethod.Get, "api/training",
            null, "Failed to read the training");

    /// <summary>Read one course on the register, with its sessions.</summary>
    public Task<TrainingCourseDto?> GetTrainingCourseAsync(int courseId)
        => SendJsonAsync<TrainingCourseDto?>(HttpMethod.Get,
            TrainingAt("api/training/courses/{0}", courseId),
            null, "Failed to read the course");

    /// <summary>Read one person's end-to-end Training record.</summary>
    public Task<TrainingPersonCardDto?> GetTrainingPersonCardAsync(int userId)
        => SendJsonAsync<TrainingPersonCardDto>(HttpMethod.Get,
            TrainingAt("api/training/person/{0}", userId),
            null, "Failed to read this person's training");

    /// <summary>Record training.</summary>
    public Task<TrainingWriteResultDto?> RecordTrainingAsync(RecordTrainingRequest request)
        => SendJsonAsync<TrainingWriteResultDto>(HttpMethod.Post, "api/training/records",
            request, "The training was not recorded");

    /// <summary>Finish a record of training.</summary>
    public Task<TrainingWriteResultDto?> FinishTrainingAsync(int recordId, FinishTrainingRequest request)
        => SendJsonAsync<TrainingWriteResultDto>(HttpMethod.Post,
            TrainingAt("api/training/records/{0}/finish", recordId),
            request, "The record was not saved");

    /// <summary>Correct a record of training on the record.</summary>
    public Task<TrainingWriteResultDto?> CorrectTrainingRecordAsync(int recordId,
        CorrectTrainingRequest request)
        => SendJsonAsync<TrainingWriteResultDto>(HttpMethod.Put,
            TrainingAt("api/training/records/{0}", recordId),
            request, "The correction was not saved");

    /// <summary>Attach the certificate to a record of training.</summary>
    public Task<TrainingWriteResultDto?> AttachTrainingCertificateAsync(int recordId,
        AttachTrainingCertificateRequest request)
        => SendJsonAsync<TrainingWriteResultDto>(HttpMethod.Post,
            TrainingAt("api/training/records/{0}/certificate", recordId),
            request, "The certificate was not attached");

    /// <summary>Delete a record of training on the record.</summary>
    public Task<TrainingWriteResultDto?> DeleteTrainingRecordAsync(int recordId)
        => SendJsonAsync<TrainingWriteResultDto>(HttpMethod.Delete,
            TrainingAt("api/training/records/{0}", recordId),
            null, "The record was not deleted");

    /// <summary>Read the record's list of courses.</summary>
    public Task<TrainingCoursesDto?> GetTrainingCoursesAsync()
        => SendJsonAsync<TrainingCoursesDto>(HttpMethod.Get, "api/training/courses",
            null, "Failed to read the training courses");

    /// <summary>Add a course to the record's list.</summary>
    public Task<TrainingWriteResultDto?> AddTrainingCourseAsync(SaveTrainingCourseRequest request)
        => SendJsonAsync<TrainingWriteResultDto>(HttpMethod.Post, "api/training/courses",
            request, "The course was not added");

    /// <summary>Edit a course on the record's list.</summary>
    public Task<TrainingWriteResultDto?> EditTrainingCourseAsync(int courseId,
        SaveTrainingCourseRequest request)
        => SendJsonAsync<TrainingWriteResultDto>(HttpMethod.Put,
            TrainingAt("api/training/courses/{0}", courseId), request, "The course was not saved");

    /// <summary>Remove a course from the record's list.</summary>
    public Task<TrainingWriteResultDto?> RemoveTrainingCourseAsync(int courseId)
        => SendJsonAsync<TrainingWriteResultDto>(HttpMethod.Delete,
            TrainingAt("api/training/courses/{0}", courseId),
            null, "The course was not removed");

    /// <summary>Read a pasted or picked certificate, for the record's Add dialog to prefill.</summary>
    public async Task<TrainingCertificateReadDto?> ReadTrainingCertificateAsync(ReadTrainingCertificateRequest request)
    {
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/training/read");
        httpRequest.Content = JsonContent.Create(request);
        // AsksClaude sets per-request options on this call before it is sent, so it has to run
        // before SendAsync to take effect.
        AsksClaude(httpRequest);
        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<TrainingCertificateReadDto>(response, "The certificate was not read");
    }

    #endregion

    #region Tidy up

    /// <summary>Read the tidy-up home state.</summary>
    public Task<TrainingTidyDto?> GetTrainingTidyAsync()
        => SendJsonAsync<TrainingTidyDto>(HttpMethod.Get, "api/training/tidy",
            null, "Failed to read Tidy up");

    #endregion
}
