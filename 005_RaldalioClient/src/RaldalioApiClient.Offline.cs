using System.Net;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.DTOs.PlatformAdmin;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Access;

namespace Raldalio.Client;

/// <summary>
/// The organisation's offline register settings, a manager's decisions about a device,
/// onboarding people, platform modules, the Outlook calendar and the worker's own shifts.
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    /// <summary>
    /// This organisation's offline register settings. Null when the server answers 404,
    /// and that is not a failure of any kind.
    /// </summary>
    public Task<OfflineSettingsDto?> GetOfflineRegisterSettingsAsync()
        => GetUnlessOffAsync<OfflineSettingsDto>("api/offline/settings", "The offline settings did not load");

    public async Task<OfflineSettingsDto> SaveOfflineRegisterSettingsAsync(UpdateOfflineSettingsRequest request)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, "api/offline/settings");
        httpRequest.Content = JsonContent.Create(request);

        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<OfflineSettingsDto>(response, "The offline settings were not saved");
    }

    /// <summary>
    /// A 404 means the one thing this is asking for does not exist right now; it comes back as
    /// nothing, and the caller carries on without it rather than refusing.
    /// </summary>
    private async Task<T?> GetUnlessOffAsync<T>(string path, string errorMessage) where T : class
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, path);

        var response = await _httpClient.SendAsync(httpRequest);
        // A 404 is read as "nothing here right now" and returned as null before any unwrapping, so
        // it never becomes an error; every other status goes through the normal unwrap.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<T>(response, errorMessage);
    }

    /// <summary>A manager's decision about a device.</summary>
    private async Task<T> DecideAsync<T>(string format, Guid deviceId, string decision, object? body, string errorMessage)
    {
        // The format receives the device id as {0} and the decision as {1}; invariant culture
        // keeps the path the same whatever the user's locale.
        var path = string.Format(System.Globalization.CultureInfo.InvariantCulture, format, deviceId, decision);

        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, path);
        // With no body the POST is sent empty; when there is one, its runtime type is used so a
        // body passed as object still serialises all of its own fields.
        if (body != null)
            httpRequest.Content = JsonContent.Create(body, body.GetType());

        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<T>(response, errorMessage);
    }

    // ------------------------------------------------------------------
    // Access — inviting a person and preparing their phone
    // ------------------------------------------------------------------

    /// <summary>
    /// Send a person an invitation over the given channel.
    ///
    /// This is never retried on its own: a timeout might mean the invitation was sent, and sending
    /// it a second time is worse than asking again.
    /// </summary>
    public async Task<SendInvitationResultDto> SendAccessInvitationAsync(int userId, string channel, AppTicks apps)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, $"api/access/users/{userId}/invitation");
        // Marks this request so the retry handler leaves it alone; a timed-out invitation may
        // already have gone out, and sending it twice is worse than the manager asking again.
        httpRequest.Options.Set(HttpConfig.NoRetryOption, true);
        httpRequest.Content = JsonContent.Create(new SendInvitationRequest(channel, apps), options: _jsonOptions);

        var response = await _httpClient.SendAsync(httpRequest);
        // A refused permission throws with its own message before the status check below, so lack
        // of rights is never reported as "try again in a moment".
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to send invitations.");

        // Any other non-success status comes back as an unsent result rather than an exception, so
        // the screen can show the message and let the person retry by hand.
        if (!response.IsSuccessStatusCode)
            return new SendInvitationResultDto(false, "Raldalio could not send the invitation. Try again in a moment.", null);

        // The same unsent result stands in when the body has no data, so callers never get null
        // from this method.
        return await UnwrapApiResponseAsync<SendInvitationResultDto>(response, "Failed to send the invitation")
               ?? new SendInvitationResultDto(false, "Raldalio could not send the invitation. Try again in a moment.", null);
    }

    public async Task<NewStaffSettingsDto?> GetNewStaffSettingsAsync()
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/tenant-settings/new-staff");
        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<NewStaffSettingsDto>(response, "The New staff settings did not load");
    }

    public async Task<NewStaffSettingsDto> SaveNewStaffSettingsAsync(UpdateNewStaffSettingsRequest request)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, "api/tenant-settings/new-staff");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<NewStaffSettingsDto>(response, "The New staff settings were not saved");
    }

    /// <summary>
    /// Prepare a phone for this person.
    ///
    /// This is never retried on its own: a timeout might mean Raldalio has prepared the phone
    /// already.
    /// </summary>
    public async Task<PreparePhoneResultDto> PreparePhoneAsync(int userId)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, OnboardingPerson("api/access/users/{0}/phone-preparation", userId));
        // Not retried automatically: a timeout may mean the phone was already prepared, and a
        // second preparation would replace the first.
        httpRequest.Options.Set(HttpConfig.NoRetryOption, true);

        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to prepare phones.");

        if (!response.IsSuccessStatusCode)
            return new PreparePhoneResultDto(false, "Raldalio could not prepare the phone. Try again in a moment.", null, null, null, null);

        return await UnwrapApiResponseAsync<PreparePhoneResultDto>(response, "The phone was not prepared")
               ?? new PreparePhoneResultDto(false, "Raldalio could not prepare the phone. Try again in a moment.", null, null, null, null);
    }

    public async Task CancelPhonePreparationAsync(int userId)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Delete, OnboardingPerson("api/access/users/{0}/phone-preparation", userId));

        var response = await _httpClient.SendAsync(httpRequest);
        await ValidateApiResponseAsync(response, "The prepared phone was not cancelled");
    }

    /// <summary>
    /// Each set-up call counts as answered only when the predicate holds, meaning taken, prepared,
    /// activated or a refusal with text; otherwise the fallback is returned with IsConnectionError
    /// set, so the phone can tell "could not reach Raldalio" from a refusal.
    /// </summary>
    public Task<PhonePrepareTakeResponse> TakePhonePreparationAsync(PhonePrepareTakeRequest request) =>
        PostSetUpAsync<PhonePrepareTakeResponse>("api/auth/phone/prepare/take", request,
            r => r.Taken || !string.IsNullOrEmpty(r.Refusal),
            new PhonePrepareTakeResponse(false, null, null, null, null, null, PrepareNotReached)
            {
                IsConnectionError = true
            });

    public Task<PhonePrepareStatusResponse> GetPhonePreparationStatusAsync(string token) =>
        PostSetUpAsync<PhonePrepareStatusResponse>("api/auth/phone/prepare/status",
            new PhonePrepareTokenRequest(token),
            r => r.Prepared || !string.IsNullOrEmpty(r.Refusal),
            new PhonePrepareStatusResponse(false, null, null, null, null, false, PrepareNotReached)
            {
                IsConnectionError = true
            });

    /// <summary>
    /// A send result counts as an answer only when Says has text; without it, the fallback with
    /// PrepareNotReached is returned.
    /// </summary>
    public Task<PhonePrepareSendResponse> SendPhoneActivationKeyAsync(string token) =>
        PostSetUpAsync<PhonePrepareSendResponse>("api/auth/phone/prepare/send",
            new PhonePrepareTokenRequest(token),
            r => !string.IsNullOrEmpty(r.Says),
            new PhonePrepareSendResponse(false, PrepareNotReached, null)
            {
                IsConnectionError = true
            });

    public Task<PhonePrepareActivateResponse> ActivatePreparedPhoneAsync(PhonePrepareActivateRequest request) =>
        PostSetUpAsync<PhonePrepareActivateResponse>("api/auth/phone/prepare/activate", request,
            r => r.Activated || !string.IsNullOrEmpty(r.Refusal),
            new PhonePrepareActivateResponse(false, null, null, null, PrepareNotReached, false)
            {
                IsConnectionError = true
            });

    /// <summary>
    /// Make a test person.
    ///
    /// This is never retried on its own: a timeout might mean Raldalio made one already, and a
    /// test person made twice is worse than asking again.
    /// </summary>
    public async Task<MakeTestPersonResultDto> MakeTestPersonAsync(MakeTestPersonRequest request)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/access/test-people");
        // Not retried automatically: a timeout may mean the test person was already made, and two
        // test people from one request is worse than asking again.
        httpRequest.Options.Set(HttpConfig.NoRetryOption, true);
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to make test people.");

        if (!response.IsSuccessStatusCode)
            return new MakeTestPersonResultDto(false, "Raldalio could not make the test person. Try again in a moment.", null, null, null, null);

        return await UnwrapApiResponseAsync<MakeTestPersonResultDto>(response, "The test person was not made")
               ?? new MakeTestPersonResultDto(false, "Raldalio could not make the test person. Try again in a moment.", null, null, null, null);
    }

    /// <summary>
    /// Put a test person back to where they began, without making a new one.
    ///
    /// This is never retried on its own: a timeout might mean Raldalio has started them again, and
    /// putting test people back twice is worse than asking again.
    /// </summary>
    public async Task<StartAgainResultDto> StartTestPersonAgainAsync(int userId)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, OnboardingPerson("api/access/users/{0}/start-again", userId));
        // Not retried automatically: a second start-again after a timeout that actually succeeded
        // would reset the test person twice.
        httpRequest.Options.Set(HttpConfig.NoRetryOption, true);

        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to start test people again.");

        if (!response.IsSuccessStatusCode)
            return new StartAgainResultDto(false, "Raldalio could not start this test person again. Try again in a moment.", Array.Empty<string>());

        return await UnwrapApiResponseAsync<StartAgainResultDto>(response, "The test person was not started again")
               ?? new StartAgainResultDto(false, "Raldalio could not start this test person again. Try again in a moment.", Array.Empty<string>());
    }

    /// <summary>
    /// The per-person access URLs all share one shape: api/access/users/{id}/... — the id is
    /// the only thing that ever changes. <paramref name="userId"/> is written as an invariant number.
    /// </summary>
    private static string OnboardingPerson(string template, int userId)
        => string.Format(System.Globalization.CultureInfo.InvariantCulture, template, userId);

    // ------------------------------------------------------------------
    // Platform Access — ValraNix only: which parts of Raldalio an organisation has switched on
    // ------------------------------------------------------------------

    public async Task<PlatformMeDto> GetPlatformMeAsync()
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/platform/me");
        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "This is for ValraNix only.");
        // The null-forgiving operator only silences the compiler; if the unwrap gives null, the
        // caller receives null in spite of the non-nullable return type.
        return await UnwrapApiResponseAsync<PlatformMeDto>(response, "Failed to read the ValraNix account")!;
    }

    public async Task<List<OrganisationListItemDto>> GetOrganisationsAsync()
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/platform/modules/tenants");
        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "Only ValraNix can see the organisations.");
        return await UnwrapApiResponseAsync<List<OrganisationListItemDto>>(response, "Failed to read the organisations")
               ?? new List<OrganisationListItemDto>();
    }

    public async Task<OrganisationModulesDto> GetOrganisationModulesAsync(Guid tenantId)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, $"api/platform/modules/tenants/{tenantId}");
        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "Only ValraNix can see an organisation's parts of Raldalio.");
        return await UnwrapApiResponseAsync<OrganisationModulesDto>(response, "Failed to read the organisation")!;
    }

    /// <summary>
    /// Whether this organisation has any clients.
    /// </summary>
    public async Task<OrganisationClientsDto> GetOrganisationClientsAsync(Guid tenantId)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, $"api/platform/modules/tenants/{tenantId}/clients");
        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "Only ValraNix can see an organisation's parts of Raldalio.");
        return await UnwrapApiResponseAsync<OrganisationClientsDto>(response, "Failed to read whether the organisation has clients")!;
    }

    public async Task<ModuleHistoryPageDto> GetOrganisationModuleHistoryAsync(Guid tenantId, int page = 1)
    {
        // Pages start at 1; zero or a negative page is raised to 1, so page 0 or -3 both ask for
        // ?page=1.
        var path = $"api/platform/modules/tenants/{tenantId}/history" + $"?page={Math.Max(1, page)}";

        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, path);
        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "Only ValraNix can see an organisation's module history.");
        return await UnwrapApiResponseAsync<ModuleHistoryPageDto>(response, "Failed to read the module history")!;
    }

    /// <summary>
    /// What switching one part of Raldalio on or off would mean for this organisation,
    /// before ValraNix has switched anything.
    /// </summary>
    public async Task<ModuleSwitchPreviewDto> PreviewModuleSwitchAsync(Guid tenantId, string key, bool on)
    {
        // The key is escaped so a key containing a slash or a question mark stays one path
        // segment; a null key becomes an empty segment. The flag is written as lowercase "true" or
        // "false" to match what the query binder reads.
        var path = string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "api/platform/modules/tenants/{0}/modules/{1}/preview", tenantId, Uri.EscapeDataString(key ?? ""))
                 + "?on=" + (on ? "true" : "false");

        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, path);
        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "Only ValraNix can switch a part of Raldalio.");
        return await UnwrapApiResponseAsync<ModuleSwitchPreviewDto>(response, "Failed to read what the switch would do")!;
    }

    public async Task<ModuleSwitchResultDto> SwitchOrganisationModuleAsync(Guid tenantId, string key, SwitchModuleRequest request)
    {
        // Same key escaping as the preview, so the preview and the switch always address the same
        // module.
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/platform/modules/tenants/{tenantId}/modules/{Uri.EscapeDataString(key ?? "")}");
        // A null request is sent as a default SwitchModuleRequest instead of an empty body.
        httpRequest.Content = JsonContent.Create(request ?? new SwitchModuleRequest(), options: _jsonOptions);

        var response = await _httpClient.SendAsync(httpRequest);
        await ThrowIfAccessRefusedAsync(response, "Only ValraNix can switch a part of Raldalio.");

        // An unsuccessful switch is still an answer: “why not” is shown to ValraNix rather than
        // thrown.  Anything that is not an answer at all falls through to here as a failure.
        ApiResponse<ModuleSwitchResultDto>? parsed = null;
        // The server puts a refused switch in Data with its reason, so a body that parses with
        // Data is returned even on a non-success status; only a body without Data, or one that is
        // not JSON at all, becomes an exception.
        try { parsed = await response.Content.ReadFromJsonAsync<ApiResponse<ModuleSwitchResultDto>>(_jsonOptions); }
        catch { /* not JSON: handled below */ }

        if (parsed?.Data != null)
            return parsed.Data;

        // Message, correlation id, error code and module come from the parsed body when there is
        // one; for a non-JSON body they are all null and the fixed failure text is what the caller
        // sees.
        throw BuildApiException(response, parsed?.Message, parsed?.CorrelationId, "The part of Raldalio could not be switched", parsed?.ErrorCode, parsed?.Module);
    }

    // ------------------------------------------------------------------
    // Outlook Calendar — an organisation's own calendar
    // ------------------------------------------------------------------

    public Task<OutlookCalendarStateDto?> GetOutlookCalendarAsync() =>
        ApptGetAsync<OutlookCalendarStateDto?>("api/outlook-calendar", "Your Outlook calendar did not load");

    public Task<OutlookCalendarResultDto> LinkOutlookCalendarAsync(OutlookCalendarLinkRequest request) =>
        ApptPostAsync<OutlookCalendarResultDto>("api/outlook-calendar/link", request, "Your Outlook calendar was not linked");

    public Task<OutlookCalendarResultDto> SaveOutlookCalendarChoicesAsync(OutlookCalendarChoicesRequest request) =>
        ApptPostAsync<OutlookCalendarResultDto>("api/outlook-calendar/choices", request, "Your Outlook calendar choices were not saved");

    public Task<OutlookCalendarResultDto> UnlinkOutlookCalendarAsync() =>
        ApptPostAsync<OutlookCalendarResultDto>("api/outlook-calendar/unlink", new { }, "Your Outlook calendar was not unlinked");

    /// <summary>This organisation's Outlook calendar settings.</summary>
    public async Task<OutlookCalendarSettingsDto> GetOutlookCalendarSettingsAsync()
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Get, "api/outlook-calendar-settings");
        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<OutlookCalendarSettingsDto>(response, "The Outlook calendar settings did not load")!;
    }

    public async Task<OutlookCalendarSettingsDto> SaveOutlookCalendarSettingsAsync(OutlookCalendarSettingsDto request)
    {
        using var httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, "api/outlook-calendar-settings");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(httpRequest);
        return await UnwrapApiResponseAsync<OutlookCalendarSettingsDto>(response, "The Outlook calendar settings were not saved")!;
    }

    public Task<OutlookCalendarResultDto> MatchOutlookCalendarAsync() =>
        ApptPostAsync<OutlookCalendarResultDto>("api/outlook-calendar/match", new { }, "Your Outlook calendar was not matched");

    /// <summary>One Outlook event, by Raldalio's own id for it.</summary>
    public Task<ApptOutlookEventDto?> GetOutlookEventAsync(int id) =>
        ApptGetAsync<ApptOutlookEventDto?>($"{"api/appointment-centre/outlook"}?id={id}", "That Outlook event did not load");

    /// <summary>Blocks out an Outlook event's time as a planned appointment.</summary>
    public Task<OutlookMakePlannedResultDto> MakePlannedFromOutlookAsync(OutlookMakePlannedRequest request) =>
        ApptPostAsync<OutlookMakePlannedResultDto>("api/appointment-centre/outlook/planned", request, "The Outlook event's time was not blocked out");

    // ------------------------------------------------------------------
    // Shifts
    // ------------------------------------------------------------------

    private static string OwnDay(DateTime d)
        => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    private async Task<T> OwnReadAsync<T>(string url, string failure) where T : class
    {
        using var req = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(req);
        // A 404 is returned as null although the return type says otherwise; callers of the
        // own-roster reads have to allow for null.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<T>(response, failure);
    }

    private async Task<T> OwnWriteAsync<T>(string url, object body, string failure)
    {
        using var req = CreateAuthenticatedRequest(HttpMethod.Post, url);
        // A null body is sent as an empty JSON object, so the server always receives JSON content.
        req.Content = JsonContent.Create(body ?? new { });
        var response = await _httpClient.SendAsync(req);
        return await UnwrapApiResponseAsync<T>(response, failure);
    }

    // One shift, so it can be changed or put away.
    public Task<OwnShiftDetailDto> GetOwnShiftAsync(int shiftId)
        => OwnReadAsync<OwnShiftDetailDto>($"api/own-roster/shifts/{shiftId}", "Failed to read the shift");

    // What can be booked for a day.
    public Task<OwnBookChoicesDto> GetOwnBookChoicesAsync(int clientId, DateTime date)
        => OwnReadAsync<OwnBookChoicesDto>($"api/own-roster/{clientId}/choices" + "?date=" + OwnDay(date), "Failed to read what can be booked");

    // Whether the shift is valid, without saving. Null when the server answers 404,
    // so an old server still gets to save what it can.
    public async Task<OwnBookCheckDto?> CheckOwnShiftAsync(OwnShiftSaveRequest request)
    {
        using var req = CreateAuthenticatedRequest(HttpMethod.Post, "api/own-roster/check");
        req.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(req);
        // 404 means the server has no check endpoint; null tells the caller to skip the check and
        // save anyway.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<OwnBookCheckDto>(response, "Failed to check the shift");
    }

    // Save one of the worker's own shifts.
    public Task<OwnShiftSavedDto> SaveOwnShiftAsync(OwnShiftSaveRequest request)
        => OwnWriteAsync<OwnShiftSavedDto>("api/own-roster/shifts", request, "Failed to save the shift");

    // Put a shift away.
    public Task<OwnShiftSavedDto> CancelOwnShiftAsync(OwnShiftCancelRequest request)
        => OwnWriteAsync<OwnShiftSavedDto>("api/own-roster/shifts/cancel", request, "Failed to cancel the shift");

    // One week of own shifts. Null when the server answers 404.
    public Task<OwnRosterWeekDto> GetOwnRosterWeekAsync(int clientId, DateTime date)
        => OwnReadAsync<OwnRosterWeekDto>($"api/own-roster/{clientId}/week" + "?date=" + OwnDay(date), "Failed to read the week");

    public Task<OwnSharingDto> GetOwnSharingAsync(int clientId)
        => OwnReadAsync<OwnSharingDto>($"api/own-roster/{clientId}/sharing", "Failed to read who you share with");

    public Task<OwnSharingDto> ShareOwnRosterAsync(OwnShareRequest request)
        => OwnWriteAsync<OwnSharingDto>("api/own-roster/share", request, "Failed to share your roster");

    public Task<OwnSharingDto> UnshareOwnRosterAsync(OwnShareRequest request)
        => OwnWriteAsync<OwnSharingDto>("api/own-roster/unshare", request, "Failed to stop sharing your roster");

    /// <summary>
    /// The clients the worker works for.
    /// </summary>
    public async Task<List<OwnWorkClientDto>> GetOwnWorkClientsAsync()
        => await OwnReadAsync<List<OwnWorkClientDto>>("api/own-roster/work", "Failed to read your clients")
           ?? new List<OwnWorkClientDto>();
}
