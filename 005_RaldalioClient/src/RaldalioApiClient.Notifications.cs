/*
 * Client-side calls for crash-report follow-ups, the notification list and feed, per-user
 * preferences, tenant settings and stats, and internal agreement templates. Every method builds
 * its request with CreateAuthenticatedRequest and sends it through the shared _httpClient. The
 * response is then handled in one of four ways: it goes to UnwrapApiResponseAsync or
 * ValidateApiResponseAsync with a fallback message, or it is read directly with ReadFromJsonAsync
 * after EnsureSuccessStatusCode or an ApiException check, or only its success flag is returned.
 * Only the suppressed-count and person-note posts catch exceptions, and they log them at debug
 * level. Several getters turn a 404 or a JSON null body into null or an empty value instead of
 * throwing.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Notifications;
using Raldalio.Application.DTOs.TenantSettings;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Client.Offline.Reading;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    /// <summary>
    /// Never throws to the caller. A non-success status is logged at debug level with its numeric
    /// code, and any exception from building or sending the request is caught and logged with the
    /// reference. The caller therefore gets no signal that the count was lost.
    /// </summary>
    public async Task ReportSuppressedCountAsync(string reference, int suppressedCount)
    {
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/crashreports/suppressed");
            // The body is serialized with the shared _jsonOptions, but most other request bodies
            // in this file use JsonContent's default options. Changing _jsonOptions affects this
            // body and not those.
            request.Content = JsonContent.Create(new CrashSuppressedCountRequest(reference, suppressedCount), options: _jsonOptions);
            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                Serilog.Log.Debug("[API] Suppressed-count POST returned {StatusCode}", (int)response.StatusCode);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Debug(ex, "[API] Suppressed-count POST failed for {Reference}", reference);
        }
    }

    /// <summary>
    /// Returns true only for a 2xx reply. Both a non-success status and a thrown exception give
    /// false, and only the exception is logged.
    /// </summary>
    public async Task<bool> AddCrashPersonNoteAsync(string reference, string note)
    {
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/crashreports/note");
            request.Content = JsonContent.Create(new CrashPersonNoteRequest(reference, note), options: _jsonOptions);
            return (await _httpClient.SendAsync(request)).IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            Serilog.Log.Debug(ex, "[API] Person-note POST failed for {Reference}", reference);
            return false;
        }
    }

    /// <summary>
    /// Unlike the two posts above, this has no try/catch. A transport failure reaches the caller as
    /// an exception, while a non-2xx reply just returns false.
    /// </summary>
    public async Task<bool> MarkCrashReportReviewedAsync(int id)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/crashreports/{id}/reviewed");
        return (await _httpClient.SendAsync(request)).IsSuccessStatusCode;
    }

    /// <summary>
    /// The report is addressed by both the tenant id and the report id in the path, so the same
    /// numeric id can refer to different reports in different tenants. Failure handling matches
    /// MarkCrashReportReviewedAsync.
    /// </summary>
    public async Task<bool> MarkPlatformCrashReportReviewedAsync(Guid tenantId, int id)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/platform/crash-queue/{tenantId}/{id}/reviewed");
        return (await _httpClient.SendAsync(request)).IsSuccessStatusCode;
    }

    // --- Notification methods ---

    public async Task<List<NotificationDto>?> GetNotificationsAsync(bool unreadOnly = false, int limit = 20, int offset = 0)
    {
        // The bool is interpolated with its default ToString, which gives "True" or "False". With
        // the defaults the URL is api/notifications?unreadOnly=False&limit=20&offset=0. The
        // agreement-templates URL below writes lowercase explicitly instead.
        var url = $"api/notifications?unreadOnly={unreadOnly}&limit={limit}&offset={offset}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<NotificationDto>>(response, "Failed to retrieve notifications");
    }

    public async Task<int> GetUnreadNotificationCountAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/notifications/unread-count");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<int>(response, "Failed to retrieve unread count");
    }

    public async Task<bool> MarkNotificationAsReadAsync(long notificationId)
    {
        // These list-style notification calls go through UnwrapApiResponseAsync. The feed calls
        // further down, under api/notifications/feed, instead check the status themselves and
        // throw ApiException.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/notifications/{notificationId}/read");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<bool>(response, "Failed to mark notification as read");
    }

    public async Task<int> MarkAllNotificationsAsReadAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/notifications/read-all");
        var response = await _httpClient.SendAsync(request);
        // Returns the int that UnwrapApiResponseAsync reads from the reply, not a count computed
        // on the client.
        return await UnwrapApiResponseAsync<int>(response, "Failed to mark all notifications as read");
    }

    public async Task<bool> DeleteNotificationAsync(long notificationId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/notifications/{notificationId}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<bool>(response, "Failed to delete notification");
    }

    public async Task<long> CreateTestNotificationAsync(CreateTestNotificationRequest notificationRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/notifications/test");
        // The request body uses JsonContent's default serializer options, while the reply is
        // handed to UnwrapApiResponseAsync.
        request.Content = JsonContent.Create(notificationRequest);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<long>(response, "Failed to create test notification");
    }

    public async Task<UserPreferencesDto> GetUserPreferencesAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/userpreferences");
        var response = await _httpClient.SendAsync(request);
        // A non-2xx status throws HttpRequestException here. A body that deserializes to null
        // throws the same exception type with the message below.
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<UserPreferencesDto>(_jsonOptions)
            ?? throw new HttpRequestException("Failed to retrieve user preferences");
        // The deserialized preferences are passed, together with the response, through
        // CopyProvenanceMarks.MarkIfCopyAnswer before they are returned.
        // UpdateUserPreferencesAsync skips this step and returns the DTO as read.
        return CopyProvenanceMarks.MarkIfCopyAnswer(response, result);
    }

    public async Task<UserPreferencesDto> UpdateUserPreferencesAsync(UpdateUserPreferencesRequest preferencesRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/userpreferences");
        request.Content = JsonContent.Create(preferencesRequest);
        var response = await _httpClient.SendAsync(request);
        response.EnsureSuccessStatusCode();

        // The returned preferences are the ones read from the reply, not the request that was
        // sent.
        return await response.Content.ReadFromJsonAsync<UserPreferencesDto>(_jsonOptions)
            ?? throw new HttpRequestException("Failed to update user preferences");
    }

    public async Task<IReadOnlyList<string>> GetUpNextPinsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/userpreferences/pins");
        var response = await _httpClient.SendAsync(request);
        // Status and error-text handling are shared with SetUpNextPinsAsync through ReadPinsAsync.
        return await ReadPinsAsync(response, "Failed to read your Up next pins");
    }

    public async Task<IReadOnlyList<string>> SetUpNextPinsAsync(IReadOnlyList<string> pins)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/userpreferences/pins");
        request.Content = JsonContent.Create(pins);
        var response = await _httpClient.SendAsync(request);
        // Returns the list read from the response body, not the pins passed in, so callers should
        // use the return value as the saved state.
        return await ReadPinsAsync(response, "Your Up next pins were not saved");
    }

    public async Task<ToDoListSettingsDto> GetToDoListSettingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/userpreferences/to-do-list");
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            // The message is fixed and any server error text is ignored; only the status code is
            // carried in the ApiException.
            throw new ApiException("Your To do list settings could not be read", null, response.StatusCode);
        }
        return await response.Content.ReadFromJsonAsync<ToDoListSettingsDto>(_jsonOptions) ?? new ToDoListSettingsDto();
    }

    public async Task<ToDoListSettingsDto> SetToDoListSettingsAsync(ToDoListSettingsDto settings)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/userpreferences/to-do-list");
        request.Content = JsonContent.Create(settings);
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            // Unlike the read above, a failed save asks ExtractErrorMessageAsync for the server's
            // reason and falls back to the fixed text.
            var failure = await ExtractErrorMessageAsync(response, "Your To do list settings were not saved");
            throw new ApiException(failure, null, response.StatusCode);
        }
        return await response.Content.ReadFromJsonAsync<ToDoListSettingsDto>(_jsonOptions) ?? new ToDoListSettingsDto();
    }

    public async Task<IReadOnlyDictionary<string, string>> GetViewReadingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/userpreferences/readings");
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException("Failed to read your saved chart and grid choices", null, response.StatusCode);
        }
        // A JSON null body becomes an empty dictionary, so a user with no saved choices reads as
        // zero entries rather than null.
        return await response.Content.ReadFromJsonAsync<Dictionary<string, string>>(_jsonOptions)
            ?? new Dictionary<string, string>();
    }

    public async Task SetViewReadingAsync(string key, string value)
    {
        // The key is escaped so that it stays a single path segment, for example "grid/orders" is
        // sent as "grid%2Forders". The value is sent as a JSON string literal, so "wide" goes over
        // the wire as "wide" in quotes.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/userpreferences/readings/" + Uri.EscapeDataString(key));
        request.Content = JsonContent.Create(value);
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException("Your chart or grid choice was not saved", null, response.StatusCode);
        }
    }

    public async Task<NotificationFeedDto> GetNotificationFeedAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/notifications/feed");
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            // A non-2xx status throws ApiException with a fixed message and the status code. A
            // JSON null body gives an empty NotificationFeedDto.
            throw new ApiException("Your notifications could not be read", null, response.StatusCode);
        }
        return await response.Content.ReadFromJsonAsync<NotificationFeedDto>(_jsonOptions)
            ?? new NotificationFeedDto();
    }

    public async Task MarkNotificationReadAsync(long id)
    {
        // Feed notifications are marked read at api/notifications/feed/{id}/read.
        // MarkNotificationAsReadAsync uses a separate route and returns a bool instead of
        // throwing.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/notifications/feed/{id}/read");
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException("That notification was not marked read", null, response.StatusCode);
        }
    }

    public async Task MarkAllNotificationsReadAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/notifications/feed/read-all");
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException("Your notifications were not marked read", null, response.StatusCode);
        }
    }

    public async Task DeleteFeedNotificationAsync(long id)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/notifications/feed/{id}");
        var response = await _httpClient.SendAsync(request);
        // A 404 counts as success, so deleting a notification that is already gone does not throw.
        // Any other non-2xx status does throw.
        if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NotFound)
        {
            throw new ApiException("That notification was not deleted", null, response.StatusCode);
        }
    }

    /// <summary>
    /// Shared reader for both pin calls. It throws ApiException on any non-2xx status and otherwise
    /// returns the deserialized list.
    /// </summary>
    private async Task<IReadOnlyList<string>> ReadPinsAsync(
        HttpResponseMessage response, string failure)
    {
        if (!response.IsSuccessStatusCode)
        {
            // For example, a 400 whose body is "Too many pins" in quotes (15 characters) throws
            // with the text Too many pins. An empty body, a body of 300 characters or more, or any
            // status other than 400 uses the caller's failure text. Trim removes every leading and
            // trailing quote character but leaves JSON escapes inside the text as they are.
            var body = await response.Content.ReadAsStringAsync();
            // A short 400 body is the server's own reason, sent as bare JSON text.
            throw new ApiException(
                response.StatusCode == HttpStatusCode.BadRequest
                    && body.Length is > 0 and < 300
                    ? body.Trim('"')
                    : failure,
                statusCode: response.StatusCode);
        }
        // A JSON null body becomes an empty list.
        return await response.Content.ReadFromJsonAsync<List<string>>(_jsonOptions) ?? new List<string>();
    }

    public async Task<TenantSettingsDto?> GetTenantSettingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/tenant-settings");
        var response = await _httpClient.SendAsync(request);

        // 404 means no settings yet. Anything else is a real failure.
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;

            // For any failure other than 404, this throws HttpRequestException, so
            // UnwrapApiResponseAsync below only ever sees a success response.
            response.EnsureSuccessStatusCode();
        }

        return await UnwrapApiResponseAsync<TenantSettingsDto>(response, "Failed to retrieve tenant settings");
    }

    public async Task<TenantSettingsDto> UpdateTenantSettingsAsync(UpdateTenantSettingsRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/tenant-settings");
        request.Content = JsonContent.Create(updateRequest);
        var response = await _httpClient.SendAsync(request);
        // There is no 404 branch here, unlike the getter, so every failure is left to
        // UnwrapApiResponseAsync.
        return await UnwrapApiResponseAsync<TenantSettingsDto>(response, "Failed to update tenant settings");
    }

    public async Task<OrganizationStatsDto?> GetOrganizationStatsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/tenant-settings/stats");
        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
        {
            // As with tenant settings, a 404 means null and every other failure throws through
            // EnsureSuccessStatusCode.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;

            response.EnsureSuccessStatusCode();
        }

        return await UnwrapApiResponseAsync<OrganizationStatsDto>(response, "Failed to retrieve organization stats");
    }

    // --- Internal Agreements ---

    public async Task<SaHubCountsDto?> GetAgreementCountsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/agreements/counts");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<SaHubCountsDto>(response, "Failed to retrieve the agreement counts");
    }

    public async Task<List<SaTemplateListDto>> GetAgreementTemplatesAsync(bool archived = false)
    {
        // Writes lowercase true or false explicitly, unlike the bool interpolation in
        // GetNotificationsAsync.
        var url = $"api/agreements/templates?archived={(archived ? "true" : "false")}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        // A null from UnwrapApiResponseAsync is replaced with an empty list, so callers can
        // enumerate the result without a null check.
        return await UnwrapApiResponseAsync<List<SaTemplateListDto>>(response, "Failed to retrieve the agreement templates")
            ?? new List<SaTemplateListDto>();
    }

    public async Task<SaTemplateDetailDto?> GetAgreementTemplateAsync(int templateId, int? versionId = null, int? previewClientId = null)
    {
        var url = $"api/agreements/templates/{templateId}";
        // Only the ids that were supplied are added. For example, templateId 12 with versionId 5
        // gives api/agreements/templates/12?versionId=5, both ids give
        // ?versionId=5&previewClientId=9, and neither id adds no "?" at all.
        var query = new List<string>();
        if (versionId.HasValue) query.Add($"versionId={versionId.Value}");
        if (previewClientId.HasValue) query.Add($"previewClientId={previewClientId.Value}");
        if (query.Count > 0) url += "?" + string.Join("&", query);

        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        // A 404 is checked before unwrapping, so a missing template returns null while other
        // failures go to UnwrapApiResponseAsync with the fallback text.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<SaTemplateDetailDto>(response, "Failed to retrieve the template");
    }

    public async Task<int> CreateAgreementTemplateAsync(SaCreateTemplateRequest createRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/agreements/templates");
        request.Content = JsonContent.Create(createRequest);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<int>(response, "Failed to create the template");
    }

    public async Task<int> StartAgreementTemplateDraftAsync(int templateId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/agreements/templates/{templateId}/draft");
        var response = await _httpClient.SendAsync(request);
        // Returns the int read from the reply. It uses POST on the same draft path that
        // DiscardAgreementTemplateDraftAsync calls with DELETE.
        return await UnwrapApiResponseAsync<int>(response, "Failed to open a draft of this template");
    }

    public async Task PublishAgreementTemplateAsync(int templateId, SaPublishRequest publishRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/agreements/templates/{templateId}/publish");
        request.Content = JsonContent.Create(publishRequest);
        var response = await _httpClient.SendAsync(request);
        // Returns nothing; success or failure is decided only by ValidateApiResponseAsync with the
        // given message.
        await ValidateApiResponseAsync(response, "Failed to publish the draft");
    }

    public async Task DiscardAgreementTemplateDraftAsync(int templateId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/agreements/templates/{templateId}/draft");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to discard the draft");
    }

    public async Task SetAgreementTemplateArchivedAsync(int templateId, bool archived)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/agreements/templates/{templateId}/archived");
        // The anonymous object serializes to a body with a single archived property, for example
        // {"archived":true}. The same endpoint both archives and restores the template.
        request.Content = JsonContent.Create(new { archived });
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to archive the template");
    }

    public async Task<int?> AddAgreementSectionAsync(int templateId, SaAddSectionRequest addRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/agreements/templates/{templateId}/sections");
        request.Content = JsonContent.Create(addRequest);
        var response = await _httpClient.SendAsync(request);
        // The int from UnwrapApiResponseAsync is widened to the declared int? return type.
        return await UnwrapApiResponseAsync<int>(response, "Failed to add the section");
    }

    public async Task RemoveAgreementSectionAsync(int templateId, int sectionId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/agreements/templates/{templateId}/sections/{sectionId}");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to remove the section");
    }

    public async Task ReorderAgreementSectionsAsync(int templateId, SaReorderRequest reorderRequest)
    {
        // Sections are reordered with a PUT on sections/order, and the whole new order is carried
        // in the SaReorderRequest body.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/agreements/templates/{templateId}/sections/order");
        request.Content = JsonContent.Create(reorderRequest);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to reorder the sections");
    }

    public async Task SetAgreementSectionHeadingAsync(int templateId, int sectionId, SaSectionHeadingRequest headingRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/agreements/templates/{templateId}/sections/{sectionId}/heading");
        request.Content = JsonContent.Create(headingRequest);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to set the heading");
    }

    public async Task SetAgreementSectionPrintAsync(int templateId, int sectionId, SaSectionPrintRequest printRequest)
    {
        // The print and prints-on settings are saved through separate endpoints, so each call
        // changes only its own part of the section.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/agreements/templates/{templateId}/sections/{sectionId}/print");
        request.Content = JsonContent.Create(printRequest);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to save what this section prints");
    }

    public async Task SetAgreementSectionPrintsOnAsync(int templateId, int sectionId, SaSectionPrintsOnRequest printsOnRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/agreements/templates/{templateId}/sections/{sectionId}/prints-on");
        request.Content = JsonContent.Create(printsOnRequest);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to save which agreements this section prints in");
    }

    public async Task<int> CopyAgreementTemplateAsync(int templateId, SaCopyTemplateRequest copyRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/agreements/templates/{templateId}/copy");
        request.Content = JsonContent.Create(copyRequest);
        var response = await _httpClient.SendAsync(request);
        // Returns the int read from the reply for the copy; the source template id stays in the
        // path.
        return await UnwrapApiResponseAsync<int>(response, "Failed to copy the template");
    }

    public async Task SetAgreementTemplateDetailsAsync(int templateId, SaTemplateDetailsRequest detailsRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/agreements/templates/{templateId}/details");
        request.Content = JsonContent.Create(detailsRequest);
        var response = await _httpClient.SendAsync(request);
        // Like the other section and template setters, this only validates the reply and returns
        // no data, so callers that need the updated details must fetch them again.
        await ValidateApiResponseAsync(response, "Failed to save the template's details");
    }
}
