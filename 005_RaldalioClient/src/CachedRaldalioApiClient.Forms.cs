/*
 * Forwards the dashboard-default, demo, forms, staff-invitation, funding-rate, governance and
 * public-holiday calls of IRaldalioApiClient to _innerClient. Each method passes its arguments
 * through in the same order and returns the inner task as it is. No member here reads or stores a
 * cached value, awaits, wraps or converts a result, so every result, null and exception comes from
 * _innerClient unchanged. The members share no state besides _innerClient and impose no call order
 * of their own.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Core.Dashboards;
using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.Demo;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.PublicHolidays;

namespace Raldalio.Client;

public partial class CachedRaldalioApiClient : IRaldalioApiClient {
    /// <summary>
    /// Target strings go to _innerClient without trimming or checks, so an empty target reaches it
    /// exactly as given.
    /// </summary>
    public Task<List<DashboardDefaultTargetDto>> GetDashboardDefaultsAsync() => _innerClient.GetDashboardDefaultsAsync();
    /// <summary>
    /// The DashboardTabs returned is whatever _innerClient produces. The tabs argument is not
    /// echoed back by this wrapper.
    /// </summary>
    public Task<DashboardTabs> SetDashboardDefaultAsync(string target, DashboardTabs tabs) => _innerClient.SetDashboardDefaultAsync(target, tabs);
    public Task RemoveDashboardDefaultAsync(string target) => _innerClient.RemoveDashboardDefaultAsync(target);

    /// <summary>
    /// These demo calls take no arguments. OpenDemoAsync can complete with a null TenantDto, and
    /// nothing here substitutes a value, so callers must handle null themselves.
    /// </summary>
    public Task<List<DemoOutboxMessageDto>> GetDemoOutboxAsync() => _innerClient.GetDemoOutboxAsync();
    public Task<List<DemoScenarioDto>> GetDemoScenariosAsync() => _innerClient.GetDemoScenariosAsync();
    public Task<List<DemoRoleDto>> GetDemoRolesAsync() => _innerClient.GetDemoRolesAsync();
    public Task<TenantDto?> OpenDemoAsync() => _innerClient.OpenDemoAsync();

    /// <summary>
    /// The nullable search text is forwarded as is, so only _innerClient decides how a null search
    /// differs from an empty one.
    /// </summary>
    public Task<List<FormPersonChoiceDto>> GetFormPeopleAsync(int recordId, string fieldKey, string? search)
        => _innerClient.GetFormPeopleAsync(recordId, fieldKey, search);
    public Task<List<FormPersonChoiceDto>> GetFormPeopleToAskAsync(int recordId, string? search)
        => _innerClient.GetFormPeopleToAskAsync(recordId, search);
    /// <summary>
    /// A null FormPolicyDto or FormPolicyFileDto from _innerClient passes straight through, so
    /// callers must check for null before use.
    /// </summary>
    public Task<FormPolicyDto?> GetFormPolicyAsync(int recordId, string fieldKey)
        => _innerClient.GetFormPolicyAsync(recordId, fieldKey);
    public Task<FormPolicyFileDto?> GetFormPolicyFileAsync(int recordId, string fieldKey)
        => _innerClient.GetFormPolicyFileAsync(recordId, fieldKey);
    public Task<FormsViewerDto?> GetFormsViewerAsync() => _innerClient.GetFormsViewerAsync();
    public Task<List<FormListRowDto>> GetFormsAsync() => _innerClient.GetFormsAsync();
    public Task<List<FormOwedDto>> GetFormsOwedAsync() => _innerClient.GetFormsOwedAsync();
    public Task<List<FormListRowDto>> GetClientFormsAsync(int clientId) => _innerClient.GetClientFormsAsync(clientId);
    public Task<List<FormListRowDto>> GetStaffFormsAsync(int staffId) => _innerClient.GetStaffFormsAsync(staffId);
    public Task<List<FormListRowDto>> GetCriticalFormsAsync() => _innerClient.GetCriticalFormsAsync();
    /// <summary>
    /// A null FormRecordDto comes from _innerClient unchanged. This wrapper does not turn it into
    /// an exception.
    /// </summary>
    public Task<FormRecordDto?> GetFormAsync(int id) => _innerClient.GetFormAsync(id);
    /// <summary>
    /// Each form move returns the inner Task&lt;FormMoveResultDto&gt; object itself, because these
    /// are expression-bodied members without async. An exception that the inner method throws
    /// before it hands back a task therefore surfaces at this call, not when the task is awaited.
    /// </summary>
    public Task<FormMoveResultDto> StartFormAsync(StartFormRequest request) => _innerClient.StartFormAsync(request);
    public Task<FormMoveResultDto> SaveFormAnswersAsync(int id, SaveFormAnswersRequest request) => _innerClient.SaveFormAnswersAsync(id, request);
    /// <summary>
    /// SubmitFormAsync takes the same SaveFormAnswersRequest type as SaveFormAnswersAsync. The only
    /// difference here is which inner method is called.
    /// </summary>
    public Task<FormMoveResultDto> SubmitFormAsync(int id, SaveFormAnswersRequest request) => _innerClient.SubmitFormAsync(id, request);
    public Task<FormMoveResultDto> DecideFormAsync(int id, FormDecideRequest request) => _innerClient.DecideFormAsync(id, request);
    public Task<List<FormIssuableDto>> GetFormIssuableAsync(int id) => _innerClient.GetFormIssuableAsync(id);
    public Task<List<FormIssuableDto>> GetFormReturnableAsync(int id) => _innerClient.GetFormReturnableAsync(id);
    public Task<bool> ClearFormLineAsync(int id) => _innerClient.ClearFormLineAsync(id);
    public Task<FormChangeReviewDto?> GetFormChangesAsync(int id) => _innerClient.GetFormChangesAsync(id);
    /// <summary>
    /// Both the nullable account and the nullable result pass through untouched, so a null account
    /// is not rejected at this layer.
    /// </summary>
    public Task<FormMoveResultDto?> CheckFormChangeBankAsync(int id, string? account)
        => _innerClient.CheckFormChangeBankAsync(id, account);
    /// <summary>
    /// The note is not checked for empty text here. Reply, feedback and withdraw calls each forward
    /// it unchanged to their inner counterparts.
    /// </summary>
    public Task<FormMoveResultDto> ReplyFormAsync(int id, string note) => _innerClient.ReplyFormAsync(id, note);
    public Task<FormMoveResultDto> FormFeedbackAsync(int id, string note) => _innerClient.FormFeedbackAsync(id, note);
    public Task<FormMoveResultDto> WithdrawFormAsync(int id, string note) => _innerClient.WithdrawFormAsync(id, note);
    public Task<FormMoveResultDto> RequestFormCancellationAsync(int id, string reason) => _innerClient.RequestFormCancellationAsync(id, reason);
    /// <summary>
    /// The approve flag and the optional note are forwarded as given. A null note is not replaced
    /// with an empty string.
    /// </summary>
    public Task<FormMoveResultDto> DecideFormCancellationAsync(int id, bool approve, string? note) => _innerClient.DecideFormCancellationAsync(id, approve, note);
    public Task<FormMoveResultDto> AddFormActionAsync(int id, AddFormActionRequest request) => _innerClient.AddFormActionAsync(id, request);
    /// <summary>
    /// This member takes actionId rather than the record id its neighbours take, and forwards that
    /// number as is.
    /// </summary>
    public Task<FormMoveResultDto> FormActionDoneAsync(int actionId, string? note) => _innerClient.FormActionDoneAsync(actionId, note);
    public Task<FormMoveResultDto> RaiseLinkedFormAsync(int id, string typeKey) => _innerClient.RaiseLinkedFormAsync(id, typeKey);
    public Task<FormMoveResultDto> DiscardFormAsync(int id) => _innerClient.DiscardFormAsync(id);
    public Task<FormMoveResultDto> LeftFormDraftAsync(int id) => _innerClient.LeftFormDraftAsync(id);
    /// <summary>
    /// The same List&lt;string&gt; instance is handed on. This wrapper neither copies nor checks
    /// it, so an empty list goes through as given.
    /// </summary>
    public Task<FormMoveResultDto?> CheckFormQuizAsync(int id, string key, List<string> keys)
        => _innerClient.CheckFormQuizAsync(id, key, keys);
    public Task<FormMoveResultDto> AcknowledgeFormQuizAsync(int id, string key)
        => _innerClient.AcknowledgeFormQuizAsync(id, key);
    public Task<FormMoveResultDto> TakeFormQuizAgainAsync(int id) => _innerClient.TakeFormQuizAgainAsync(id);

    /// <summary>
    /// Form types are addressed by string key here, unlike the int-id form records above.
    /// GetFormDesignAsync can yield null.
    /// </summary>
    public Task<List<FormTypeSummaryDto>> GetFormTypesAsync() => _innerClient.GetFormTypesAsync();
    public Task<FormDesignDto?> GetFormDesignAsync(string key) => _innerClient.GetFormDesignAsync(key);
    /// <summary>
    /// The arguments are passed positionally and explicitly, so the defaults declared here decide
    /// what _innerClient receives when a caller omits them. With only a name supplied, the inner
    /// method gets null for survey, copyOf, client and startingDesign, and false for practice. Any
    /// defaults on the inner signature are not used on this path.
    /// </summary>
    public Task<FormSaveResultDto> CreateFormTypeAsync(string name, NewSurveyRequest? survey = null,
        string? copyOf = null, Raldalio.Core.Forms.FormClientRule? client = null, string? startingDesign = null,
        bool practice = false)
        => _innerClient.CreateFormTypeAsync(name, survey, copyOf, client, startingDesign, practice);
    public Task<FormSaveResultDto> DeleteFormTypeAsync(string key) => _innerClient.DeleteFormTypeAsync(key);
    public Task<FormSaveResultDto> SaveFormDraftAsync(string key, SaveFormDraftRequest request)
        => _innerClient.SaveFormDraftAsync(key, request);
    public Task<FormSaveResultDto> DiscardFormDraftAsync(string key)
        => _innerClient.DiscardFormDraftAsync(key);
    public Task<FormSaveResultDto> RestoreShippedFormAsync(string key)
        => _innerClient.RestoreShippedFormAsync(key);
    /// <summary>
    /// A call without confirmed passes false explicitly to _innerClient, so this member's default
    /// is the one that applies.
    /// </summary>
    public Task<FormSaveResultDto> PublishFormAsync(string key, bool confirmed = false)
        => _innerClient.PublishFormAsync(key, confirmed);
    /// <summary>
    /// The days value is not range-checked here. Zero or a negative number reaches _innerClient
    /// unchanged.
    /// </summary>
    public Task<List<FormHistoryRowDto>> GetFormsHistoryAsync(int days)
        => _innerClient.GetFormsHistoryAsync(days);
    /// <summary>
    /// The byte array reference is handed on without any copy made by this wrapper. contentType may
    /// be null, and it is forwarded as null.
    /// </summary>
    public Task<FormMoveResultDto?> UploadFormDocumentAsync(int id, string fieldKey, string fileName,
        string? contentType, byte[] bytes)
        => _innerClient.UploadFormDocumentAsync(id, fieldKey, fileName, contentType, bytes);
    /// <summary>
    /// The tuple from _innerClient is returned as is. ContentType may be null, while Bytes and
    /// FileName are declared non-nullable.
    /// </summary>
    public Task<(byte[] Bytes, string FileName, string? ContentType)> DownloadFormDocumentAsync(int id, Guid documentId)
        => _innerClient.DownloadFormDocumentAsync(id, documentId);
    /// <summary>
    /// The new-staff members are addressed by invitationId and use fully qualified Forms DTO names.
    /// Each returns a nullable result that is passed back without checks.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Forms.NewStaffReviewDto?> GetNewStaffReviewAsync(int invitationId)
        => _innerClient.GetNewStaffReviewAsync(invitationId);
    public Task<Raldalio.Application.DTOs.Forms.InviteResultDto?> CheckNewStaffBankAsync(int invitationId, string? account)
        => _innerClient.CheckNewStaffBankAsync(invitationId, account);
    /// <summary>
    /// Omitting notTheSame sends false explicitly to _innerClient.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Forms.InviteResultDto?> CreateStaffFromFormAsync(int invitationId, bool notTheSame = false)
        => _innerClient.CreateStaffFromFormAsync(invitationId, notTheSame);
    public Task<Raldalio.Application.DTOs.Forms.InviteResultDto?> ApplyNewStaffAsync(int invitationId, Raldalio.Application.DTOs.Forms.ApplyNewStaffRequest request)
        => _innerClient.ApplyNewStaffAsync(invitationId, request);
    public Task<Raldalio.Application.DTOs.Forms.InviteResultDto?> NotHiredAsync(int invitationId)
        => _innerClient.NotHiredAsync(invitationId);
    /// <summary>
    /// Both name and email are nullable and forwarded as given. This wrapper does not require
    /// either one to be set.
    /// </summary>
    public Task<List<Raldalio.Application.DTOs.Forms.PendingPayrollFormDto>> FindPendingPayrollFormsAsync(string? name, string? email)
        => _innerClient.FindPendingPayrollFormsAsync(name, email);
    public Task<Raldalio.Application.DTOs.Forms.PayrollFormValuesDto?> GetPayrollFormValuesAsync(int invitationId)
        => _innerClient.GetPayrollFormValuesAsync(invitationId);
    /// <summary>
    /// Both ids are forwarded unchanged. Neither is checked against the other here.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Forms.InviteResultDto?> LinkNewStaffAsync(int invitationId, int personId)
        => _innerClient.LinkNewStaffAsync(invitationId, personId);

    /// <summary>
    /// The getter and setter for the sending state both return the nullable FormsSendingStateDto
    /// that _innerClient produces. SetFormsSendingAsync forwards the on flag as is.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Forms.FormsSendingStateDto?> GetFormsSendingStateAsync()
        => _innerClient.GetFormsSendingStateAsync();
    public Task<Raldalio.Application.DTOs.Forms.FormsSendingStateDto?> SetFormsSendingAsync(bool on)
        => _innerClient.SetFormsSendingAsync(on);

    public Task<List<Raldalio.Application.DTOs.Forms.NewStaffRowDto>> GetNewStaffAsync()
        => _innerClient.GetNewStaffAsync();
    /// <summary>
    /// The preview and send pairs take the same request type. This wrapper does not link a preview
    /// to a later send, so each call reaches _innerClient independently.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Forms.InvitePreviewDto?> PreviewInviteAsync(Raldalio.Application.DTOs.Forms.InviteRequest request)
        => _innerClient.PreviewInviteAsync(request);
    public Task<Raldalio.Application.DTOs.Forms.InviteResultDto?> SendInviteAsync(Raldalio.Application.DTOs.Forms.InviteRequest request)
        => _innerClient.SendInviteAsync(request);
    public Task<Raldalio.Application.DTOs.Forms.InvitePreviewDto?> PreviewComplaintFormAsync(Raldalio.Application.DTOs.Forms.ComplaintInviteRequest request)
        => _innerClient.PreviewComplaintFormAsync(request);
    public Task<Raldalio.Application.DTOs.Forms.InviteResultDto?> SendComplaintFormAsync(Raldalio.Application.DTOs.Forms.ComplaintInviteRequest request)
        => _innerClient.SendComplaintFormAsync(request);
    /// <summary>
    /// The "again" and revoke calls take only the invitationId and forward it unchanged.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Forms.InvitePreviewDto?> PreviewInviteAgainAsync(int invitationId)
        => _innerClient.PreviewInviteAgainAsync(invitationId);
    public Task<Raldalio.Application.DTOs.Forms.InviteResultDto?> SendInviteAgainAsync(int invitationId)
        => _innerClient.SendInviteAgainAsync(invitationId);
    public Task<Raldalio.Application.DTOs.Forms.InviteResultDto?> RevokeInviteAsync(int invitationId)
        => _innerClient.RevokeInviteAsync(invitationId);
    public Task<List<Raldalio.Application.DTOs.Forms.SentMessageDto>> GetInviteMessagesAsync(int invitationId)
        => _innerClient.GetInviteMessagesAsync(invitationId);
    /// <summary>
    /// Both the form key and the template key are forwarded as strings without checks.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Forms.FormSaveResultDto> ApproveFormTemplateAsync(string key, string templateKey)
        => _innerClient.ApproveFormTemplateAsync(key, templateKey);
    public Task<Raldalio.Application.DTOs.Forms.EmploymentSetupDto?> GetEmploymentSetupAsync()
        => _innerClient.GetEmploymentSetupAsync();
    public Task<Raldalio.Application.DTOs.Forms.EmploymentRecordDto?> GetEmploymentRecordAsync(int invitationId)
        => _innerClient.GetEmploymentRecordAsync(invitationId);

    public Task<List<Raldalio.Application.DTOs.Forms.InductionPlaceDto>> GetInductionPlacesAsync()
        => _innerClient.GetInductionPlacesAsync();

    /// <summary>
    /// Funding reads and writes return nullable DTOs from _innerClient. Null results are not
    /// replaced here.
    /// </summary>
    public Task<FunderRatesDto?> GetFunderRatesAsync() => _innerClient.GetFunderRatesAsync();
    public Task<RateWriteResultDto?> AddRateVersionAsync(AddRateVersionRequest request) => _innerClient.AddRateVersionAsync(request);
    public Task<RateWriteResultDto?> WithdrawRateVersionAsync(WithdrawRateVersionRequest request) => _innerClient.WithdrawRateVersionAsync(request);
    public Task<RateWriteResultDto?> SavePlaceFundingAsync(int placeId, SavePlaceFundingRequest request) => _innerClient.SavePlaceFundingAsync(placeId, request);
    /// <summary>
    /// The nullable regionId is forwarded as is. A null region reaches _innerClient as null rather
    /// than as zero.
    /// </summary>
    public Task<RateWriteResultDto?> SaveFunderRegionAsync(int? regionId, SaveFunderRegionRequest request) => _innerClient.SaveFunderRegionAsync(regionId, request);

    /// <summary>
    /// GetGovernanceAsync can complete with null, and callers receive it unchanged.
    /// </summary>
    public Task<GovCentreDto?> GetGovernanceAsync() => _innerClient.GetGovernanceAsync();
    /// <summary>
    /// Unlike the form upload, contentType here is a non-nullable string. The content array
    /// reference and the boardOnly flag are forwarded without copying or checks.
    /// </summary>
    public Task<GovFileUploadResultDto?> UploadGovernanceFileAsync(bool boardOnly, string fileName, string contentType, byte[] content) => _innerClient.UploadGovernanceFileAsync(boardOnly, fileName, contentType, content);
    public Task<GovFileContentDto?> GetGovernanceFileAsync(int id) => _innerClient.GetGovernanceFileAsync(id);
    public Task<GovWriteResultDto?> SaveGovPlanActionAsync(SaveGovPlanActionRequest request) => _innerClient.SaveGovPlanActionAsync(request);
    public Task<GovWriteResultDto?> AddGovPlanUpdateAsync(GovUpdateRequest request) => _innerClient.AddGovPlanUpdateAsync(request);
    public Task<GovWriteResultDto?> ApproveGovPlanAsync(GovPlanApprovalRequest request) => _innerClient.ApproveGovPlanAsync(request);
    public Task<GovWriteResultDto?> SaveGovRiskAsync(SaveGovRiskRequest request) => _innerClient.SaveGovRiskAsync(request);
    public Task<GovWriteResultDto?> ReviewGovRiskAsync(GovRiskReviewRequest request) => _innerClient.ReviewGovRiskAsync(request);
    public Task<GovWriteResultDto?> SaveGovComplianceAsync(SaveGovComplianceRequest request) => _innerClient.SaveGovComplianceAsync(request);
    public Task<GovWriteResultDto?> GovComplianceDoneAsync(GovComplianceDoneRequest request) => _innerClient.GovComplianceDoneAsync(request);
    public Task<GovWriteResultDto?> SaveGovDocumentAsync(SaveGovDocumentRequest request) => _innerClient.SaveGovDocumentAsync(request);
    public Task<GovWriteResultDto?> AddGovDocumentVersionAsync(GovDocumentVersionRequest request) => _innerClient.AddGovDocumentVersionAsync(request);
    public Task<GovWriteResultDto?> SaveGovMeetingAsync(SaveGovMeetingRequest request) => _innerClient.SaveGovMeetingAsync(request);
    public Task<GovWriteResultDto?> SaveGovActionAsync(SaveGovActionRequest request) => _innerClient.SaveGovActionAsync(request);
    /// <summary>
    /// GetOrgActionsAsync returns a non-nullable list type, unlike most governance members here,
    /// which return nullable DTOs.
    /// </summary>
    public Task<List<OrgActionDto>> GetOrgActionsAsync() => _innerClient.GetOrgActionsAsync();
    public Task<GovWriteResultDto?> AddGovActionUpdateAsync(GovUpdateRequest request) => _innerClient.AddGovActionUpdateAsync(request);
    public Task<GovWriteResultDto?> SetGovUpdateDateAsync(GovEntryDateRequest request) => _innerClient.SetGovUpdateDateAsync(request);
    public Task<GovWriteResultDto?> ConfirmGovMinutesAsync(GovConfirmMinutesRequest request) => _innerClient.ConfirmGovMinutesAsync(request);
    public Task<GovWriteResultDto?> SaveGovInterestAsync(SaveGovInterestRequest request) => _innerClient.SaveGovInterestAsync(request);
    public Task<GovWriteResultDto?> CeaseGovInterestAsync(GovCeaseRequest request) => _innerClient.CeaseGovInterestAsync(request);
    public Task<GovWriteResultDto?> SaveGovResolutionAsync(SaveGovResolutionRequest request) => _innerClient.SaveGovResolutionAsync(request);
    public Task<GovWriteResultDto?> SaveGovFinanceAsync(SaveGovFinanceRequest request) => _innerClient.SaveGovFinanceAsync(request);
    /// <summary>
    /// Omitting versionId sends null explicitly to _innerClient, so this member's default is the
    /// one that takes effect.
    /// </summary>
    public Task<GovPolicyTextDto?> GetGovPolicyTextAsync(int documentId, int? versionId = null) => _innerClient.GetGovPolicyTextAsync(documentId, versionId);
    public Task<GovPolicyDraftDto?> GetGovPolicyDraftAsync(int documentId) => _innerClient.GetGovPolicyDraftAsync(documentId);
    public Task<GovWriteResultDto?> ImportGovPolicyAsync(GovPolicyImportRequest request) => _innerClient.ImportGovPolicyAsync(request);
    public Task<GovWriteResultDto?> StartGovPolicyDraftAsync(GovPolicyDocumentRequest request) => _innerClient.StartGovPolicyDraftAsync(request);
    public Task<GovPolicyDraftSavedDto?> SaveGovPolicyDraftAsync(SaveGovPolicyDraftRequest request) => _innerClient.SaveGovPolicyDraftAsync(request);
    public Task<GovWriteResultDto?> DiscardGovPolicyDraftAsync(GovPolicyDocumentRequest request) => _innerClient.DiscardGovPolicyDraftAsync(request);
    public Task<GovWriteResultDto?> SendGovPolicyDraftAsync(GovPolicySendRequest request) => _innerClient.SendGovPolicyDraftAsync(request);
    public Task<GovWriteResultDto?> ApproveGovPolicyDraftAsync(GovPolicyApproveRequest request) => _innerClient.ApproveGovPolicyDraftAsync(request);
    public Task<GovWriteResultDto?> KeepGovImportAsDraftAsync(GovPolicyNotApprovedRequest request) => _innerClient.KeepGovImportAsDraftAsync(request);
    public Task<GovWriteResultDto?> TakeBackGovPolicyVersionAsync(GovPolicyTakeBackRequest request) => _innerClient.TakeBackGovPolicyVersionAsync(request);
    public Task<GovPolicyLayoutDto?> LayOutGovPolicyAsync(GovPolicyLayoutRequest request) => _innerClient.LayOutGovPolicyAsync(request);
    public Task<GovPolicySuggestionsDto?> SuggestGovPolicyChangesAsync(GovPolicySuggestRequest request) => _innerClient.SuggestGovPolicyChangesAsync(request);
    public Task<GovPolicyTidyDto?> TidyGovPolicyLayoutAsync(GovPolicyDocumentRequest request) => _innerClient.TidyGovPolicyLayoutAsync(request);
    public Task<GovPolicyWrittenDto?> WriteGovPolicyLinesAsync(GovPolicyWriteRequest request) => _innerClient.WriteGovPolicyLinesAsync(request);
    /// <summary>
    /// This member returns the same GovPolicyTextDto type as GetGovPolicyTextAsync, but it is
    /// addressed by form record id and field key.
    /// </summary>
    public Task<GovPolicyTextDto?> GetFormPolicyTextAsync(int recordId, string fieldKey) => _innerClient.GetFormPolicyTextAsync(recordId, fieldKey);
    public Task<GovWriteResultDto?> ArchiveGovPolicyAsync(GovPolicyArchiveRequest request) => _innerClient.ArchiveGovPolicyAsync(request);
    public Task<GovWriteResultDto?> RestoreGovPolicyAsync(GovPolicyDocumentRequest request) => _innerClient.RestoreGovPolicyAsync(request);
    public Task<GovWriteResultDto?> DeleteGovPolicyAsync(GovPolicyDocumentRequest request) => _innerClient.DeleteGovPolicyAsync(request);
    /// <summary>
    /// The result is the Core PolicyProposal type rather than a DTO. It is returned as _innerClient
    /// produces it, including null.
    /// </summary>
    public Task<Raldalio.Core.Governance.PolicyProposal?> DraftWholeGovPolicyAsync(GovPolicyWholeRequest request) => _innerClient.DraftWholeGovPolicyAsync(request);
    public Task<GovWriteResultDto?> SaveGovPolicyProposalAsync(GovPolicyProposalRequest request) => _innerClient.SaveGovPolicyProposalAsync(request);
    public Task<GovWriteResultDto?> UseGovPolicyProposalAsync(GovPolicyDocumentRequest request) => _innerClient.UseGovPolicyProposalAsync(request);
    public Task<GovPolicyLogoDto?> GetGovPolicyLogoAsync() => _innerClient.GetGovPolicyLogoAsync();
    public Task<GovWriteResultDto?> SaveGovPolicyLogoAsync(SaveGovPolicyLogoRequest request) => _innerClient.SaveGovPolicyLogoAsync(request);

    /// <summary>
    /// Holiday calendar reads and writes forward unchanged. AddMissingHolidaysAsync takes no
    /// arguments.
    /// </summary>
    public Task<HolidayCalendarDto?> GetHolidayCalendarAsync() => _innerClient.GetHolidayCalendarAsync();
    public Task<HolidayCalendarWriteResultDto?> AddMissingHolidaysAsync() => _innerClient.AddMissingHolidaysAsync();
    public Task<HolidayCalendarWriteResultDto?> AddOwnHolidayAsync(SaveOwnHolidayRequest request) => _innerClient.AddOwnHolidayAsync(request);
    /// <summary>
    /// EditOwnHolidayAsync takes the same SaveOwnHolidayRequest type as AddOwnHolidayAsync, plus
    /// the id of the holiday to edit. Both values are forwarded without checks.
    /// </summary>
    public Task<HolidayCalendarWriteResultDto?> EditOwnHolidayAsync(int id, SaveOwnHolidayRequest request) => _innerClient.EditOwnHolidayAsync(id, request);
}
