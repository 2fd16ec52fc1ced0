using Raldalio.Application.DTOs.Governance;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The governance registers — strategic plan, risk, compliance, documents, meetings, action lists,
/// stakeholders, resolutions, contracts and finance. One service because they read each other's attachments the way
/// the old app did, and a reader never fetches somebody else's file by guessing its number.
/// </summary>
public interface IGovernanceService
{
    /// <summary>
    /// Everything the centre page shows.
    /// </summary>
    Task<GovCentreDto> GetCentreAsync();

    // ---- Files ----

    Task<GovFileUploadResultDto> UploadFileAsync(bool boardOnly, string? fileName, string? contentType, Stream content, long length);

    /// <summary>
    /// Null where there is no such file or the reader may not see it.
    /// </summary>
    Task<GovFileContentDto?> GetFileAsync(int id);

    // ---- Strategic plan ----

    Task<GovWriteResultDto> SavePlanActionAsync(SaveGovPlanActionRequest request);

    /// <summary>
    /// Appends a progress update to a strategic plan action. The same request type is reused by
    /// AddActionUpdateAsync, so a change to its shape affects both registers.
    /// </summary>
    Task<GovWriteResultDto> AddPlanUpdateAsync(GovUpdateRequest request);

    /// <summary>
    /// Records approval of the strategic plan.
    /// </summary>
    Task<GovWriteResultDto> ApprovePlanAsync(GovPlanApprovalRequest request);

    /// <summary>
    /// Sets the entry date on a register item.
    /// </summary>
    Task<GovWriteResultDto> SetEntryDateAsync(GovEntryDateRequest request);

    // ---- Risk ----

    Task<GovWriteResultDto> SaveRiskAsync(SaveGovRiskRequest request);

    /// <summary>
    /// Records a periodic review of a risk, separate from editing it through SaveRiskAsync.
    /// </summary>
    Task<GovWriteResultDto> ReviewRiskAsync(GovRiskReviewRequest request);

    // ---- Compliance ----

    Task<GovWriteResultDto> SaveComplianceAsync(SaveGovComplianceRequest request);

    /// <summary>
    /// Marks the compliance item done.
    /// </summary>
    Task<GovWriteResultDto> ComplianceDoneAsync(GovComplianceDoneRequest request);

    // ---- Documents, reached through the new Policy Document Module ----

    Task<GovWriteResultDto> SaveDocumentAsync(SaveGovDocumentRequest request);

    /// <summary>
    /// Adds a new version of a document. Each version holds its own folder, so earlier versions
    /// keep their own text.
    /// </summary>
    Task<GovWriteResultDto> AddDocumentVersionAsync(GovDocumentVersionRequest request);

    /// <summary>
    /// A policy's own text, for the reader to print or read — a named register document or a
    /// maintenance document alike. Null versionId reads what the document currently holds; any other, that version's
    /// own folder — each version holds its own (GovernancePolicyDocumentModuleStore.cs). Null where the document or
    /// folder is missing or the reader may not see it.
    /// </summary>
    Task<GovPolicyTextDto?> GetPolicyTextAsync(int documentId, int? versionId);

    /// <summary>
    /// The draft in progress on this policy, if somebody else isn't editing it right now, or if they
    /// aren't held in an old lock any longer — see PolicyDraftLock.cs. Null where there's no such policy.
    /// </summary>
    Task<GovPolicyDraftDto?> GetPolicyDraftAsync(int documentId);

    /// <summary>
    /// See PolicyShapeModule.cs.
    /// </summary>
    Task<GovWriteResultDto> ImportPolicyAsync(GovPolicyImportRequest request);

    /// <summary>
    /// Opens a draft on a policy. Drafts are subject to the draft lock that GetPolicyDraftAsync
    /// respects, so two people never edit one at once.
    /// </summary>
    Task<GovWriteResultDto> StartPolicyDraftAsync(GovPolicyDocumentRequest request);

    /// <summary>
    /// Null where there is no such policy, matching GetPolicyDraftAsync.
    /// </summary>
    Task<GovPolicyDraftSavedDto?> SavePolicyDraftAsync(SaveGovPolicyDraftRequest request);

    /// <summary>
    /// Throws away the draft in progress. What is already approved stays.
    /// </summary>
    Task<GovWriteResultDto> DiscardPolicyDraftAsync(int documentId);

    /// <summary>
    /// Sends the draft on for approval.
    /// </summary>
    Task<GovWriteResultDto> SendPolicyDraftAsync(GovPolicySendRequest request);

    /// <summary>
    /// Approves a sent draft as a new version of the policy.
    /// </summary>
    Task<GovWriteResultDto> ApprovePolicyDraftAsync(GovPolicyApproveRequest request);

    /// <summary>
    /// See PolicyShapeModule.cs.
    /// </summary>
    Task<GovWriteResultDto> KeepImportAsDraftAsync(GovPolicyNotApprovedRequest request);

    /// <summary>
    /// Taking an approved version back — see PolicyVersionLifecycle.cs.
    /// </summary>
    Task<GovWriteResultDto> TakeBackPolicyVersionAsync(GovPolicyTakeBackRequest request);

    /// <summary>
    /// See PolicyShapeModule.cs.
    /// </summary>
    Task<GovWriteResultDto> ArchivePolicyAsync(GovPolicyArchiveRequest request);

    /// <summary>
    /// See PolicyShapeModule.cs.
    /// </summary>
    Task<GovWriteResultDto> RestorePolicyAsync(int documentId);

    /// <summary>
    /// See PolicyShapeModule.cs. Every folder goes with it, a copy some
    /// other policy was sharing included — that one just loses a page.
    /// </summary>
    Task<GovWriteResultDto> DeletePolicyAsync(int documentId);

    /// <summary>
    /// The brief a reviewing tool opens Copilot with. <paramref name="likeOurs"/> makes it the
    /// revision brief instead — see PolicyRevisionBrief.
    /// </summary>
    Task<GovPolicyBriefContext?> GetPolicyBriefContextAsync(int documentId, bool likeOurs);

    /// <summary>
    /// Stores a proposal for the policy, for example a reviewing tool's output, without changing
    /// the policy's text.
    /// </summary>
    Task<GovWriteResultDto> SavePolicyProposalAsync(GovPolicyProposalRequest request);

    /// <summary>
    /// Takes the stored proposal into the policy.
    /// </summary>
    Task<GovWriteResultDto> UsePolicyProposalAsync(int documentId);

    // ---- This tenant's own logo ----

    /// <summary>
    /// What the logo is right now — see PolicyLogoModule.cs.
    /// </summary>
    Task<GovPolicyLogoDto> GetPolicyLogoAsync();

    /// <summary>
    /// Put the logo down, or take it off — see PolicyLogoModule.cs.
    /// </summary>
    Task<GovWriteResultDto> SavePolicyLogoAsync(SaveGovPolicyLogoRequest request);

    // ---- Contracts ----

    Task<GovWriteResultDto> SaveContractAsync(SaveGovContractRequest request);

    /// <summary>
    /// Changes a contract's rate as its own write, apart from saving the rest of the contract.
    /// </summary>
    Task<GovWriteResultDto> ChangeContractRateAsync(GovContractRateRequest request);

    /// <summary>
    /// Attaches a document to a contract. Attachments are reached only by id through this service,
    /// and a reader gets a file only where allowed.
    /// </summary>
    Task<GovWriteResultDto> AddContractDocumentAsync(GovContractDocumentRequest request);

    // ---- Meetings ----

    Task<GovWriteResultDto> SaveMeetingAsync(SaveGovMeetingRequest request);

    /// <summary>
    /// Confirms a meeting's minutes.
    /// </summary>
    Task<GovWriteResultDto> ConfirmMinutesAsync(GovConfirmMinutesRequest request);

    // ---- Action list ----

    Task<GovWriteResultDto> SaveActionAsync(SaveGovActionRequest request);

    /// <summary>
    /// Appends an update to an action. It shares GovUpdateRequest with plan updates.
    /// </summary>
    Task<GovWriteResultDto> AddActionUpdateAsync(GovUpdateRequest request);

    // ---- Stakeholders ----

    Task<GovWriteResultDto> SaveInterestAsync(SaveGovInterestRequest request);

    /// <summary>
    /// Where the relationship ends; the date is a lifetime made of what was already written there.
    /// </summary>
    Task<GovWriteResultDto> CeaseInterestAsync(GovCeaseRequest request);

    // ---- Resolutions ----

    Task<GovWriteResultDto> SaveResolutionAsync(SaveGovResolutionRequest request);

    // ---- Finance ----

    Task<GovWriteResultDto> SaveFinanceAsync(SaveGovFinanceRequest request);
}
