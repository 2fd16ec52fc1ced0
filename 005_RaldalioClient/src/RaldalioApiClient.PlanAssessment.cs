using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Web;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.Community;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Writing;
using Raldalio.Client.Offline.Items;
using Raldalio.Client.Offline;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    #region Pay Week and Reminders

    /// <summary>
    /// Commits the pay week the workforce is measured by.
    /// </summary>
    public async Task SetPayWeekAsync(int week)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/manager/pay-week");
        // The week is sent in the body of a PUT, so sending the same week again sets the same
        // value.
        request.Content = JsonContent.Create(new SetPayWeekRequest { Week = week });
        var response = await _httpClient.SendAsync(request);
        await UnwrapApiResponseAsync<bool>(response, "Failed to set the pay week");
    }

    /// <summary>
    /// The signed-in person's own reminders.
    /// </summary>
    /// <remarks>
    /// The list is built from whoever is logged in rather than asked for.
    /// The client never supplies a person.
    /// </remarks>
    public async Task<List<PersonalReminderDto>> GetMyRemindersAsync()
    {
        // No person id is sent; the server takes the person from the authenticated request.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/me/reminders");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<PersonalReminderDto>>(response, "Failed to load your reminders");
    }

    /// <summary>Adds one of the signed-in person's own reminders.</summary>
    public async Task<PersonalReminderDto> AddMyReminderAsync(string text, DateTime? addedAt = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/me/reminders");
        // A null addedAt is sent as null, and what time is used then is left to the server.
        request.Content = JsonContent.Create(new AddPersonalReminderRequest { Text = text, AddedAt = addedAt });
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PersonalReminderDto>(response, "Failed to add the reminder");
    }

    /// <summary>
    /// Adds one of the signed-in person's own reminders from a whole request, rather
    /// than the <see cref="AddMyReminderAsync(string, DateTime?)">one-liner</see>.
    /// </summary>
    public async Task<PersonalReminderDto> AddMyReminderAsync(AddPersonalReminderRequest reminder)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/me/reminders");
        // The whole request goes as given, so every field it holds is sent, including any that are
        // left null.
        request.Content = JsonContent.Create(reminder);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PersonalReminderDto>(response, "The reminder was not added");
    }

    /// <summary>Edits one of the signed-in person's own reminders, in full.</summary>
    public async Task<PersonalReminderDto> UpdateMyReminderAsync(int id, AddPersonalReminderRequest reminder)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/me/reminders/{id}");
        // The full reminder is sent with PUT, so fields left empty in the request are sent empty
        // too.
        request.Content = JsonContent.Create(reminder);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PersonalReminderDto>(response, "The reminder was not saved");
    }

    /// <summary>
    /// Marks one of the signed-in person's own reminders done.
    /// </summary>
    public async Task<ReminderDoneDto> DoneMyReminderAsync(int id)
    {
        // The result type is ReminderDoneDto rather than the reminder itself.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/me/reminders/{id}/done");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ReminderDoneDto>(response, "The reminder was not marked done");
    }

    /// <summary>Clears one of the signed-in person's own reminders.</summary>
    public async Task ClearMyReminderAsync(int id)
    {
        // The unwrapped bool is not returned; a failure surfaces only through the unwrap.
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/me/reminders/{id}");
        var response = await _httpClient.SendAsync(request);
        await UnwrapApiResponseAsync<bool>(response, "Failed to clear the reminder");
    }

    #endregion

    #region Plan of Care

    /// <summary>
    /// Opens this client's next plan for assessment — the move <i>Start
    /// assessment</i> makes.
    /// </summary>
    public async Task<PlanAssessmentDto> StartPlanAssessmentAsync(
        int clientId, StartPlanAssessmentRequest body)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/clients/{clientId}/plan/assessments");
        // The start request targets the client, not an assessment; the new assessment comes back
        // in the answer.
        request.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PlanAssessmentDto>(
                   response, "Failed to start the assessment");
    }

    /// <summary>
    /// Opens an assessment, returning it as the server holds it.
    /// </summary>
    /// <remarks>
    /// <paramref name="takeOver"/> asks the server to take the assessment over
    /// from whoever holds it.
    /// <para>
    /// <paramref name="viewOnly"/> asks to open it without taking anything.
    /// </para>
    /// </remarks>
    public async Task<PlanAssessmentOpenResult> OpenPlanAssessmentAsync(
        int assessmentId, bool takeOver = false, bool viewOnly = false)
    {
        // Both flags are always sent, including when they are false. For example, id 7 with
        // takeOver true gives "api/plan/assessments/7?takeOver=true&viewOnly=false".
        var path = $"api/plan/assessments/{assessmentId}"
                   + "?takeOver=" + (takeOver ? "true" : "false")
                   + "&viewOnly=" + (viewOnly ? "true" : "false");
        var request = CreateAuthenticatedRequest(HttpMethod.Get, path);
        // Opening is a GET, so a repeat asks for the same record again and the request is marked
        // safe to repeat.
        request.Options.Set(HttpConfig.SafeToRepeatOption, true);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PlanAssessmentOpenResult>(
                   response, "Failed to open the assessment");
    }

    /// <summary>
    /// Keeps an open assessment's claim alive without asking for the record back.
    /// </summary>
    public async Task HeartbeatPlanAssessmentAsync(int assessmentId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/plan/assessments/{assessmentId}/heartbeat");
        var response = await _httpClient.SendAsync(request);
        // Only the status and envelope are checked; no record comes back, so nothing is unwrapped
        // into a type.
        await ValidateApiResponseAsync(response, "Failed to keep the assessment open");
    }

    /// <summary>
    /// Saves an open assessment, passing <paramref name="force"/> on to the server.
    /// </summary>
    public async Task<PlanAssessmentOpenResult> SavePlanAssessmentAsync(
        int assessmentId, PlanAssessmentDto assessment, bool force = false)
    {
        // The force query appears only when force is true; a plain save sends the path with no
        // query at all.
        var path = $"api/plan/assessments/{assessmentId}" + (force ? "?force=true" : string.Empty);
        var request = CreateAuthenticatedRequest(HttpMethod.Put, path);
        request.Content = JsonContent.Create(assessment);
        // A repeat writes the same draft again, so the save is marked safe to repeat.
        request.Options.Set(HttpConfig.SafeToRepeatOption, true);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PlanAssessmentOpenResult>(
                   response, "Failed to save the assessment");
    }

    /// <summary>
    /// Ticks steps in the open assessment's task list from the editor.
    /// </summary>
    public async Task<PlanStepTickResultDto> TickPlanStepAsync(
        int assessmentId, PlanStepTickRequest request)
    {
        var httpRequest = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/plan/assessments/{assessmentId}/ticks");
        // The tick request is built under the name httpRequest because the parameter already uses
        // the name request.
        httpRequest.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<PlanStepTickResultDto>(response, "Failed to tick it");
    }

    /// <summary>
    /// Sends the finished assessment for review.
    /// </summary>
    public async Task<PlanAssessmentSubmitResult> SubmitPlanAssessmentAsync(int assessmentId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/plan/assessments/{assessmentId}/submit");
        var response = await _httpClient.SendAsync(request);
        // Submitting returns its own result shape rather than the assessment.
        return await UnwrapApiResponseAsync<PlanAssessmentSubmitResult>(
                   response, "Failed to submit the assessment");
    }

    /// <summary>
    /// Records the reviewer's verdict — approving the assessment or
    /// returning it to its writer.
    /// </summary>
    public async Task<PlanAssessmentDto> ReviewPlanAssessmentAsync(
        int assessmentId, ReviewPlanAssessmentRequest body)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/plan/assessments/{assessmentId}/review");
        request.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        // The failure message depends on body.Approved, so body must not be null here.
        return await UnwrapApiResponseAsync<PlanAssessmentDto>(
                   response, body.Approved
                                 ? "Failed to approve the assessment"
                                 : "Failed to return the assessment");
    }

    /// <summary>
    /// Starts the review, hands the assessment back, or takes it back, as
    /// <paramref name="act"/> says.
    /// </summary>
    public async Task<PlanAssessmentDto> HoldPlanAssessmentAsync(
        int assessmentId, PlanReviewHoldAct act)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/plan/assessments/{assessmentId}/hold");
        // The act travels in the body, so a single route serves start, return and take-back.
        request.Content = JsonContent.Create(new PlanReviewHoldRequest { Act = act });
        var response = await _httpClient.SendAsync(request);
        // Any act other than Start or Return, including a value outside the named ones, gets the
        // take-back message.
        var fallback = act switch
        {
            PlanReviewHoldAct.StartReview => "Failed to start the review",
            PlanReviewHoldAct.HandBack => "Failed to hand the assessment back",
            _ => "Failed to take the assessment back",
        };
        return await UnwrapApiResponseAsync<PlanAssessmentDto>(response, fallback);
    }

    /// <summary>
    /// Refreshes the review's claim on an assessment.
    /// </summary>
    public async Task<PlanAssessmentDto> LivenPlanAssessmentAsync(int assessmentId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/plan/assessments/{assessmentId}/liven");
        // Livening sends no body; only the assessment id in the route is used.
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PlanAssessmentDto>(
                   response, "Failed to liven the changes");
    }

    /// <summary>
    /// Finalises an assessment straight from the review editor.
    /// </summary>
    public async Task<PlanAssessmentDto> FinalizePlanAssessmentAsync(int assessmentId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/plan/assessments/{assessmentId}/finalize");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PlanAssessmentDto>(
                   response, "Failed to finalize the plan");
    }

    /// <summary>
    /// Closes a draft without finalising it.
    /// </summary>
    public async Task DiscardPlanAssessmentAsync(int assessmentId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Delete, $"api/plan/assessments/{assessmentId}");
        var response = await _httpClient.SendAsync(request);
        // Discarding returns nothing to unwrap, so the answer is only validated.
        await ValidateApiResponseAsync(response, "Failed to discard the draft");
    }

    /// <summary>
    /// Releases an assessment someone took when they leave it without
    /// finalising it.
    /// </summary>
    public async Task ReleasePlanAssessmentAsync(int assessmentId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/plan/assessments/{assessmentId}/release");
        var response = await _httpClient.SendAsync(request);
        // Release sends no body and reads no record back; only success or failure is checked.
        await ValidateApiResponseAsync(response, "Failed to release the assessment");
    }

    /// <summary>
    /// Asks the assisted-writing service to adjust one passage of an assessment's text.
    /// </summary>
    public async Task<PlanTextAdjustResult> AdjustPlanTextAsync(PlanTextAdjustRequest body)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/plan/assist/adjust");
        request.Content = JsonContent.Create(body);
        // The adjustment is a long-running call with retrying off, so a timeout surfaces to the
        // caller instead of being sent again.
        AsksClaude(request);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PlanTextAdjustResult>(
                   response, "Raldalio could not adjust the text");
    }

    /// <summary>
    /// Asks the writing-check service to check a passage.
    /// </summary>
    public async Task<WritingCheckResult> CheckWritingAsync(WritingCheckRequest body)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/writing/check");
        request.Content = JsonContent.Create(body);
        // The writing check gets the same long timeout and no-retry treatment as the drafts.
        AsksClaude(request);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<WritingCheckResult>(response, "Raldalio could not check the text");
    }

    /// <summary>
    /// Asks the objective-drafting service to draft a client's goal.
    /// </summary>
    public async Task<PlanObjectiveDraftResult> DraftPlanObjectiveAsync(
        int assessmentId, PlanObjectiveDraftRequest body)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/plan/assessments/{assessmentId}/draft-objective");
        request.Content = JsonContent.Create(body);
        // The goal draft is sent directly rather than through PostDraftAsync, but it sets the same
        // options before sending.
        AsksClaude(request);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PlanObjectiveDraftResult>(response, "Raldalio could not draft the goal");
    }

    /// <summary>
    /// Asks the support-instructions service to draft the client's care routines.
    /// </summary>
    public Task<PlanRoutineDraftResult> DraftPlanRoutinesAsync(
        int assessmentId, PlanRoutineDraftRequest body) =>
        PostDraftAsync<PlanRoutineDraftResult>(
            "api/plan/assessments/{0}/draft-routines", assessmentId, body, "Raldalio could not draft the routine");

    /// <summary>
    /// Asks the about-me service to draft the client's About me section.
    /// </summary>
    public Task<PlanAboutMeDraftResult> DraftPlanAboutMeAsync(
        int assessmentId, PlanAboutMeDraftRequest body) =>
        PostDraftAsync<PlanAboutMeDraftResult>(
            "api/plan/assessments/{0}/draft-about-me", assessmentId, body, "Raldalio could not draft About me");

    /// <summary>
    /// Asks the matrix-drafting service to draft one domain — one call per domain.
    /// </summary>
    public Task<PlanDomainDraftResult> DraftPlanDomainAsync(
        int assessmentId, PlanDomainDraftRequest body) =>
        PostDraftAsync<PlanDomainDraftResult>(
            "api/plan/assessments/{0}/draft-domain", assessmentId, body, "Raldalio could not draft the domain");

    /// <summary>
    /// Whether a failure was a passing one on the way — the connection, a timeout,
    /// a throttle or a gateway fault — rather than an answer.
    /// </summary>
    private static bool IsMissOnTheWay(Exception ex)
    {
        // A passing miss is a transport exception (HttpRequestException or TaskCanceledException)
        // or an ApiException answered with 429, or with 502 to 504 inclusive. A 500 or 501 never
        // counts, and neither does any ApiException that carries IsRefusal true or a non-null
        // ErrorCode, whatever its status.
        return ex is HttpRequestException or TaskCanceledException
               || ex is ApiException
                      {
                          // Only a plain throttle or gateway fault counts; a refusal
                          // or a coded error does not.
                          IsRefusal: false, ErrorCode: null,
                          StatusCode: System.Net.HttpStatusCode.TooManyRequests
                              or >= System.Net.HttpStatusCode.BadGateway
                              and <= System.Net.HttpStatusCode.GatewayTimeout
                      };
    }

    /// <summary>
    /// Asks the risk-drafting service to draft one risk matrix or risk-management plan.
    /// </summary>
    public Task<PlanRiskDraftResult> DraftPlanRiskAsync(
        int assessmentId, PlanRiskDraftRequest body) =>
        PostDraftAsync<PlanRiskDraftResult>(
            "api/plan/assessments/{0}/draft-risk", assessmentId, body, "Raldalio could not draft the risk");

    /// <summary>
    /// Asks the draft service for one draft — a JSON body in, the draft's own
    /// result shape out, with the draft-length headroom applied.
    /// </summary>
    private async Task<T> PostDraftAsync<T>(
        string endpoint, int assessmentId, object body, string failure)
    {
        // The {0} placeholder in the endpoint is replaced with the assessment id. For example,
        // "api/plan/assessments/{0}/draft-risk" with 42 becomes
        // "api/plan/assessments/42/draft-risk". Any other brace in the endpoint would have to be
        // doubled, or string.Format throws a FormatException.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, string.Format(endpoint, assessmentId));
        request.Content = JsonContent.Create(body);
        // The headroom is applied after the content is set and before sending, because the
        // handlers read these options only when the request goes out.
        AsksClaude(request);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<T>(response, failure);
    }

    /// <summary>
    /// Puts the draft service's headroom on a request — drafts run far past the
    /// everyday reply window — and turns off retrying, which would do the work twice.
    /// </summary>
    internal static void AsksClaude(HttpRequestMessage request)
    {
        // 660 seconds is eleven minutes, set per request so that it replaces the everyday timeout
        // for this one call only.
        request.Options.Set(HttpConfig.TimeoutOption,
            TimeSpan.FromSeconds(660));
        // Retrying is off because a repeated draft request would run the whole draft again rather
        // than return the first result.
        request.Options.Set(HttpConfig.NoRetryOption, true);
        // This flag is set on every request that passes through here, including
        // CheckPlanNotesAsync, which writes nothing.
        request.Options.Set(HttpConfig.ChangesNothingOption, true);
    }

    /// <summary>
    /// Reads the notes sent with the request for what of the open assessment they cover.
    /// </summary>
    /// <remarks>
    /// The notes travel in the request and are read on the server. It writes nothing.
    /// </remarks>
    public Task<PlanNotesCoverageDto> CheckPlanNotesAsync(
        int assessmentId, PlanNotesCheckRequest request) =>
        PostDraftAsync<PlanNotesCoverageDto>(
            "api/plan/assessments/{0}/notes-coverage", assessmentId, request, "Raldalio could not read the notes");

    #endregion

    #region Services (Service Lines)

    /// <summary>
    /// Gets service lines for a specific service client.
    /// </summary>
    public async Task<List<ServiceLineListDto>> GetServiceLinesForClientAsync(int serviceClientId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/servicelines/client/{serviceClientId}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<ServiceLineListDto>>(response, "Failed to retrieve service lines");
    }
    /// <summary>Gets service types (available delivery types), optionally including inactive ones.</summary>
    public async Task<List<ServiceTypeDto>> GetServiceLineTypesAsync(bool includeInactive = false)
    {
        // The query is added only when inactive types are wanted; the default path asks for active
        // ones.
        var url = includeInactive ? "api/servicelines/service-types?includeInactive=true" : "api/servicelines/service-types";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        // EnsureSuccessStatusCode throws HttpRequestException on any non-success status, before
        // the envelope is read.
        response.EnsureSuccessStatusCode();
        // When the unwrap yields null, callers get an empty list instead, so they never see null
        // here.
        return await UnwrapApiResponseAsync<List<ServiceTypeDto>>(response, "Failed to retrieve service types") ?? [];
    }

    /// <summary>
    /// Sends a request to the given route, with the body as JSON unless it is already
    /// content, and unwraps the server's envelope into the typed result.
    /// </summary>
    public async Task<T> SendJsonAsync<T>(HttpMethod method, string url, object? body, string failure)
    {
        var request = CreateAuthenticatedRequest(method, url);
        if (body != null)
        {
            // A body that is already HttpContent is sent as it is and not serialised again; a null
            // body sends no content at all.
            request.Content = body as HttpContent ?? JsonContent.Create(body);
        }
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<T>(response, failure);
    }

    /// <summary>Sends a request with no body to the given route and unwraps the typed result.</summary>
    private Task<T> SendJsonAsync<T>(HttpMethod method, string url, string failure)
        => SendJsonAsync<T>(method, url, null, failure);

    /// <summary>
    /// Sends a request to the given route, with the body as JSON, and checks the answer.
    /// </summary>
    public async Task SendJsonAsync(HttpMethod method, string url, object? body, string failure)
    {
        var request = CreateAuthenticatedRequest(method, url);
        if (body != null)
        {
            // This overload always serialises the body as JSON, even when the body is an
            // HttpContent.
            request.Content = JsonContent.Create(body);
        }
        var response = await _httpClient.SendAsync(request);
        // No result type is read; the answer is only checked against the failure message.
        await ValidateApiResponseAsync(response, failure);
    }

    /// <summary>Gets the NASC numbers a service-line provider organisation's numbers can be taken from — for the picker, not the booking's own NASC id.</summary>
    public async Task<List<NascOptionDto>> GetServiceLineNascsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/servicelines/nascs");
        var response = await _httpClient.SendAsync(request);
        response.EnsureSuccessStatusCode();
        // When the unwrap yields null, callers get an empty list, so the picker never receives
        // null.
        return await UnwrapApiResponseAsync<List<NascOptionDto>>(response, "Failed to retrieve NASCs") ?? [];
    }

    /// <summary>
    /// Gets a single service line by ID.
    /// </summary>
    public async Task<ServiceLineDetailDto?> GetServiceLineByIdAsync(int serviceLineId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/servicelines/{serviceLineId}");
        var response = await _httpClient.SendAsync(request);

        // A 404 becomes null, which means there is no such line, rather than an exception. Every
        // other status goes on to the unwrap.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        return await UnwrapApiResponseAsync<ServiceLineDetailDto>(response, "Failed to retrieve service line");
    }

    /// <summary>
    /// Creates a new service line.
    /// </summary>
    public async Task<int> CreateServiceLineAsync(CreateServiceLineRequest createRequest)
    {
        // The new line's id comes back as a bare int in the envelope.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/servicelines");
        request.Content = JsonContent.Create(createRequest);

        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<int>(response, "Failed to create service line");
    }

    /// <summary>
    /// Updates an existing service line.
    /// </summary>
    public async Task UpdateServiceLineAsync(int serviceLineId, UpdateServiceLineRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/servicelines/{serviceLineId}");
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to update service line");
    }

    /// <summary>
    /// Deletes a service line.
    /// </summary>
    public async Task DeleteServiceLineAsync(int serviceLineId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/servicelines/{serviceLineId}");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to delete service line");
    }

    /// <summary>
    /// Places a funded service line on hold (pause). Returns the new holdId.
    /// </summary>
    public async Task<int> PlaceServiceLineHoldAsync(int serviceLineId, PlaceHoldRequest holdRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/servicelines/{serviceLineId}/hold");
        request.Content = JsonContent.Create(holdRequest);
        var response = await _httpClient.SendAsync(request);
        // The returned int is the new hold's id.
        return await UnwrapApiResponseAsync<int>(response, "Failed to place the hold");
    }

    /// <summary>
    /// Resumes a held service line.
    /// </summary>
    public async Task ResumeServiceLineAsync(int serviceLineId, ResumeServiceRequest resumeRequest)
    {
        // The resume details travel in the body of a POST to the line's resume route.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/servicelines/{serviceLineId}/resume");
        request.Content = JsonContent.Create(resumeRequest);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to resume the service");
    }

    /// <summary>
    /// The full hold history for a service line.
    /// </summary>
    public async Task<List<ServiceLineHoldDto>> GetServiceLineHoldsAsync(int serviceLineId)
    {
        // The hold history for the line is read from the holds route; nothing is sent in the body.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/servicelines/{serviceLineId}/holds");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<ServiceLineHoldDto>>(response, "Failed to retrieve the hold history");
    }
    #endregion
}
