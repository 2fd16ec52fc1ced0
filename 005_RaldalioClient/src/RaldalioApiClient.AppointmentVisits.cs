/*
 * Calls the appointment-centre endpoints on the server for a partial of the API client. Each
 * method builds a relative route under api/appointment-centre and puts ids, dates and search
 * values in the query string or the path. It then hands the route, any request object and a
 * failure text to the shared helpers ApptGetAsync, ApptPostAsync or SendJsonAsync. Reads use GET,
 * most writes POST a request object, and some supervision and settings changes go out as PUT or
 * DELETE through SendJsonAsync. The two supervision setters that return nothing build their PUT
 * themselves with CreateAuthenticatedRequest and _httpClient and check only the status code. The
 * methods keep no state of their own, so calls are independent and can run in any order.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Raldalio.Core.Interfaces;
using Raldalio.Client.Offline.Items;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    /// <summary>
    /// Posts the request to the cover priority route and returns the server's write result.
    /// ApptPostAsync gets the route, the request and a failure text, and every POST in this file
    /// follows that same three-argument pattern.
    /// </summary>
    public Task<ApptWriteResultDto> SetSeatPriorityAsync(ApptSetPriorityRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/cover/priority", request, "The priority was not changed");

    /// <summary>
    /// Same pattern as the priority change, posted to the cover clear route, and returns an
    /// ApptWriteResultDto.
    /// </summary>
    public Task<ApptWriteResultDto> ClearSeatAsync(ApptClearSeatRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/cover/clear", request, "The open shift was not cleared");

    /// <summary>
    /// Takes the same ApptOffSickRequest and returns the same ApptOffSickDto as RecordOffSickAsync,
    /// so a request checked here can be passed unchanged to the record call. The only difference
    /// between the two is the route.
    /// </summary>
    public Task<ApptOffSickDto> PreviewOffSickAsync(ApptOffSickRequest request)
        => ApptPostAsync<ApptOffSickDto>("api/appointment-centre/off-sick/preview", request, "What sick leave would do did not load");

    /// <summary>
    /// Posts to the off-sick route itself rather than its preview sub-route. The request and result
    /// types match the preview call.
    /// </summary>
    public Task<ApptOffSickDto> RecordOffSickAsync(ApptOffSickRequest request)
        => ApptPostAsync<ApptOffSickDto>("api/appointment-centre/off-sick", request, "The sick leave was not recorded");

    /// <summary>
    /// Removal uses its own request type, ApptRemoveOffSickRequest, but returns the same
    /// ApptOffSickDto as the preview and record calls.
    /// </summary>
    public Task<ApptOffSickDto> RemoveOffSickAsync(ApptRemoveOffSickRequest request)
        => ApptPostAsync<ApptOffSickDto>("api/appointment-centre/off-sick/remove", request, "The sick leave was not removed");

    /// <summary>
    /// Its failure text is the same as SetVisitOutcomeAsync's, so the text alone does not show
    /// which of the two calls failed.
    /// </summary>
    public Task<ApptWriteResultDto> SayShiftNotGoneAheadAsync(ApptNotGoneAheadRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/on-the-day/not-gone-ahead", request, "The shift was not changed");

    /// <summary>
    /// Posts corrected times to the on-the-day times route and returns the write result.
    /// </summary>
    public Task<ApptWriteResultDto> CorrectShiftTimesAsync(ApptCorrectTimesRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/on-the-day/times", request, "The times were not corrected");

    /// <summary>This staff member's open shifts.</summary>
    public Task<ApptMyCoverDto> GetMyOpenShiftsAsync()
        => ApptGetAsync<ApptMyCoverDto>("api/appointment-centre/cover/mine", "Available shifts did not load");

    /// <summary>Ask for one of those shifts.</summary>
    public Task<ApptMyCoverResultDto> AskForOpenShiftAsync(ApptMyCoverRequest request)
        => ApptPostAsync<ApptMyCoverResultDto>("api/appointment-centre/cover/mine/ask", request, "The ask was not sent");

    /// <summary>Take back an ask.</summary>
    public Task<ApptMyCoverResultDto> WithdrawOpenShiftAskAsync(ApptMyCoverRequest request)
        => ApptPostAsync<ApptMyCoverResultDto>("api/appointment-centre/cover/mine/withdraw", request, "The ask was not taken back");

    /// <summary>The carer's answer to a shift offered up for cover.</summary>
    public Task<ApptMyCoverResultDto> AnswerOpenShiftOfferAsync(ApptMyCoverAnswerRequest request)
        => ApptPostAsync<ApptMyCoverResultDto>("api/appointment-centre/cover/mine/answer", request, "The answer was not sent");

    /// <summary>Saying how a visit went after the fact.</summary>
    public Task<ApptWriteResultDto> SetVisitOutcomeAsync(ApptSetOutcomeRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/outcome", request, "The shift was not changed");

    /// <summary>What a visit outcome would do, without doing any of it.</summary>
    public Task<ApptOutcomePreviewDto> PreviewVisitOutcomeAsync(ApptSetOutcomeRequest request)
        => ApptPostAsync<ApptOutcomePreviewDto>("api/appointment-centre/outcome/preview", request, "What it would do did not load");

    /// <summary>Clears a visit outcome, restoring the shift.</summary>
    public Task<ApptWriteResultDto> ClearVisitOutcomeAsync(ApptClearOutcomeRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/outcome/clear", request, "The shift was not restored");

    /// <summary>Take a visit off the roster.</summary>
    public Task<ApptWriteResultDto> RemoveVisitAsync(ApptRemoveRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/remove", request, "The shift was not removed");

    /// <summary>Put a shift taken off the roster back.</summary>
    public Task<ApptWriteResultDto> RestoreVisitAsync(ApptRestoreRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/remove/restore", request, "The shift was not restored");

    /// <summary>Throw away a pending booking.</summary>
    public Task<ApptWriteResultDto> DeletePendingAsync(ApptPendingRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/pending/delete", request, "The booking was not deleted");

    /// <summary>Send a pending booking through now.</summary>
    public Task<ApptWriteResultDto> SendPendingNowAsync(ApptPendingRequest request)
        => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/pending/send", request, "The booking was not sent");

    /// <summary>Workers or clients matching the letters typed so far.</summary>
    public Task<List<ApptPersonDto>> FindApptPeopleAsync(string query, ApptPeopleKind kind = ApptPeopleKind.Workers)
        => ApptGetAsync<List<ApptPersonDto>>(
            $"api/appointment-centre/people?q={Uri.EscapeDataString(query ?? "")}&kind={(int)kind}",
            "The search did not load");

    /// <summary>One blocked-out time.</summary>
    public Task<ApptPlannedTimeDto> GetPlannedAsync(int id)
        => ApptGetAsync<ApptPlannedTimeDto>(
            $"api/appointment-centre/planned?id={id}",
            "That blocked-out time did not load");

    /// <summary>
    /// Saves through the bare planned route; removal posts to planned/remove. Both return
    /// ApptPlannedResultDto, so callers can handle the two results the same way.
    /// </summary>
    public Task<ApptPlannedResultDto> SavePlannedAsync(ApptPlannedSaveRequest request)
        => ApptPostAsync<ApptPlannedResultDto>("api/appointment-centre/planned", request, "The time was not blocked out");

    /// <summary>
    /// Same result type as SavePlannedAsync, but it takes its own ApptPlannedRemoveRequest.
    /// </summary>
    public Task<ApptPlannedResultDto> RemovePlannedAsync(ApptPlannedRemoveRequest request)
        => ApptPostAsync<ApptPlannedResultDto>("api/appointment-centre/planned/remove", request, "The blocked-out time was not removed");

    /// <summary>The names this staff member can record a planned time for.</summary>
    public Task<List<ApptPlannedNameDto>> GetPlannedNamesAsync()
        => ApptGetAsync<List<ApptPlannedNameDto>>("api/appointment-centre/planned/names", "Your names did not load");

    /// <summary>Take one of those names off the list.</summary>
    public Task DropPlannedNameAsync(ApptPlannedNameDropRequest request)
        => ApptPostAsync<bool>("api/appointment-centre/planned/names/drop", request, "The name was not taken off your list");

    /// <summary>
    /// Posts to planned/record and returns a record-specific result type rather than the
    /// ApptPlannedResultDto used by save and remove.
    /// </summary>
    public Task<ApptPlannedRecordResultDto> RecordPlannedAsync(ApptPlannedRecordRequest request)
        => ApptPostAsync<ApptPlannedRecordResultDto>("api/appointment-centre/planned/record", request, "The time was not recorded");

    /// <summary>The pool cars for a date range; <paramref name="days"/> of 1 is just the one day.</summary>
    public Task<ApptPoolCarsDto> GetApptPoolCarsAsync(DateTime date, int days = 1)
        => ApptGetAsync<ApptPoolCarsDto>(
            $"api/appointment-centre/pool-cars?date={date:yyyy-MM-dd}&days={days}",
            "The pool cars did not load");

    /// <summary>Who this worker is sharing their roster with.</summary>
    public Task<ApptRosterSharingDto> GetRosterSharingAsync()
        => ApptGetAsync<ApptRosterSharingDto>(
            "api/appointment-centre/roster-sharing",
            "Who you share your roster with did not load");

    /// <summary>
    /// Share and unshare take the same ApptRosterShareRequest and return the same result type. Only
    /// the final route segment differs, so one request object can be sent to either call.
    /// </summary>
    public Task<ApptRosterShareResultDto> ShareRosterAsync(ApptRosterShareRequest request)
        => ApptPostAsync<ApptRosterShareResultDto>("api/appointment-centre/roster-sharing/share", request, "Your roster was not shared");

    /// <summary>
    /// Posts the same request type as ShareRosterAsync to the unshare route. Its failure text says
    /// the roster is still shared.
    /// </summary>
    public Task<ApptRosterShareResultDto> UnshareRosterAsync(ApptRosterShareRequest request)
        => ApptPostAsync<ApptRosterShareResultDto>("api/appointment-centre/roster-sharing/unshare", request, "Your roster is still shared");

    /// <summary>A client's routine calls.</summary>
    public Task<ApptRoutinesDto> GetApptRoutinesAsync(int clientId, DateTime date)
        => ApptGetAsync<ApptRoutinesDto>(
            $"api/appointment-centre/routines?clientId={clientId}&date={date:yyyy-MM-dd}",
            "The routines did not load");

    /// <summary>What happened over <paramref name="weeks"/> on the client's routine calls.</summary>
    public Task<ApptRoutineOutcomesDto> GetApptRoutineOutcomesAsync(int clientId, int weeks) => ApptGetAsync<ApptRoutineOutcomesDto>(
        $"api/appointment-centre/routines/outcomes?clientId={clientId}&weeks={weeks}",
        "The routine outcomes did not load");

    /// <summary>Who is on the client's routine calls across the next <paramref name="days"/> days.</summary>
    public Task<ApptRoutineRosterDto> GetApptRoutineRosterAsync(int clientId, int days) => ApptGetAsync<ApptRoutineRosterDto>(
        $"api/appointment-centre/routines/roster?clientId={clientId}&days={days}",
        "The roster for the routines did not load");

    /// <summary>One worker's missed routines over a date range.</summary>
    public Task<List<ApptRoutineMissDto>> GetStaffRoutineMissesAsync(int staffId, DateTime from, DateTime to)
        => ApptGetAsync<List<ApptRoutineMissDto>>(
            $"api/appointment-centre/routines/misses/staff/{staffId}?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}",
            "The missed routines did not load");

    /// <summary>
    /// The helper is called with bool as its result type, but the method's signature is a plain
    /// Task. Callers can therefore only await completion and cannot see the returned value.
    /// </summary>
    public Task FollowUpUrgentAsync(ApptFollowUpRequest request)
        => ApptPostAsync<bool>("api/appointment-centre/to-do-list/followup", request, "The follow-up was not saved");

    /// <summary>The free time between shifts over a date range.</summary>
    public Task<List<ApptSpareDto>> GetApptSpareAsync(IReadOnlyCollection<int> workerIds, DateTime from, DateTime to)
        => ApptGetAsync<List<ApptSpareDto>>(
            $"api/appointment-centre/spare?people={string.Join(",", workerIds.Select(i => i.ToString(System.Globalization.CultureInfo.InvariantCulture)))}"
            + $"&from={from.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}"
            + $"&to={to.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}",
            "The spare time did not load");

    /// <summary>Writes, changes or clears what a gap between two shifts was spent on.</summary>
    public Task<ApptTravelGapReasonResultDto> SetTravelGapReasonAsync(ApptTravelGapReasonRequest request)
        => ApptPostAsync<ApptTravelGapReasonResultDto>("api/appointment-centre/spare/reason", request, "The reason was not saved");

    /// <summary>
    /// Passes key through Uri.EscapeDataString, which throws ArgumentNullException for null; unlike
    /// the people search, there is no ?? "" default here. The staff value is added only when it is
    /// above zero. For example, staff 12 appends &amp;staff=12, while 0 or a negative number leaves
    /// the parameter out.
    /// </summary>
    public Task<ApptSupervisionAnswerDto> GetSupervisionAsync(string key, int staff = 0)
        => ApptGetAsync<ApptSupervisionAnswerDto>(
            "api/appointment-centre/supervision?key=" + Uri.EscapeDataString(key)
            + (staff > 0 ? $"&staff={staff}" : ""),
            "The supervision did not load");

    /// <summary>A person's supervision records.</summary>
    public Task<ApptSupervisionRecordsDto> GetSupervisionRecordsAsync(string key, int person, string kind, int staff = 0)
        => ApptGetAsync<ApptSupervisionRecordsDto>(
            $"api/appointment-centre/supervision/records?key={Uri.EscapeDataString(key)}&person={person}&kind={Uri.EscapeDataString(kind)}"
            + (staff > 0 ? $"&staff={staff}" : ""),
            "The records did not load");

    /// <summary>A person's own supervisions.</summary>
    public Task<ApptPersonSupervisionsDto> GetPersonSupervisionsAsync(int personId)
        => ApptGetAsync<ApptPersonSupervisionsDto>(
            $"api/appointment-centre/supervision/person/{personId}",
            "The supervisions did not load");

    /// <summary>
    /// The supervision actions from here down all return ApptSupervisionResultDto, so a screen can
    /// refresh from any of them the same way. This one posts to the here route.
    /// </summary>
    public Task<ApptSupervisionResultDto> TapSupervisionAsync(ApptSupervisionTapRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>("api/appointment-centre/supervision/here", request, "I'm here was not sent");

    /// <summary>
    /// Start and FinishSupervisionAsync share ApptSupervisionActRequest and differ only in route,
    /// start versus finish.
    /// </summary>
    public Task<ApptSupervisionResultDto> StartSupervisionAsync(ApptSupervisionActRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>("api/appointment-centre/supervision/start", request, "The supervision was not started");

    /// <summary>
    /// Posts the keep-going request and returns the updated supervision result.
    /// </summary>
    public Task<ApptSupervisionResultDto> KeepGoingSupervisionAsync(ApptSupervisionKeepGoingRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>("api/appointment-centre/supervision/keep-going", request, "Keep going was not saved");

    /// <summary>
    /// Adding a note is a POST to the notes collection. Updating uses PUT and deleting uses DELETE
    /// against notes/{noteId}.
    /// </summary>
    public Task<ApptSupervisionResultDto> AddSupervisionNoteAsync(ApptSupervisionNoteRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>("api/appointment-centre/supervision/notes", request, "The note was not saved");

    /// <summary>
    /// Sends the same request type as AddSupervisionNoteAsync. Here the note id goes in the path
    /// and the verb is PUT through SendJsonAsync rather than POST.
    /// </summary>
    public Task<ApptSupervisionResultDto> UpdateSupervisionNoteAsync(int noteId, ApptSupervisionNoteRequest request)
        => SendJsonAsync<ApptSupervisionResultDto>(HttpMethod.Put,
            $"api/appointment-centre/supervision/notes/{noteId}", request, "The note was not saved");

    /// <summary>
    /// A DELETE sends no body, so null goes in as the content. The key therefore travels in the
    /// query string after escaping, and a null key throws before any request is made.
    /// </summary>
    public Task<ApptSupervisionResultDto> DeleteSupervisionNoteAsync(int noteId, string key)
        => SendJsonAsync<ApptSupervisionResultDto>(HttpMethod.Delete,
            $"api/appointment-centre/supervision/notes/{noteId}?key={Uri.EscapeDataString(key)}", null, "The note was not deleted");

    /// <summary>
    /// Claiming is a PUT through SendJsonAsync to a fixed route. Whatever is being claimed must be
    /// named inside the request object.
    /// </summary>
    public Task<ApptSupervisionResultDto> ClaimSupervisionAsync(ApptSupervisionClaimRequest request)
        => SendJsonAsync<ApptSupervisionResultDto>(HttpMethod.Put,
            "api/appointment-centre/supervision/claim", request, "The claim was not saved");

    /// <summary>
    /// Uses the same request type as StartSupervisionAsync and returns the supervision result after
    /// finishing.
    /// </summary>
    public Task<ApptSupervisionResultDto> FinishSupervisionAsync(ApptSupervisionActRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>("api/appointment-centre/supervision/finish", request, "The supervision was not finished");

    /// <summary>
    /// Posts to the happened route with its own request type.
    /// </summary>
    public Task<ApptSupervisionResultDto> SaySupervisionHappenedAsync(ApptSupervisionHappenedRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>("api/appointment-centre/supervision/happened", request, "That was not saved");

    /// <summary>
    /// A PUT through SendJsonAsync, like the lead change below. Both replace one setting of a
    /// supervision.
    /// </summary>
    public Task<ApptSupervisionResultDto> SetSupervisionHowAsync(ApptSupervisionHowRequest request)
        => SendJsonAsync<ApptSupervisionResultDto>(HttpMethod.Put,
            "api/appointment-centre/supervision/how", request, "How it is held was not changed");

    /// <summary>
    /// Same PUT pattern as the how change, sent to the lead route.
    /// </summary>
    public Task<ApptSupervisionResultDto> SetSupervisionLeadAsync(ApptSupervisionLeadRequest request)
        => SendJsonAsync<ApptSupervisionResultDto>(HttpMethod.Put,
            "api/appointment-centre/supervision/lead", request, "Who leads it was not changed");

    /// <summary>
    /// The note id sits in the path under actions, so an answer is tied to one note. The body
    /// carries the answer itself.
    /// </summary>
    public Task<ApptSupervisionResultDto> AnswerSupervisionActionAsync(int noteId, ApptSupervisionAnswerRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>($"api/appointment-centre/supervision/actions/{noteId}",
            request, "The answer was not saved");

    /// <summary>
    /// Unlike the methods above, this sends its PUT directly and does not use a helper. It returns
    /// no value and throws only when the status code is not a success.
    /// </summary>
    public async Task SetSupervisionPrefsAsync(ApptSupervisionPrefsRequest request)
    {
        // CreateAuthenticatedRequest builds the message for this verb and route. The body is
        // attached on the next line.
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/appointment-centre/supervision/prefs");
        // JsonContent.Create serialises the request into a JSON body for the PUT.
        message.Content = JsonContent.Create(request);
        // Only IsSuccessStatusCode is checked and the response body is never read. Any exception
        // thrown by SendAsync itself reaches the caller unchanged, because nothing here catches
        // it.
        if (!(await _httpClient.SendAsync(message)).IsSuccessStatusCode)
        {
            // The thrown message is fixed and carries neither the status code nor the server's
            // reply.
            throw new HttpRequestException("Your choice was not saved.");
        }
    }

    /// <summary>
    /// Follows the same direct-PUT steps as SetSupervisionPrefsAsync, sent to the focus route
    /// instead.
    /// </summary>
    public async Task SetSupervisionFocusAsync(ApptSupervisionFocusRequest request)
    {
        // Builds the message for the focus route in the same way as the prefs setter.
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/appointment-centre/supervision/focus");
        // Serialises the focus request as the JSON body.
        message.Content = JsonContent.Create(request);
        // As with the prefs setter, any non-success status is the only failure checked here.
        if (!(await _httpClient.SendAsync(message)).IsSuccessStatusCode)
        {
            // A fixed message, with no status or body detail included.
            throw new HttpRequestException("Who is being talked about was not shared.");
        }
    }

    /// <summary>Approve a journal from a supervision.</summary>
    public Task<ApptSupervisionResultDto> ApproveSupervisionJournalAsync(int journalId, ApptSupervisionJournalRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>($"api/appointment-centre/supervision/journals/{journalId}/approve",
            request, "The journal was not approved");

    /// <summary>
    /// Approve, return and edit all post the same ApptSupervisionJournalRequest to
    /// journals/{journalId}/…. Only the last path segment, approve, return or edit, picks the
    /// action.
    /// </summary>
    public Task<ApptSupervisionResultDto> ReturnSupervisionJournalAsync(int journalId, ApptSupervisionJournalRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>($"api/appointment-centre/supervision/journals/{journalId}/return",
            request, "The journal was not returned");

    /// <summary>
    /// Same route shape and request type as approve and return, with edit as the final segment.
    /// </summary>
    public Task<ApptSupervisionResultDto> EditSupervisionJournalAsync(int journalId, ApptSupervisionJournalRequest request)
        => ApptPostAsync<ApptSupervisionResultDto>($"api/appointment-centre/supervision/journals/{journalId}/edit",
            request, "The journal was not saved");

    /// <summary>The supervision settings -- optionally as they were on a given date.</summary>
    public Task<ApptSupervisionSettingsDto> GetSupervisionSettingsAsync(DateTime? on = null)
        => ApptGetAsync<ApptSupervisionSettingsDto>(
            $"api/appointment-centre/settings/supervision{(on.HasValue ? $"?on={on:yyyy-MM-dd}" : "")}",
            "The supervision settings did not load");

    /// <summary>Save the supervision settings.</summary>
    public Task<ApptSupervisionSettingsResultDto> UpdateSupervisionSettingsAsync(ApptSupervisionSettingsRequest request)
        => SendJsonAsync<ApptSupervisionSettingsResultDto>(HttpMethod.Put,
            "api/appointment-centre/settings/supervision", request, "The supervision settings were not saved");

    /// <summary>The teams and the people in them.</summary>
    public Task<ApptTeamPeopleDto> GetApptTeamPeopleAsync()
        => ApptGetAsync<ApptTeamPeopleDto>("api/appointment-centre/team-people", "The teams did not load");

    /// <summary>One worker's shifts across a date range.</summary>
    public Task<ApptTimelineDto> GetApptTimelineAsync(int workerId, DateTime from, DateTime to)
        => ApptGetAsync<ApptTimelineDto>(
            $"api/appointment-centre/timeline?workerId={workerId}&from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}",
            "The timeline did not load");

    /// <summary>One client's shifts across a date range.</summary>
    public Task<ApptReviewListDto> GetApptClientListAsync(int clientId, DateTime from, DateTime to)
        => ApptGetAsync<ApptReviewListDto>(
            $"api/appointment-centre/review/list?clientId={clientId}&from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}",
            "The shifts did not load");

    /// <summary>
    /// Takes the date first and the client id second, the reverse of GetApptClientListAsync. The
    /// query string keeps that date-then-clientId order too.
    /// </summary>
    public Task<ApptPersonSummaryDto> GetApptClientPayRunAsync(DateTime date, int clientId)
        => ApptGetAsync<ApptPersonSummaryDto>(
            $"api/appointment-centre/pay-run?date={date:yyyy-MM-dd}&clientId={clientId}",
            "The pay run did not load");

    /// <summary>my own drives across a date range.</summary>
    public Task<ApptMyRouteDto> GetMyRouteAsync(DateTime from, DateTime to)
        => ApptGetAsync<ApptMyRouteDto>(
            $"api/appointment-centre/route?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}",
            "The drives did not load");

    /// <summary>Timesheets for a pay period; <paramref name="teamId"/> narrows it to one team, null is everyone.</summary>
    public Task<ApptTimesheetsDto> GetApptTimesheetsAsync(DateTime from, DateTime to, int? teamId = null)
        => ApptGetAsync<ApptTimesheetsDto>(
            $"api/appointment-centre/timesheets?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}{(teamId.HasValue ? $"&teamId={teamId}" : "")}",
            "The timesheets did not load");

    /// <summary>
    /// The paged overload adds skip and take, formatted with the invariant culture, after the
    /// optional teamId. For example, teamId 7, skip 50 and take 25 add
    /// &amp;teamId=7&amp;skip=50&amp;take=25, while a null teamId drops only that part. Neither
    /// skip nor take is checked here, so any value, negative ones included, is sent as it is.
    /// </summary>
    public Task<ApptTimesheetsDto> GetApptTimesheetsAsync(DateTime from, DateTime to, int? teamId, int skip, int take)
        => ApptGetAsync<ApptTimesheetsDto>(
            $"api/appointment-centre/timesheets?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}"
            + (teamId.HasValue ? $"&teamId={teamId}" : "")
            + $"&skip={skip.ToString(CultureInfo.InvariantCulture)}"
            + $"&take={take.ToString(CultureInfo.InvariantCulture)}",
            "The timesheets did not load");
}
