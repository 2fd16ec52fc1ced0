/*
 * Sends authenticated HTTP requests for user records, lookup lists, photos, notes, contacts,
 * termination and rehire steps, history, smart search, telemetry batches, module lists,
 * maintenance status and meeting places. Most methods follow one shape: CreateAuthenticatedRequest
 * builds the request, _httpClient sends it, and then UnwrapApiResponseAsync returns the payload or
 * ValidateApiResponseAsync only checks it. Each of those helpers is given a user-facing message to
 * use when the call fails. The photo, telemetry, module and maintenance calls work differently:
 * they catch failures themselves and return null, false or a default value instead of throwing.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.Exceptions;
using Raldalio.Application.Interfaces;
using Polly;
using Polly.Extensions.Http;
using Serilog;
using Raldalio.Application.Search;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Client.Offline.Reading;
using Raldalio.Application.DTOs.Maintenance;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.Replay;

namespace Raldalio.Client;

/// <summary>
/// API client for the server's REST endpoints.
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    // Member endpoints: GET /api/users/{id}; 404 means gone, not an error.

    private async Task<UserDetailDto?> DecodeUserByIdAsync(HttpResponseMessage response)
    {
        // Only a 404 becomes null here; every other non-success status falls through and throws.
        if (!response.IsSuccessStatusCode)
        {
            // 404 says the record is gone, never a server failure.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }
            // The error body is read as an ApiResponse envelope so the exception can carry the
            // server's message, correlation id and error code. If the body cannot be parsed,
            // refusal stays null and only the fallback message reaches BuildApiException.
            ApiResponse? refusal = null;
            try { refusal = await response.Content.ReadFromJsonAsync<ApiResponse>(_jsonOptions); } catch { /* not an envelope */ }
            throw BuildApiException(response, refusal?.Message, refusal?.CorrelationId, "Unable to load user details. Please try again.", refusal?.ErrorCode);
        }

        // A 2xx status can still carry a refusing envelope. For example, a 200 response with
        // IsSuccess false or null Data returns null, the same result as a 404, rather than
        // throwing.
        var result = await response.Content.ReadFromJsonAsync<ApiResponse<UserDetailDto>>(_jsonOptions);
        if (result is null || !result.IsSuccess || result.Data is null)
        {
            return null;
        }
        // The decoded user is passed to CopyProvenanceMarks.MarkIfCopyAnswer together with the
        // response, and whatever that call returns is the result callers receive.
        return CopyProvenanceMarks.MarkIfCopyAnswer(response, result.Data);
    }

    // ===== USER & LOOKUP DATA OPERATIONS =====

    /// <summary>
    /// Get all roles for filter dropdowns.
    /// </summary>
    public async Task<List<RoleDto>> GetRolesAsync()
    {
        // Same request, send and unwrap pattern as the other lookups. The string is the failure
        // message handed to UnwrapApiResponseAsync, not a success message.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<RoleDto>>(response, "Unable to load roles. Some filters may not be available.");
    }

    /// <summary>
    /// Reads a separate names-only endpoint but reuses the roles failure message.
    /// </summary>
    public async Task<List<RoleNameDto>> GetRoleNamesAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles/names");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<RoleNameDto>>(response, "Unable to load roles. Some filters may not be available.");
    }

    /// <summary>
    /// Get the roles assignable in the create/edit form dropdowns.
    /// </summary>
    public async Task<List<RoleDto>> GetAssignableRolesAsync()
    {
        // Assignable roles come from the users endpoint, not from api/roles, so this list can
        // differ from GetRolesAsync.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/users/assignable-roles");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<RoleDto>>(response, "Unable to load roles. Some filters may not be available.");
    }

    /// <summary>
    /// Get all regions.
    /// </summary>
    public async Task<List<RegionDto>> GetRegionsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/regions");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<RegionDto>>(response, "Unable to load regions. Some filters may not be available.");
    }

    /// <summary>
    /// Get all districts.
    /// </summary>
    public async Task<List<DistrictDto>> GetDistrictsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/districts");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<DistrictDto>>(response, "Failed to load districts");
    }

    /// <summary>
    /// Get all languages.
    /// </summary>
    public async Task<List<LanguageDto>> GetLanguagesAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/languages");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<LanguageDto>>(response, "Unable to load languages. Some filters may not be available.");
    }

    /// <summary>
    /// Get all ethnicities.
    /// </summary>
    public async Task<List<EthnicityDto>> GetEthnicitiesAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/ethnicities");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<EthnicityDto>>(response, "Failed to load ethnicities");
    }

    /// <summary>
    /// Create a new user.
    /// </summary>
    public async Task<int> CreateUserAsync(CreateUserRequest createRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/users");
        // JsonContent.Create is called without _jsonOptions here, so the body uses
        // System.Text.Json web defaults rather than the client's own options. The termination,
        // cancel and rehire calls below do pass _jsonOptions.
        request.Content = JsonContent.Create(createRequest);
        var response = await _httpClient.SendAsync(request);
        // The returned int is whatever integer the server puts in the envelope's Data field.
        return await UnwrapApiResponseAsync<int>(response, "Unable to create user. Please try again.");
    }

    // ===== USER PHOTO OPERATIONS =====

    public async Task<byte[]?> GetUserPhotoAsync(int userId)
    {
        // Any failure returns null, whether it is a non-2xx status or an exception, so a missing
        // photo and an unreachable server look the same to the caller.
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/{userId}/photo");
            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                return null;
            // The photo body is raw bytes, not a JSON envelope.
            return await response.Content.ReadAsByteArrayAsync();
        }
        catch
        {
            return null;
        }
    }

    public async Task<bool> UploadUserPhotoAsync(int userId, byte[] jpeg)
    {
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/photo");
            // The bytes are sent as one multipart part under the MailFileField name, with file
            // name photo.jpg and content type image/jpeg. The bytes themselves are not checked to
            // be a JPEG.
            var form = new MultipartFormDataContent();
            var content = new ByteArrayContent(jpeg);
            content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            form.Add(content, MailFileField, "photo.jpg");
            request.Content = form;
            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                // The failed response body is read only so it can be logged; the method still
                // returns false.
                Log.Warning("Photo upload for user {UserId} failed with {StatusCode}: {Body}", userId, response.StatusCode, await response.Content.ReadAsStringAsync());
            }
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            // Exceptions are logged and turned into false, so callers only ever see a bool.
            Log.Error(ex, "Error uploading photo for user {UserId}", userId);
            return false;
        }
    }

    public async Task<bool> DeleteUserPhotoAsync(int userId)
    {
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/users/{userId}/photo");
            var response = await _httpClient.SendAsync(request);
            // Success means any 2xx status, and nothing in the body is read.
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Check whether an employee code is already taken, for the create and edit forms.
    /// </summary>
    public async Task<UserCodeAvailability> CheckEmployeeCodeAsync(string code)
    {
        // A null code is sent as an empty string. EscapeDataString keeps reserved characters from
        // breaking the query, so "A&B 1" is sent as "A%26B%201".
        var path = $"api/users/employee-code-availability?code={Uri.EscapeDataString(code ?? string.Empty)}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, path);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<UserCodeAvailability>(response, "Failed to check the staff member's code");
    }

    /// <summary>
    /// Update an existing user.
    /// </summary>
    public async Task UpdateUserAsync(int userId, UpdateUserRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/users/{userId}");
        request.Content = JsonContent.Create(updateRequest);
        var response = await _httpClient.SendAsync(request);
        // No data comes back; ValidateApiResponseAsync only checks that the call succeeded.
        await ValidateApiResponseAsync(response, "Unable to update user. Please try again.");
    }

    public async Task UpdateStaffLicensingComplianceAsync(
        int userId,
        UpdateStaffLicensingComplianceRequest complianceRequest)
    {
        // Compliance has its own sub-resource but shares the generic update-user failure message.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/users/{userId}/licensing-compliance");
        request.Content = JsonContent.Create(complianceRequest);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to update user. Please try again.");
    }

    /// <summary>
    /// Replace a user's alerts.
    /// </summary>
    public async Task<List<UserAlertDto>> UpdateUserAlertsAsync(int userId, UpdateUserAlertsRequest alertsRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/users/{userId}/alerts");
        request.Content = JsonContent.Create(alertsRequest);
        var response = await _httpClient.SendAsync(request);
        // The caller gets back the alert list in the form the server returned it.
        return await UnwrapApiResponseAsync<List<UserAlertDto>>(response, "Unable to update user. Please try again.");
    }

    /// <summary>
    /// Get a person's notes.
    /// </summary>
    public async Task<PersonNotesDto> GetPersonNotesAsync(int userId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/{userId}/notes");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PersonNotesDto>(response, "The notes could not be loaded");
    }

    /// <summary>
    /// Write a new note for a person.
    /// </summary>
    public async Task<PersonNoteDto> CreatePersonNoteAsync(int userId, SavePersonNoteRequest noteRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/notes");
        // Send the client's own idempotency key as a header.
        if (ReplayHeaders.IsKey(noteRequest.IdempotencyKey))
        {
            // TryAddWithoutValidation skips header-format checks. If ReplayHeaders.IsKey rejects
            // the key, no header is sent, but the key still travels inside the serialized body
            // because the whole noteRequest is sent below.
            request.Headers.TryAddWithoutValidation("Idempotency-Key", noteRequest.IdempotencyKey);
        }
        request.Content = JsonContent.Create(noteRequest);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PersonNoteDto>(response, "The note was not added");
    }

    /// <summary>
    /// Edit a note.
    /// </summary>
    public async Task UpdatePersonNoteAsync(int userId, int noteId, SavePersonNoteRequest noteRequest)
    {
        // Edits send no Idempotency-Key header, even though they use the same request type as
        // creates.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/users/{userId}/notes/{noteId}");
        request.Content = JsonContent.Create(noteRequest);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "The note was not saved");
    }

    /// <summary>
    /// Delete a note.
    /// </summary>
    public async Task DeletePersonNoteAsync(int userId, int noteId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/users/{userId}/notes/{noteId}");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "The note was not deleted");
    }

    /// <summary>
    /// Save a person's contact list.
    /// </summary>
    public async Task SaveContactsAsync(int userId, List<ContactDto> contacts)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/users/{userId}/contacts");
        // The list is wrapped in a SaveContactsRequest, so the server sees an object with a
        // Contacts property rather than a bare array.
        request.Content = JsonContent.Create(new SaveContactsRequest { Contacts = contacts });
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to update user. Please try again.");
    }

    /// <summary>
    /// Deactivate a user.
    /// </summary>
    public async Task DeactivateUserAsync(int userId)
    {
        // Deactivation is an HTTP DELETE on the user resource itself, while reactivation is a POST
        // to a sub-path.
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/users/{userId}");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to deactivate user. Please try again.");
    }

    /// <summary>
    /// Reactivate a user.
    /// </summary>
    public async Task ReactivateUserAsync(int userId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/reactivate");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to reactivate user. Please try again.");
    }

    /// <summary>
    /// Terminate a user (permanent).
    /// </summary>
    public async Task TerminateUserAsync(int userId, string reason)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/terminate");
        // An anonymous object is serialized with web defaults, so the body is {"reason": ...}.
        request.Content = JsonContent.Create(new { reason });
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to terminate user. Please try again.");
    }

    /// <summary>
    /// File a termination request with an effective date.
    /// </summary>
    public async Task RequestTerminationAsync(int userId, DateTime effectiveDate, string reason)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/request-termination");
        // _jsonOptions is used here, so both the date and the property names follow the client's
        // serializer settings.
        request.Content = JsonContent.Create(new { effectiveDate, reason }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to request termination. Please try again.");
    }

    /// <summary>
    /// Confirm a termination request.
    /// </summary>
    public async Task ConfirmTerminationAsync(int userId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/confirm-termination");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to confirm termination. Please try again.");
    }

    /// <summary>
    /// Cancel a pending termination request.
    /// </summary>
    public async Task CancelTerminationAsync(int userId)
    {
        // This overload posts to the same endpoint as the one below but sends no body.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/cancel-termination");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to cancel the termination request. Please try again.");
    }

    public async Task CancelTerminationAsync(int userId, CancelTerminationRequest cancelRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/cancel-termination");
        // This overload sends the CancelTerminationRequest serialized with _jsonOptions.
        request.Content = JsonContent.Create(cancelRequest, options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to cancel the termination request. Please try again.");
    }

    /// <summary>
    /// Rehire a staff member.
    /// </summary>
    public async Task RehireAsync(int userId, RehireRequest rehireRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/rehire");
        request.Content = JsonContent.Create(rehireRequest, options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to rehire. Please try again.");
    }

    /// <summary>
    /// Get a person's termination record.
    /// </summary>
    public async Task<LifecycleFactsDto> GetLifecycleFactsAsync(int userId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/{userId}/lifecycle");
        var response = await _httpClient.SendAsync(request);
        // When the unwrap yields null, an empty LifecycleFactsDto is returned instead, so callers
        // never get null from this method.
        return await UnwrapApiResponseAsync<LifecycleFactsDto>(response,
                   "Unable to load the termination record. Please try again.")
               ?? new LifecycleFactsDto();
    }

    /// <summary>
    /// End a client's service.
    /// </summary>
    public async Task ExitClientServiceAsync(int userId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/exit-service");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Unable to end this client's service. Please try again.");
    }

    /// <summary>
    /// Get the pending termination requests.
    /// </summary>
    public async Task<List<PendingTerminationDto>> GetPendingTerminationsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/users/pending-terminations");
        var response = await _httpClient.SendAsync(request);
        // A null payload becomes an empty list, so callers can iterate without a null check.
        return await UnwrapApiResponseAsync<List<PendingTerminationDto>>(response,
                   "Unable to load pending terminations. Please try again.")
               ?? new List<PendingTerminationDto>();
    }

    /// <summary>
    /// Get user change history.
    /// </summary>
    public async Task<List<UserAuditDto>> GetUserHistoryAsync(int userId, int limit = 50)
    {
        // The limit defaults to 50 and is an int, so it goes into the query without escaping.
        var url = $"api/users/{userId}/history?limit={limit}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<UserAuditDto>>(response, "Failed to retrieve user history") ?? new List<UserAuditDto>();
    }

    /// <summary>
    /// Parse a free-text person query server-side; see
    /// <see cref="SmartSearchParseResult"/>.
    /// </summary>
    public async Task<SmartSearchParseResult> SmartSearchAsync(string query)
    {
        // HttpUtility.UrlEncode encodes spaces as '+', unlike the EscapeDataString call above, so
        // "jo smith" is sent as "jo+smith". A null query yields an empty query value.
        var url = $"api/users/smart-search?query={System.Web.HttpUtility.UrlEncode(query)}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<SmartSearchParseResult>(response, "Failed to parse smart search query");
    }

    // ===== MANAGEMENT =====

    /// <summary>
    /// Track navigation to a screen.
    /// </summary>
    public async Task TrackNavigationAsync(string screen, string? previousScreen, int? durationMs)
    {
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/activity/navigation");
            request.Content = JsonContent.Create(new { screen, previousScreen, durationMs });
            // The response is not inspected, and any exception is swallowed, so navigation
            // tracking never affects the caller.
            await _httpClient.SendAsync(request);
        }
        catch
        {
            // Ignore telemetry errors
        }
    }

    /// <summary>
    /// Ships a batch of screen-load telemetry. Returns false when the server
    /// could not be reached, so the caller keeps the rows queued and retries later.
    /// </summary>
    public async Task<bool> SendScreenLoadsAsync(ScreenLoadBatch batch)
    {
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/activity/screen-loads");
            request.Content = JsonContent.Create(batch);
            // The using disposes the response once its status has been read, since no body is
            // needed.
            using var response = await _httpClient.SendAsync(request);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// These four senders differ only in endpoint; the shared SendBatchAsync does the posting and
    /// maps the result to a bool.
    /// </summary>
    public Task<bool> SendEditorTrailsAsync(EditorTrailBatch batch) =>
        SendBatchAsync("api/activity/editor-trails", batch);

    public Task<bool> SendFeedbackOpensAsync(FeedbackOpenBatch batch) =>
        SendBatchAsync("api/activity/feedback-opens", batch);

    public Task<bool> SendSittingHealthAsync(SittingHealthBatch batch) =>
        SendBatchAsync("api/activity/sitting-health", batch);

    public Task<bool> SendConnectionsAsync(ConnectionBatch batch) =>
        SendBatchAsync("api/activity/connections", batch);

    // Ships one already-shaped batch; false means keep it queued.
    private async Task<bool> SendBatchAsync<TBatch>(string endpoint, TBatch batch)
    {
        try
        {
            // The batch is serialized by JsonContent.Create as TBatch. A non-2xx status and a
            // thrown exception both produce false.
            var request = CreateAuthenticatedRequest(HttpMethod.Post, endpoint);
            request.Content = JsonContent.Create(batch);
            using var response = await _httpClient.SendAsync(request);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Ships a batch of UI-signal telemetry. Returns false when the
    /// server could not be reached, so the rows stay queued for a retry.
    /// </summary>
    public async Task<bool> SendUiSignalsAsync(UiSignalBatch batch)
    {
        try
        {
            // Same shape as SendBatchAsync, written out for the UI-signals endpoint.
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/activity/ui-signals");
            request.Content = JsonContent.Create(batch);
            using var response = await _httpClient.SendAsync(request);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Ships a batch of locally measured screen lags to the server. Returns
    /// false when the server could not be reached, so the caller keeps the
    /// rows queued and retries later.
    /// </summary>
    public async Task<bool> SendScreenLagsAsync(ScreenLagBatch batch)
    {
        try
        {
            // Screen lags are posted to the responsiveness endpoint; the endpoint name differs
            // from the method name.
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/activity/responsiveness");
            request.Content = JsonContent.Create(batch);
            using var response = await _httpClient.SendAsync(request);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Get list of enabled module IDs from the server.
    /// </summary>
    public async Task<string[]> GetEnabledModulesAsync()
    {
        // Core modules for offline fallback
        var coreModules = new[] { "core.auth", "core.users", "core.roster" };

        // Every failure path ends in the three core module ids, including the exception thrown by
        // EnsureSuccessStatusCode.
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/modules");
            var response = await _httpClient.SendAsync(request);
            // A non-2xx status throws here and is caught below, so it yields the core list rather
            // than an error.
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadFromJsonAsync<ApiResponse<ModulesResponseDto>>(_jsonOptions);
            if (result?.IsSuccess == true && result.Data != null)
            {
                // A successful envelope with null EnabledModules returns an empty array, not the
                // core modules. Only failures fall back to the core list.
                return result.Data.EnabledModules ?? Array.Empty<string>();
            }

            // Failed to get modules, default to core
            return coreModules;
        }
        catch (Exception)
        {
            // Offline or server unavailable, use default modules
            return coreModules;
        }
    }

    // ===== MAINTENANCE OPERATIONS =====

    public async Task<MaintenanceStatusDto?> GetMaintenanceStatusAsync()
    {
        try
        {
            // This call uses _httpClient.GetAsync directly instead of CreateAuthenticatedRequest,
            // so no headers from that helper are added.
            var response = await _httpClient.GetAsync("api/maintenance/status");
            if (!response.IsSuccessStatusCode)
            {
                Log.Warning("Maintenance status check failed with status {StatusCode}", response.StatusCode);
                return null;
            }

            // The body is read as a bare MaintenanceStatusDto, not wrapped in an ApiResponse
            // envelope like the other calls.
            return await response.Content.ReadFromJsonAsync<MaintenanceStatusDto>(_jsonOptions);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error checking maintenance status");
            return null;
        }
    }

    // ===== MEETING PLACES OPERATIONS =====

    public async Task<List<MeetingPlaceDto>?> GetMeetingPlacesAsync(int serviceClientId)
    {
        // Meeting places are read from a sub-path of the users resource, with serviceClientId
        // placed where the user id goes.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/{serviceClientId}/meeting-places");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<MeetingPlaceDto>>(response, "Failed to retrieve meeting places");
    }
}
