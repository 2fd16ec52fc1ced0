using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Offline.Items;

namespace Raldalio.Client;

/// <summary>
/// The Mail attach / open / export + send / thread / send-group / settings endpoints,
/// and the medication, Not to be sent, offboarding and offline endpoints.
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    public async Task<MailFileDto> AttachMailFileAsync(string fileName, string contentType, byte[] content)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/mail/files");
        var form = new MultipartFormDataContent();
        var bytes = new ByteArrayContent(content);
        // A blank or whitespace content type is sent as application/octet-stream, so the part
        // always carries a media type.
        bytes.Headers.ContentType = new MediaTypeHeaderValue(
            string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
        // The field name is also the file name when none is given, so the part always has a file
        // name. A whitespace-only name counts as none.
        form.Add(bytes, MailFileField, string.IsNullOrWhiteSpace(fileName) ? MailFileField : fileName);
        request.Content = form;
        // A file can be large; the default HTTP timeout is too short for this one, so it
        // gets a longer one. And attaching is deliberately NOT the kind of call that is
        // retried: making a second file with the request actually having gone through
        // would be worse than a failure.
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        request.Options.Set(HttpConfig.NoRetryOption, true);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<MailFileDto>(response, "The file was not attached");
    }

    /// <summary>
    /// Take the file back off — attaching what was not meant and changing one's mind are
    /// the ordinary thing. False when it is not there: the intended outcome (it is not
    /// attached) and the call agree.
    /// </summary>
    public async Task<bool> RemoveMailFileAsync(int id)
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Delete, ApiEndpoints.Mail.File(id)));
        // A 404 is checked before unwrapping, so a file that is already gone gives false rather
        // than an exception; any other failure status is left to UnwrapApiResponseAsync.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return false;
        }
        return await UnwrapApiResponseAsync<bool>(response, "The file was not removed");
    }

    /// <summary>
    /// Fetch the bytes of an attached file from the given path — an attachment, a preview,
    /// or an exported thread — along with the name it carries.
    /// </summary>
    public async Task<MailFileContentDto?> OpenMailFileAsync(int id)
    {
        return await ReadMailFileAsync(ApiEndpoints.Mail.File(id));
    }

    public async Task<MailFileContentDto?> OpenMailFilePreviewAsync(int id)
    {
        return await ReadMailFileAsync(ApiEndpoints.Mail.FilePreview(id));
    }

    public async Task<MailFileContentDto?> ExportMailThreadAsync(int threadId)
    {
        // The thread has to be put together before its bytes exist to fetch, so its
        // failure says something rather than repeating the attachment wording under a
        // thread it has nothing to do with.
        return await ReadMailFileAsync(
            string.Format(CultureInfo.InvariantCulture, "api/mail/threads/{0}/export", threadId),
            MailThreadNotExported);
    }

    private async Task<MailFileContentDto?> ReadMailFileAsync(
        string url,
        string failure = MailFileNotOpened)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        // Opening, previewing and exporting all share this 300-second timeout, because each reads
        // a whole file into memory.
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        var response = await _httpClient.SendAsync(request);
        // "There is not one" comes back as nothing; any other failure says what is wrong.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException(failure, null, response.StatusCode);
        }

        // The name is read from Content-Disposition. Without that header, or with neither name in
        // it, the file falls back to MailFileField, so FileName is never null.
        var disposition = response.Content.Headers.ContentDisposition;
        return new MailFileContentDto
        {
            Bytes = await response.Content.ReadAsByteArrayAsync(),
            ContentType = response.Content.Headers.ContentType?.MediaType
                ?? "application/octet-stream",
            // Prefer FileNameStar when it is there; otherwise fall back to the quoted
            // filename, trimming its quotes.
            FileName = disposition?.FileNameStar ?? disposition?.FileName?.Trim('"') ?? MailFileField
        };
    }

    public async Task<MailSentDto> StartMailThreadAsync(MailStartRequest request)
    {
        // Every reply and start carries a key (idempotency). A caller that did not supply
        // one gets a fresh key per call — a replay of the same HTTP request within the one
        // call's scope, never across two calls.
        if (request.SendKey == Guid.Empty)
        {
            request.SendKey = Guid.NewGuid();
        }
        // sameHoweverOften is set on every send-type call here; what it changes is decided inside
        // MailPostAsync and MailWriteAsync.
        var response = await MailPostAsync("api/mail/threads", request, sameHoweverOften: true);
        return await UnwrapApiResponseAsync<MailSentDto>(response, "Failed to send");
    }

    public Task<MailSentDto> ReplyToMailAsync(int threadId, MailReplyRequest request)
    {
        // As in StartMailThreadAsync, an empty key is filled with a new Guid on the caller's own
        // request before sending.
        if (request.SendKey == Guid.Empty)
        {
            request.SendKey = Guid.NewGuid();
        }
        return MailWriteAsync<MailSentDto>($"api/mail/threads/{threadId}/messages", request,
            sameHoweverOften: true, failure: "Failed to send");
    }

    public Task<MailSentDto> SendMailNowAsync(int messageId) =>
        MailWriteAsync<MailSentDto>($"api/mail/messages/{messageId}/send-now", null,
            sameHoweverOften: true, failure: "Failed to send it now");

    public Task<MailTakenBackDto> TakeMailBackAsync(int messageId) =>
        MailWriteAsync<MailTakenBackDto>($"api/mail/messages/{messageId}/take-back", null,
            sameHoweverOften: true, failure: "Failed to take it back");

    public Task<MailAskStopDto> StopMailAskAsync(int messageId) =>
        MailWriteAsync<MailAskStopDto>($"api/mail/messages/{messageId}/stop-asking", null,
            sameHoweverOften: true, failure: "Failed to stop asking");

    public Task<MailThreadDto> AddMailPeopleAsync(int threadId, MailAddPeopleRequest request) =>
        MailWriteAsync<MailThreadDto>($"api/mail/threads/{threadId}/people", request,
            failure: "Failed to add them");

    public Task<bool> PutMailAwayAsync(int threadId) =>
        MailDoAsync($"api/mail/threads/{threadId}/put-away", sameHoweverOften: true,
            failure: "Failed to put the thread away");

    public Task<bool> BringMailBackAsync(int threadId) =>
        MailDoAsync($"api/mail/threads/{threadId}/bring-back", sameHoweverOften: true,
            failure: "Failed to bring the thread back");

    public Task<bool> LeaveMailThreadAsync(int threadId) =>
        MailDoAsync($"api/mail/threads/{threadId}/leave", failure: "Failed to leave the thread");

    public async Task<MailSendDto?> GetMailSendAsync(int sendId)
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, $"api/mail/sends/{sendId}"));
        // A send id that is not found comes back as null rather than throwing, as with offboarding
        // below.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
        return await UnwrapApiResponseAsync<MailSendDto>(response, "Failed to read what was sent");
    }

    public Task<MailSentDto> WriteToMailSendAsync(int sendId, MailSendWriteRequest request)
    {
        // As in StartMailThreadAsync, an empty key is filled with a new Guid on the caller's own
        // request before sending.
        if (request.SendKey == Guid.Empty)
        {
            request.SendKey = Guid.NewGuid();
        }
        return MailWriteAsync<MailSentDto>($"api/mail/sends/{sendId}/messages", request,
            sameHoweverOften: true, failure: "Failed to send");
    }

    public Task<bool> PutMailSendAwayAsync(int sendId) =>
        MailDoAsync($"api/mail/sends/{sendId}/put-away", sameHoweverOften: true,
            failure: "Failed to put these threads away");

    public Task<bool> BringMailSendBackAsync(int sendId) =>
        MailDoAsync($"api/mail/sends/{sendId}/bring-back", sameHoweverOften: true,
            failure: "Failed to bring these threads back");

    public Task<bool> MarkMailSendReadAsync(int sendId) =>
        MailDoAsync($"api/mail/sends/{sendId}/read", sameHoweverOften: true,
            failure: "Failed to mark these threads as read");

    public Task<MailSendDto> StopMailSendAsksAsync(int sendId) =>
        MailWriteAsync<MailSendDto>($"api/mail/sends/{sendId}/stop-asking", null,
            sameHoweverOften: true, failure: "Failed to stop asking");

    /// <summary>
    /// The signed-in user's own Skywire settings.
    /// </summary>
    public async Task<MailSettingsDto?> GetMailSettingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/mail-settings");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<MailSettingsDto>(response, "The Skywire settings did not load");
    }

    public async Task<MailSettingsDto?> SaveMailSettingsAsync(UpdateMailSettingsRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/mail-settings");
        // Saving the mail settings serializes with _jsonOptions, so property naming matches how
        // the response is read back.
        message.Content = System.Net.Http.Json.JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<MailSettingsDto>(response, "The Skywire settings were not saved");
    }
    /// <summary>The path of an action on one line of a client's medication chart.</summary>
    private static string Med(int clientId, int lineId, string act) =>
        string.Create(CultureInfo.InvariantCulture, $"api/medications/clients/{clientId}/lines/{lineId}/{act}");

    /// <summary>
    /// The date goes in the query as yyyy-MM-dd in the invariant culture; with no date, the query
    /// string is left off entirely. For example, 5 March 2025 is sent as ?on=2025-03-05.
    /// </summary>
    public Task<PlaceBoardDto?> GetPlaceBoardAsync(int placeId, DateTime? on = null) =>
        HouseFindAsync<PlaceBoardDto>(
            string.Create(CultureInfo.InvariantCulture, $"api/medications/places/{placeId}/board")
                + (on is { } d ? "?on=" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : ""),
            "Failed to read the round board");

    public Task<HouseWriteResultDto?> RecordMedicationDoseAsync(int clientId, int lineId, RecordDoseRequest request) =>
        HouseWriteAsync(HttpMethod.Post, Med(clientId, lineId, "doses"), request, "The dose was not saved");

    public Task<HouseWriteResultDto?> CheckMedicationLineAsync(int clientId, int lineId, CheckLineRequest request) =>
        HouseWriteAsync(HttpMethod.Post, Med(clientId, lineId, "check"), request, "The check was not saved");

    public Task<HouseWriteResultDto?> RecordMedicationSupplyAsync(int clientId, int lineId, RecordSupplyRequest request) =>
        HouseWriteAsync(HttpMethod.Post, Med(clientId, lineId, "supply"), request, "The supply was not saved");

    public Task<ClientChartDto?> GetMedicationChartAsync(int clientId) =>
        HouseFindAsync<ClientChartDto>(
            string.Create(CultureInfo.InvariantCulture, $"api/medications/clients/{clientId}/chart"),
            "Failed to read the medication chart");

    public Task<HouseWriteResultDto?> ReviewMedicineAsync(int clientId, int entryId, ReviewMedicineRequest request) =>
        HouseWriteAsync(HttpMethod.Post,
            string.Create(CultureInfo.InvariantCulture, $"api/medications/clients/{clientId}/library/{entryId}/reviews"), request,
            "The review was not saved");

    public Task<HouseWriteResultDto?> MarkMedicineCriticalAsync(int clientId, int entryId, MarkCriticalRequest request) =>
        HouseWriteAsync(HttpMethod.Post,
            string.Create(CultureInfo.InvariantCulture, $"api/medications/clients/{clientId}/library/{entryId}/critical"), request,
            "The medicine was not changed");

    public async Task<NotToBeSentListDto> GetNotToBeSentAsync(int clientId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/clients/{clientId}/not-to-be-sent");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<NotToBeSentListDto>(response, "Failed to load the Not to be sent list");
    }

    public async Task<NotToBeSentRuleDto> AddNotToBeSentAsync(int clientId, AddNotToBeSentRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/clients/{clientId}/not-to-be-sent");
        // Unlike the mail settings save, these Not to be sent bodies are serialized with the
        // library's default JSON options rather than _jsonOptions, so naming and casing follow
        // those defaults.
        message.Content = System.Net.Http.Json.JsonContent.Create(request);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<NotToBeSentRuleDto>(response, "Failed to add to the Not to be sent list");
    }

    public async Task EndNotToBeSentAsync(int clientId, int ruleId, EndNotToBeSentRequest request)
    {
        var message = CreateAuthenticatedRequest(
            HttpMethod.Post, $"api/clients/{clientId}/not-to-be-sent/{ruleId}/end");
        message.Content = System.Net.Http.Json.JsonContent.Create(request);
        var response = await _httpClient.SendAsync(message);
        await ValidateApiResponseAsync(response, "Failed to end the rule");
    }

    public async Task<OffboardingDto?> GetOffboardingAsync(int userId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, string.Create(CultureInfo.InvariantCulture, $"api/users/{userId}/offboarding"));
        var response = await _httpClient.SendAsync(request);
        // A 404 means this user has no offboarding record, and returns null instead of raising an
        // error.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
        return await UnwrapApiResponseAsync<OffboardingDto>(response, "Failed to read their offboarding");
    }

    public Task<OffboardingDto?> TickOffboardingAsync(int userId, OffboardingTickRequest body) =>
        PostOffboardingAsync(
            string.Create(CultureInfo.InvariantCulture, $"api/users/{userId}/offboarding/ticks"),
            body, "The tick was not saved");

    public Task<OffboardingDto?> FinishOffboardingAsync(int userId, FinishOffboardingRequest body) =>
        PostOffboardingAsync(
            string.Create(CultureInfo.InvariantCulture, $"api/users/{userId}/offboarding/finish"),
            body, "Offboarding was not finished");

    private async Task<OffboardingDto?> PostOffboardingAsync<T>(string url, T body, string failure)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, url);
        request.Content = System.Net.Http.Json.JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        // A non-success status throws HttpRequestException carrying the server's extracted
        // message, before UnwrapApiResponseAsync can raise its own error type. Callers catch
        // HttpRequestException here, not ApiException.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, failure));
        }
        return await UnwrapApiResponseAsync<OffboardingDto>(response, failure);
    }

    public async Task<List<OffboardingRowDto>> GetOffboardingListAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/offboarding");
        var response = await _httpClient.SendAsync(request);
        // A null list from the unwrap is turned into an empty one, so callers never receive null.
        return await UnwrapApiResponseAsync<List<OffboardingRowDto>>(response, "Failed to read who is still offboarding")
            ?? new List<OffboardingRowDto>();
    }

    public async Task<OffboardingSettingsDto?> GetOffboardingSettingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/settings/offboarding");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<OffboardingSettingsDto>(response, "Failed to get the offboarding settings");
    }

    public async Task<OffboardingSettingsDto?> UpdateOffboardingSettingsAsync(UpdateOffboardingSettingsRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/settings/offboarding");
        request.Content = System.Net.Http.Json.JsonContent.Create(updateRequest);
        var response = await _httpClient.SendAsync(request);
        // As in PostOffboardingAsync, a non-success status throws HttpRequestException with the
        // server's message, not the unwrap's error.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The offboarding settings were not saved"));
        }
        return await UnwrapApiResponseAsync<OffboardingSettingsDto>(response, "The offboarding settings were not saved");
    }

    public async Task<OfflineCapabilitiesDto?> GetOfflineCapabilitiesAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/offline/capabilities");
        // Read the wire without `UnwrapApiResponseAsync`, so the reason this answer could
        // not be trusted is kept rather than thrown away before anyone could see it.
        var response = await _httpClient.SendAsync(request);
        // The response is disposed in the finally on every path: the early null for 404, the
        // returned data and the thrown ApiException. RefusalCodeAsync runs inside the try, so it
        // still sees an undisposed body.
        try
        {
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // Not refused — the server has not got the endpoint. Silence is not the
                // same shape as an answer, so it is not read as a refusal.
                return null;
            }
            // This stays null for any non-2xx status, so only a 2xx body is ever parsed as the
            // envelope; error bodies are left for RefusalCodeAsync.
            ApiResponse<OfflineCapabilitiesDto>? answer = null;
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    answer = await response.Content.ReadFromJsonAsync<ApiResponse<OfflineCapabilitiesDto>>(
                        _jsonOptions);
                }
                catch (Exception e) when (e is System.Text.Json.JsonException or NotSupportedException)
                {
                    // Not a structured answer — a proxy's or a firewall's page — so it is
                    // treated as what it is: an answer we could not read, not an empty one.
                }
            }
            // Only an envelope that both reports success and carries data counts as an answer. A
            // 2xx whose body failed to parse, said IsSuccess false, or had null Data falls through
            // to the throw, the same as a non-success status.
            if (answer is { IsSuccess: true, Data: { } data })
            {
                return data;
            }
            // A refusal names its reason. That name is safe to show a staff member: it is a
            // short machine word a server wrote about its own decision — not a password,
            // nor stack text.
            var reason = await RefusalCodeAsync(response);
            throw new ApiException("Raldalio did not say what it can take.", null, response.StatusCode, errorCode: reason);
        }
        finally
        {
            response.Dispose();
        }
    }

    public async Task<OfflineModeDto?> GetOfflineModeAsync(CancellationToken cancellationToken = default)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/offline/mode");
        // Same raw read as the capability endpoint, for the same reason: the reason an
        // answer could not be trusted is kept rather than thrown away.
        var response = await _httpClient.SendAsync(request, cancellationToken);
        // As with the capability read, the finally disposes the response whether this returns
        // data, returns null for 404 or throws, after the refusal code has been read.
        try
        {
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // Not refused — the server has not got the endpoint. Silence is not an
                // answer, so it is not read as offline mode being off.
                return null;
            }
            // Left null for a non-2xx status, so a refusal never reaches the envelope check and
            // always ends in the throw carrying the refusal code.
            ApiResponse<OfflineModeDto>? answer = null;
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    // The caller's token is passed to the body read as well as to the send, so
                    // cancelling stops the wait at either stage.
                    answer = await response.Content.ReadFromJsonAsync<ApiResponse<OfflineModeDto>>(
                        _jsonOptions, cancellationToken);
                }
                catch (Exception e) when (e is System.Text.Json.JsonException or NotSupportedException)
                {
                    // Not a structured answer — a proxy's or a firewall's page — so it is
                    // treated as what it is: an answer we could not read, not an empty one.
                }
            }
            if (answer is { IsSuccess: true, Data: { } data })
            {
                return data;
            }
            var reason = await RefusalCodeAsync(response);
            throw new ApiException(
                "Raldalio did not say whether offline mode is on.",
                null,
                response.StatusCode,
                errorCode: reason);
        }
        finally
        {
            response.Dispose();
        }
    }

    public async Task<OfflineSwitchesDto> GetOfflineSwitchesAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/offline/switches");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<OfflineSwitchesDto>(response, "The offline settings did not load");
    }

    public async Task<OfflineSwitchesDto> ChangeOfflineSwitchAsync(string key, bool on)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Put,
            string.Format(CultureInfo.InvariantCulture, "api/offline/switches/{0}", Uri.EscapeDataString(key)));
        request.Content = System.Net.Http.Json.JsonContent.Create(
            new ChangeOfflineSwitchRequest { On = on });
        var response = await _httpClient.SendAsync(request);
        // A failure here also throws HttpRequestException carrying the server's message, rather
        // than the unwrap's error.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(
                await ExtractErrorMessageAsync(response, "The offline setting was not saved"));
        }
        return await UnwrapApiResponseAsync<OfflineSwitchesDto>(response, "The offline setting was not saved");
    }

    public Task<IReadOnlyList<OfflineDeviceDto>?> GetOfflineDevicesAsync() =>
        GetUnlessOffAsync<IReadOnlyList<OfflineDeviceDto>>("api/offline/devices",
            "The offline computers did not load");

    public Task<OfflineDeviceDto?> ApproveOfflineDeviceAsync(Guid deviceId) =>
        DecideAsync<OfflineDeviceDto>("api/offline/devices/{0}/{1}", deviceId, "approve",
            null, "The computer was not approved");

    public Task<OfflineDeviceDto?> WithdrawOfflineDeviceAsync(Guid deviceId, string reason) =>
        DecideAsync<OfflineDeviceDto>("api/offline/devices/{0}/{1}", deviceId, "withdraw",
            new OfflineDecisionRequest(reason), "Offline access was not turned off");

    public Task<OfflineDeviceDto?> SuspendOfflineDeviceAsync(Guid deviceId, string reason) =>
        DecideAsync<OfflineDeviceDto>("api/offline/devices/{0}/{1}", deviceId, "suspend",
            new OfflineDecisionRequest(reason), "The computer was not suspended");

    public Task<OfflineDeviceDto?> BarOfflineDeviceAsync(Guid deviceId, string reason, bool lostOrStolen) =>
        DecideAsync<OfflineDeviceDto>("api/offline/devices/{0}/{1}", deviceId, "bar",
            new BarDeviceRequest(reason, lostOrStolen), "The computer was not barred");

    public Task<OfflineDeviceDto?> RestoreOfflineDeviceAsync(Guid deviceId, string reason) =>
        DecideAsync<OfflineDeviceDto>("api/offline/devices/{0}/{1}", deviceId, "restore",
            new OfflineDecisionRequest(reason), "The computer was not restored");

    public Task<IReadOnlyList<OwnOfflineDeviceDto>?> GetMyOfflineDevicesAsync() =>
        GetUnlessOffAsync<IReadOnlyList<OwnOfflineDeviceDto>>("api/offline/my-devices",
            "Your computers did not load");

    public Task<OwnOfflineDeviceDto?> WithdrawMyOfflineDeviceAsync(Guid deviceId, string reason) =>
        DecideAsync<OwnOfflineDeviceDto>("api/offline/my-devices/{0}/{1}", deviceId,
            "withdraw", new OfflineDecisionRequest(reason), "Offline access was not turned off");

    public Task<OwnOfflineDeviceDto?> ReportMyOfflineDeviceLostAsync(Guid deviceId, string reason) =>
        DecideAsync<OwnOfflineDeviceDto>("api/offline/my-devices/{0}/{1}", deviceId,
            "lost-or-stolen", new OfflineDecisionRequest(reason), "The computer was not reported");
}
