/*
 * Implements a long run of interface members for this part of the cached Raldalio API client, each
 * handing its arguments straight to the inner client and returning that client's task as is. None
 * of these members reads or writes the memory cache, so every call reaches the inner client. Every
 * result, error or null comes back exactly as the inner client produced it. The members share no
 * state beyond the inner client, take no locks and need no order of calls among themselves.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Staffing;
using Raldalio.Application.DTOs.Pharmacies;
using Raldalio.Application.DTOs.PlatformAdmin;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Access;
using Microsoft.Extensions.Caching.Memory;

namespace Raldalio.Client;

public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    /// <summary>
    /// Like every member below, this is an expression-bodied forward with no async or await, so the
    /// task from the inner client is returned itself. A fault or cancellation inside that task
    /// reaches the caller unchanged. An exception the inner method throws before handing back a
    /// task is raised here at the call rather than stored in a task.
    /// </summary>
    public Task<IReadOnlyList<OfflineDeviceDto>> GetOfflineDevicesAsync() => _innerClient.GetOfflineDevicesAsync();
    public Task<OfflineDeviceDto> ApproveOfflineDeviceAsync(Guid deviceId) => _innerClient.ApproveOfflineDeviceAsync(deviceId);
    /// <summary>
    /// The reason string is passed on without any check, so a null or empty reason reaches the
    /// inner client as given. The same holds for the reason arguments of the suspend, bar, restore
    /// and own-device methods that follow.
    /// </summary>
    public Task<OfflineDeviceDto> WithdrawOfflineDeviceAsync(Guid deviceId, string reason) => _innerClient.WithdrawOfflineDeviceAsync(deviceId, reason);
    public Task<OfflineDeviceDto> SuspendOfflineDeviceAsync(Guid deviceId, string reason) => _innerClient.SuspendOfflineDeviceAsync(deviceId, reason);
    /// <summary>
    /// The reason and the lostOrStolen flag both travel to the inner client as they are; this
    /// method adds no rule linking them.
    /// </summary>
    public Task<OfflineDeviceDto> BarOfflineDeviceAsync(Guid deviceId, string reason, bool lostOrStolen) => _innerClient.BarOfflineDeviceAsync(deviceId, reason, lostOrStolen);
    public Task<OfflineDeviceDto> RestoreOfflineDeviceAsync(Guid deviceId, string reason) => _innerClient.RestoreOfflineDeviceAsync(deviceId, reason);
    public Task<IReadOnlyList<OwnOfflineDeviceDto>> GetMyOfflineDevicesAsync() => _innerClient.GetMyOfflineDevicesAsync();
    public Task<OwnOfflineDeviceDto> WithdrawMyOfflineDeviceAsync(Guid deviceId, string reason) => _innerClient.WithdrawMyOfflineDeviceAsync(deviceId, reason);
    public Task<OwnOfflineDeviceDto> ReportMyOfflineDeviceLostAsync(Guid deviceId, string reason) => _innerClient.ReportMyOfflineDeviceLostAsync(deviceId, reason);
    public Task<OfflineSettingsDto> GetOfflineRegisterSettingsAsync() => _innerClient.GetOfflineRegisterSettingsAsync();
    /// <summary>
    /// The save request goes straight through, and the returned settings are the inner client's
    /// value. The get method above is not cached either, so a read after this save goes to the
    /// inner client again.
    /// </summary>
    public Task<OfflineSettingsDto> SaveOfflineRegisterSettingsAsync(UpdateOfflineSettingsRequest request) => _innerClient.SaveOfflineRegisterSettingsAsync(request);
    /// <summary>
    /// The channel string and the AppTicks value are forwarded as they stand; no channel is checked
    /// or rejected here.
    /// </summary>
    public Task<SendInvitationResultDto> SendAccessInvitationAsync(int userId, string channel, AppTicks apps) => _innerClient.SendAccessInvitationAsync(userId, channel, apps);
    public Task<NewStaffSettingsDto> GetNewStaffSettingsAsync() => _innerClient.GetNewStaffSettingsAsync();
    public Task<NewStaffSettingsDto> SaveNewStaffSettingsAsync(UpdateNewStaffSettingsRequest request) => _innerClient.SaveNewStaffSettingsAsync(request);
    /// <summary>
    /// Each phone-preparation method from here to ActivatePreparedPhoneAsync is an independent
    /// forward. No order between these steps is enforced here, and no token or state from one call
    /// is kept for the next.
    /// </summary>
    public Task<PreparePhoneResultDto> PreparePhoneAsync(int userId) => _innerClient.PreparePhoneAsync(userId);
    public Task CancelPhonePreparationAsync(int userId) => _innerClient.CancelPhonePreparationAsync(userId);
    public Task<PhonePrepareTakeResponse> TakePhonePreparationAsync(PhonePrepareTakeRequest request) => _innerClient.TakePhonePreparationAsync(request);
    /// <summary>
    /// The token goes on to the inner client with no null, empty or format check in this method.
    /// </summary>
    public Task<PhonePrepareStatusResponse> GetPhonePreparationStatusAsync(string token) => _innerClient.GetPhonePreparationStatusAsync(token);
    public Task<PhonePrepareSendResponse> SendPhoneActivationKeyAsync(string token) => _innerClient.SendPhoneActivationKeyAsync(token);
    public Task<PhonePrepareActivateResponse> ActivatePreparedPhoneAsync(PhonePrepareActivateRequest request) => _innerClient.ActivatePreparedPhoneAsync(request);
    public Task<MakeTestPersonResultDto> MakeTestPersonAsync(MakeTestPersonRequest request) => _innerClient.MakeTestPersonAsync(request);
    public Task<StartAgainResultDto> StartTestPersonAgainAsync(int userId) => _innerClient.StartTestPersonAgainAsync(userId);
    public Task<PlatformMeDto> GetPlatformMeAsync() => _innerClient.GetPlatformMeAsync();
    /// <summary>
    /// The organisation list is fetched afresh on each call, since nothing here keeps it between
    /// calls.
    /// </summary>
    public Task<List<OrganisationListItemDto>> GetOrganisationsAsync() => _innerClient.GetOrganisationsAsync();
    public Task<OrganisationModulesDto> GetOrganisationModulesAsync(Guid tenantId) => _innerClient.GetOrganisationModulesAsync(tenantId);
    public Task<OrganisationClientsDto> GetOrganisationClientsAsync(Guid tenantId) => _innerClient.GetOrganisationClientsAsync(tenantId);
    /// <summary>
    /// Default parameter values are bound at the call site from the static type used. A call
    /// through IRaldalioApiClient takes the interface's default for page, not this 1. The same
    /// holds for every optional parameter in this class.
    /// </summary>
    public Task<ModuleHistoryPageDto> GetOrganisationModuleHistoryAsync(Guid tenantId, int page = 1) => _innerClient.GetOrganisationModuleHistoryAsync(tenantId, page);
    /// <summary>
    /// Preview and switch are separate forwards, and nothing from a preview is kept here. The
    /// switch call carries only its own tenant id, key and request.
    /// </summary>
    public Task<ModuleSwitchPreviewDto> PreviewModuleSwitchAsync(Guid tenantId, string key, bool on) => _innerClient.PreviewModuleSwitchAsync(tenantId, key, on);
    public Task<ModuleSwitchResultDto> SwitchOrganisationModuleAsync(Guid tenantId, string key, SwitchModuleRequest request) => _innerClient.SwitchOrganisationModuleAsync(tenantId, key, request);
    public Task<OutlookCalendarStateDto> GetOutlookCalendarAsync() => _innerClient.GetOutlookCalendarAsync();
    public Task<OutlookCalendarResultDto> LinkOutlookCalendarAsync(OutlookCalendarLinkRequest request) => _innerClient.LinkOutlookCalendarAsync(request);
    public Task<OutlookCalendarResultDto> SaveOutlookCalendarChoicesAsync(OutlookCalendarChoicesRequest request) => _innerClient.SaveOutlookCalendarChoicesAsync(request);
    public Task<OutlookCalendarResultDto> UnlinkOutlookCalendarAsync() => _innerClient.UnlinkOutlookCalendarAsync();
    public Task<OutlookCalendarResultDto> MatchOutlookCalendarAsync() => _innerClient.MatchOutlookCalendarAsync();
    /// <summary>
    /// The result type is nullable, and a null from the inner client is handed back as null for the
    /// caller to handle. The same holds for every nullable return further down.
    /// </summary>
    public Task<ApptOutlookEventDto?> GetOutlookEventAsync(int id) => _innerClient.GetOutlookEventAsync(id);
    public Task<OutlookMakePlannedResultDto> MakePlannedFromOutlookAsync(OutlookMakePlannedRequest request) => _innerClient.MakePlannedFromOutlookAsync(request);
    public Task<OutlookCalendarSettingsDto> GetOutlookCalendarSettingsAsync() => _innerClient.GetOutlookCalendarSettingsAsync();
    public Task<OutlookCalendarSettingsDto> SaveOutlookCalendarSettingsAsync(OutlookCalendarSettingsDto request) => _innerClient.SaveOutlookCalendarSettingsAsync(request);
    public Task<OwnShiftDetailDto?> GetOwnShiftAsync(int shiftId) => _innerClient.GetOwnShiftAsync(shiftId);
    public Task<OwnBookChoicesDto?> GetOwnBookChoicesAsync(int clientId, DateTime date) => _innerClient.GetOwnBookChoicesAsync(clientId, date);
    /// <summary>
    /// CheckOwnShiftAsync and SaveOwnShiftAsync take the same request type, but nothing here ties a
    /// check to a later save. A save is forwarded whether or not a check came first or what it
    /// returned.
    /// </summary>
    public Task<OwnBookCheckDto> CheckOwnShiftAsync(OwnShiftSaveRequest request) => _innerClient.CheckOwnShiftAsync(request);
    public Task<OwnShiftSavedDto> SaveOwnShiftAsync(OwnShiftSaveRequest request) => _innerClient.SaveOwnShiftAsync(request);
    public Task<OwnShiftSavedDto> CancelOwnShiftAsync(OwnShiftCancelRequest request) => _innerClient.CancelOwnShiftAsync(request);
    public Task<OwnRosterWeekDto?> GetOwnRosterWeekAsync(int clientId, DateTime date) => _innerClient.GetOwnRosterWeekAsync(clientId, date);
    public Task<OwnSharingDto?> GetOwnSharingAsync(int clientId) => _innerClient.GetOwnSharingAsync(clientId);
    public Task<OwnSharingDto> ShareOwnRosterAsync(OwnShareRequest request) => _innerClient.ShareOwnRosterAsync(request);
    public Task<OwnSharingDto> UnshareOwnRosterAsync(OwnShareRequest request) => _innerClient.UnshareOwnRosterAsync(request);
    public Task<List<OwnWorkClientDto>> GetOwnWorkClientsAsync() => _innerClient.GetOwnWorkClientsAsync();
    /// <summary>
    /// The from and to dates are passed on as given. There is no check here that from is before to,
    /// and their DateTime Kind is not changed.
    /// </summary>
    public Task<OwnWorkDto?> GetOwnWorkAsync(int clientId, DateTime from, DateTime to) => _innerClient.GetOwnWorkAsync(clientId, from, to);
    public Task<OwnInvoiceDto> SendOwnInvoiceAsync(int clientId) => _innerClient.SendOwnInvoiceAsync(clientId);
    public Task<List<OwnInvoiceDto>> GetOwnInvoicesAsync() => _innerClient.GetOwnInvoicesAsync();
    public Task<OwnInvoiceDto?> GetOwnInvoiceAsync(int invoiceId) => _innerClient.GetOwnInvoiceAsync(invoiceId);
    public Task<OwnInvoiceDto?> ApproveOwnInvoiceAsync(int invoiceId) => _innerClient.ApproveOwnInvoiceAsync(invoiceId);
    public Task<OwnInvoiceDto?> ReturnOwnInvoiceAsync(int invoiceId, string reason) => _innerClient.ReturnOwnInvoiceAsync(invoiceId, reason);
    /// <summary>
    /// A null result means the whole tuple is absent, so callers must test HasValue before reading
    /// Bytes or FileName. The pay-run file methods below return a non-nullable tuple instead.
    /// </summary>
    public Task<(byte[] Bytes, string FileName)?> GetOwnInvoicePdfAsync(int invoiceId) => _innerClient.GetOwnInvoicePdfAsync(invoiceId);
    /// <summary>
    /// The passkey methods forward the token they receive. When the caller leaves it out, default
    /// is CancellationToken.None, so the inner call it reaches can never be cancelled.
    /// </summary>
    public Task<PhoneCall<PasskeyOptionsResponse>> GetPasskeySetUpOptionsAsync(CancellationToken cancellationToken = default) => _innerClient.GetPasskeySetUpOptionsAsync(cancellationToken);
    public Task<PhoneCall<ComputerSetUpResponse>> SetUpPasskeyAsync(PasskeyAnswerRequest answer, string browser, CancellationToken cancellationToken = default) => _innerClient.SetUpPasskeyAsync(answer, browser, cancellationToken);
    public Task<PhoneCall<PasskeyOptionsResponse>> GetPasskeySignInOptionsAsync(CancellationToken cancellationToken = default) => _innerClient.GetPasskeySignInOptionsAsync(cancellationToken);
    public Task<PhoneCall<ComputerSignInResponse>> SignInWithPasskeyAsync(PasskeyAnswerRequest answer, string browser, CancellationToken cancellationToken = default) => _innerClient.SignInWithPasskeyAsync(answer, browser, cancellationToken);
    public Task<PhoneCall<List<PasskeyDto>>> GetMyPasskeysAsync(CancellationToken cancellationToken = default) => _innerClient.GetMyPasskeysAsync(cancellationToken);
    public Task<PhoneCall<ComputerRemovedResponse>> RemovePasskeyAsync(Guid id, CancellationToken cancellationToken = default) => _innerClient.RemovePasskeyAsync(id, cancellationToken);
    /// <summary>
    /// A null start is forwarded as null rather than being replaced with a date here; choosing a
    /// date for it is left to the inner client.
    /// </summary>
    public Task<PayComparisonDto> GetPayComparisonAsync(DateTime? start = null) => _innerClient.GetPayComparisonAsync(start);
    public Task<PayComparisonPersonDto> GetPayComparisonPersonAsync(int userId, DateTime? start = null) => _innerClient.GetPayComparisonPersonAsync(userId, start);
    public Task<ApptStartPayQueryResultDto> StartPayQueryAsync(ApptStartPayQueryRequest request) => _innerClient.StartPayQueryAsync(request);
    public Task<ApptPayQueryShiftDto?> GetPayQueryShiftAsync(int recordId) => _innerClient.GetPayQueryShiftAsync(recordId);
    public Task<List<PayRunPayQueryDto>> GetPayRunPayQueriesAsync() => _innerClient.GetPayRunPayQueriesAsync();
    /// <summary>
    /// Settle and decline take different request types but share a result type. Each makes a single
    /// forward with no retry, so a failure surfaces once through the returned task.
    /// </summary>
    public Task<PayRunPayQueryResult> SettlePayQueryAsync(PayRunSettlePayQueryRequest request) => _innerClient.SettlePayQueryAsync(request);
    public Task<PayRunPayQueryResult> DeclinePayQueryAsync(PayRunDeclinePayQueryRequest request) => _innerClient.DeclinePayQueryAsync(request);
    public Task<PayrollHolidaysDto> GetPayrollHolidaysAsync() => _innerClient.GetPayrollHolidaysAsync();
    public Task<PayrollHolidayDecideResultDto> DecidePayrollHolidaysAsync(PayrollHolidayDecideRequest request) => _innerClient.DecidePayrollHolidaysAsync(request);
    public Task<PayrollLockingDto> GetPayrollLockingAsync() => _innerClient.GetPayrollLockingAsync();
    public Task<ApptApproveSuggestedResultDto> PayrollApproveAsync(PayrollApproveRequest request) => _innerClient.PayrollApproveAsync(request);
    public Task<PayrollRemindResultDto> RemindApprovalsAsync(PayrollRemindRequest request) => _innerClient.RemindApprovalsAsync(request);
    public Task<PayrollApprovalsDueResultDto> UpdateApprovalsDueAsync(PayrollApprovalsDueRequest request) => _innerClient.UpdateApprovalsDueAsync(request);
    public Task<ApprovalsDueDto> GetApprovalsDueAsync() => _innerClient.GetApprovalsDueAsync();
    public Task<PayRunPeriodDto?> GetPayRunPeriodAsync(DateTime? start = null) => _innerClient.GetPayRunPeriodAsync(start);
    public Task<PayRunLinesDto> GetPayRunLinesAsync(DateTime start, DateTime end) => _innerClient.GetPayRunLinesAsync(start, end);
    /// <summary>
    /// The returned tuple is not nullable, so unlike the own-invoice PDF there is no null case to
    /// test at this point. The overrideRules flag is sent exactly as received.
    /// </summary>
    public Task<(byte[] Bytes, string FileName)> GetPayRunFileAsync(DateTime start, DateTime end, bool overrideRules = false) => _innerClient.GetPayRunFileAsync(start, end, overrideRules);
    public Task<List<PayRunRecordDto>> GetPayRunHistoryAsync() => _innerClient.GetPayRunHistoryAsync();
    public Task<(byte[] Bytes, string FileName)> GetPayRunHistoryFileAsync(int id) => _innerClient.GetPayRunHistoryFileAsync(id);
    public Task<PayRunLinesDto?> GetPayRunHistoryLinesAsync(int id) => _innerClient.GetPayRunHistoryLinesAsync(id);
    public Task<PayRunPayExpensesResult> PayRunPayExpensesAsync(PayRunPayExpensesRequest request) => _innerClient.PayRunPayExpensesAsync(request);
    public Task<List<PayRunCashOutDto>> GetPayRunCashOutsAsync() => _innerClient.GetPayRunCashOutsAsync();
    public Task<List<PayRunLeaveInAdvanceDto>> GetPayRunLeaveInAdvanceAsync() => _innerClient.GetPayRunLeaveInAdvanceAsync();
    public Task<List<PayrollExpenseDto>> GetPayrollExpensesAsync() => _innerClient.GetPayrollExpensesAsync();
    public Task<List<PayExpenseDto>> GetPayExpensesAsync() => _innerClient.GetPayExpensesAsync();
    public Task<PayFileRunsDto?> GetPayFileRunsAsync() => _innerClient.GetPayFileRunsAsync();
    public Task<List<PayChangeClaimDto>> GetPayChangesAsync() => _innerClient.GetPayChangesAsync();
    public Task<List<HolidayConflictDto>?> GetHolidayConflictsAsync() => _innerClient.GetHolidayConflictsAsync();
    public Task<DashboardResponseDto?> GetDashboardAsync() => _innerClient.GetDashboardAsync();
    public Task<List<MyTeamSessionDto>?> GetMyTeamAsync() => _innerClient.GetMyTeamAsync();
    public Task<List<MyResourceMemberDto>?> GetMyResourceAsync() => _innerClient.GetMyResourceAsync();
    public Task<List<StaffApplicationDto>?> GetStaffApplicationsAsync() => _innerClient.GetStaffApplicationsAsync();
    public Task<PayRunPayCashOutsResult> PayRunPayCashOutsAsync(PayRunPayCashOutsRequest request) => _innerClient.PayRunPayCashOutsAsync(request);
    /// <summary>
    /// The date is sent as given. The returned DateTime is the inner client's value, not the
    /// argument echoed back by this method.
    /// </summary>
    public Task<DateTime> SetPayrollLockDateAsync(DateTime date) => _innerClient.SetPayrollLockDateAsync(date);
    public Task<PayRunCloseResult> ClosePayRunAsync(int runId) => _innerClient.ClosePayRunAsync(runId);
    public Task<PayRunCloseCheckDto> GetPayRunCloseCheckAsync(int runId) => _innerClient.GetPayRunCloseCheckAsync(runId);
    public Task<PayRunKeyLateResult> PayRunKeyLateAsync(PayRunKeyLateRequest request) => _innerClient.PayRunKeyLateAsync(request);
    public Task<List<PayRateRowDto>> GetPayRatesAsync() => _innerClient.GetPayRatesAsync();
    public Task<PayRatesImportDto> ImportPayRatesAsync(PayRatesImportRequest request) => _innerClient.ImportPayRatesAsync(request);
    public Task<PayRateSetResult> SetPayRateAsync(PayRateSetRequest request) => _innerClient.SetPayRateAsync(request);
    /// <summary>
    /// Leaving useAccrued out passes null to the inner client. An empty list is a distinct value
    /// and is forwarded as empty.
    /// </summary>
    public Task<List<PayrollLeaveAdjustmentDto>> CalculatePayRunLeaveAsync(DateTime start, DateTime end, IReadOnlyList<UseAccruedLeave>? useAccrued = null) => _innerClient.CalculatePayRunLeaveAsync(start, end, useAccrued);
    /// <summary>
    /// Fix and process both accept leave-adjustment rows, such as the list returned by
    /// CalculatePayRunLeaveAsync, and return the inner client's list of ints. The same list
    /// reference is passed on; nothing here copies or filters the rows.
    /// </summary>
    public Task<List<int>> FixPayRunLeaveAsync(IReadOnlyList<PayrollLeaveAdjustmentDto> rows) => _innerClient.FixPayRunLeaveAsync(rows);
    public Task<List<int>> ProcessPayRunLeaveAsync(IReadOnlyList<PayrollLeaveAdjustmentDto> rows) => _innerClient.ProcessPayRunLeaveAsync(rows);
    public Task<List<PayRunNewStaffDto>> GetPayRunNewStaffAsync(DateTime start, DateTime end) => _innerClient.GetPayRunNewStaffAsync(start, end);
    public Task<List<PayRunLeaveFixDto>> GetPayRunLeaveFixesAsync(DateTime start, DateTime end) => _innerClient.GetPayRunLeaveFixesAsync(start, end);
    /// <summary>
    /// The operationId string and the int result both pass through with no check, so an unknown or
    /// empty id is left for the inner client to handle.
    /// </summary>
    public Task<int> UndoPayRunLeaveFixAsync(string operationId) => _innerClient.UndoPayRunLeaveFixAsync(operationId);
    public Task<List<PayrollDetailChangeDto>> GetPayrollDetailChangesAsync(DateTime? since = null) => _innerClient.GetPayrollDetailChangesAsync(since);
    /// <summary>
    /// This returns a plain Task, so the caller learns only whether it completed or failed; no
    /// value comes back.
    /// </summary>
    public Task SetPayrollDetailChangeEnteredAsync(int id, bool entered) => _innerClient.SetPayrollDetailChangeEnteredAsync(id, entered);
    /// <summary>
    /// The skip and take values reach the inner client without range checks. For example, skip 50
    /// and take 25 are sent as 50 and 25, and negative or zero values are not rejected here.
    /// </summary>
    public Task<ApptTimesheetsDto?> GetPayRunTimesheetsAsync(DateTime start, DateTime end, int skip, int take) => _innerClient.GetPayRunTimesheetsAsync(start, end, skip, take);
    public Task<PersonNotesDto?> GetPersonNotesLatestAsync(int userId, int take) => _innerClient.GetPersonNotesLatestAsync(userId, take);
    public Task<PharmaciesCentreDto> GetPharmaciesCentreAsync() => _innerClient.GetPharmaciesCentreAsync();
    /// <summary>
    /// The waiting count is an int from the inner client. It is not cached, so each poll makes a
    /// fresh call.
    /// </summary>
    public Task<int> GetPharmacyRequestsWaitingAsync() => _innerClient.GetPharmacyRequestsWaitingAsync();
    public Task<PharmacyWriteResultDto> ApprovePharmacyRequestAsync(int requestId) => _innerClient.ApprovePharmacyRequestAsync(requestId);
    /// <summary>
    /// The requestId and the decline request are sent as separate arguments, and this method does
    /// not check that they agree.
    /// </summary>
    public Task<PharmacyWriteResultDto> DeclinePharmacyRequestAsync(int requestId, PharmacyDeclineRequest request) => _innerClient.DeclinePharmacyRequestAsync(requestId, request);
    public Task<PharmacyWriteResultDto> SetPharmacyPersonActiveAsync(int personId, PharmacyPersonActiveRequest request) => _innerClient.SetPharmacyPersonActiveAsync(personId, request);
    public Task<PharmacyWriteResultDto> CreatePharmacyAsync(PharmacySaveRequest request) => _innerClient.CreatePharmacyAsync(request);
    public Task<PharmacyWriteResultDto> UpdatePharmacyAsync(int pharmacyId, PharmacySaveRequest request) => _innerClient.UpdatePharmacyAsync(pharmacyId, request);
    public Task<PharmacyWriteResultDto> AssignPharmacyClientAsync(PharmacyAssignClientRequest request) => _innerClient.AssignPharmacyClientAsync(request);
    public Task<PharmacyWriteResultDto> EndPharmacyClientAsync(int scopeId) => _innerClient.EndPharmacyClientAsync(scopeId);
    public Task<PharmacyLoginResultDto> SwitchPharmacyLoginOnAsync(int pharmacyId) => _innerClient.SwitchPharmacyLoginOnAsync(pharmacyId);
    public Task<PharmacyLoginResultDto> SwitchPharmacyLoginOffAsync(int pharmacyId) => _innerClient.SwitchPharmacyLoginOffAsync(pharmacyId);
    public Task<PharmacyLoginResultDto> NewPharmacyLoginPasswordAsync(int pharmacyId) => _innerClient.NewPharmacyLoginPasswordAsync(pharmacyId);
    public Task<PharmacySittingDto?> GetPharmacySittingAsync() => _innerClient.GetPharmacySittingAsync();
    public Task<PharmacyAppResultDto> SubmitPharmacyAccountRequestAsync(PharmacyAccountRequest request) => _innerClient.SubmitPharmacyAccountRequestAsync(request);
    /// <summary>
    /// Like every member above, this only forwards. Resending a code for the same requestId twice
    /// makes two inner calls, since nothing here drops duplicates.
    /// </summary>
    public Task<PharmacyAppResultDto> ResendPharmacyRequestCodeAsync(int requestId) => _innerClient.ResendPharmacyRequestCodeAsync(requestId);
}
