/*
 * Implements the API client interface as a wrapper around _innerClient, and nearly every member
 * hands its arguments straight through and returns the inner task unchanged. Only a few members
 * touch _cache. Role users and the current user's permissions are read cache-aside: TryGet first,
 * and on a miss the inner call runs and its result is Set with TransactionalDataTTL or
 * PermissionsTTL. Three dashboard reads go through Shared with a string key and a factory that
 * calls the inner client. Two writes call EvictClientServiceChange, and only after the inner call
 * has returned without throwing.
 */
using Raldalio.Core.Interfaces;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Writing;
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.Impersonation;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Core.Enums;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client;

public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    // ==========================================
    // Leave & Cover — forwarded, not cached.
    // ==========================================
    public Task<LeaveCoverBoardDto> AskForLeaveCoverAsync(LeaveCoverAskRequest request)
        => _innerClient.AskForLeaveCoverAsync(request);
    /// <summary>
    /// Accept, decline and end each hand back a LeaveCoverBoardDto straight from the inner client.
    /// Nothing about leave cover is held locally, so no entry needs clearing after any of these
    /// writes.
    /// </summary>
    public Task<LeaveCoverBoardDto> AcceptLeaveCoverAsync(int id)
        => _innerClient.AcceptLeaveCoverAsync(id);
    /// <summary>
    /// A null reason is forwarded as null; this wrapper adds no default text.
    /// </summary>
    public Task<LeaveCoverBoardDto> DeclineLeaveCoverAsync(int id, string? reason)
        => _innerClient.DeclineLeaveCoverAsync(id, reason);
    /// <summary>
    /// A null endAfter is forwarded unchanged, so the server decides what no end time means.
    /// </summary>
    public Task<LeaveCoverBoardDto> EndLeaveCoverAsync(int id, DateTime? endAfter)
        => _innerClient.EndLeaveCoverAsync(id, endAfter);
    /// <summary>
    /// Each call reaches the API, so a settings change saved by another user shows on the next
    /// read.
    /// </summary>
    public Task<LeaveCoverSettingsDto> GetLeaveCoverSettingsAsync()
        => _innerClient.GetLeaveCoverSettingsAsync();
    /// <summary>
    /// The saved settings come back as the inner client returns them; with no cached copy of the
    /// settings, nothing is evicted.
    /// </summary>
    public Task<LeaveCoverSettingsDto> UpdateLeaveCoverSettingsAsync(UpdateLeaveCoverSettingsRequest request)
        => _innerClient.UpdateLeaveCoverSettingsAsync(request);

    // Admin > Dev activity log (read-only troubleshooting trace). Not cached — read-on-open.
    public Task<List<AdminActivityDto>> GetAdminActivityAsync(int limit = 500)
        => _innerClient.GetAdminActivityAsync(limit);

    /// <summary>
    /// Reads the users of one role cache-aside, so repeated calls for the same role within the TTL
    /// make a single request.
    /// </summary>
    public async Task<List<RoleUserDto>> GetRoleUsersAsync(int roleId)
    {
        // The role id is part of the key, so each role has its own entry: role 7 uses
        // "Roles:7:Users" and role 8 uses "Roles:8:Users".
        string cacheKey = $"Roles:{roleId}:Users";
        // On a hit, the stored list is returned and the API is not contacted at all.
        if (_cache.TryGet(cacheKey, out List<RoleUserDto>? cachedRoleUsers))
        {
            // The null-forgiving operator relies on TryGet having filled the out value whenever it
            // returns true.
            return cachedRoleUsers!;
        }

        // On a miss the API is called. If it throws, nothing is stored and the exception reaches
        // the caller, so the next call tries again.
        var freshData = await _innerClient.GetRoleUsersAsync(roleId);
        // Nothing locks between TryGet and Set, so two callers that both miss for the same role
        // can each reach the API.
        _cache.Set(cacheKey, freshData, TransactionalDataTTL);

        // The caller receives the same object that was just placed in the cache.
        return freshData;
    }

    /// <summary>
    /// The await only unwraps the inner task; a failure from the API surfaces to the caller
    /// unchanged.
    /// </summary>
    public async Task<RoleLastModifiedDto> GetRoleLastModifiedAsync(int roleId)
    {
        // Fresh by design — never cached. This is what lets every client notice a
        // permission change made by another user and reload itself.
        return await _innerClient.GetRoleLastModifiedAsync(roleId);
    }

    /// <summary>
    /// Reads the signed-in user's permissions cache-aside under one fixed key.
    /// </summary>
    public async Task<UserPermissionsDto> GetCurrentUserPermissionsAsync()
    {
        // Cached with the permissions TTL — permissions rarely change.
        string cacheKey = CacheKeys.CurrentPermissions;
        // While an entry is present, a permission change made elsewhere is not seen here. The
        // uncached GetRoleLastModifiedAsync above is the path for noticing that change.
        if (_cache.TryGet(cacheKey, out UserPermissionsDto? cachedPermissions))
        {
            // Returned without a network call; as with role users, TryGet returning true is taken
            // to mean the value is set.
            return cachedPermissions!;
        }

        // A failure here leaves the cache untouched and propagates to the caller.
        var freshData = await _innerClient.GetCurrentUserPermissionsAsync();
        // PermissionsTTL, not TransactionalDataTTL, bounds how long a stale permission set can be
        // served.
        _cache.Set(cacheKey, freshData, PermissionsTTL);

        // The returned object is the same one now held under the permissions key.
        return freshData;
    }

    // ==========================================
    // Impersonation — read + write paths forwarded, not cached.
    // ==========================================
    public Task<List<ImpersonatableRoleDto>> GetImpersonatableRolesAsync()
        => _innerClient.GetImpersonatableRolesAsync();

    /// <summary>
    /// Starting impersonation is forwarded as is; this method touches no cache entry.
    /// </summary>
    public Task<StartRoleImpersonationResponse> StartRoleImpersonationAsync(StartRoleImpersonationRequest request)
        => _innerClient.StartRoleImpersonationAsync(request);

    /// <summary>
    /// Stopping role impersonation is forwarded with no cache handling of its own.
    /// </summary>
    public Task<StopImpersonationResponse> StopRoleImpersonationAsync()
        => _innerClient.StopRoleImpersonationAsync();

    /// <summary>
    /// Status is read fresh on every call.
    /// </summary>
    public Task<RoleImpersonationStatusResponse> GetRoleImpersonationStatusAsync()
        => _innerClient.GetRoleImpersonationStatusAsync();

    /// <summary>
    /// A null roleId is forwarded as null, leaving the server to decide what no role filter means.
    /// </summary>
    public Task<List<ImpersonatableUserDto>> GetImpersonatableUsersAsync(int? roleId = null)
        => _innerClient.GetImpersonatableUsersAsync(roleId);

    /// <summary>
    /// User impersonation start is forwarded in the same way as the role variant above.
    /// </summary>
    public Task<StartImpersonationResponse> StartImpersonationAsync(StartImpersonationRequest request)
        => _innerClient.StartImpersonationAsync(request);

    /// <summary>
    /// Stopping user impersonation returns the same response type as stopping role impersonation.
    /// </summary>
    public Task<StopImpersonationResponse> StopImpersonationAsync()
        => _innerClient.StopImpersonationAsync();

    /// <summary>
    /// Status is read fresh on every call, never stored.
    /// </summary>
    public Task<ImpersonationStatusResponse> GetImpersonationStatusAsync()
        => _innerClient.GetImpersonationStatusAsync();

    // ==========================================
    // Plan & Assessment — no response caching: an active version's plan changes as its
    // assessment is edited.
    // ==========================================
    public Task<ClientPlanReadDto?> GetClientPlanAsync(int clientId)
        => _innerClient.GetClientPlanAsync(clientId);

    /// <summary>
    /// authorisedHours defaults to null and is forwarded as given; the wrapper computes nothing
    /// from it.
    /// </summary>
    public Task<ClientDashboardDto?> GetClientDashboardAsync(int clientId, double? authorisedHours = null)
        => _innerClient.GetClientDashboardAsync(clientId, authorisedHours);

    /// <summary>
    /// Draft summaries come straight from the API on each call.
    /// </summary>
    public Task<List<PlanAssessmentDraftSummaryDto>> GetPlanAssessmentDraftsAsync(int clientId)
        => _innerClient.GetPlanAssessmentDraftsAsync(clientId);

    /// <summary>
    /// The launch data is read fresh for each client.
    /// </summary>
    public Task<PlanAssessmentLaunchDto> GetPlanAssessmentLaunchAsync(int clientId)
        => _innerClient.GetPlanAssessmentLaunchAsync(clientId);

    // ==========================================
    // Manager dashboard to-do list — not cached: these always reach the API.
    // ==========================================
    public Task<List<ManagerToDoListRowDto>> GetManagerToDoListAsync()
        => _innerClient.GetManagerToDoListAsync();

    /// <summary>
    /// A null result from the API is handed back as null.
    /// </summary>
    public Task<ManagerToDoListMinuteDto?> GetManagerToDoListMinuteAsync()
        => _innerClient.GetManagerToDoListMinuteAsync();

    // Clear approved payment — forwarded; nothing cached here to drop.
    public Task ClearApprovedPaymentAsync(int paymentInformationId)
        => _innerClient.ClearApprovedPaymentAsync(paymentInformationId);

    // ==========================================
    // Role-specific landing dashboards (Assistant / General Manager), read through the
    // shared dashboard cache.
    // ==========================================
    public Task<ManagerDashboardDto> GetManagerDashboardAsync()
        => Shared("gm-dashboard", _innerClient.GetManagerDashboardAsync);
    /// <summary>
    /// The overview is read directly, not through Shared like the manager and assistant dashboards.
    /// </summary>
    public Task<Application.DTOs.Dashboard.DashboardOverviewDto> GetDashboardOverviewAsync() => _innerClient.GetDashboardOverviewAsync();
    /// <summary>
    /// A group is fetched by id on every call.
    /// </summary>
    public Task<Application.DTOs.Services.ServiceManagerGroupDto> GetServiceManagerGroupAsync(int groupId) => _innerClient.GetServiceManagerGroupAsync(groupId);
    /// <summary>
    /// weekStart is passed as a DateOnly, so no time-of-day or time-zone value travels with it.
    /// </summary>
    public Task<List<Application.DTOs.Services.TimesheetApprovalLineDto>> GetServiceTimesheetApprovalLinesAsync(int serviceId, DateOnly weekStart, int teamId)
        => _innerClient.GetServiceTimesheetApprovalLinesAsync(serviceId, weekStart, teamId);
    /// <summary>
    /// The summary is keyed by service and team only and is not stored here.
    /// </summary>
    public Task<Application.DTOs.Services.TimesheetSummaryDto> GetTimesheetSummaryAsync(int serviceId, int teamId) => _innerClient.GetTimesheetSummaryAsync(serviceId, teamId);


    /// <summary>
    /// The whole admin dashboard bypasses Shared, while the per-part read below goes through it.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Manager.AdminDashboardDto> GetAdminDashboardAsync()
        => _innerClient.GetAdminDashboardAsync();

    /// <summary>
    /// Interpolating the enum writes its name into the key, so each part gets its own shared entry.
    /// A lambda is used because the inner method takes an argument; the parameterless dashboards
    /// pass a method group instead.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Manager.AdminDashboardDto> GetAdminDashboardPartAsync(Raldalio.Application.DTOs.Manager.AdminDashboardPart part)
        => Shared($"admin-dashboard.{part}", () => _innerClient.GetAdminDashboardPartAsync(part));

    /// <summary>
    /// Passed as a method group, the same pattern as the manager dashboard, under its own key.
    /// </summary>
    public Task<AssistantDashboardDto> GetAssistantDashboardAsync()
        => Shared("assistant-dashboard", _innerClient.GetAssistantDashboardAsync);

    // Worker has done a recurring run. No cache surgery: forwarded as is.
    public Task MarkRunDoneAsync(string taskKey, string cycleKey)
        => _innerClient.MarkRunDoneAsync(taskKey, cycleKey);
    /// <summary>
    /// Undo takes the same taskKey and cycleKey pair as MarkRunDoneAsync and, like it, is forwarded
    /// with no cache work.
    /// </summary>
    public Task UndoRunDoneAsync(string taskKey, string cycleKey)
        => _innerClient.UndoRunDoneAsync(taskKey, cycleKey);

    // Payments fortnight — not cached.
    public Task<Raldalio.Application.DTOs.Manager.AdminDashboardDto> GetPaymentsFortnightAsync()
        => _innerClient.GetPaymentsFortnightAsync();
    /// <summary>
    /// The week number is forwarded without any range check in this wrapper.
    /// </summary>
    public Task SetPayWeekAsync(int week)
        => _innerClient.SetPayWeekAsync(week);

    // ==========================================
    // Personal reminders — forwarded to the API, not cached here.
    // ==========================================
    public Task<List<Raldalio.Application.DTOs.Manager.PersonalReminderDto>> GetMyRemindersAsync()
        => _innerClient.GetMyRemindersAsync();

    /// <summary>
    /// A null addedAt is forwarded as null; this short form carries only the text.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Manager.PersonalReminderDto> AddMyReminderAsync(string text, DateTime? addedAt = null)
        => _innerClient.AddMyReminderAsync(text, addedAt);

    /// <summary>
    /// Clearing by id is forwarded; no reminder list is held here to update.
    /// </summary>
    public Task ClearMyReminderAsync(int id)
        => _innerClient.ClearMyReminderAsync(id);

    // The full-capture add (repeat rule, delivery order + note) and edit.
    public Task<Raldalio.Application.DTOs.Manager.PersonalReminderDto> AddMyReminderAsync(Raldalio.Application.DTOs.Manager.AddPersonalReminderRequest reminder)
        => _innerClient.AddMyReminderAsync(reminder);

    /// <summary>
    /// Edits reuse the request type of the full-capture add, with the id naming the reminder to
    /// change.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Manager.PersonalReminderDto> UpdateMyReminderAsync(int id, Raldalio.Application.DTOs.Manager.AddPersonalReminderRequest reminder)
        => _innerClient.UpdateMyReminderAsync(id, reminder);

    // The rich Done acknowledgment.
    public Task<Raldalio.Application.DTOs.Manager.ReminderDoneDto> DoneMyReminderAsync(int id)
        => _innerClient.DoneMyReminderAsync(id);

    // ==========================================
    // Plan & Assessment — writes forward to the API.
    // ==========================================
    public Task<PlanAssessmentDto> StartPlanAssessmentAsync(int clientId, StartPlanAssessmentRequest request)
        => _innerClient.StartPlanAssessmentAsync(clientId, request);

    // Both open calls forward unchanged.
    public Task<PlanAssessmentOpenResult> OpenPlanAssessmentAsync(int assessmentId, bool takeOver = false, bool viewOnly = false)
        => _innerClient.OpenPlanAssessmentAsync(assessmentId, takeOver, viewOnly);

    /// <summary>
    /// force defaults to false and is forwarded as given. The result type matches the open call, so
    /// a save can report the same outcomes as an open.
    /// </summary>
    public Task<PlanAssessmentOpenResult> SavePlanAssessmentAsync(int assessmentId, PlanAssessmentDto assessment, bool force = false)
        => _innerClient.SavePlanAssessmentAsync(assessmentId, assessment, force);

    /// <summary>
    /// The tick request goes straight to the API with the assessment id.
    /// </summary>
    public Task<PlanStepTickResultDto> TickPlanStepAsync(int assessmentId, PlanStepTickRequest request)
        => _innerClient.TickPlanStepAsync(assessmentId, request);

    /// <summary>
    /// Submission returns its own result type, not the assessment itself.
    /// </summary>
    public Task<PlanAssessmentSubmitResult> SubmitPlanAssessmentAsync(int assessmentId)
        => _innerClient.SubmitPlanAssessmentAsync(assessmentId);

    /// <summary>
    /// The review request is forwarded and the assessment the API returns is handed back.
    /// </summary>
    public Task<PlanAssessmentDto> ReviewPlanAssessmentAsync(int assessmentId, ReviewPlanAssessmentRequest request)
        => _innerClient.ReviewPlanAssessmentAsync(assessmentId, request);

    /// <summary>
    /// The hold act value is passed through untouched.
    /// </summary>
    public Task<PlanAssessmentDto> HoldPlanAssessmentAsync(int assessmentId, PlanReviewHoldAct act)
        => _innerClient.HoldPlanAssessmentAsync(assessmentId, act);

    /// <summary>
    /// Like hold and finalize, this returns the assessment as the API sends it.
    /// </summary>
    public Task<PlanAssessmentDto> LivenPlanAssessmentAsync(int assessmentId)
        => _innerClient.LivenPlanAssessmentAsync(assessmentId);

    /// <summary>
    /// Finalizing is forwarded with no follow-up on any client or plan entry.
    /// </summary>
    public Task<PlanAssessmentDto> FinalizePlanAssessmentAsync(int assessmentId)
        => _innerClient.FinalizePlanAssessmentAsync(assessmentId);

    /// <summary>
    /// Every heartbeat reaches the API, because this wrapper keeps no timer or state for it.
    /// </summary>
    public Task HeartbeatPlanAssessmentAsync(int assessmentId)
        => _innerClient.HeartbeatPlanAssessmentAsync(assessmentId);

    /// <summary>
    /// Release is forwarded; no local record of an open assessment is kept here.
    /// </summary>
    public Task ReleasePlanAssessmentAsync(int assessmentId)
        => _innerClient.ReleasePlanAssessmentAsync(assessmentId);

    /// <summary>
    /// Discard is forwarded; nothing is evicted afterwards.
    /// </summary>
    public Task DiscardPlanAssessmentAsync(int assessmentId)
        => _innerClient.DiscardPlanAssessmentAsync(assessmentId);

    /// <summary>
    /// The text adjustment is not tied to an assessment id, only to the request.
    /// </summary>
    public Task<PlanTextAdjustResult> AdjustPlanTextAsync(PlanTextAdjustRequest request)
        => _innerClient.AdjustPlanTextAsync(request);

    // ==========================================
    // Writing checker — forward to the API.
    // ==========================================
    public Task<WritingCheckResult> CheckWritingAsync(WritingCheckRequest request)
        => _innerClient.CheckWritingAsync(request);

    /// <summary>
    /// Each draft call sends the assessment id and its request, and returns the API's draft result
    /// unchanged.
    /// </summary>
    public Task<PlanObjectiveDraftResult> DraftPlanObjectiveAsync(int assessmentId, PlanObjectiveDraftRequest request)
        => _innerClient.DraftPlanObjectiveAsync(assessmentId, request);

    /// <summary>
    /// Routine drafts are forwarded in the same way as objective drafts.
    /// </summary>
    public Task<PlanRoutineDraftResult> DraftPlanRoutinesAsync(int assessmentId, PlanRoutineDraftRequest request)
        => _innerClient.DraftPlanRoutinesAsync(assessmentId, request);

    /// <summary>
    /// Forwarded with no caching of the draft.
    /// </summary>
    public Task<PlanAboutMeDraftResult> DraftPlanAboutMeAsync(int assessmentId, PlanAboutMeDraftRequest request)
        => _innerClient.DraftPlanAboutMeAsync(assessmentId, request);

    /// <summary>
    /// Forwarded with no caching of the draft.
    /// </summary>
    public Task<PlanDomainDraftResult> DraftPlanDomainAsync(int assessmentId, PlanDomainDraftRequest request)
        => _innerClient.DraftPlanDomainAsync(assessmentId, request);

    /// <summary>
    /// A write-up draft goes to the API as is.
    /// </summary>
    public Task<PlanWriteUpDraftResult> DraftPlanFromWriteUpAsync(int assessmentId, PlanWriteUpDraftRequest request)
        => _innerClient.DraftPlanFromWriteUpAsync(assessmentId, request);

    /// <summary>
    /// A risk draft goes to the API as is.
    /// </summary>
    public Task<PlanRiskDraftResult> DraftPlanRiskAsync(int assessmentId, PlanRiskDraftRequest request)
        => _innerClient.DraftPlanRiskAsync(assessmentId, request);

    /// <summary>
    /// The notes coverage check is read fresh on every call.
    /// </summary>
    public Task<PlanNotesCoverageDto> CheckPlanNotesAsync(int assessmentId, PlanNotesCheckRequest request)
        => _innerClient.CheckPlanNotesAsync(assessmentId, request);

    // No ranking here: the Services shell renders exactly what arrives.
    public Task<List<ServiceLineListDto>> GetServiceLinesForClientAsync(int serviceClientId)
        => _innerClient.GetServiceLinesForClientAsync(serviceClientId);

    /// <summary>
    /// Every service line is fetched each time with no local list.
    /// </summary>
    public Task<List<ServiceLineListDto>> GetAllServiceLinesAsync()
        => _innerClient.GetAllServiceLinesAsync();

    /// <summary>
    /// A null result for an unknown id is handed back as null.
    /// </summary>
    public Task<ServiceLineDetailDto?> GetServiceLineByIdAsync(int serviceLineId)
        => _innerClient.GetServiceLineByIdAsync(serviceLineId);

    // Placing a service hold returns the hold id.
    public Task<int> PlaceServiceLineHoldAsync(int serviceLineId, PlaceHoldRequest holdRequest)
        => _innerClient.PlaceServiceLineHoldAsync(serviceLineId, holdRequest);

    /// <summary>
    /// Resuming is forwarded; no line or client entry is evicted here.
    /// </summary>
    public Task ResumeServiceLineAsync(int serviceLineId, ResumeServiceRequest resumeRequest)
        => _innerClient.ResumeServiceLineAsync(serviceLineId, resumeRequest);

    /// <summary>
    /// Holds are read fresh, so a hold placed just before shows up.
    /// </summary>
    public Task<List<ServiceLineHoldDto>> GetServiceLineHoldsAsync(int serviceLineId)
        => _innerClient.GetServiceLineHoldsAsync(serviceLineId);

    /// <summary>
    /// A null lineId is forwarded as null.
    /// </summary>
    public Task<FunderBillingDto?> GetFunderBillingAsync(int clientId, int documentId, int? lineId)
        => _innerClient.GetFunderBillingAsync(clientId, documentId, lineId);

    /// <summary>
    /// Taxi companies are read fresh on each call.
    /// </summary>
    public Task<List<TaxiCompanyDto>> GetTaxiCompaniesAsync()
        => _innerClient.GetTaxiCompaniesAsync();

    /// <summary>
    /// The created company comes back as the API returns it.
    /// </summary>
    public Task<TaxiCompanyDto> AddTaxiCompanyAsync(SaveTaxiCompanyRequest company)
        => _innerClient.AddTaxiCompanyAsync(company);

    /// <summary>
    /// Updates reuse the same request type as add, with the id naming the company.
    /// </summary>
    public Task<TaxiCompanyDto> UpdateTaxiCompanyAsync(int companyId, SaveTaxiCompanyRequest company)
        => _innerClient.UpdateTaxiCompanyAsync(companyId, company);

    /// <summary>
    /// Archive is forwarded with nothing to evict locally.
    /// </summary>
    public Task ArchiveTaxiCompanyAsync(int companyId)
        => _innerClient.ArchiveTaxiCompanyAsync(companyId);

    /// <summary>
    /// Restore mirrors archive with the same id.
    /// </summary>
    public Task RestoreTaxiCompanyAsync(int companyId)
        => _innerClient.RestoreTaxiCompanyAsync(companyId);

    /// <summary>
    /// A null match from the API is passed back as null.
    /// </summary>
    public Task<OneClientMatchDto?> StartOneClientAsync(int userId)
        => _innerClient.StartOneClientAsync(userId);

    /// <summary>
    /// Forwarded with no arguments and no local state.
    /// </summary>
    public Task<OneClientFromShiftDto> OneClientFromShiftAsync()
        => _innerClient.OneClientFromShiftAsync();

    /// <summary>
    /// Stop is forwarded with no cache work.
    /// </summary>
    public Task StopOneClientAsync()
        => _innerClient.StopOneClientAsync();

    /// <summary>
    /// Consents are read fresh for each client.
    /// </summary>
    public Task<ClientConsentsDto> GetClientConsentsAsync(int clientId)
        => _innerClient.GetClientConsentsAsync(clientId);

    /// <summary>
    /// The created consent is handed back unchanged.
    /// </summary>
    public Task<ClientConsentDto> AddClientConsentAsync(int clientId, SaveClientConsentRequest consent)
        => _innerClient.AddClientConsentAsync(clientId, consent);

    /// <summary>
    /// Both the client id and the consent id are forwarded unchanged.
    /// </summary>
    public Task<ClientConsentDto> UpdateClientConsentAsync(int clientId, int consentId, SaveClientConsentRequest consent)
        => _innerClient.UpdateClientConsentAsync(clientId, consentId, consent);

    /// <summary>
    /// Withdrawal carries its own request type and returns no value.
    /// </summary>
    public Task WithdrawClientConsentAsync(int clientId, int consentId, WithdrawClientConsentRequest withdraw)
        => _innerClient.WithdrawClientConsentAsync(clientId, consentId, withdraw);

    /// <summary>
    /// Taxi data for a client is read fresh on each call.
    /// </summary>
    public Task<ClientTaxisDto> GetClientTaxisAsync(int clientId)
        => _innerClient.GetClientTaxisAsync(clientId);

    /// <summary>
    /// Accounts are created under the given client id.
    /// </summary>
    public Task<TaxiAccountDto> AddTaxiAccountAsync(int clientId, SaveTaxiAccountRequest account)
        => _innerClient.AddTaxiAccountAsync(clientId, account);

    /// <summary>
    /// Updates reuse the save request type used for add.
    /// </summary>
    public Task<TaxiAccountDto> UpdateTaxiAccountAsync(int clientId, int accountId, SaveTaxiAccountRequest account)
        => _innerClient.UpdateTaxiAccountAsync(clientId, accountId, account);

    /// <summary>
    /// Archive is forwarded with no return value.
    /// </summary>
    public Task ArchiveTaxiAccountAsync(int clientId, int accountId)
        => _innerClient.ArchiveTaxiAccountAsync(clientId, accountId);

    /// <summary>
    /// The whole card list is sent in one call.
    /// </summary>
    public Task UpdateTaxiAccountCardsAsync(int clientId, int accountId, List<TaxiVoucherCardRequest> cards)
        => _innerClient.UpdateTaxiAccountCardsAsync(clientId, accountId, cards);

    /// <summary>
    /// The new booking's id comes back as the task result.
    /// </summary>
    public Task<int> AddTaxiBookingAsync(int clientId, SaveTaxiBookingRequest booking)
        => _innerClient.AddTaxiBookingAsync(clientId, booking);

    /// <summary>
    /// Updates reuse the booking save request used for add.
    /// </summary>
    public Task UpdateTaxiBookingAsync(int clientId, int bookingId, SaveTaxiBookingRequest booking)
        => _innerClient.UpdateTaxiBookingAsync(clientId, bookingId, booking);

    /// <summary>
    /// Cancellation sends its own request type with the booking id.
    /// </summary>
    public Task CancelTaxiBookingAsync(int clientId, int bookingId, CancelTaxiBookingRequest cancel)
        => _innerClient.CancelTaxiBookingAsync(clientId, bookingId, cancel);

    /// <summary>
    /// This overload is forwarded with no eviction, unlike the request overload below, which
    /// inspects the result.
    /// </summary>
    public Task ApproveServiceLineExitAsync(int serviceLineId)
        => _innerClient.ApproveServiceLineExitAsync(serviceLineId);

    // The client's service cache is evicted only when the result shows the service ended.
    public async Task<ApprovedExitDto?> ApproveServiceLineExitAsync(int serviceLineId, ApproveExitRequest request)
    {
        // The inner call runs first; if it throws, no eviction takes place.
        var result = await _innerClient.ApproveServiceLineExitAsync(serviceLineId, request);
        // A null result skips eviction and is returned as null.
        if (result != null)
        {
            // Both checks must pass: an end date with ServiceClientId 42 evicts client 42's
            // entries. A result without an end date, or with an id of 0 or less, leaves the cache
            // as it was.
            if (result.ServiceEndedOn.HasValue && result.ServiceClientId > 0)
                EvictClientServiceChange(result.ServiceClientId);
        }
        // The result goes back to the caller unchanged, whether or not an eviction ran.
        return result;
    }

    // The funder exit notice draft.
    public Task<ExitMailDraftDto> GetServiceLineExitMailAsync(int serviceLineId)
        => _innerClient.GetServiceLineExitMailAsync(serviceLineId);

    /// <summary>
    /// A null template is passed back as null.
    /// </summary>
    public Task<RenewalTemplateDto?> GetRenewalTemplateAsync(int serviceLineId)
        => _innerClient.GetRenewalTemplateAsync(serviceLineId);

    /// <summary>
    /// documentId defaults to null and is forwarded as given.
    /// </summary>
    public Task<ResidentialRateCardDto> GetResidentialRatesAsync(int serviceLineId, DateTime day, int? documentId = null)
        => _innerClient.GetResidentialRatesAsync(serviceLineId, day, documentId);

    // Write methods
    public Task<int> CreateServiceDocumentAsync(CreateServiceDocumentRequest createRequest)
        => _innerClient.CreateServiceDocumentAsync(createRequest);

    /// <summary>
    /// The update is forwarded with no eviction here.
    /// </summary>
    public Task UpdateServiceDocumentAsync(int documentId, UpdateServiceDocumentRequest updateRequest)
        => _innerClient.UpdateServiceDocumentAsync(documentId, updateRequest);

    /// <summary>
    /// The move result comes back from the API unchanged.
    /// </summary>
    public Task<ReissueMoveResultDto> ReissueAndMoveAsync(int documentId, ReissueMoveRequest request)
        => _innerClient.ReissueAndMoveAsync(documentId, request);

    /// <summary>
    /// Overlaps are read fresh for the line on every call.
    /// </summary>
    public Task<List<ServiceOverlapDto>> GetServiceLineOverlapsAsync(int serviceLineId)
        => _innerClient.GetServiceLineOverlapsAsync(serviceLineId);

    /// <summary>
    /// The earlier document's id and the request go to the API as is.
    /// </summary>
    public Task ResolveServiceOverlapAsync(int earlierDocumentId, ResolveServiceOverlapRequest request)
        => _innerClient.ResolveServiceOverlapAsync(earlierDocumentId, request);

    /// <summary>
    /// Delete is forwarded with no eviction in this wrapper.
    /// </summary>
    public Task DeleteServiceDocumentAsync(int documentId)
        => _innerClient.DeleteServiceDocumentAsync(documentId);

    // Master data (Service Lines) — active types always; inactive joined on demand.
    public Task<List<ServiceTypeDto>> GetServiceLineTypesAsync(bool includeInactive = false)
        => _innerClient.GetServiceLineTypesAsync(includeInactive);

    // NASC catalogue.
    public Task<List<NascOptionDto>> GetServiceLineNascsAsync()
        => _innerClient.GetServiceLineNascsAsync();

    // ==========================================
    // Service lines — write/read passthroughs.
    // ==========================================

    // Generic JSON helper for the line-services endpoints that carry no cache behaviour.
    public Task<T> SendJsonAsync<T>(HttpMethod method, string url, object? body, string failure)
        => _innerClient.SendJsonAsync<T>(method, url, body, failure);

    /// <summary>
    /// This overload returns a plain Task, so no response value reaches the caller.
    /// </summary>
    public Task SendJsonAsync(HttpMethod method, string url, object? body, string failure)
        => _innerClient.SendJsonAsync(method, url, body, failure);

    // New service line — evict this client's lines cache on success.
    public async Task<int> CreateServiceLineAsync(CreateServiceLineRequest request)
    {
        // Creation runs first; if it throws, the exception propagates and no eviction happens.
        var newId = await _innerClient.CreateServiceLineAsync(request);
        // The client id comes from the request, not the response, and eviction runs after every
        // create that returns.
        EvictClientServiceChange(request.ServiceClientId);
        // The new line's id from the API is handed back unchanged.
        return newId;
    }

    /// <summary>
    /// Unlike create, update is forwarded with no eviction.
    /// </summary>
    public Task UpdateServiceLineAsync(int serviceLineId, UpdateServiceLineRequest request)
        => _innerClient.UpdateServiceLineAsync(serviceLineId, request);

    /// <summary>
    /// Delete is forwarded with no eviction.
    /// </summary>
    public Task DeleteServiceLineAsync(int serviceLineId)
        => _innerClient.DeleteServiceLineAsync(serviceLineId);

    /// <summary>
    /// A null document is passed back as null.
    /// </summary>
    public Task<ServiceDocumentDetailDto?> GetServiceDocumentByIdAsync(int documentId)
        => _innerClient.GetServiceDocumentByIdAsync(documentId);

    // ==========================================
    // Line funding + Planned purchases passthroughs.
    // ==========================================
    public Task<ServiceLineFundingDto?> GetServiceLineFundingAsync(int serviceLineId)
        => _innerClient.GetServiceLineFundingAsync(serviceLineId);

    /// <summary>
    /// Planned purchases are read fresh for each line.
    /// </summary>
    public Task<List<PlannedPurchaseDto>> GetPlannedPurchasesAsync(int serviceLineId)
        => _innerClient.GetPlannedPurchasesAsync(serviceLineId);

    // Create — returns the new id.
    public Task<int> CreatePlannedPurchaseAsync(int serviceLineId, SavePlannedPurchaseRequest requestBody)
        => _innerClient.CreatePlannedPurchaseAsync(serviceLineId, requestBody);

    // Edit.
    public Task UpdatePlannedPurchaseAsync(int purchaseId, SavePlannedPurchaseRequest requestBody)
        => _innerClient.UpdatePlannedPurchaseAsync(purchaseId, requestBody);

    /// <summary>
    /// The request is forwarded with the line id and returns no value.
    /// </summary>
    public Task AddAdminPercentageAsync(int serviceLineId, AddAdminPercentageRequest request)
        => _innerClient.AddAdminPercentageAsync(serviceLineId, request);

    /// <summary>
    /// The purchases value is passed through as given.
    /// </summary>
    public Task SetServicesPurchasedAsync(int serviceLineId, ServicePurchase purchases)
        => _innerClient.SetServicesPurchasedAsync(serviceLineId, purchases);

    // The line's claim periods — read fresh, the usual passthrough.
    public Task<List<ClaimPeriodSummaryDto>> GetClaimPeriodsForLineAsync(int serviceLineId)
        => _innerClient.GetClaimPeriodsForLineAsync(serviceLineId);

    // This read passes straight through to the server.
    public Task<ServiceDocumentClaimsDto> GetClaimsForDocumentAsync(int serviceDocumentId)
        => _innerClient.GetClaimsForDocumentAsync(serviceDocumentId);

    // The pre-sign support projection — a read, so it passes straight through.
    public Task<SupportProjectionDto?> GetSupportProjectionAsync(int serviceDocumentId)
        => _innerClient.GetSupportProjectionAsync(serviceDocumentId);

    // The funding-and-claims ledger movements — a read, so it passes straight through.
    public Task<List<FundingMovementDto>> GetLedgerMovementsAsync(int serviceDocumentId)
        => _innerClient.GetLedgerMovementsAsync(serviceDocumentId);

    // Funded authorisations — a read, so it passes straight through.
    public Task<FundedAuthorisationSearchDto> SearchFundedAuthorisationsAsync(string query, int take = 8)
        => _innerClient.SearchFundedAuthorisationsAsync(query, take);

    /// <summary>
    /// A null authorisation is handed back as null.
    /// </summary>
    public Task<FundedAuthorisationDto?> GetFundedAuthorisationAsync(int serviceDocumentId)
        => _innerClient.GetFundedAuthorisationAsync(serviceDocumentId);

    // An adjustment is a ledger movement; forwarded as is.
    public Task<(string? ReferenceNumber, string? Refusal)> CreateAdjustmentAsync(CreateAdjustmentRequest request)
        => _innerClient.CreateAdjustmentAsync(request);
}
