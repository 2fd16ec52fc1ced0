/*
 * Wraps calls to the server's REST endpoints for the administrator flag, agency invoices, agency
 * logins and sign-ins, agreement previews, the appointment centre and medicines due. Each method
 * builds a request with CreateAuthenticatedRequest and sends it through the shared _httpClient.
 * The response then goes through UnwrapApiResponseAsync or ValidateApiResponseAsync, directly or
 * through the AgencyWriteAsync, ApptGetAsync, ApptPostAsync or HouseFindAsync helpers, to become a
 * DTO or an error. Dates in query strings are written with the invariant culture so the URL does
 * not change with the device's regional settings.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Offline.Items;
namespace Raldalio.Client;
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    private const string Cm = "api/community/";
    /// <summary>
    /// Cs is the Cm prefix with "staff/" added, so staff routes sit beneath the community routes.
    /// </summary>
    private const string Cs = "api/community/staff/";
    private readonly HttpClient _httpClient;
    private readonly ISessionStorage _sessionStorage;
    private readonly IApiDiagnosticsSink _diagnostics;
    private readonly JsonSerializerOptions _jsonOptions;
    /// <summary>
    /// These messages keep apart the failure where nothing reached the server, so nothing changed,
    /// from the one where the server may already have acted, as in ResetMayBeInPlace.
    /// </summary>
    private const string SetUpNotReached = "Raldalio could not be reached. Nothing was saved. Try again in a moment.";
    private const string ResetNotReached = "Raldalio could not be reached, so no code was sent. Try again in a moment.";
    private const string ResetMayBeInPlace = "Raldalio stopped answering part way through, so your new password may already be in place. Try signing in with it; if that is refused, ask for a new code.";
    private const string PasswordNotChanged = "Raldalio could not be reached, so your password was not changed. Try again in a moment.";
    private const string PasswordServerFault = "Raldalio had a problem, so your password was not changed. Try again in a moment.";
    private const int MaxPollMisses = 5;
    public const string MailFileField = "file";
    public const string MailFileNotOpened = "The file could not be opened.";
    public const string MailThreadNotExported = "The thread could not be exported. Try again in a moment.";
    private const string PrepareNotReached = "Raldalio cannot be reached. Check the phone has signal, then try again.";
    public const string BrowserHeader = "X-Raldalio-Browser";
    internal const string ReadOnlyViewError = "read_only_impersonation";
    internal const int LongestPeopleAsk = 6000;
    /// <summary>
    /// Checks the status itself first, so a failed call throws HttpRequestException carrying the
    /// server's message. A success with an empty body returns a DTO holding only the asked-for
    /// UserId, so callers never get null here.
    /// </summary>
    public async Task<PersonAdministratorDto> GetPersonAdministratorAsync(int userId)
    {
        var r = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, AdministratorOf(userId)));
        if (!r.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(r, "Whether they are an administrator did not load"));
        return await UnwrapApiResponseAsync<PersonAdministratorDto>(r, "Whether they are an administrator did not load") ?? new PersonAdministratorDto { UserId = userId };
    }
    public async Task SetPersonAdministratorAsync(int userId, bool isAdministrator)
    {
        var s = CreateAuthenticatedRequest(HttpMethod.Put, AdministratorOf(userId));
        // This PUT is marked with HttpConfig.NoRetryOption and its body is written with
        // _jsonOptions, while most other writes here use JsonContent's default options.
        s.Options.Set(HttpConfig.NoRetryOption, true);
        s.Content = JsonContent.Create(new SetPersonAdministratorRequest { IsAdministrator = isAdministrator }, options: _jsonOptions);
        var r = await _httpClient.SendAsync(s);
        if (!r.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(r, "The administrator switch was not saved"));
    }
    /// <summary>
    /// With userId 7 this gives "api/users/7/administrator"; the invariant culture keeps the
    /// number's formatting independent of the device locale.
    /// </summary>
    private static string AdministratorOf(int userId)
        => string.Format(CultureInfo.InvariantCulture, "api/users/{0}/administrator", userId);
    /// <summary>
    /// An empty or null body gives an empty list, so callers can enumerate the result without a
    /// null check.
    /// </summary>
    public async Task<List<AgencyDto>> GetInvoiceAgenciesAsync()
    {
        var r = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, "api/agency-invoices/agencies"));
        var d = await UnwrapApiResponseAsync<List<AgencyDto>>(r, "Failed to read the agencies");
        return d ?? new List<AgencyDto>();
    }
    public async Task<AgencyRosterDto> GetAgencyRosterAsync(
        int agencyId, int clientId, DateTime from, DateTime to, int? exceptClaimId = null)
    {
        // from and to are cut to the date only, so any time of day is dropped. exceptClaimId is
        // added only when it has a value; 12 adds "&exceptClaimId=12" and null adds nothing.
        var url = $"api/agency-invoices/roster?agencyId={agencyId}&clientId={clientId}" +
                  $"&from={from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}" +
                  $"&to={to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}" +
                  (exceptClaimId is null ? string.Empty : $"&exceptClaimId={exceptClaimId.Value}");
        var r = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, url));
        return await UnwrapApiResponseAsync<AgencyRosterDto>(r, "Failed to read the agency's shifts");
    }
    public async Task<AgencyRosterCheckDto> GetAgencyRosterCheckAsync(int claimId)
    {
        var r = await _httpClient.SendAsync(CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/agency-invoices/claim/{claimId}"));
        return await UnwrapApiResponseAsync<AgencyRosterCheckDto>(r, "Failed to read the claim's check against the roster");
    }
    public async Task<SaveAgencyRosterCheckResultDto> SaveAgencyRosterCheckAsync(
        int claimId, SaveAgencyRosterCheckRequest check)
    {
        var req = CreateAuthenticatedRequest(HttpMethod.Put, $"api/agency-invoices/claim/{claimId}");
        // The check is serialized with JsonContent's default options, not _jsonOptions.
        req.Content = JsonContent.Create(check);
        var r = await _httpClient.SendAsync(req);
        // A null result is replaced with a new, empty result DTO, so the caller always gets an
        // object back.
        return await UnwrapApiResponseAsync<SaveAgencyRosterCheckResultDto>(r, "Failed to save the check against the roster")
               ?? new SaveAgencyRosterCheckResultDto();
    }
    public async Task DeleteAgencyRosterCheckAsync(int claimId)
    {
        var r = await _httpClient.SendAsync(CreateAuthenticatedRequest(
            HttpMethod.Delete, $"api/agency-invoices/claim/{claimId}"));
        // Nothing comes back from a delete, so the response is only checked, not unwrapped.
        await ValidateApiResponseAsync(r, "Failed to take the check against the roster away");
    }
    public async Task<AgencyLoginDto?> GetAgencyLoginAsync(int agencyId)
    {
        var r = await _httpClient.SendAsync(CreateAuthenticatedRequest(
            HttpMethod.Get, $"api/agency-logins/{agencyId}"));
        if (r.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.NotFound)
            return null; // no login to try, not a fault
        // Every status other than 403 and 404 goes through UnwrapApiResponseAsync with the failure
        // text.
        return await UnwrapApiResponseAsync<AgencyLoginDto>(r, "Failed to read the agency login");
    }
    /// <summary>
    /// The login and sign-in writes below all go through AgencyWriteAsync, which differ only in the
    /// method, the route, the body and the failure text.
    /// </summary>
    public Task<AgencyLoginGivenDto> SwitchAgencyLoginOnAsync(int agencyId)
        => AgencyWriteAsync<AgencyLoginGivenDto>(HttpMethod.Post,
            $"api/agency-logins/{agencyId}/on", null, "Failed to switch the agency login on");
    public Task<bool> SwitchAgencyLoginOffAsync(int agencyId)
        => AgencyWriteAsync<bool>(HttpMethod.Post,
            $"api/agency-logins/{agencyId}/off", null, "Failed to switch the agency login off");
    public Task<AgencyLoginGivenDto> NewAgencyLoginPasswordAsync(int agencyId)
        => AgencyWriteAsync<AgencyLoginGivenDto>(HttpMethod.Post,
            $"api/agency-logins/{agencyId}/password", null, "Failed to make a new password");
    public Task<bool> SetAgencyLoginSitesAsync(int agencyId, SetAgencySitesRequest request)
        => AgencyWriteAsync<bool>(HttpMethod.Put,
            $"api/agency-logins/{agencyId}/sites", request, "Failed to save the houses");
    public async Task<AgencySittingDto> GetAgencySittingAsync()
    {
        var r = await _httpClient.SendAsync(CreateAuthenticatedRequest(
            HttpMethod.Get, "api/agency-signins"));
        // A 404 means there is no current sign-in, so an empty DTO is returned instead of an
        // error.
        if (r.StatusCode == HttpStatusCode.NotFound)
            return new AgencySittingDto();
        return await UnwrapApiResponseAsync<AgencySittingDto>(r, "Failed to read the sign-in");
    }
    public Task<AgencySittingDto> SayWhoIsSigningInAsync(AgencySignInRequest request)
        => AgencyWriteAsync<AgencySittingDto>(HttpMethod.Post,
            "api/agency-signins", request, "Failed to save who is signing in");
    public Task<AgencySittingDto> ChooseAgencySiteAsync(int siteId)
        => AgencyWriteAsync<AgencySittingDto>(HttpMethod.Put,
            "api/agency-signins/site", new AgencySiteRequest { SiteId = siteId }, "Failed to save the house");
    public Task<bool> EndAgencySittingAsync()
        => AgencyWriteAsync<bool>(HttpMethod.Post,
            "api/agency-signins/end", null, "Failed to end the sign-in");
    /// <summary>
    /// Shared by the agency login and sign-in writes: it sends one authenticated request with a
    /// JSON body and unwraps the reply as T using the given failure text.
    /// </summary>
    private async Task<T> AgencyWriteAsync<T>(HttpMethod method, string url, object? body, string failure)
    {
        var req = CreateAuthenticatedRequest(method, url);
        // A null body is sent as an empty JSON object "{}", so every POST and PUT here carries
        // JSON content; SwitchAgencyLoginOffAsync, for example, posts "{}" to its /off route.
        req.Content = JsonContent.Create(body ?? new { });
        var r = await _httpClient.SendAsync(req);
        return await UnwrapApiResponseAsync<T>(r, failure);
    }
    public async Task<List<SaPreviewChoiceDto>> GetAgreementPreviewChoicesAsync(int templateId, string? search = null)
    {
        var url = $"api/agreements/templates/{templateId}/preview-clients";
        // The search is trimmed and escaped, and it is added only when it is not blank. "  Ann Lee
        // " gives "?search=Ann%20Lee", while null or whitespace leaves the URL without a query.
        if (!string.IsNullOrWhiteSpace(search)) url += "?search=" + Uri.EscapeDataString(search.Trim());
        var r = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, url));
        // A null result becomes an empty list.
        return await UnwrapApiResponseAsync<List<SaPreviewChoiceDto>>(r, "Failed to retrieve the clients to preview")
               ?? new List<SaPreviewChoiceDto>();
    }
    /// <summary>
    /// Forwards to the overload with no asClientId, so no asClientId parameter is sent.
    /// </summary>
    public Task<ApptActsDto?> GetVisitActsAsync(string key)
        => GetVisitActsAsync(key, null);
    /// <summary>
    /// menu=true is always sent. asClientId is added only when it has a value, so 5 gives
    /// "&amp;asClientId=5".
    /// </summary>
    public Task<ApptActsDto?> GetVisitActsAsync(string key, int? asClientId)
        => ApptGetAsync<ApptActsDto>(
            "api/appointment-centre/acts?key=" + Uri.EscapeDataString(key) + "&menu=true"
            + (asClientId is { } id ? $"&asClientId={id}" : ""),
            "What you can do here did not load");
    /// <summary>
    /// Fetches acts for many keys in one POST instead of one GET per key. The keys are copied into
    /// a new list for the request body, and the reply is a dictionary keyed by string.
    /// </summary>
    public Task<Dictionary<string, ApptActsDto>?> GetVisitActsManyAsync(
        IReadOnlyList<string> keys, int? asClientId)
        => ApptPostAsync<Dictionary<string, ApptActsDto>>(
            "api/appointment-centre/acts/many",
            new ApptActsManyRequest { Keys = keys.ToList(), AsClientId = asClientId },
            "What you can do here did not load");
    public Task<ApptAttendanceResultDto?> RecordAttendanceAsync(ApptAttendanceRequest request)
        => ApptPostAsync<ApptAttendanceResultDto>("api/appointment-centre/attendance",
            request, "The tap was not sent");
    public Task<ApptAttendanceResultDto?> RecordAttendanceEntryAsync(ApptAttendanceEntryRequest request)
        => ApptPostAsync<ApptAttendanceResultDto>("api/appointment-centre/attendance/entry",
            request, "The times were not saved");
    /// <summary>
    /// A null key is sent as an empty key parameter, because Uri.EscapeDataString throws on null.
    /// </summary>
    public Task<ApptAttendanceAskDto?> GetAttendanceAskAsync(string key)
        => ApptGetAsync<ApptAttendanceAskDto>(
            "api/appointment-centre/attendance/ask?key=" + Uri.EscapeDataString(key ?? ""),
            "That shift did not load");
    /// <summary>
    /// Only the dates go into the query; any time of day on from and to is dropped.
    /// </summary>
    public Task<ApptMyAttendanceDto?> GetMyAttendanceAsync(DateTime from, DateTime to)
        => ApptGetAsync<ApptMyAttendanceDto>(
            $"api/appointment-centre/attendance/mine?from={from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&to={to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}",
            "Your shifts did not load");
    /// <summary>
    /// With no date the URL has no query at all; a date adds "?on=" followed by the date in
    /// yyyy-MM-dd form.
    /// </summary>
    public Task<ApptAttendanceSettingsDto?> GetAttendanceSettingsAsync(DateTime? on = null)
        => ApptGetAsync<ApptAttendanceSettingsDto>(
            "api/appointment-centre/settings/attendance"
            + (on is { } d ? "?on=" + d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : ""),
            "The check-in and check-out settings did not load");
    /// <summary>
    /// Unlike the reads above, this builds and sends the PUT itself and then unwraps the reply as
    /// the settings result.
    /// </summary>
    public async Task<ApptAttendanceSettingsResultDto?> UpdateAttendanceSettingsAsync(
        ApptAttendanceSettingsRequest request)
    {
        var r = CreateAuthenticatedRequest(HttpMethod.Put, "api/appointment-centre/settings/attendance");
        r.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(r);
        return await UnwrapApiResponseAsync<ApptAttendanceSettingsResultDto>(
            response, "The check-in and check-out settings were not saved");
    }
    /// <summary>
    /// The place id is written with the invariant culture. from and to keep their time to the
    /// second and are escaped, so the colons become %3A. This read goes through HouseFindAsync
    /// rather than ApptGetAsync.
    /// </summary>
    public Task<VisitMedicinesDto?> GetVisitMedicinesAsync(int placeId, DateTime from, DateTime to)
        => HouseFindAsync<VisitMedicinesDto>(
            "api/medications/places/" + placeId.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/due?from=" + System.Uri.EscapeDataString(from.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)) + "&to=" + System.Uri.EscapeDataString(to.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)),
            "The medicines due did not load");
    public Task<ApptAvailabilityDto?> GetRosterAvailabilityAsync(int personId)
        => ApptGetAsync<ApptAvailabilityDto>(
            $"api/appointment-centre/availability?personId={personId}",
            "Availability did not load");
    /// <summary>
    /// Each block kind below has a save route and a matching "/check" route that take the same
    /// request type.
    /// </summary>
    public Task<ApptBlockResultDto?> SaveWeeklyBlockAsync(ApptWeeklyBlockRequest request)
        => ApptPostAsync<ApptBlockResultDto>("api/appointment-centre/blocks/weekly",
            request, "The block was not saved");
    public Task<ApptBlockResultDto?> CheckWeeklyBlockAsync(ApptWeeklyBlockRequest request)
        => ApptPostAsync<ApptBlockResultDto>("api/appointment-centre/blocks/weekly/check",
            request, "The block could not be checked");
    public Task<ApptBlockResultDto?> SaveDayBlockAsync(ApptDayBlockRequest request)
        => ApptPostAsync<ApptBlockResultDto>("api/appointment-centre/blocks/day",
            request, "The block was not saved");
    public Task<ApptBlockResultDto?> CheckDayBlockAsync(ApptDayBlockRequest request)
        => ApptPostAsync<ApptBlockResultDto>("api/appointment-centre/blocks/day/check",
            request, "The block could not be checked");
    public Task<ApptBlockResultDto?> SaveClientAwayAsync(ApptClientAwayRequest request)
        => ApptPostAsync<ApptBlockResultDto>("api/appointment-centre/blocks/away",
            request, "The time away was not saved");
    public Task<ApptBlockResultDto?> CheckClientAwayAsync(ApptClientAwayRequest request)
        => ApptPostAsync<ApptBlockResultDto>("api/appointment-centre/blocks/away/check",
            request, "The time away could not be checked");
    public Task<ApptBlockResultDto?> StopBlockSeriesAsync(ApptStopBlockRequest request)
        => ApptPostAsync<ApptBlockResultDto>("api/appointment-centre/blocks/stop",
            request, "The block was not stopped");
    public Task<ApptBlockResultDto?> RemoveBlockAsync(ApptRemoveBlockRequest request)
        => ApptPostAsync<ApptBlockResultDto>("api/appointment-centre/blocks/remove",
            request, "The block was not removed");
    public Task<ApptAvailabilityAskResultDto?> AskAvailabilityAsync(ApptAvailabilityAskRequest request)
        => ApptPostAsync<ApptAvailabilityAskResultDto>("api/appointment-centre/availability/ask",
            request, "The request was not sent");
    /// <summary>
    /// The route comes from ApiEndpoints, and an empty object is posted because the id in the route
    /// is all the server needs.
    /// </summary>
    public Task<ApptAvailabilityAskResultDto?> WithdrawAvailabilityAskAsync(int id)
        => ApptPostAsync<ApptAvailabilityAskResultDto>(ApiEndpoints.AppointmentCentre.AvailabilityAskWithdraw(id), new { }, "The request was not withdrawn");
    /// <summary>
    /// The optional note goes in the decision body and may be null.
    /// </summary>
    public Task<ApptAvailabilityAskResultDto?> DeclineAvailabilityAskAsync(int id, string? note)
        => ApptPostAsync<ApptAvailabilityAskResultDto>(ApiEndpoints.AppointmentCentre.AvailabilityAskDecline(id),
            new ApptAvailabilityDecisionRequest { Note = note }, "The request was not declined");
    public Task<ApptBookResultDto?> BookAppointmentAsync(ApptBookRequest request)
        => ApptPostAsync<ApptBookResultDto>("api/appointment-centre/book",
            request, "The shift was not saved");
    public Task<ApptBookCheckDto?> CheckAppointmentBookingAsync(ApptBookCheckRequest request)
        => ApptPostAsync<ApptBookCheckDto>("api/appointment-centre/book/check",
            request, "The shift could not be checked");
    /// <summary>
    /// copy=true is added only when copy is set; otherwise only the escaped key is sent.
    /// </summary>
    public Task<ApptBookDraftDto?> GetAppointmentDraftAsync(string key, bool copy = false)
        => ApptGetAsync<ApptBookDraftDto>(
            $"api/appointment-centre/book/draft?key={Uri.EscapeDataString(key)}{(copy ? "&copy=true" : "")}",
            "That shift did not load");
    /// <summary>
    /// Only the date part of date goes into the query.
    /// </summary>
    public Task<ApptBookChoicesDto?> GetAppointmentChoicesAsync(DateTime date)
        => ApptGetAsync<ApptBookChoicesDto>(
            "api/appointment-centre/book/choices?date=" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "The staff and clients did not load");
    public Task<ApptBookResultDto?> ChangeVisitWorkerAsync(ApptChangeWorkerRequest request)
        => ApptPostAsync<ApptBookResultDto>("api/appointment-centre/book/change-worker",
            request, "The staff member was not changed");
    public Task<ApptBookResultDto?> StaffCannotComeAsync(ApptCannotComeRequest request)
        => ApptPostAsync<ApptBookResultDto>("api/appointment-centre/book/cannot-come",
            request, "The staff member was not taken off");
    public Task<ApptBookPlaceResultDto?> BookPlaceFromAddressAsync(ApptBookPlaceRequest request)
        => ApptPostAsync<ApptBookPlaceResultDto>("api/appointment-centre/book/place",
            request, "The address was not set");
    public Task<ApptBookChoicesDto?> GetVisitPlaceChoicesAsync(string key)
        => ApptGetAsync<ApptBookChoicesDto>(
            "api/appointment-centre/book/place-choices?key=" + Uri.EscapeDataString(key),
            "The places did not load");
    public Task<ApptWriteResultDto?> ChangeVisitPlaceAsync(ApptChangePlaceRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/book/change-place",
            request, "The place was not changed");
    /// <summary>
    /// Built the same way as the attendance settings read: "?on=" is added only when a date is
    /// given.
    /// </summary>
    public Task<ApptCancellationSettingsDto?> GetCancellationSettingsAsync(DateTime? on = null)
        => ApptGetAsync<ApptCancellationSettingsDto>(
            "api/appointment-centre/settings/cancellations"
            + (on is { } d ? "?on=" + d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : ""),
            "The cancellation settings did not load");
    /// <summary>
    /// The PUT and the unwrap follow the same steps as UpdateAttendanceSettingsAsync, here for the
    /// cancellation settings.
    /// </summary>
    public async Task<ApptCancellationSettingsResultDto?> UpdateCancellationSettingsAsync(
        ApptCancellationSettingsRequest request)
    {
        var r = CreateAuthenticatedRequest(HttpMethod.Put, "api/appointment-centre/settings/cancellations");
        r.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(r);
        return await UnwrapApiResponseAsync<ApptCancellationSettingsResultDto>(
            response, "The cancellation settings were not saved");
    }
    /// <summary>
    /// allDay is written as lowercase "true" or "false" rather than bool.ToString(), which would
    /// give "True". With the defaults and key "k" the query is
    /// "key=k&amp;allDay=false&amp;extra=15".
    /// </summary>
    public Task<ApptFreeCarsDto?> GetFreePoolCarsAsync(string key, bool allDay = false, int extraMinutes = 15)
        => ApptGetAsync<ApptFreeCarsDto>(
            $"api/appointment-centre/cars/free?key={Uri.EscapeDataString(key)}&allDay={(allDay ? "true" : "false")}&extra={extraMinutes}",
            "The free cars did not load");
    public Task<ApptWriteResultDto?> AssignPoolCarAsync(ApptCarAssignRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/cars/assign",
            request, "The car was not assigned");
    public Task<ApptWriteResultDto?> RemovePoolCarAsync(ApptCarRemoveRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/cars/remove",
            request, "The car was not removed");
    /// <summary>
    /// Takes no parameters and reads the claims settings from a fixed route.
    /// </summary>
    public Task<ApptClaimSettingsDto?> GetClaimSettingsAsync()
        => ApptGetAsync<ApptClaimSettingsDto>(
            "api/appointment-centre/settings/claims",
            "The claims settings did not load");
}
