/*
 * Wraps the server's appointment-centre HTTP routes as typed async methods on the client. Each
 * method builds a relative URL, gets a request from CreateAuthenticatedRequest, sends it through
 * the shared _httpClient, and hands the response with a user-facing failure text to
 * UnwrapApiResponseAsync for the typed result. Most reads go through ApptGetAsync and most writes
 * through ApptPostAsync, which JSON-encodes the body; the two settings updates build their PUT
 * requests inline instead. Query strings are assembled by hand: dates go as yyyy-MM-dd so any time
 * of day is dropped, enums go as their numeric values, free-form keys are escaped, and optional
 * filters are appended only when set. Only the house and site rosters turn a 404 into null before
 * unwrapping.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Text.Json;
using Raldalio.Application.DTOs;
using Raldalio.Client.ApiContracts;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Entities;

namespace Raldalio.Client;

// =========================================================================
// Client.RaldalioApiClient — the Appointment Centre HTTP surface.
// =========================================================================
public partial class RaldalioApiClient
{
    /// <summary>
    /// Saves the claim settings with PUT, built inline because ApptPostAsync only posts. The
    /// request is JSON-encoded by JsonContent.Create, and the reply is unwrapped into the result
    /// DTO with the failure text passed along.
    /// </summary>
    public async Task<Raldalio.Application.DTOs.AppointmentCentre.ApptClaimSettingsResultDto> UpdateClaimSettingsAsync(Raldalio.Application.DTOs.AppointmentCentre.ApptClaimSettingsRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/appointment-centre/settings/claims");
        message.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptClaimSettingsResultDto>(
            response, "The claims settings were not saved");
    }

    // ---- Appointment Centre -------------------------------------------

    public async Task<Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto> GetAppointmentCentreAsync()
    {
        // A plain GET with no query string. It shares its failure text with the roster reads, so
        // an error shown from this call reads the same as one from GetRosterAsync.
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, "api/appointment-centre"));
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto>(
            response, "The roster did not load");
    }

    /// <summary>
    /// This convenience overload has optional filters and always passes cannotCome as false. A
    /// caller that needs that flag must use the overload below, whose parameters are all required.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptRosterDto?> GetRosterAsync(
        DateTime from, DateTime to,
        Raldalio.Application.DTOs.AppointmentCentre.ApptRosterScope scope,
        int? teamId = null, IReadOnlyCollection<int>? people = null, int? asClientId = null)
        => GetRosterAsync(from, to, scope, teamId, people, asClientId, false);

    /// <summary>
    /// Builds the roster query from the given range, scope and filters, then unwraps the reply into
    /// a nullable roster DTO.
    /// </summary>
    public async Task<Raldalio.Application.DTOs.AppointmentCentre.ApptRosterDto?> GetRosterAsync(
        DateTime from, DateTime to,
        Raldalio.Application.DTOs.AppointmentCentre.ApptRosterScope scope,
        int? teamId, IReadOnlyCollection<int>? people, int? asClientId, bool cannotCome)
    {
        // From, to and scope are always sent, with scope as its numeric enum value, so renumbering
        // the enum changes what the server receives. Each optional filter is appended only when
        // set. For example, teamId 5, people {12, 40} and cannotCome true add
        // &teamId=5&people=12,40&cannotCome=true. An empty people collection adds nothing, and
        // person ids are written with the invariant culture.
        var url = $"api/appointment-centre/roster?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}&scope={(int)scope}"
                  + (teamId.HasValue ? $"&teamId={teamId.Value}" : "")
                  + (people != null && people.Count > 0 ? "&people=" + string.Join(",", people.Select(p => p.ToString(System.Globalization.CultureInfo.InvariantCulture))) : "")
                  + (asClientId.HasValue ? $"&asClientId={asClientId.Value}" : "")
                  + (cannotCome ? "&cannotCome=true" : "");
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, url));
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptRosterDto?>(
            response, "The roster did not load");
    }

    /// <summary>
    /// Unlike the team roster, this read turns a 404 into a null result instead of unwrapping it.
    /// </summary>
    public async Task<Raldalio.Application.DTOs.AppointmentCentre.ApptHouseRosterDto?> GetHouseRosterAsync(
        int houseId, DateTime from, DateTime to)
    {
        var url = $"api/appointment-centre/house-roster?houseId={houseId}&from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}";
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, url));
        // 404: no roster to show
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        // Every status except 404, success or not, goes to UnwrapApiResponseAsync. The 404 check
        // must stay before this line so that a 404 yields null rather than reaching the unwrap
        // with its failure text.
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptHouseRosterDto?>(
            response, "The house roster did not load");
    }

    /// <summary>
    /// Mirrors GetHouseRosterAsync for a site, with its own path and failure text. It returns the
    /// same house roster DTO type, so both reads hand back one shape.
    /// </summary>
    public async Task<Raldalio.Application.DTOs.AppointmentCentre.ApptHouseRosterDto?> GetSiteRosterAsync(
        int siteId, DateTime from, DateTime to)
    {
        var url = $"api/appointment-centre/site-roster?siteId={siteId}&from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}";
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, url));
        // This is the same 404-to-null rule as the house roster, checked before any unwrapping.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptHouseRosterDto?>(
            response, "The site roster did not load");
    }

    /// <summary>
    /// This shared GET helper backs most reads below. Because T is unconstrained, T? only adds a
    /// null annotation for reference types, so callers passing X or X? make the same call. For a
    /// value type, T? is simply T.
    /// </summary>
    private async Task<T?> ApptGetAsync<T>(string url, string failure)
    {
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, url));
        return await UnwrapApiResponseAsync<T?>(response, failure);
    }

    /// <summary>
    /// This shared POST helper takes the body as object and JSON-encodes it with
    /// JsonContent.Create. System.Text.Json serializes an object-typed value by its runtime type,
    /// so each request DTO's own properties are sent.
    /// </summary>
    private async Task<T?> ApptPostAsync<T>(string url, object body, string failure)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, url);
        message.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<T?>(response, failure);
    }

    // ---- Appointment Centre — The Review -----------------------------

    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptCountsDto?> GetAppointmentCountsAsync(
        IReadOnlyCollection<int>? teamIds = null)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptCountsDto>(
            "api/appointment-centre/counts" + ReviewTeams(teamIds, "?"), "The counts did not load");

    /// <summary>
    /// The key is escaped with Uri.EscapeDataString so that characters such as &amp;, = or spaces
    /// stay inside the key value. A null key makes EscapeDataString throw ArgumentNullException
    /// before any request is sent. asClientId is appended only when given.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptShiftDetailDto?> GetApptShiftAsync(string key, int? asClientId = null)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptShiftDetailDto?>(
            "api/appointment-centre/shift?key=" + Uri.EscapeDataString(key)
            + (asClientId.HasValue ? $"&asClientId={asClientId.Value}" : ""),
            "That shift did not load");

    /// <summary>
    /// When teams are null or empty, ReviewTeams returns an empty string, so the request goes to
    /// the bare path and no team filter is sent.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptReviewWorkersDto?> GetReviewWorkersAsync(
        IReadOnlyCollection<int>? teamIds = null)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptReviewWorkersDto?>(
            "api/appointment-centre/review/workers" + ReviewTeams(teamIds, "?"), "The staff members did not load");

    /// <summary>
    /// Turns a team list into repeated teamIds parameters joined by &amp; and prefixed with lead.
    /// Callers pass ? when the teams start the query and &amp; when they follow other parameters.
    /// For example, {3, 7} with lead ? gives ?teamIds=3&amp;teamIds=7. Null or empty input yields
    /// an empty string, never a bare lead.
    /// </summary>
    private static string ReviewTeams(IReadOnlyCollection<int>? teamIds, string lead)
    {
        if (teamIds == null || teamIds.Count == 0) return "";
        return lead + string.Join("&", teamIds.Select(id => $"teamIds={id}"));
    }

    /// <summary>
    /// The worker id and date are both required; the date is sent as yyyy-MM-dd, so its time of day
    /// never reaches the server.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptReviewDayDto?> GetReviewDayAsync(
        int workerId, DateTime date)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptReviewDayDto?>(
            $"api/appointment-centre/review/day?workerId={workerId}&date={date:yyyy-MM-dd}",
            "The day did not load");

    /// <summary>
    /// Approve and undo post their own request types to sibling review paths, and both return the
    /// shared write result DTO.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> ApproveVisitAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptApproveRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/review/approve", request, "The shift was not approved");

    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> UndoVisitApprovalAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptUndoRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/review/undo", request, "The approval was not undone");

    /// <summary>
    /// From and to are always sent, and workerId is added only when set. Teams follow with &amp;
    /// because the query has already started with ?, so the lead passed here differs from the
    /// counts and workers reads.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptReviewListDto?> GetReviewListAsync(
        int? workerId, DateTime from, DateTime to, IReadOnlyCollection<int>? teamIds = null)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptReviewListDto?>(
            $"api/appointment-centre/review/list?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}"
            + (workerId.HasValue ? $"&workerId={workerId.Value}" : "")
            + ReviewTeams(teamIds, "&"),
            "The shifts did not load");

    /// <summary>
    /// The pay run is keyed by a single date, with an optional worker filter appended only when
    /// given.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSummaryDto?> GetApptPayRunAsync(
        DateTime date, int? workerId = null)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSummaryDto?>(
            $"api/appointment-centre/pay-run?date={date:yyyy-MM-dd}"
            + (workerId.HasValue ? $"&workerId={workerId.Value}" : ""),
            "The pay run did not load");

    /// <summary>
    /// This batch approval returns its own result type rather than the single-visit write result
    /// used by ApproveVisitAsync.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptApproveSuggestedResultDto?> ApproveSuggestedAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptApproveSuggestedRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptApproveSuggestedResultDto>(
            "api/appointment-centre/review/approve-suggested", request, "The shifts were not approved");

    /// <summary>
    /// Reopen and keep-earlier send the same ApptReopenRequest type to different paths. The method
    /// chosen, not the body, decides which action is asked for.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> ReopenVisitAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptReopenRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/review/reopen", request, "The decision was not reopened");

    /// <summary>
    /// This takes the same request as ReopenVisitAsync and returns the same write result; only the
    /// path and the failure text differ.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> KeepEarlierDecisionAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptReopenRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/review/keep-earlier", request, "The earlier decision was not kept");

    /// <summary>
    /// days is put into the query as given, with no range check on the client side.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptCoverSeatsDto?> GetCoverSeatsAsync(int days)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptCoverSeatsDto?>(
            $"api/appointment-centre/cover/seats?days={days}", "The open shifts did not load");

    /// <summary>
    /// The key is escaped like the other key-based reads, and the reply is unwrapped into the
    /// candidates DTO.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptCoverCandidatesDto?> GetCoverCandidatesAsync(string key)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptCoverCandidatesDto?>(
            "api/appointment-centre/cover/candidates?key=" + Uri.EscapeDataString(key), "Who could take it did not load");

    /// <summary>
    /// This takes the same key, escaping and result type as GetCoverCandidatesAsync; only the
    /// candidates-if-vacated path differs.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptCoverCandidatesDto?> GetCoverCandidatesIfVacatedAsync(string key)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptCoverCandidatesDto?>(
            "api/appointment-centre/cover/candidates-if-vacated?key=" + Uri.EscapeDataString(key), "Who could take it did not load");

    /// <summary>
    /// Posts the give request to the cover path; on failure, the text passed along speaks of an
    /// open shift not being filled.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> GiveSeatAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptGiveRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/cover/give", request, "The open shift was not filled");

    /// <summary>
    /// Only days is sent, with no take or before, unlike GetApptHistoryPageAsync. Both use the same
    /// path and return a list of history rows.
    /// </summary>
    public Task<List<Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto>?> GetApptHistoryAsync(int days)
        => ApptGetAsync<List<Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto>?>(
            $"api/appointment-centre/history?days={days}", "History did not load");

    /// <summary>
    /// The paged history read always sends days and take. before is a long appended only when set,
    /// formatted with the invariant culture so its digits and any minus sign do not depend on the
    /// current culture.
    /// </summary>
    public Task<List<Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto>?> GetApptHistoryPageAsync(
        int days, int take, long? before)
        => ApptGetAsync<List<Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto>?>(
            $"api/appointment-centre/history?days={days}&take={take}"
            + (before.HasValue ? "&before=" + before.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : ""),
            "History did not load");

    /// <summary>
    /// Reads the expenses for one visit, using the same escaped-key query as the other key-based
    /// reads.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptVisitExpensesDto?> GetVisitExpensesAsync(string key)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptVisitExpensesDto?>(
            "api/appointment-centre/expenses?key=" + Uri.EscapeDataString(key), "The expenses did not load");

    /// <summary>
    /// Posts the start request and unwraps a start-specific result type, not the shared write
    /// result.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptStartExpenseResultDto?> StartVisitExpenseAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptStartExpenseRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptStartExpenseResultDto>(
            "api/appointment-centre/expenses/start", request, "The expense was not started");

    /// <summary>
    /// Posts the same request type as ExtendShiftAsync but to the extend/check path. Its failure
    /// text frames the reply as what extending would do.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptExtendDto?> CheckExtendShiftAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptExtendRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptExtendDto?>(
            "api/appointment-centre/extend/check", request, "What extending would do did not load");

    /// <summary>
    /// This has the same request and result types as CheckExtendShiftAsync; only this path and its
    /// failure text differ.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptExtendDto?> ExtendShiftAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptExtendRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptExtendDto?>(
            "api/appointment-centre/extend", request, "The shift was not extended");

    /// <summary>
    /// Reads the feedback asks as a list; the reply is unwrapped as a nullable list.
    /// </summary>
    public Task<List<Raldalio.Application.DTOs.AppointmentCentre.ApptFeedbackAskDto>?> GetFeedbackAsksAsync()
        => ApptGetAsync<List<Raldalio.Application.DTOs.AppointmentCentre.ApptFeedbackAskDto>?>(
            "api/appointment-centre/feedback/asks", "Your shifts did not load");

    /// <summary>
    /// This method exposes only a Task. ApptPostAsync&lt;bool&gt; is awaited, but its unwrapped
    /// bool is dropped, so callers learn of a failed save only through what UnwrapApiResponseAsync
    /// does with that reply.
    /// </summary>
    public Task SaveFeedbackAsync(Raldalio.Application.DTOs.AppointmentCentre.ApptFeedbackRequest request)
        => ApptPostAsync<bool>("api/appointment-centre/feedback", request, "Your answer was not saved");

    /// <summary>
    /// Posts the fence change request and returns the shared write result DTO.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> ChangeVisitBehindFenceAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptFenceChangeRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/fence/change", request, "The shift was not changed");

    /// <summary>
    /// Posts a visit note and returns the shared write result DTO.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> AddVisitNoteAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptAddNoteRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/note", request, "The note was not added");

    /// <summary>
    /// The four group methods all post to paths under groups and return ApptGroupResultDto, each
    /// with its own request type.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptGroupResultDto?> CreateVisitGroupAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptGroupCreateRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptGroupResultDto>(
            "api/appointment-centre/groups", request, "The shifts were not grouped");

    /// <summary>
    /// Posts to groups/leave so that a single shift leaves its group.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptGroupResultDto?> LeaveVisitGroupAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptGroupLeaveRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptGroupResultDto>(
            "api/appointment-centre/groups/leave", request, "The shift did not leave its group");

    /// <summary>
    /// Posts the group update to groups/update; the reply has the same result type as the other
    /// group calls.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptGroupResultDto?> UpdateVisitGroupAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptGroupUpdateRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptGroupResultDto>(
            "api/appointment-centre/groups/update", request, "The group was not changed");

    /// <summary>
    /// Posts to groups/ungroup, the path used for taking a whole group apart.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptGroupResultDto?> UngroupVisitsAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptGroupUngroupRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptGroupResultDto>(
            "api/appointment-centre/groups/ungroup", request, "The group was not taken apart");

    /// <summary>
    /// This parameterless read of the supervision holds route returns the conversion DTO.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptHoldConversionDto?> GetHoldConversionAsync()
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptHoldConversionDto?>(
            "api/appointment-centre/supervision/holds", "The supervision holds did not load");

    /// <summary>
    /// Posts the convert request to the path under supervision/holds and unwraps its own result
    /// type.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptHoldConvertResultDto?> ConvertHoldsAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptHoldConvertRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptHoldConvertResultDto>(
            "api/appointment-centre/supervision/holds/convert", request, "The holds were not converted");

    /// <summary>
    /// range defaults to Day and is sent as its numeric enum value, next to personId and date.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptStaffHoursDto?> GetApptStaffHoursAsync(
        int personId, DateTime date,
        Raldalio.Application.DTOs.AppointmentCentre.ApptStaffHoursRange range =
            Raldalio.Application.DTOs.AppointmentCentre.ApptStaffHoursRange.Day)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptStaffHoursDto?>(
            $"api/appointment-centre/hours/staff?personId={personId}&date={date:yyyy-MM-dd}&range={(int)range}",
            "The hours did not load");

    /// <summary>
    /// This has the same query shape as the staff hours read, but it is keyed by clientId and uses
    /// its own range enum, which also defaults to Day.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptFundedHoursDto?> GetApptFundedHoursAsync(
        int clientId, DateTime date,
        Raldalio.Application.DTOs.AppointmentCentre.ApptFundedHoursRange range =
            Raldalio.Application.DTOs.AppointmentCentre.ApptFundedHoursRange.Day)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptFundedHoursDto?>(
            $"api/appointment-centre/hours/client?clientId={clientId}&date={date:yyyy-MM-dd}&range={(int)range}",
            "The funded hours did not load");

    /// <summary>
    /// Reads the people hours by offset alone, with a default of 0. GetPeopleHoursOverAsync uses
    /// the same path with span and date instead and returns the same DTO.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursDto?> GetPeopleHoursAsync(int offset = 0)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursDto?>(
            $"api/appointment-centre/hours/people?offset={offset}", "The hours did not load");

    /// <summary>
    /// span is sent numerically and date is always sent. to is appended only when given, so without
    /// it the server receives just span and date.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursDto?> GetPeopleHoursOverAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursSpan span, DateTime date, DateTime? to = null)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursDto?>(
            $"api/appointment-centre/hours/people?span={(int)span}&date={date:yyyy-MM-dd}"
            + (to.HasValue ? $"&to={to.Value:yyyy-MM-dd}" : ""),
            "The hours did not load");

    /// <summary>
    /// Builds the query exactly as GetPeopleHoursOverAsync does, on the availability path with its
    /// own result type.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursAvailabilityDto?> GetHoursAvailabilityAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursSpan span, DateTime date, DateTime? to = null)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursAvailabilityDto?>(
            $"api/appointment-centre/hours/availability?span={(int)span}&date={date:yyyy-MM-dd}"
            + (to.HasValue ? $"&to={to.Value:yyyy-MM-dd}" : ""),
            "The availability did not load");

    /// <summary>
    /// Uses the same span, date and optional to query as the other hours reads, on the travel path.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursTravelDto?> GetHoursTravelAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursSpan span, DateTime date, DateTime? to = null)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursTravelDto?>(
            $"api/appointment-centre/hours/travel?span={(int)span}&date={date:yyyy-MM-dd}"
            + (to.HasValue ? $"&to={to.Value:yyyy-MM-dd}" : ""),
            "The travel did not load");

    /// <summary>
    /// Posts the lunch request under the hours path and returns the shared write result DTO.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> SetStaffLunchAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptStaffLunchRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/hours/lunch", request, "The lunch break was not saved");

    // ---- Your times ------------------------------------------------

    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptTimesRequestSentDto?> SendTimesRequestsAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptTimesRequestSend request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptTimesRequestSentDto>(
            "api/appointment-centre/hours/availability/requests", request, "The request was not sent");

    /// <summary>
    /// Unlike the other methods, this one takes its path from
    /// ApiEndpoints.AppointmentCentre.TimesRequestClose(id) rather than a literal. The body is a
    /// fresh ApptTimesRequestClose that carries only accept.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> CloseTimesRequestAsync(
        int id, bool accept)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            Raldalio.Client.ApiContracts.ApiEndpoints.AppointmentCentre.TimesRequestClose(id),
            new Raldalio.Application.DTOs.AppointmentCentre.ApptTimesRequestClose { Accept = accept },
            "The request was not changed");

    /// <summary>
    /// A parameterless read of the my-request route under availability.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptMyTimesRequestDto?> GetMyTimesRequestAsync()
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptMyTimesRequestDto?>(
            "api/appointment-centre/availability/my-request", "The request did not load");

    /// <summary>
    /// Posts the answer to the my-request answer path and returns the shared write result DTO.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> AnswerMyTimesRequestAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptTimesAnswerRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/availability/my-request/answer", request, "Your times were not sent");

    // ---- Appointment Centre — the km decision -----------------------

    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptKmOptionsDto?> GetVisitKmOptionsAsync(string key)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptKmOptionsDto?>(
            "api/appointment-centre/km/options?key=" + Uri.EscapeDataString(key), "The km choices did not load");

    /// <summary>
    /// Posts the km decision and returns the shared write result DTO.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> DecideVisitKmAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptKmDecideRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/km/decide", request, "The km were not decided");

    // ---- Appointment Centre — the places ----------------------------

    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto?> SetVisitPlaceAtAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptPlaceAtRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptWriteResultDto>(
            "api/appointment-centre/km/place-at", request, request.Finished ? "Where it finished was not saved" : "Where it started was not saved");

    // ---- Annual leave years ------------------------------------------

    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptLeaveSettingsDto?> GetLeaveSettingsAsync(DateTime? on = null)
        => ApptGetAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptLeaveSettingsDto?>(
            "api/appointment-centre/settings/annual-leave"
            + (on.HasValue ? "?on=" + on.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : ""),
            "The annual leave setting did not load");

    /// <summary>
    /// Saves the annual leave setting with PUT, built inline like UpdateClaimSettingsAsync because
    /// ApptPostAsync only posts. Unlike that method, the result type here is nullable.
    /// </summary>
    public async Task<Raldalio.Application.DTOs.AppointmentCentre.ApptLeaveSettingsResultDto?>
        UpdateLeaveSettingsAsync(Raldalio.Application.DTOs.AppointmentCentre.ApptLeaveSettingsRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/appointment-centre/settings/annual-leave");
        message.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptLeaveSettingsResultDto?>(
            response, "The annual leave setting was not saved");
    }

    // ---- Open seats: offer / withdraw / interest ---------------------

    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptOffersResultDto?> OfferSeatAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptOfferRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptOffersResultDto>(
            "api/appointment-centre/cover/offer", request, "The open shift was not offered");

    /// <summary>
    /// Withdraw and interest share ApptOffersResultDto with the offer call, so one reply shape
    /// covers all three open-seat actions.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptOffersResultDto?> WithdrawSeatOfferAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptWithdrawOfferRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptOffersResultDto>(
            "api/appointment-centre/cover/withdraw", request, "The offer was not withdrawn");

    /// <summary>
    /// Posts the interest request to the cover path; on failure, the text passed along says the
    /// answer was not recorded.
    /// </summary>
    public Task<Raldalio.Application.DTOs.AppointmentCentre.ApptOffersResultDto?> RecordSeatInterestAsync(
        Raldalio.Application.DTOs.AppointmentCentre.ApptRecordInterestRequest request)
        => ApptPostAsync<Raldalio.Application.DTOs.AppointmentCentre.ApptOffersResultDto>(
            "api/appointment-centre/cover/interest", request, "The answer was not recorded");
}
