using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The assessment lifecycle: start, review-as-you-go, submission, architect
/// review, finalisation and, until then, throwing away. Record maintenance
/// (plan versions, notes, sub-plans) lives elsewhere.
/// </summary>
public interface IPlanAssessmentService
{
    /// <summary>The client's unsubmitted drafts -- for the chooser that
    /// stands between "Set up a care record" and the opening step.</summary>
    Task<List<PlanAssessmentDraftSummaryDto>> GetDraftsAsync(
        int clientId,
        int currentUserId);

    /// <summary>The client's unfinished assessments, then the catalogue of service
    /// types for starting a new one.</summary>
    Task<PlanAssessmentLaunchDto> GetLaunchAsync(
        int clientId);

    /// <summary>
    /// Begins a new assessment for the client from the request. Drafts already under way are
    /// offered by GetDraftsAsync and GetLaunchAsync, so the chooser comes before this step.
    /// </summary>
    Task<PlanAssessmentDto> StartAsync(
        int clientId,
        StartPlanAssessmentRequest request,
        int currentUserId);

    /// <summary>Open an assessment to work on it. On a clash it hands back
    /// the read-only view instead; takeOver claims it from the lapsed holder first.
    /// viewOnly is what a reviewer in holding passes, to see the officer's right-now view.</summary>
    Task<PlanAssessmentOpenResult> OpenAsync(
        int assessmentId,
        int currentUserId,
        bool takeOver,
        bool viewOnly,
        bool viewerIsGm);

    /// <summary>Save writing. Refused if another user now holds the work
    /// unless force; the collision comes back with both views for comparison.</summary>
    Task<PlanAssessmentOpenResult> SaveAsync(
        int assessmentId,
        PlanAssessmentDto assessment,
        int currentUserId,
        bool force,
        bool mayReview = false);

    /// <summary>Tick a step off -- likewise refused over a lost lock.</summary>
    Task<PlanStepTickResultDto> TickAsync(
        int assessmentId,
        PlanStepTickRequest request,
        int currentUserId,
        bool mayReview = false);

    /// <summary>Submit for the architect's review -- shared or
    /// personal work only. The caller passes whether it has read the
    /// assessment this last sitting (false only on a second look through a collision) and
    /// whether a manager was named for it; where none was, the assessment takes
    /// forms-style completion -- no review step.</summary>
    Task<PlanAssessmentSubmitResult> SubmitAsync(
        int assessmentId,
        int currentUserId,
        bool authorReviewed = true,
        bool authorHasReviewer = true);

    /// <summary>Ask for work or request final review: needsWork in question,
    /// otherwise a sore-spot-free review sought.</summary>
    Task<PlanAssessmentDto> ReviewAsync(
        int assessmentId,
        ReviewPlanAssessmentRequest request,
        int currentUserId);

    /// <summary>Manager acts: Hold refuses submissions; Finalise seals; Withdraw
    /// returns the work to its author. All alert the author as "on hold".</summary>
    Task<PlanAssessmentDto> HoldAsync(
        int assessmentId,
        PlanReviewHoldAct act,
        int currentUserId,
        bool viewerIsGm);

    /// <summary>
    /// The counterpart of HoldAsync, taking the work off hold. viewerIsGm is passed as it is to
    /// HoldAsync and FinalizeAsync, so the same manager-side standing governs both directions.
    /// </summary>
    Task<PlanAssessmentDto> LivenAsync(
        int assessmentId,
        int currentUserId,
        bool viewerIsGm);

    /// <summary>Seal the work. Author may finalise own plan.</summary>
    Task<PlanAssessmentDto> FinalizeAsync(
        int assessmentId,
        int currentUserId,
        bool viewerIsGm,
        bool authorReviewed = true);

    /// <summary>Seal a sold assessment because the agreement being saved depends on it.</summary>
    Task<bool> FinalizeForAgreementAsync(
        int assessmentId,
        int currentUserId);

    /// <summary>Keep writing alive while the page stays open: extend the lock
    /// and return whether this user still holds the work.</summary>
    Task<bool> HeartbeatAsync(
        int assessmentId,
        int currentUserId);

    /// <summary>Let work be taken once this user steps away -- the lock wears
    /// off within the hour whether or not this call is made.</summary>
    Task ReleaseAsync(
        int assessmentId,
        int currentUserId);

    /// <summary>Throw the work away entirely -- assessments only.</summary>
    Task DiscardAsync(
        int assessmentId,
        int currentUserId);
}
