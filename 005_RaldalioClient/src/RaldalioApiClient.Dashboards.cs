/*
 * Wraps backend HTTP endpoints in typed async calls: journal review, caseload feeds, settings
 * pages, role tiers and alert switches, role administration, client plans and the dashboards. Each
 * method builds a request with CreateAuthenticatedRequest and adds a JSON body for writes. It
 * sends the request through the shared _httpClient and hands the response to
 * UnwrapApiResponseAsync with a readable message for that call. The methods that save settings or
 * change roles first test the status code and throw HttpRequestException with text from
 * ExtractErrorMessageAsync, so only successful responses reach the unwrap. Two reads turn a 404
 * into null, and the personal alert switches read falls back to an empty object instead of raising
 * an error.
 */
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Raldalio.Client;

/// <summary>
/// API client for Raldalio backend endpoints.
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient,
    Raldalio.Client.Offline.Items.IReceiptVerifier,
    Raldalio.Client.Offline.Items.IHeldNoteSender,
    Raldalio.Client.Offline.Items.IHeldJournalSender
{
    public async Task<JournalDecisionResultDto> UndoJournalDecisionAsync(IReadOnlyCollection<int> journalIds)
    {
        // The ids are copied into a List for UndoJournalDecisionRequest. An empty collection still
        // posts a request with an empty list, and a null collection fails in ToList before
        // anything is sent.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/journal-review/undo");
        request.Content = JsonContent.Create(new UndoJournalDecisionRequest { JournalIds = journalIds.ToList() });

        // Unlike the update methods below, no status check is made here, so a failed undo is left
        // entirely to UnwrapApiResponseAsync and the message passed to it.
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<JournalDecisionResultDto>(response, "The decision was not undone");
    }

    public async Task<SmDashboardDto> GetSmDashboardAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/sm-dashboard");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<SmDashboardDto>(response, "The dashboard did not load");
    }

    public async Task<CaseloadFeedDto> GetCaseloadFeedAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/caseload/feed");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<CaseloadFeedDto>(response, "The caseload feed did not load");
    }

    public async Task<CaseloadPinsDto> GetCaseloadPinsAsync()
    {
        // The pins come from a sub-path of the feed in a separate call, so the feed and its pins
        // are loaded independently and either one can fail on its own.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/caseload/feed/pins");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<CaseloadPinsDto>(response, "What is pinned did not load");
    }

    public async Task<JournalReviewDetailDto?> GetCaseloadJournalAsync(int journalId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/caseload/feed/journals/{journalId}");
        var response = await _httpClient.SendAsync(request);
        // A missing journal is returned as null rather than as an error. This check must come
        // before unwrapping so the 404 never reaches UnwrapApiResponseAsync; every other status,
        // successful or not, is still passed on.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;
        return await UnwrapApiResponseAsync<JournalReviewDetailDto>(response, "The entry did not load");
    }

    public async Task<MissingRecordsDto> GetMissingRecordsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/users/missing-records");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<MissingRecordsDto>(response, "Failed to get the missing records");
    }

    public async Task<RequiredRecordSettingsDto> GetRequiredRecordSettingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/settings/required-records");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<RequiredRecordSettingsDto>(response, "Failed to get the required records");
    }

    public async Task<RequiredRecordSettingsDto> UpdateRequiredRecordSettingsAsync(UpdateRequiredRecordSettingsRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/settings/required-records");
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);
        // The status is checked before unwrapping, so a rejected save throws HttpRequestException
        // with a message from ExtractErrorMessageAsync, using the given text as its fallback. The
        // same text goes to the unwrap on the success path. The other update, clone and move
        // methods in this class follow the same order.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The required records were not saved"));

        return await UnwrapApiResponseAsync<RequiredRecordSettingsDto>(response, "The required records were not saved");
    }

    public async Task<ComingUpSettingsDto> GetComingUpSettingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/settings/coming-up");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ComingUpSettingsDto>(response,
            "Failed to get the birthdays and anniversaries settings");
    }

    public async Task<ComingUpSettingsDto> UpdateComingUpSettingsAsync(UpdateComingUpSettingsRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/settings/coming-up");
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The birthdays and anniversaries settings were not saved"));

        return await UnwrapApiResponseAsync<ComingUpSettingsDto>(response,
            "The birthdays and anniversaries settings were not saved");
    }

    public async Task<AccessRequestSettingsDto> GetAccessRequestSettingsAsync()
    {
        // Access request settings are read and saved under the access-requests path, not under
        // api/settings like the required-records and coming-up settings above.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/access-requests/settings");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<AccessRequestSettingsDto>(response,
            "Failed to get the access request settings");
    }

    public async Task<AccessRequestSettingsDto> UpdateAccessRequestSettingsAsync(UpdateAccessRequestSettingsRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/access-requests/settings");
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The access request settings were not saved"));

        return await UnwrapApiResponseAsync<AccessRequestSettingsDto>(response,
            "The access request settings were not saved");
    }

    public async Task<LeaveCoverSettingsDto> GetLeaveCoverSettingsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/leave-cover/settings");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<LeaveCoverSettingsDto>(response, "Failed to get the leave cover settings");
    }

    public async Task<LeaveCoverSettingsDto> UpdateLeaveCoverSettingsAsync(UpdateLeaveCoverSettingsRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/leave-cover/settings");
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The leave cover settings were not saved"));

        return await UnwrapApiResponseAsync<LeaveCoverSettingsDto>(response, "The leave cover settings were not saved");
    }

    public async Task<NoteTiersDto> GetNoteTiersAsync()
    {
        // Note tiers, approval tiers and alert switches all live under api/roles. Each pair reads
        // with GET and saves with a PUT of the whole request object, and each save returns the
        // same DTO type as its read.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles/note-tiers");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<NoteTiersDto>(response, "Failed to get the note tiers");
    }

    public async Task<NoteTiersDto> UpdateNoteTiersAsync(UpdateNoteTiersRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/roles/note-tiers");
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The note tier changes were not saved"));

        return await UnwrapApiResponseAsync<NoteTiersDto>(response, "The note tier changes were not saved");
    }

    public async Task<ApprovalTiersDto> GetApprovalTiersAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles/approval-tiers");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ApprovalTiersDto>(response, "Failed to get the approval tiers");
    }

    public async Task<ApprovalTiersDto> UpdateApprovalTiersAsync(UpdateApprovalTiersRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/roles/approval-tiers");
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The approval tier changes were not saved"));

        return await UnwrapApiResponseAsync<ApprovalTiersDto>(response, "The approval tier changes were not saved");
    }

    public async Task<AlertSwitchBoardDto> GetAlertSwitchesAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles/alert-switches");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<AlertSwitchBoardDto>(response, "Failed to get the To do list and notification switches");
    }

    public async Task<AlertWhereDto> GetAlertWhereAsync(string kind, int userId)
    {
        // kind is escaped with Uri.EscapeDataString because it is text placed in the query string.
        // A value such as "a b&c" becomes "a%20b%26c", so its ampersand cannot start a new
        // parameter. userId is an int and needs no escaping.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/roles/alert-switches/where?kind={Uri.EscapeDataString(kind)}&userId={userId}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<AlertWhereDto>(response, "Failed to work out where that goes");
    }

    public async Task<AlertSwitchBoardDto> UpdateAlertSwitchesAsync(UpdateAlertSwitchesRequest updateRequest)
    {
        // The saved board comes back as the same AlertSwitchBoardDto type that
        // GetAlertSwitchesAsync returns.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/roles/alert-switches");
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The To do list and notification changes were not saved"));

        return await UnwrapApiResponseAsync<AlertSwitchBoardDto>(response, "The To do list and notification changes were not saved");
    }

    public async Task<MyAlertSwitchesDto> GetMyAlertSwitchesAsync()
    {
        // These switches come from the notifications feed path for the current user, apart from
        // the role-wide board under api/roles.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/notifications/feed/switches");
        var response = await _httpClient.SendAsync(request);
        // Any failed status yields an empty MyAlertSwitchesDto instead of an exception, so callers
        // cannot tell a failure from a user whose switches are at their defaults.
        if (!response.IsSuccessStatusCode)
            return new MyAlertSwitchesDto();
        // The body is read straight into MyAlertSwitchesDto with _jsonOptions, without
        // UnwrapApiResponseAsync. A JSON null body also falls back to a new empty instance.
        return await response.Content.ReadFromJsonAsync<MyAlertSwitchesDto>(_jsonOptions) ?? new MyAlertSwitchesDto();
    }

    public async Task<List<AdminActivityDto>> GetAdminActivityAsync(int limit = 500)
    {
        // limit goes into the query exactly as given, or 500 when the caller leaves it out. No
        // range check is made here, so zero or negative values reach the server unchanged.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/admin/activity?limit={limit}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<AdminActivityDto>>(response, "Failed to read the admin log");
    }

    public async Task<RoleDetailDto> CloneRoleAsync(int roleId, CloneRoleRequest cloneRequest)
    {
        // roleId in the path names the position to copy, cloneRequest is sent as the JSON body,
        // and the new position comes back as RoleDetailDto.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/roles/{roleId}/clone");
        request.Content = JsonContent.Create(cloneRequest);

        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "Failed to copy the position"));

        return await UnwrapApiResponseAsync<RoleDetailDto>(response, "Failed to copy the position");
    }

    public async Task<MoveHoldersResultDto> MoveHoldersAsync(int roleId, MoveHoldersRequest moveRequest)
    {
        // The role id goes in the path and moveRequest goes in the JSON body. As in
        // CloneRoleAsync, a failed status throws before unwrapping.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/roles/{roleId}/move-holders");
        request.Content = JsonContent.Create(moveRequest);

        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "Failed to move the holders"));

        return await UnwrapApiResponseAsync<MoveHoldersResultDto>(response, "Failed to move the holders");
    }

    public async Task<List<RoleUserDto>> GetRoleUsersAsync(int roleId)
    {
        // This is a plain read without the status pre-check, so any failure is left to
        // UnwrapApiResponseAsync.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/roles/{roleId}/users");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<RoleUserDto>>(response, "Failed to get role users");
    }

    public async Task<UserPermissionsDto> GetCurrentUserPermissionsAsync()
    {
        // No user id is sent; the path names the current user, so the result depends on who the
        // authenticated request identifies.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/users/me/permissions");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<UserPermissionsDto>(response, "Failed to load permissions");
    }

    public async Task<List<ServiceLineListDto>> GetAllServiceLinesAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/servicelines");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<ServiceLineListDto>>(response, "Failed to retrieve the service register");
    }

    public async Task<ClientPlanReadDto?> GetClientPlanAsync(int clientId)
    {
        // The nullable type argument allows a null plan. No 404 check is made here, unlike
        // GetCaseloadJournalAsync.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/clients/{clientId}/plan");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ClientPlanReadDto?>(response, "Failed to retrieve the plan");
    }

    public async Task<ClientDashboardDto?> GetClientDashboardAsync(int clientId, double? authorisedHours = null)
    {
        // authorisedHours is appended only when supplied, so leaving it out sends the path with no
        // query string at all.
        var path = $"api/clients/{clientId}/plan/dashboard";
        if (authorisedHours.HasValue)
            path += "?authorisedHours=" + authorisedHours.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        var request = CreateAuthenticatedRequest(HttpMethod.Get, path);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ClientDashboardDto?>(response, "Failed to retrieve the dashboard");
    }

    public async Task<List<PlanAssessmentDraftSummaryDto>> GetPlanAssessmentDraftsAsync(int clientId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/clients/{clientId}/plan/assessments/drafts");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<PlanAssessmentDraftSummaryDto>>(response, "Failed to check for a draft assessment");
    }

    public async Task<PlanAssessmentLaunchDto?> GetPlanAssessmentLaunchAsync(int clientId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/clients/{clientId}/plan/assessments/launch");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PlanAssessmentLaunchDto?>(response, "Failed to read which assessments can be started");
    }

    public async Task<ManagerToDoListMinuteDto?> GetManagerToDoListMinuteAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/manager/to-do-list/minute");
        var response = await _httpClient.SendAsync(request);
        // As with a single caseload journal, a 404 becomes null before unwrapping, so a missing
        // minute view is not an error. GetManagerToDoListAsync below has no such case.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;
        return await UnwrapApiResponseAsync<ManagerToDoListMinuteDto>(response, "Failed to load the To do list");
    }

    public async Task<List<ManagerToDoListRowDto>> GetManagerToDoListAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/manager/to-do-list");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<ManagerToDoListRowDto>>(response, "Failed to load the To do list");
    }

    public async Task ClearApprovedPaymentAsync(int paymentInformationId)
    {
        // The payment id goes in the path and no body is sent. The unwrapped bool is discarded, so
        // the caller learns nothing beyond the call completing.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/manager/to-do-list/payment/{paymentInformationId}/clear");
        var response = await _httpClient.SendAsync(request);
        await UnwrapApiResponseAsync<bool>(response, "Failed to clear the approval");
    }

    public async Task<ManagerDashboardDto?> GetManagerDashboardAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/manager/dashboard");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ManagerDashboardDto?>(response, "Failed to load the dashboard");
    }

    /// <summary>The home overview: the teams the viewer sees and the service manager groups.</summary>
    public async Task<Raldalio.Application.DTOs.Dashboard.DashboardOverviewDto> GetDashboardOverviewAsync()
    {
        // The result type here is non-nullable, unlike the manager, admin and assistant dashboard
        // reads in this class, which declare nullable results.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/dashboard/overview");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Dashboard.DashboardOverviewDto>(response, "Failed to load the overview");
    }

    /// <summary>One group of managers over a service, with its teams.</summary>
    public async Task<ServiceManagerGroupDto> GetServiceManagerGroupAsync(int groupId)
    {
        // groupId is placed in the path without a check, so any int, zero included, is requested
        // as it is.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/services/manager-groups/{groupId}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ServiceManagerGroupDto>(response, "Failed to load the manager group");
    }

    /// <summary>A service team's timesheet lines for the week from its Monday, as its supervisor approves them.</summary>
    public async Task<List<TimesheetApprovalLineDto>> GetServiceTimesheetApprovalLinesAsync(int serviceId, DateOnly weekStart, int teamId)
    {
        // weekStart is formatted as yyyy-MM-dd with InvariantCulture: a four-digit year and
        // two-digit month and day joined by hyphens, whatever the current culture. The date is not
        // shifted to a Monday here; it is sent exactly as the caller passes it.
        var request = CreateAuthenticatedRequest(HttpMethod.Get,
            $"api/services/{serviceId}/timesheets/approval-lines?weekStart={weekStart.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}&teamId={teamId}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<TimesheetApprovalLineDto>>(response, "Failed to load the timesheet lines");
    }

    /// <summary>A service team roster's own summary of its timesheet.</summary>
    public async Task<TimesheetSummaryDto> GetTimesheetSummaryAsync(int serviceId, int teamId)
    {
        // The service id and team id together form the path, so the team is addressed within that
        // service's route.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/services/{serviceId}/teams/{teamId}/timesheet-summary");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<TimesheetSummaryDto>(response, "Failed to load the timesheet summary");
    }

    public async Task<AdminDashboardDto?> GetAdminDashboardAsync()
    {
        // With no part parameter the whole admin dashboard is requested.
        // GetAdminDashboardPartAsync below asks for one section of the same DTO.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/manager/admin-dashboard");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<AdminDashboardDto?>(response, "Failed to load the dashboard");
    }

    public async Task<AdminDashboardDto?> GetAdminDashboardPartAsync(Raldalio.Application.DTOs.Manager.AdminDashboardPart part)
    {
        // The enum is cast to int, so the query carries its numeric value, not its name.
        // Renumbering AdminDashboardPart members changes which section is requested.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/manager/admin-dashboard?part={(int)part}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<AdminDashboardDto?>(response, "Failed to load the dashboard");
    }

    public async Task<AdminDashboardDto?> GetPaymentsFortnightAsync()
    {
        // The fortnight's direct credits come back as the same AdminDashboardDto type as the admin
        // dashboard, but from a separate payments path.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/payments/fortnight");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<AdminDashboardDto?>(response, "Failed to load this fortnight's direct credits");
    }

    public async Task<AssistantDashboardDto?> GetAssistantDashboardAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/manager/assistant-dashboard");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<AssistantDashboardDto?>(response, "Failed to load the dashboard");
    }

    public async Task MarkRunDoneAsync(string taskKey, string cycleKey)
    {
        // taskKey is escaped because it becomes a path segment; without escaping, a slash in it
        // would split the route. cycleKey travels in the JSON body instead.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/manager/runs/{Uri.EscapeDataString(taskKey)}/done");
        request.Content = JsonContent.Create(new Raldalio.Application.DTOs.Manager.MarkRunDoneRequest { CycleKey = cycleKey });
        var response = await _httpClient.SendAsync(request);
        // The bool result is discarded, so callers only await completion of the unwrap.
        await UnwrapApiResponseAsync<bool>(response, "Failed to mark the run done");
    }

    public async Task UndoRunDoneAsync(string taskKey, string cycleKey)
    {
        // Undo sends the same MarkRunDoneRequest shape as MarkRunDoneAsync and differs only in the
        // last path segment. Both calls need the same task and cycle keys to refer to one run.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/manager/runs/{Uri.EscapeDataString(taskKey)}/undo");
        request.Content = JsonContent.Create(new Raldalio.Application.DTOs.Manager.MarkRunDoneRequest { CycleKey = cycleKey });
        var response = await _httpClient.SendAsync(request);
        await UnwrapApiResponseAsync<bool>(response, "Failed to undo the run");
    }
}
