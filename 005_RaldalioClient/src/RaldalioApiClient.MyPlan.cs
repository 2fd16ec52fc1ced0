/*
 * Covers MyPlan review and alert settings, plan alerts and the journal review queue. Settings are
 * read and written whole, by GET and PUT on the same route. Saving alert settings and dismissing
 * an alert both check a 4xx reply before anything else and throw its own message. Other failures
 * are left to UnwrapApiResponseAsync or ValidateApiResponseAsync with fixed fallback text. Review
 * actions post small request objects keyed by journal or note id; approve is the only one that
 * reads a result, and a detail read turns 404 into null.
 */
using Raldalio.Application.DTOs.Plan;
using System.Net;
using System.Net.Http.Json;

namespace Raldalio.Client;

/// <summary>
/// MyPlan journal review and alert settings.
/// </summary>
public partial class RaldalioApiClient
{
    /// <summary>
    /// Whether entries wait for a manager's OK.
    /// </summary>
    public async Task<PlanReviewSettingsDto> GetPlanReviewSettingsAsync()
    {
        // There is no status test here, so a failed read is left to UnwrapApiResponseAsync with
        // the fallback text.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.PlanSettings.ReviewSettings);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<PlanReviewSettingsDto>(response,
            "Failed to get the MyPlan review setting");
    }

    public async Task<PlanReviewSettingsDto> UpdatePlanReviewSettingsAsync(
        UpdatePlanReviewSettingsRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.PlanSettings.ReviewSettings);
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);

        // Unlike the alert settings save below, any failed status, 5xx included, throws here with
        // the server's reason or the fixed text.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The MyPlan review setting was not saved"));

        return await UnwrapApiResponseAsync<PlanReviewSettingsDto>(response,
            "The MyPlan review setting was not saved");
    }

    /// <inheritdoc/>
    public async Task<PlanAlertSettingsDto> GetPlanAlertSettingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.PlanSettings.AlertSettings);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<PlanAlertSettingsDto>(response,
            "Failed to get the MyPlan alert settings");
    }

    /// <inheritdoc/>
    public async Task<PlanAlertSettingsDto> UpdatePlanAlertSettingsAsync(
        UpdatePlanAlertSettingsRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.PlanSettings.AlertSettings);
        request.Content = JsonContent.Create(updateRequest);

        // A 4xx carries a reason that belongs on screen, so it is read before the response is unwrapped.

        var response = await _httpClient.SendAsync(request);

        // The range 400 to 499 catches client refusals; a 409 with a message, for example, throws
        // that message as it stands. The fallback is an empty string, so an empty result means the
        // reply gave no reason, and control then falls through to UnwrapApiResponseAsync. A 5xx
        // skips this block entirely.
        if (response.StatusCode >= HttpStatusCode.BadRequest &&
            response.StatusCode < HttpStatusCode.InternalServerError)
        {
            var refusal = await ExtractErrorMessageAsync(response, string.Empty);

            if (!string.IsNullOrEmpty(refusal))
                throw new HttpRequestException(refusal);
        }

        return await UnwrapApiResponseAsync<PlanAlertSettingsDto>(response,
            "The MyPlan alert settings were not saved");
    }

    /// <inheritdoc/>
    public async Task DismissPlanAlertAsync(int clientId, DismissPlanAlertRequest dismissRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.PlanAlerts.Dismiss(clientId));
        request.Content = JsonContent.Create(dismissRequest);

        // A 4xx carries a reason that belongs on screen, so it is read before
        // ValidateApiResponseAsync deals it a code.

        var response = await _httpClient.SendAsync(request);

        // This is the same 4xx test as the alert settings save. When the reply gives no reason,
        // ValidateApiResponseAsync deals with the status using its fallback text.
        if (response.StatusCode >= HttpStatusCode.BadRequest &&
            response.StatusCode < HttpStatusCode.InternalServerError)
        {
            var refusal = await ExtractErrorMessageAsync(response, string.Empty);

            if (!string.IsNullOrEmpty(refusal))
                throw new HttpRequestException(refusal);
        }

        await ValidateApiResponseAsync(response, "Raldalio did not say why");
    }

    /// <inheritdoc/>
    public async Task<JournalReviewQueueDto> GetJournalReviewQueueAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.JournalReview.Queue);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<JournalReviewQueueDto>(response,
            "The review queue did not load");
    }

    /// <inheritdoc/>
    public async Task<JournalReviewDetailDto?> GetJournalReviewDetailAsync(int journalId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.JournalReview.Detail(journalId));
        var response = await _httpClient.SendAsync(request);

        // Gone from the queue since this page was drawn.

        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        // Only 404 becomes null; every other status, failures included, is left to
        // UnwrapApiResponseAsync. Callers must therefore handle a null result.
        return await UnwrapApiResponseAsync<JournalReviewDetailDto>(response, "The entry did not load");
    }

    /// <inheritdoc/>
    public async Task<JournalDecisionResultDto> ApproveJournalsAsync(IReadOnlyCollection<int> journalIds,
        bool releaseHeld = false)
    {
        // Several journals are approved in one POST, and releaseHeld is sent as false unless the
        // caller passes true.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.JournalReview.Approve);

        // The spread copies the ids into a new collection, so the request holds a snapshot of the
        // caller's collection, and an empty one is sent empty.
        request.Content = JsonContent.Create(new ApproveJournalsRequest
        {
            JournalIds = [.. journalIds],
            ReleaseHeld = releaseHeld
        });

        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<JournalDecisionResultDto>(response, "The approval was not recorded");
    }

    /// <inheritdoc/>
    public async Task ReturnJournalAsync(int journalId, string note, bool releaseHeld = false)
    {
        // Return carries the reviewer's note and the same releaseHeld flag as approve. Only the
        // status is checked, through ValidateApiResponseAsync.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.JournalReview.Return(journalId));

        request.Content = JsonContent.Create(new ReturnJournalRequest
        {
            Note = note,
            ReleaseHeld = releaseHeld
        });

        var response = await _httpClient.SendAsync(request);

        await ValidateApiResponseAsync(response, "The entry was not returned");
    }

    /// <inheritdoc/>
    public async Task PinJournalAsync(int journalId, bool pinned)
    {
        // Pinned true pins and false unpins, so this one call both sets and clears the pin.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.JournalReview.Pin(journalId));
        request.Content = JsonContent.Create(new PinJournalRequest { Pinned = pinned });

        var response = await _httpClient.SendAsync(request);

        await ValidateApiResponseAsync(response, "The pin was not saved");
    }

    /// <inheritdoc/>
    public async Task PinNoteAsync(int noteId, bool pinned)
    {
        // Notes reuse PinJournalRequest as their body, so only the route, keyed by note id,
        // differs from PinJournalAsync.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.JournalReview.PinNote(noteId));
        request.Content = JsonContent.Create(new PinJournalRequest { Pinned = pinned });

        var response = await _httpClient.SendAsync(request);

        await ValidateApiResponseAsync(response, "The pin was not saved");
    }
}
