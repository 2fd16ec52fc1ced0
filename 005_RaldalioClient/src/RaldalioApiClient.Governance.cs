using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.PublicHolidays;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Governance;

namespace Raldalio.Client
{
    /// <summary>
    /// The payroll forms' sending addresses.
    /// </summary>
    public partial class RaldalioApiClient
    {
        /// <summary>
        /// Links a form already sent to the staff member the invitation produced.
        /// </summary>
        public Task<InviteResultDto> LinkNewStaffAsync(int invitationId, int personId)
            => SendJsonAsync<InviteResultDto>(HttpMethod.Post,
                Id("api/forms/sending/{0}/link", invitationId),
                new LinkNewStaffRequest(personId),
                "The payroll form was not linked");

        /// <summary>
        /// The setup of the job offer and agreement.
        /// </summary>
        public Task<EmploymentSetupDto> GetEmploymentSetupAsync()
            => SendJsonAsync<EmploymentSetupDto>(
                HttpMethod.Get, "api/forms/sending/employment", null,
                "Failed to read the job offer and agreement");

        /// <summary>
        /// The job offer and agreement that was sent with an invitation.
        /// </summary>
        public Task<EmploymentRecordDto> GetEmploymentRecordAsync(int invitationId)
            => SendJsonAsync<EmploymentRecordDto>(
                HttpMethod.Get, Id("api/forms/sending/{0}/employment", invitationId), null,
                "Failed to read the job offer and agreement sent");

        /// <summary>
        /// The offices a new staff member can be inducted at.
        /// </summary>
        public Task<List<InductionPlaceDto>> GetInductionPlacesAsync()
            => SendJsonAsync<List<InductionPlaceDto>>(
                HttpMethod.Get, "api/forms/sending/induction-places", null,
                "Failed to read the offices");
    }

    /// <summary>
    /// Funding and rates.
    /// </summary>
    public partial class RaldalioApiClient
    {
        /// <summary>The funders' rates, versions, regions and places.</summary>
        public async Task<FunderRatesDto> GetFunderRatesAsync()
        {
            // The await adds nothing beyond SendJsonAsync's own result, and failures surface with
            // the "Failed to read the rates" text.
            return await SendJsonAsync<FunderRatesDto>(HttpMethod.Get,
                "api/payments/rates", null,
                "Failed to read the rates");
        }

        /// <summary>Adds a new rate version.</summary>
        public Task<RateWriteResultDto> AddRateVersionAsync(AddRateVersionRequest request)
            => SendJsonAsync<RateWriteResultDto>(HttpMethod.Post,
                "api/payments/rates/versions", request,
                "The version was not added");

        /// <summary>Withdraws a rate version.</summary>
        public Task<RateWriteResultDto> WithdrawRateVersionAsync(WithdrawRateVersionRequest request)
            => SendJsonAsync<RateWriteResultDto>(HttpMethod.Post,
                "api/payments/rates/versions/withdraw", request,
                "The version was not withdrawn");

        /// <summary>Saves a place's funding.</summary>
        public Task<RateWriteResultDto> SavePlaceFundingAsync(int placeId, SavePlaceFundingRequest request)
            => SendJsonAsync<RateWriteResultDto>(HttpMethod.Put,
                string.Format(CultureInfo.InvariantCulture, "api/payments/rates/places/{0}", placeId),
                request, "The place was not saved");

        /// <summary>Saves a region, or adds one when no id is given.</summary>
        public Task<RateWriteResultDto> SaveFunderRegionAsync(int? regionId, SaveFunderRegionRequest request)
        {
            // A region id means an edit, sent as a PUT to that region. With no id, the region is
            // added by a POST to the collection.
            if (regionId is int id)
            {
                // The id is formatted with the invariant culture, so region 7 always gives
                // api/payments/rates/regions/7.
                return SendJsonAsync<RateWriteResultDto>(HttpMethod.Put,
                    string.Format(CultureInfo.InvariantCulture, "api/payments/rates/regions/{0}", id),
                    request, "The region was not saved");
            }

            // This add path has a different failure text from the edit path, so the message shows
            // which of the two was attempted.
            return SendJsonAsync<RateWriteResultDto>(HttpMethod.Post,
                "api/payments/rates/regions", request,
                "The region was not added");
        }
    }

    /// <summary>
    /// Governance — the plan, the risk register, the compliance register,
    /// meetings and the policies.
    /// </summary>
    public partial class RaldalioApiClient
    {
        /// <summary>
        /// Every governance write goes through here as a POST, including edits and deletes, and
        /// each is read back as a GovWriteResultDto.
        /// </summary>
        private Task<GovWriteResultDto> GovWriteAsync(string url, object body, string failure)
            => SendJsonAsync<GovWriteResultDto>(HttpMethod.Post, url, body, failure);

        /// <summary>The whole of the governance centre.</summary>
        public Task<GovCentreDto> GetGovernanceAsync()
            => SendJsonAsync<GovCentreDto>(HttpMethod.Get,
                "api/governance", null, "Failed to read Governance");

        /// <summary>Uploads a governance file, optionally for the board only.</summary>
        public async Task<GovFileUploadResultDto> UploadGovernanceFileAsync(
            bool boardOnly, string fileName, string? contentType, byte[] content)
        {
            // The flag goes as a literal lowercase "true" or "false". Formatting the bool directly
            // would give "True" or "False".
            string url = "api/governance/files?board=" + (boardOnly ? "true" : "false");
            // The upload is built by hand because the body is multipart, not JSON. This request is
            // still made through CreateAuthenticatedRequest so it carries the same authentication
            // as the JSON calls.
            HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Post, url);
            MultipartFormDataContent form = new MultipartFormDataContent();
            ByteArrayContent file = new ByteArrayContent(content);
            // A missing or blank content type falls back to application/octet-stream. An empty
            // string would not parse as a media type.
            file.Headers.ContentType = new MediaTypeHeaderValue(
                string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType!);
            // The file goes under the field name in MailFileField, with fileName as its file name.
            // The bytes are sent as given, and an empty array sends an empty part.
            form.Add(file, MailFileField, fileName);
            request.Content = form;

            // This goes straight to the HttpClient, not through SendJsonAsync. Any handling that
            // SendJsonAsync adds does not apply here, apart from the unwrap on the next line.
            HttpResponseMessage response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<GovFileUploadResultDto>(response, "The file was not added");
        }

        /// <summary>One of its files, brought back out.</summary>
        public Task<GovFileContentDto> GetGovernanceFileAsync(int id)
            => SendJsonAsync<GovFileContentDto>(
                HttpMethod.Get, string.Format(CultureInfo.InvariantCulture,
                "api/governance/files/{0}", id), null, "Failed to read the file");

        /// <summary>Adds an action under the plan.</summary>
        public Task<GovWriteResultDto> SaveGovPlanActionAsync(SaveGovPlanActionRequest request)
            => GovWriteAsync("api/governance/plan/actions", request, "The action was not saved");

        /// <summary>Puts a note against the plan.</summary>
        public Task<GovWriteResultDto> AddGovPlanUpdateAsync(GovUpdateRequest request)
            => GovWriteAsync("api/governance/plan/updates", request, "The update was not saved");

        /// <summary>Records the plan's approval.</summary>
        public Task<GovWriteResultDto> ApproveGovPlanAsync(GovPlanApprovalRequest request)
            => GovWriteAsync("api/governance/plan/approval", request, "The plan's approval was not saved");

        /// <summary>Adds or edits a risk.</summary>
        public Task<GovWriteResultDto> SaveGovRiskAsync(SaveGovRiskRequest request)
            => GovWriteAsync("api/governance/risks", request, "The risk was not saved");

        /// <summary>Reviews a risk.</summary>
        public Task<GovWriteResultDto> ReviewGovRiskAsync(GovRiskReviewRequest request)
            => GovWriteAsync("api/governance/risks/reviews", request, "The review was not saved");

        /// <summary>Adds or edits a requirement on the register.</summary>
        public Task<GovWriteResultDto> SaveGovComplianceAsync(SaveGovComplianceRequest request)
            => GovWriteAsync("api/governance/compliance", request, "The requirement was not saved");

        /// <summary>Records a requirement as done.</summary>
        public Task<GovWriteResultDto> GovComplianceDoneAsync(GovComplianceDoneRequest request)
            => GovWriteAsync("api/governance/compliance/done", request, "It was not recorded as done");

        /// <summary>Adds or edits a governing document.</summary>
        public Task<GovWriteResultDto> SaveGovDocumentAsync(SaveGovDocumentRequest request)
            => GovWriteAsync("api/governance/documents", request, "The document was not saved");

        /// <summary>Adds a new version of a document.</summary>
        public Task<GovWriteResultDto> AddGovDocumentVersionAsync(GovDocumentVersionRequest request)
            => GovWriteAsync("api/governance/documents/versions", request, "The version was not saved");

        /// <summary>Adds or edits a meeting.</summary>
        public Task<GovWriteResultDto> SaveGovMeetingAsync(SaveGovMeetingRequest request)
            => GovWriteAsync("api/governance/meetings", request, "The draft was not saved");

        /// <summary>The actions open across the organisation.</summary>
        public Task<List<OrgActionDto>> GetOrgActionsAsync()
            => SendJsonAsync<List<OrgActionDto>>(HttpMethod.Get,
                "api/governance/org-actions", null, "Failed to read the actions");

        /// <summary>Adds or edits one of the meeting's actions.</summary>
        public Task<GovWriteResultDto> SaveGovActionAsync(SaveGovActionRequest request)
            => GovWriteAsync("api/governance/actions", request, "The action was not saved");

        /// <summary>Puts a note against an action.</summary>
        public Task<GovWriteResultDto> AddGovActionUpdateAsync(GovUpdateRequest request)
            => GovWriteAsync("api/governance/actions/updates", request, "The update was not saved");

        /// <summary>Sets the day an update is taken as having been made.</summary>
        public Task<GovWriteResultDto> SetGovUpdateDateAsync(GovEntryDateRequest request)
            => GovWriteAsync("api/governance/updates/date", request, "The update's date was not changed");

        /// <summary>Confirms a meeting's minutes.</summary>
        public Task<GovWriteResultDto> ConfirmGovMinutesAsync(GovConfirmMinutesRequest request)
            => GovWriteAsync("api/governance/meetings/confirm", request, "The minutes were not confirmed");

        /// <summary>Adds or edits an interest on the register.</summary>
        public Task<GovWriteResultDto> SaveGovInterestAsync(SaveGovInterestRequest request)
            => GovWriteAsync("api/governance/interests", request, "The interest was not saved");

        /// <summary>Marks an interest as ceased.</summary>
        public Task<GovWriteResultDto> CeaseGovInterestAsync(GovCeaseRequest request)
            => GovWriteAsync("api/governance/interests/cease", request, "The interest was not marked ceased");

        /// <summary>Adds or edits one of the meeting's formal resolutions.</summary>
        public Task<GovWriteResultDto> SaveGovResolutionAsync(SaveGovResolutionRequest request)
            => GovWriteAsync("api/governance/resolutions", request, "The resolution was not saved");

        /// <summary>Saves a governance finance setting.</summary>
        public Task<GovWriteResultDto> SaveGovFinanceAsync(SaveGovFinanceRequest request)
            => GovWriteAsync("api/governance/finance", request, "The setting was not saved");

        /// <summary>
        /// One policy's text, or that of a given version; null when there is none.
        /// </summary>
        public async Task<GovPolicyTextDto?> GetGovPolicyTextAsync(int documentId, int? versionId = null)
        {
            // The version query is only added when a version id is given. Both numbers are
            // formatted with the invariant culture, so the path does not change with the machine's
            // locale. For example, document 12 and version 3 give
            // api/governance/documents/12/text?version=3.
            string url = string.Format(CultureInfo.InvariantCulture,
                "api/governance/documents/{0}/text", documentId)
                + (versionId is int version ? "?version=" + version.ToString(CultureInfo.InvariantCulture) : "");
            // The request is sent directly so the status code can be inspected before unwrapping.
            HttpResponseMessage response = await _httpClient.SendAsync(
                CreateAuthenticatedRequest(HttpMethod.Get, url));
            // A missing policy or version is an expected answer here, so a 404 comes back as null
            // instead of going through the unwrap step. Any other status, including other
            // failures, still goes on to the unwrap, and this check must stay ahead of it.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            return await UnwrapApiResponseAsync<GovPolicyTextDto>(response, "Failed to read the policy");
        }

        /// <summary>
        /// The working copy of a policy, or none when there is not one.
        /// </summary>
        public async Task<GovPolicyDraftDto?> GetGovPolicyDraftAsync(int documentId)
        {
            string url = string.Format(CultureInfo.InvariantCulture,
                "api/governance/documents/{0}/draft", documentId);
            HttpResponseMessage response = await _httpClient.SendAsync(
                CreateAuthenticatedRequest(HttpMethod.Get, url));
            // A 404 means the policy has no working copy yet, and the caller gets null for it.
            // This is checked before unwrapping, so a missing draft is not reported as a read
            // failure.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            return await UnwrapApiResponseAsync<GovPolicyDraftDto>(response, "Failed to read the draft");
        }

        /// <summary>Imports the organisation's own policy.</summary>
        public Task<GovWriteResultDto> ImportGovPolicyAsync(GovPolicyImportRequest request)
            => GovWriteAsync("api/governance/documents/import", request, "The policy was not imported");

        /// <summary>Starts work on the next version.</summary>
        public Task<GovWriteResultDto> StartGovPolicyDraftAsync(GovPolicyDocumentRequest request)
            => GovWriteAsync("api/governance/documents/draft/start", request, "The draft was not started");

        /// <summary>Saves the draft.</summary>
        public Task<GovPolicyDraftSavedDto> SaveGovPolicyDraftAsync(SaveGovPolicyDraftRequest request)
            => SendJsonAsync<GovPolicyDraftSavedDto>(HttpMethod.Post,
                "api/governance/documents/draft", request, "The draft was not saved");

        /// <summary>Discards the draft.</summary>
        public Task<GovWriteResultDto> DiscardGovPolicyDraftAsync(GovPolicyDocumentRequest request)
            => GovWriteAsync("api/governance/documents/draft/discard", request, "The draft was not discarded");

        /// <summary>Sends the draft to a meeting.</summary>
        public Task<GovWriteResultDto> SendGovPolicyDraftAsync(GovPolicySendRequest request)
            => GovWriteAsync("api/governance/documents/draft/meeting", request, "The draft was not sent to the meeting");

        /// <summary>Records the meeting's approval of the draft.</summary>
        public Task<GovWriteResultDto> ApproveGovPolicyDraftAsync(GovPolicyApproveRequest request)
            => GovWriteAsync("api/governance/documents/draft/approve", request, "The version was not saved");

        /// <summary>Not approved — the import is kept as a draft.</summary>
        public Task<GovWriteResultDto> KeepGovImportAsDraftAsync(GovPolicyNotApprovedRequest request)
            => GovWriteAsync("api/governance/documents/draft/not-approved", request, "The draft was not saved");

        /// <summary>Takes a version back.</summary>
        public Task<GovWriteResultDto> TakeBackGovPolicyVersionAsync(GovPolicyTakeBackRequest request)
            => GovWriteAsync("api/governance/documents/versions/take-back", request, "The version was not taken back");

        /// <summary>
        /// Lays out a policy's file; the job is started and then polled until done.
        /// </summary>
        public async Task<GovPolicyLayoutDto> LayOutGovPolicyAsync(GovPolicyLayoutRequest request)
        {
            // The layout job id is escaped before it goes into the path, so an id holding a slash
            // or query character stays one path segment. Unlike the other assist jobs, this path
            // has no document id.
            GovPolicyLayoutPoll poll = await PolicyAssistAsync<GovPolicyLayoutPoll>(
                "api/governance/policies/layout/start", request,
                id => string.Format(CultureInfo.InvariantCulture,
                    "api/governance/policies/layout/{0}", Uri.EscapeDataString(id)),
                p => p.Done, "The file was not laid out");
            // A finished poll can still carry no layout. That case is raised as a failure with the
            // same text, so callers never receive null.
            return poll.Layout ?? throw new ApiException("The file was not laid out");
        }

        /// <summary>
        /// Asks for suggested changes to a policy.
        /// </summary>
        public async Task<GovPolicySuggestionsDto> SuggestGovPolicyChangesAsync(GovPolicySuggestRequest request)
        {
            // The poll path carries both the document id from the request and the escaped job id.
            // The document id is invariant-formatted as part of the format call.
            GovPolicySuggestPoll poll = await PolicyAssistAsync<GovPolicySuggestPoll>(
                "api/governance/policies/suggest/start", request,
                id => string.Format(CultureInfo.InvariantCulture,
                    "api/governance/policies/suggest/{0}/{1}", request.DocumentId, Uri.EscapeDataString(id)),
                p => p.Done, "Claude could not suggest changes");
            // Done with no suggestions is treated as a failure, so a non-null result is returned
            // whenever this method completes.
            return poll.Suggestions ?? throw new ApiException("Claude could not suggest changes");
        }

        /// <summary>Tidies a policy's layout.</summary>
        public async Task<GovPolicyTidyDto> TidyGovPolicyLayoutAsync(GovPolicyDocumentRequest request)
        {
            GovPolicyTidyPoll poll = await PolicyAssistAsync<GovPolicyTidyPoll>(
                "api/governance/policies/tidy/start", request,
                id => string.Format(CultureInfo.InvariantCulture,
                    "api/governance/policies/tidy/{0}/{1}", request.DocumentId, Uri.EscapeDataString(id)),
                p => p.Done, "Claude could not tidy the layout");
            // Done with no tidy result is treated as a failure rather than handed back as null.
            return poll.Tidy ?? throw new ApiException("Claude could not tidy the layout");
        }

        /// <summary>Writes lines of a policy.</summary>
        public async Task<GovPolicyWrittenDto> WriteGovPolicyLinesAsync(GovPolicyWriteRequest request)
        {
            GovPolicyWritePoll poll = await PolicyAssistAsync<GovPolicyWritePoll>(
                "api/governance/policies/write/start", request,
                id => string.Format(CultureInfo.InvariantCulture,
                    "api/governance/policies/write/{0}/{1}", request.DocumentId, Uri.EscapeDataString(id)),
                p => p.Done, "Claude could not write it");
            // Done with nothing written is treated as a failure rather than handed back as null.
            return poll.Written ?? throw new ApiException("Claude could not write it");
        }

        /// <summary>Archives a policy.</summary>
        public Task<GovWriteResultDto> ArchiveGovPolicyAsync(GovPolicyArchiveRequest request)
            => GovWriteAsync("api/governance/policies/archive", request, "The policy was not archived");

        /// <summary>Brings an archived policy back out.</summary>
        public Task<GovWriteResultDto> RestoreGovPolicyAsync(GovPolicyDocumentRequest request)
            => GovWriteAsync("api/governance/policies/restore", request, "The policy was not restored");

        /// <summary>Deletes a policy.</summary>
        public Task<GovWriteResultDto> DeleteGovPolicyAsync(GovPolicyDocumentRequest request)
            => GovWriteAsync("api/governance/policies/delete", request, "The policy was not deleted");

        /// <summary>Keeps Claude's whole-of-the-policy draft.</summary>
        public Task<GovWriteResultDto> SaveGovPolicyProposalAsync(GovPolicyProposalRequest request)
            => GovWriteAsync("api/governance/policies/proposal", request, "Claude's draft was not kept");

        /// <summary>Uses what was kept as the policy's own wording.</summary>
        public Task<GovWriteResultDto> UseGovPolicyProposalAsync(GovPolicyDocumentRequest request)
            => GovWriteAsync("api/governance/policies/proposal/use", request, "Claude's draft was not used");

        /// <summary>Asks Claude to draft the whole policy.</summary>
        public async Task<PolicyProposal> DraftWholeGovPolicyAsync(GovPolicyWholeRequest request)
        {
            GovPolicyWholePoll poll = await PolicyAssistAsync<GovPolicyWholePoll>(
                "api/governance/policies/whole/start", request,
                id => string.Format(CultureInfo.InvariantCulture,
                    "api/governance/policies/whole/{0}/{1}", request.DocumentId, Uri.EscapeDataString(id)),
                p => p.Done, "Claude could not draft it");
            // Done with no proposal is treated as a failure rather than handed back as null.
            return poll.Proposal ?? throw new ApiException("Claude could not draft it");
        }

        /// <summary>
        /// Starts a long policy job and polls it until it is done.
        /// </summary>
        private async Task<TPoll> PolicyAssistAsync<TPoll>(
            string startPath, object? body, Func<string, string> jobPath,
            Func<TPoll, bool> done, string failure)
        {
            // The start call returns a job id rather than the result. That id is handed to jobPath
            // to build the address that is polled, so every jobPath must put the id into its path.
            ApiClientBase.PollableAssistStart started = await SendAssistAsync<ApiClientBase.PollableAssistStart>(
                StartAssist(HttpMethod.Post, startPath, body), failure);
            // Polling goes on until the done predicate holds for a returned poll object. The same
            // failure text is used for the start call and for the polling, so the caller sees one
            // message whichever stage failed.
            return await PollStartedAssistAsync(
                jobPath(started.Id), StopWatching(done), failure);
        }

        /// <summary>
        /// One of the form's own inline policies, whatever kind of document
        /// stands behind it.
        /// </summary>
        public Task<GovPolicyTextDto?> GetFormPolicyTextAsync(int recordId, string fieldKey)
            => PolicyCallAsync<GovPolicyTextDto>("api/forms/{0}/policies/{1}/text", recordId, fieldKey,
                "The policy's text did not open");

        /// <summary>The logo a policy starts with.</summary>
        public Task<GovPolicyLogoDto> GetGovPolicyLogoAsync()
            => SendJsonAsync<GovPolicyLogoDto>(HttpMethod.Get,
                "api/governance/policies/logo", null, "The logo was not read");

        /// <summary>Saves the logo a policy starts with.</summary>
        public Task<GovWriteResultDto> SaveGovPolicyLogoAsync(SaveGovPolicyLogoRequest request)
            => GovWriteAsync("api/governance/policies/logo", request, "The setting was not saved");
    }

    /// <summary>
    /// Appointment Centre — public holiday rostering.
    /// </summary>
    public partial class RaldalioApiClient
    {
        /// <summary>Reads the public holiday calendar.</summary>
        public async Task<HolidayCalendarDto> GetHolidayCalendarAsync()
        {
            // The calendar read builds and sends its request directly, then unwraps it with its
            // own failure text.
            HttpRequestMessage request = CreateAuthenticatedRequest(
                HttpMethod.Get, "api/publicholidays/calendar");
            // Send failures from the HttpClient are not caught here and reach the caller
            // unchanged.
            HttpResponseMessage response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<HolidayCalendarDto>(response, "The public holidays were not read");
        }

        /// <summary>Adds the holidays the calendar lacks.</summary>
        public Task<HolidayCalendarWriteResultDto> AddMissingHolidaysAsync()
            => SendJsonAsync<HolidayCalendarWriteResultDto>(HttpMethod.Post,
                "api/publicholidays/calendar/add-missing", null, "The missing holidays were not added");

        /// <summary>Adds a holiday of the organisation's own.</summary>
        public Task<HolidayCalendarWriteResultDto> AddOwnHolidayAsync(SaveOwnHolidayRequest request)
            => SendJsonAsync<HolidayCalendarWriteResultDto>(HttpMethod.Post,
                "api/publicholidays/calendar/own", request, "The holiday was not added");

        /// <summary>Corrects one the organisation added itself.</summary>
        public Task<HolidayCalendarWriteResultDto> EditOwnHolidayAsync(int id, SaveOwnHolidayRequest request)
            => SendJsonAsync<HolidayCalendarWriteResultDto>(HttpMethod.Put,
                $"api/publicholidays/calendar/own/{id}", request, "The holiday was not saved");

        /// <summary>Removes one the organisation added.</summary>
        public Task<HolidayCalendarWriteResultDto> RemoveOwnHolidayAsync(int id)
            => SendJsonAsync<HolidayCalendarWriteResultDto>(HttpMethod.Delete,
                $"api/publicholidays/calendar/own/{id}", null, "The holiday was not removed");

        /// <summary>Reads the holiday roster, for a date when one is given.</summary>
        public Task<ApptHolidayRosterDto> GetHolidayRosterAsync(DateTime? date)
        {
            // The date is written as yyyy-MM-dd and the time of day is dropped. With no date, the
            // query is left out altogether, and what the server then returns is its own default.
            string url = date is DateTime d
                ? $"api/appointment-centre/holidays?date={d:yyyy-MM-dd}"
                : "api/appointment-centre/holidays";
            return ApptGetAsync<ApptHolidayRosterDto>(url, "The public holidays did not load");
        }

        /// <summary>Reads the staff a date's holiday could be rostered out to.</summary>
        public Task<ApptHolidayStaffListDto> GetHolidayStaffAsync(DateTime date)
            => ApptGetAsync<ApptHolidayStaffListDto>(
                $"api/appointment-centre/holidays/staff?date={date:yyyy-MM-dd}", "The staff did not load");

        /// <summary>Suggests a holiday roster, without writing it.</summary>
        public Task<ApptHolidaySuggestionDto> SuggestHolidayRosterAsync(ApptHolidaySuggestRequest request)
            => ApptPostAsync<ApptHolidaySuggestionDto>("api/appointment-centre/holidays/suggest", request,
                "No roster was suggested");

        /// <summary>Accepts a suggested roster.</summary>
        public Task<ApptHolidayAcceptResultDto> AcceptHolidayRosterAsync(ApptHolidayAcceptRequest request)
            => ApptPostAsync<ApptHolidayAcceptResultDto>("api/appointment-centre/holidays/accept", request,
                "The roster was not accepted");

        /// <summary>Decides one client's must-cover.</summary>
        public Task<ApptWriteResultDto> SetMustCoverAsync(ApptMustCoverRequest request)
            => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/holidays/must-cover", request,
                "Must cover was not changed");

        /// <summary>Reads one client's must-cover choices.</summary>
        public Task<ApptMustCoverDto> GetMustCoverAsync(int clientId)
            => ApptGetAsync<ApptMustCoverDto>(
                $"api/appointment-centre/holidays/must-cover/{clientId}", "Must cover did not load");

        /// <summary>Marks one staff member's shift in or out on a holiday.</summary>
        public Task<ApptWriteResultDto> SetHolidayDecisionAsync(ApptHolidayDecideRequest request)
            => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/holidays/decide", request,
                "The shift was not marked");

        /// <summary>Gives back a shift a staff member gave up on leave.</summary>
        public Task<ApptWriteResultDto> WorkShiftDuringLeaveAsync(ApptWorkDuringLeaveRequest request)
            => ApptPostAsync<ApptWriteResultDto>("api/appointment-centre/leave/work-shift", request,
                "The shift was not given back");
    }

    /// <summary>
    /// Residential houses — property and safety.
    /// </summary>
    public partial class RaldalioApiClient
    {
        /// <summary>A house's property details.</summary>
        public Task<HousePropertyDto> GetHousePropertyAsync(int houseId)
            => HouseFindAsync<HousePropertyDto>(H(houseId, "/property"),
                "Failed to read the house property");

        /// <summary>A house's safety details.</summary>
        public Task<HouseSafetyDto> GetHouseSafetyAsync(int houseId)
            => HouseFindAsync<HouseSafetyDto>(H(houseId, "/safety"), "Failed to read the house safety");
    }
}
