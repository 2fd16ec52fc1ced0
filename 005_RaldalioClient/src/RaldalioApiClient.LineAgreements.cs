/*
 * Wraps server routes as typed async calls on the shared API client, one method per route, grouped
 * by feature: appointment-centre settings and trends, bank links, the caseload feed, approved
 * journals, dashboard charts, plan agreements, hazard assessments, client logins and
 * communications. Each call builds a route string with its ids, dates or flags filled in. It then
 * makes an authenticated HttpRequestMessage, attaches any request object as JSON and sends it
 * through the shared _httpClient. The response goes, with a readable failure message, to the
 * shared unwrap step; otherwise the whole job is handed to the SendJsonAsync, ApptGetAsync or
 * ApptPostAsync helpers. Three calls give null instead of failing: two on a 404 status, and the
 * signature read on most API errors.
 */
using Raldalio.Application;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Raldalio.Application.Common;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Assessments;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Payments;
using Raldalio.Application.DTOs.Training;
using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Updates;
using Raldalio.Application.Offline;
using Raldalio.Application.DTOs.Dashboard.Charts;
using Raldalio.Core.Entities;
using Raldalio.Client.Offline.Items;
using Raldalio.Client.Offline;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender,
    IHeldJournalSender
{
    #region Appointment Centre

    /// <inheritdoc />
    public Task<ApptTravelSettingsDto?> GetTravelSettingsAsync(DateTime? on = null)
        => ApptGetAsync<ApptTravelSettingsDto>(
            $"api/appointment-centre/settings/travel{(on is null ? "" : "?on=" + on.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture))}",
            "The travel time settings did not load");

    /// <inheritdoc />
    public async Task<ApptTravelSettingsResultDto?> UpdateTravelSettingsAsync(ApptTravelSettingsRequest request)
    {
        // The message is made first and filled in after, because the JSON content has to be on it
        // before it is sent.
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/appointment-centre/settings/travel");
        // The caller's request object becomes the PUT body as JSON; none of its fields go into the
        // route.
        message.Content = JsonContent.Create(request);
        // Only the response leaves this step; reading its status and body is left to the unwrap
        // call below.
        var response = await _httpClient.SendAsync(message);
        // The text passed here is the failure message the unwrap step is given for this call; the
        // typed settings result is what the caller receives.
        return await UnwrapApiResponseAsync<ApptTravelSettingsResultDto>(response,
            "The travel time settings were not saved");
    }

    /// <inheritdoc />
    public Task<ApptTrendsDto?> GetTrendsAsync(DateTime? from = null, DateTime? to = null,
        IReadOnlyCollection<int>? teamIds = null)
        => ApptGetAsync<ApptTrendsDto>(
            $"api/appointment-centre/trends{TrendDates(from, to)}" +
            ReviewTeams(teamIds, from is null && to is null ? "?" : "&"),
            "The trends did not load");

    /// <inheritdoc />
    public Task<ApptTrendPersonDto?> GetTrendPersonAsync(int personId, DateTime? from = null, DateTime? to = null)
        => ApptGetAsync<ApptTrendPersonDto>(
            $"api/appointment-centre/trends/{personId}{TrendDates(from, to)}",
            "Their trends did not load");

    /// <summary>The optional dates a trends request can carry — from and to are both optional.</summary>
    private static string TrendDates(DateTime? from, DateTime? to) =>
        from is null && to is null
            ? ""
            : "?" + string.Join("&", new[]
                {
                    from is null ? null : $"from={from.Value:yyyy-MM-dd}",
                    to is null ? null : $"to={to.Value:yyyy-MM-dd}",
                }
                .Where(part => part is not null));

    /// <inheritdoc />
    public Task<ApptTypeSettingsDto?> GetAppointmentTypesAsync(DateTime? on = null)
        => ApptGetAsync<ApptTypeSettingsDto>(
            $"api/appointment-centre/settings/types{(on is null ? "" : "?on=" + on.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture))}",
            "The shift types did not load");

    /// <inheritdoc />
    public async Task<ApptTypeResultDto?> UpdateAppointmentTypeAsync(int id, ApptTypeSaveRequest request)
    {
        // An existing type is changed with PUT, and its id goes into the route through
        // ApiEndpoints rather than into the body.
        var message = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.AppointmentCentre.TypeSetting(id));
        // The save request travels as the JSON body, separate from the id in the route.
        message.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<ApptTypeResultDto>(response,
            "The shift type was not saved");
    }

    /// <inheritdoc />
    public async Task<ApptTypeResultDto?> AddAppointmentTypeAsync(ApptTypeAddRequest request)
    {
        // Adding posts to the fixed types route with no id in it, because the new type has none
        // yet.
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/appointment-centre/settings/types");
        // The add request has its own type, ApptTypeAddRequest, distinct from the save request
        // used when updating.
        message.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<ApptTypeResultDto>(response,
            "The shift type was not added");
    }

    /// <inheritdoc />
    public async Task<ApptTypeResultDto?> AddAppointmentTypeTagAsync(ApptTypeTagSaveRequest request)
    {
        // Tags have their own route under the types settings, but the reply has the same
        // ApptTypeResultDto shape as adding or saving a type.
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/appointment-centre/settings/types/tags");
        // Adding and saving a tag both take ApptTypeTagSaveRequest; only the verb and route
        // differ.
        message.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<ApptTypeResultDto>(response, "The tag was not added");
    }

    /// <inheritdoc />
    public async Task<ApptTypeResultDto?> UpdateAppointmentTypeTagAsync(int id, ApptTypeTagSaveRequest request)
    {
        // Saving a tag is the PUT twin of adding one: same request type, with the tag's id put
        // into the route through ApiEndpoints.
        var message = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.AppointmentCentre.TypeTag(id));
        message.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(message);
        // The failure text differs from the add call so the message says whether the tag was saved
        // or added.
        return await UnwrapApiResponseAsync<ApptTypeResultDto>(response, "The tag was not saved");
    }

    #endregion Appointment Centre

    #region Bank Links

    /// <inheritdoc />
    public async Task<BankLinksDto?> GetBankLinksAsync()
    {
        // A plain GET with no body; the status is checked before anything is unwrapped.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/bank-links");
        var response = await _httpClient.SendAsync(message);
        // A 404 returns null before the unwrap step sees it, so having no bank links is not
        // reported with the failure message below; every other status still goes through the
        // unwrap step.
        if (response.StatusCode == HttpStatusCode.NotFound) return null; // The provider simply has none.
        return await UnwrapApiResponseAsync<BankLinksDto>(response,
            "The bank keys did not load");
    }

    /// <inheritdoc />
    public Task<BankLinkResultDto?> MakeBankLinkKeysAsync(MakeBankLinkKeysRequest request)
        => ApptPostAsync<BankLinkResultDto>("api/bank-links/keys", request,
            "The bank keys were not made");

    #endregion Bank Links

    #region Caseload

    /// <inheritdoc />
    public async Task<CaseloadFeedPageDto?> GetCaseloadFeedPageAsync(CaseloadFeedQuery query)
    {
        // The feed page is fetched with POST, so the whole CaseloadFeedQuery travels as a JSON
        // body rather than in the query string.
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/caseload/feed/page");
        // The query object is serialised as it stands; paging and filters are whatever it carries.
        message.Content = JsonContent.Create(query);
        var response = await _httpClient.SendAsync(message);
        // The result is one page of the feed, typed as CaseloadFeedPageDto.
        return await UnwrapApiResponseAsync<CaseloadFeedPageDto>(response,
            "The caseload feed did not load");
    }

    #endregion

    #region My journals

    /// <inheritdoc />
    public async Task<List<JournalQueueRowDto>?> GetJournalsApprovedByMeAsync(DateTime? from = null,
        DateTime? to = null, int take = 200)
    {
        // take is always in the query, so the route always has a '?' and each optional date can
        // join with '&'; with take 50 and only a from date, the route is
        // api/journal-review/approved-by-me?take=50&from= followed by that date as year-month-day.
        var route = $"api/journal-review/approved-by-me?take={take.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
        // Dates use the invariant culture and the yyyy-MM-dd pattern, so only the calendar day
        // goes to the server and the time of day is dropped.
        if (from.HasValue) route += $"&from={from.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}";
        // The to date is added independently of from, so either, both or neither can be sent.
        if (to.HasValue) route += $"&to={to.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}";
        var message = CreateAuthenticatedRequest(HttpMethod.Get, route);
        var response = await _httpClient.SendAsync(message);
        // The reply is read as a list of queue rows rather than a wrapper object.
        return await UnwrapApiResponseAsync<List<JournalQueueRowDto>>(response, "What you approved did not load");
    }

    #endregion

    #region Dashboard charts

    /// <inheritdoc />
    public async Task<CheckInsChartDto?> GetCheckInsChartAsync()
    {
        // Each chart call in this group is a bare authenticated GET on its own route under
        // api/dashboard/charts with no parameters; only the route, result type and failure text
        // differ.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/dashboard/charts/check-ins");
        var response = await _httpClient.SendAsync(message);
        // The failure text names the chart, so a failed load says which chart did not come back.
        return await UnwrapApiResponseAsync<CheckInsChartDto>(response,
            "Failed to load the check-ins by week");
    }

    /// <inheritdoc />
    public async Task<RoutinesDoneChartDto?> GetRoutinesDoneChartAsync()
    {
        // Same GET-then-unwrap shape as the check-ins chart, on the routines-done route.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/dashboard/charts/routines-done");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<RoutinesDoneChartDto>(response,
            "Failed to load the routines by client");
    }

    /// <inheritdoc />
    public async Task<HoursTrendChartDto?> GetHoursTrendChartAsync()
    {
        // Same shape again, on the hours-trend route.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/dashboard/charts/hours-trend");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<HoursTrendChartDto>(response,
            "Failed to load the hours by claim period");
    }

    /// <inheritdoc />
    public async Task<RosterHoursByKindDto?> GetRosterHoursByKindChartAsync()
    {
        // Same shape, on the roster-hours-by-kind route, with its result typed as
        // RosterHoursByKindDto.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/dashboard/charts/roster-hours-by-kind");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<RosterHoursByKindDto>(response,
            "Failed to load the hours by shift type");
    }

    /// <inheritdoc />
    public async Task<RosterCancellationsDto?> GetRosterCancellationsChartAsync()
    {
        // Same shape, on the roster-cancellations route; the per-week shifts call below reads
        // under the same route.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/dashboard/charts/roster-cancellations");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<RosterCancellationsDto>(response,
            "Failed to load the cancellations");
    }

    /// <inheritdoc />
    public async Task<RosterCancellationShiftsDto?> GetRosterCancellationShiftsAsync(DateTime week)
    {
        // Unlike the other chart calls, this one takes a parameter: the week is written as
        // yyyy-MM-dd into the week query value, so its time of day is dropped.
        var message = CreateAuthenticatedRequest(HttpMethod.Get,
            $"api/dashboard/charts/roster-cancellations/shifts?week={week:yyyy-MM-dd}");
        var response = await _httpClient.SendAsync(message);
        // The reply is a RosterCancellationShiftsDto, not the RosterCancellationsDto that the
        // chart route above returns.
        return await UnwrapApiResponseAsync<RosterCancellationShiftsDto>(response,
            "Failed to load the shifts");
    }

    /// <inheritdoc />
    public async Task<TrainingRequiredChartDto?> GetTrainingRequiredChartAsync()
    {
        // The last chart call, with the same parameterless GET shape as the rest.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/dashboard/charts/training-required");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<TrainingRequiredChartDto>(response,
            "Failed to load required training");
    }

    #endregion Dashboard charts

    #region ─────────────────────────────────────────────────────────────────── Plan Agreements ─── (RaldalioApiClient.Agreements)
    #region Agreements

    /// <summary>Where a record lives, with its numbers filled in — the small endpoints all look the same.</summary>
    private static string Url(string format, params object[] ids) =>
        string.Format(System.Globalization.CultureInfo.InvariantCulture, format, ids);

    /// <inheritdoc />
    public Task<LineAgreementCellsDto?> GetLineAgreementCellsAsync(int clientId, int lineId) =>
        SendJsonAsync<LineAgreementCellsDto>(HttpMethod.Get,
            Url("api/clients/{0}/lines/{1}/agreement", clientId, lineId), null, "Failed to read the agreement");

    /// <inheritdoc />
    public Task<LineAgreementsDto?> GetLineAgreementsAsync(int clientId, int lineId) =>
        SendJsonAsync<LineAgreementsDto>(HttpMethod.Get,
            Url("api/clients/{0}/lines/{1}/agreements", clientId, lineId), null, "Failed to read the agreements");

    /// <inheritdoc />
    public Task<AgreementBarDto?> GetAgreementBarAsync(int clientId) =>
        SendJsonAsync<AgreementBarDto>(HttpMethod.Get,
            Url("api/clients/{0}/agreement/bar", clientId), null, "Failed to read the agreement");

    /// <inheritdoc />
    public Task<AgreementGenerateOptionsDto?> GetAgreementGenerateOptionsAsync(int clientId, int lineId,
        int? assessmentId = null, int? againOf = null)
    {
        // The optional values are collected in a list first, so a '?' is added only when at least
        // one is present and the values are joined with '&'.
        var query = new System.Collections.Generic.List<string>();
        // Ids are written with the invariant culture so they always reach the route as plain
        // digits.
        if (assessmentId.HasValue) query.Add($"assessmentId={assessmentId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
        if (againOf.HasValue) query.Add($"againOf={againOf.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
        var url = Url("api/clients/{0}/lines/{1}/agreement/generate", clientId, lineId)
                  + (query.Count > 0 ? "?" + string.Join("&", query) : string.Empty);
        // A GET with a null body, like the other agreement reads sent through SendJsonAsync.
        return SendJsonAsync<AgreementGenerateOptionsDto>(HttpMethod.Get, url, null, "Failed to read what Generate offers");
    }

    /// <inheritdoc />
    public Task<AgreementWriteResultDto?> GenerateAgreementAsync(int clientId, GenerateAgreementRequest request) =>
        SendJsonAsync<AgreementWriteResultDto>(HttpMethod.Post,
            Url("api/clients/{0}/agreements", clientId), request, "The draft was not generated");

    /// <inheritdoc />
    public Task<AgreementRecordDto?> GetAgreementRecordAsync(int agreementId) =>
        SendJsonAsync<AgreementRecordDto>(HttpMethod.Get,
            Url("api/agreements/records/{0}", agreementId), null, "Failed to read the agreement");

    /// <inheritdoc />
    public Task<AgreementWriteResultDto?> PublishAgreementAsync(int agreementId) =>
        SendJsonAsync<AgreementWriteResultDto>(HttpMethod.Post,
            Url("api/agreements/records/{0}/publish", agreementId), null, "It was not published");

    /// <inheritdoc />
    public Task<AgreementWriteResultDto?> UnlockAgreementAsync(int agreementId) =>
        SendJsonAsync<AgreementWriteResultDto>(HttpMethod.Post,
            Url("api/agreements/records/{0}/unlock", agreementId), null, "It was not unlocked");

    /// <inheritdoc />
    public Task<AgreementWriteResultDto?> DiscardAgreementDraftAsync(int agreementId) =>
        SendJsonAsync<AgreementWriteResultDto>(HttpMethod.Post,
            Url("api/agreements/records/{0}/discard", agreementId), null, "The draft was not discarded");

    /// <inheritdoc />
    public Task<AgreementWriteResultDto?> RebuildAgreementGroupAsync(int agreementId, int group) =>
        SendJsonAsync<AgreementWriteResultDto>(HttpMethod.Post,
            Url("api/agreements/records/{0}/rebuild/{1}", agreementId, group), null, "It was not rebuilt");

    /// <inheritdoc />
    public Task<AgreementWriteResultDto?> SignAgreementAsync(int agreementId, SignAgreementRequest request) =>
        SendJsonAsync<AgreementWriteResultDto>(HttpMethod.Post,
            Url("api/agreements/records/{0}/signatures", agreementId), request, "The signature was not saved");

    /// <inheritdoc />
    public Task<AgreementWriteResultDto?> SignAgreementForPersonAsync(int agreementId, SignAgreementRequest request) =>
        SendJsonAsync<AgreementWriteResultDto>(HttpMethod.Post,
            Url("api/agreements/records/{0}/signatures/person", agreementId), request, "The signature was not saved");

    /// <inheritdoc />
    public Task<AgreementWriteResultDto?> RemoveAgreementSignatureAsync(int agreementId, int signatureId) =>
        SendJsonAsync<AgreementWriteResultDto>(HttpMethod.Delete,
            Url("api/agreements/records/{0}/signatures/{1}", agreementId, signatureId), null, "The signature was not removed");

    /// <inheritdoc />
    public Task<AgreementWriteResultDto?> FinaliseAgreementAsync(int agreementId) =>
        SendJsonAsync<AgreementWriteResultDto>(HttpMethod.Post,
            Url("api/agreements/records/{0}/finalise", agreementId), null, "It was not finalised");

    /// <inheritdoc />
    public async Task<string?> GetAgreementSignatureAsync(int agreementId, int signatureId)
    {
        // The signature read uses SendJsonAsync like the other agreement calls, but most of its
        // failures are absorbed here instead of reaching the caller.
        try
        {
            // The reply is read as a JSON string; the failure text handed on only matters if an
            // exception gets past the filter below.
            return await SendJsonAsync<string>(HttpMethod.Get,
                Url("api/agreements/records/{0}/signatures/{1}", agreementId, signatureId), null, "No ink");
        }
        catch (ApiException httpEx) when (httpEx is not ConnectivityException)
        {
            // The filter lets a ConnectivityException through to the caller, while every other
            // ApiException, whatever its status, becomes null.
            return null; // No ink for this one — not an error.
        }
    }
#endregion
    #endregion ─────────────────────────────────────────────────────────────

    #region Hazard Assessment

    /// <inheritdoc />
    public Task<HazardAssessmentDto?> GetHazardAssessmentAsync(int clientId) =>
        SendJsonAsync<HazardAssessmentDto>(HttpMethod.Get,
            Url("api/clients/{0}/hazard-assessment", clientId), null, "Failed to read the hazard assessment");

    /// <inheritdoc />
    public Task<HazardWriteResultDto?> SaveHazardAssessmentAsync(int clientId, SaveHazardAssessmentRequest request) =>
        SendJsonAsync<HazardWriteResultDto>(HttpMethod.Post,
            Url("api/clients/{0}/hazard-assessment", clientId), request, "The hazard assessment was not saved");

    /// <inheritdoc />
    public Task<HazardWriteResultDto?> ConfirmHazardAssessmentAsync(int clientId) =>
        SendJsonAsync<HazardWriteResultDto>(HttpMethod.Post,
            Url("api/clients/{0}/hazard-assessment/confirm", clientId), null, "It was not confirmed");

    #endregion

    #region ─────────────────────────────────────────────────────────────────── Client Logins ─── (RaldalioApiClient.ClientLogins)
    #region Client logins

    /// <inheritdoc />
    public async Task<ClientLoginsDto?> GetClientLoginsAsync(int clientId)
    {
        // The logins read builds its own message instead of using SendJsonAsync, so it can look at
        // the status before unwrapping.
        var message = CreateAuthenticatedRequest(HttpMethod.Get,
            string.Format("api/clients/{0}/logins", clientId));
        // The response is kept unread here, so its status code can be checked first.
        var response = await _httpClient.SendAsync(message);
        // A 404 gives null instead of going through the unwrap step with the failure text; all
        // other statuses are unwrapped as usual.
        if (response.StatusCode == HttpStatusCode.NotFound) return null; // The client is not there.
        // On success the caller gets the client's logins as a ClientLoginsDto.
        return await UnwrapApiResponseAsync<ClientLoginsDto>(response, "Failed to read the client's logins");
    }

    /// <inheritdoc />
    public Task<ClientLoginMadeDto?> MakeClientMainLoginAsync(int clientId) =>
        ClientLoginWriteAsync<ClientLoginMadeDto>(string.Format("api/clients/{0}/logins/main", clientId),
            null, "Failed to make the main login");

    /// <inheritdoc />
    public Task<ClientLoginsDto?> SwitchClientMainLoginAsync(int clientId, bool on) =>
        ClientLoginWriteAsync<ClientLoginsDto>(
            string.Format(on ? "api/clients/{0}/logins/main/on" : "api/clients/{0}/logins/main/off",
                clientId),
            null, on ? "Failed to switch the main login on" : "Failed to switch the main login off");

    /// <inheritdoc />
    public Task<ClientLoginMadeDto?> ShareClientLoginAsync(int clientId, uint ticks) =>
        ClientLoginWriteAsync<ClientLoginMadeDto>(string.Format("api/clients/{0}/logins/share", clientId),
            new ClientLoginShareRequest { Ticks = ticks }, "Failed to share the main login");

    /// <inheritdoc />
    public Task<ClientLoginMadeDto?> NewClientLoginPasswordAsync(int clientId, int loginId) =>
        ClientLoginWriteAsync<ClientLoginMadeDto>(
            string.Format("api/clients/{0}/logins/{1}/password", clientId, loginId),
            null, "Failed to make a new password");

    /// <inheritdoc />
    public Task<ClientLoginMadeDto?> InviteClientLoginAgainAsync(int clientId, int loginId) =>
        ClientLoginWriteAsync<ClientLoginMadeDto>(
            string.Format("api/clients/{0}/logins/{1}/invite", clientId, loginId),
            null, "Failed to send the invitation");

    /// <inheritdoc />
    public Task<ClientLoginsDto?> EndClientLoginAsync(int clientId, int loginId) =>
        ClientLoginWriteAsync<ClientLoginsDto>(string.Format("api/clients/{0}/logins/{1}/end", clientId, loginId),
            null, "Failed to take the login away");

    /// <inheritdoc />
    public Task<ClientLoginMadeDto?> AddClientFamilyLoginAsync(int clientId, ClientFamilyLoginRequest request) =>
        ClientLoginWriteAsync<ClientLoginMadeDto>(string.Format("api/clients/{0}/logins/family", clientId),
            request, "Failed to give the login");

    /// <inheritdoc />
    public Task<ClientLoginMadeDto?> AddClientContractorLoginAsync(int clientId, ClientContractorLoginRequest request) =>
        ClientLoginWriteAsync<ClientLoginMadeDto>(string.Format("api/clients/{0}/logins/contractor", clientId),
            request, "Failed to give the contractor a login");

    /// <inheritdoc />
    public Task<ClientLoginsDto?> SetClientLoginTicksAsync(int clientId, int loginId, ClientLoginTicksRequest request) =>
        ClientLoginWriteAsync<ClientLoginsDto>(
            string.Format("api/clients/{0}/logins/{1}/ticks", clientId, loginId),
            request, "Failed to change the ticks");

    /// <summary>A login write — one verb on the client's logins, whatever comes back from it.</summary>
    private async Task<T?> ClientLoginWriteAsync<T>(string url, object? body, string failure)
    {
        // Every login write is a POST, even the ones that switch, end or reset a login, so callers
        // choose the action only through the route.
        var message = CreateAuthenticatedRequest(HttpMethod.Post, url);
        // A null body is replaced by an empty anonymous object, so the server always gets a JSON
        // body: with body null the content is {} rather than nothing.
        message.Content = JsonContent.Create(body ?? new { });
        // One send per write; no retry or status check happens here before unwrapping.
        var response = await _httpClient.SendAsync(message);
        // T lets one helper serve both reply shapes: ClientLoginMadeDto for the writes that make,
        // share or reset a login, ClientLoginsDto for the ones whose reply is the logins view.
        return await UnwrapApiResponseAsync<T>(response, failure);
    }

    #endregion
    #endregion ─────────────────────────────────────────────────────────────

    #region ─────────────────────────────────────────────────────────────────── Communications ─── (RaldalioApiClient.Comms)
    #region Communications

    /// <summary>A route with its id filled in.</summary>
    private static string CommsAt(string format, int id) =>
        string.Format(System.Globalization.CultureInfo.InvariantCulture, format, id);

    /// <inheritdoc />
    public Task<CommsCentreDto?> GetCommsCentreAsync() =>
        SendJsonAsync<CommsCentreDto>(HttpMethod.Get, "api/comms", null, "Failed to read Communications");

    /// <inheritdoc />
    public async Task<List<CommsPersonDto>?> ListCommsPeopleAsync() =>
        await SendJsonAsync<List<CommsPersonDto>>(HttpMethod.Get, "api/comms/people", null, "Failed to read the people");

    /// <inheritdoc />
    public Task<CommsSendResultDto?> SendCommsAsync(SendCommsRequest request) =>
        SendJsonAsync<CommsSendResultDto>(HttpMethod.Post, "api/comms/sends", request, "Nothing was sent");

    /// <inheritdoc />
    public Task<CommsSendResultDto?> GetCommsSendProgressAsync(int id) =>
        SendJsonAsync<CommsSendResultDto>(HttpMethod.Get, CommsAt("api/comms/sends/{0}/progress", id), null,
            "Failed to read how the send is going");

    #endregion
    #endregion ─────────────────────────────────────────────────────────────
}
