using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Drafting help for the assessment screens. Every draft method is keyed by assessment id, and only
/// AdjustAsync works on free text alone. Nothing here saves: results return to the caller.
/// </summary>
public interface IPlanAssistService
{
    /// <summary>
    /// Reworks a piece of text from the request without tying it to any assessment.
    /// </summary>
    Task<PlanTextAdjustResult> AdjustAsync(
        PlanTextAdjustRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Drafts one objective for the assessment named; the caller decides whether to keep it.
    /// </summary>
    Task<PlanObjectiveDraftResult> DraftObjectiveAsync(
        int assessmentId,
        PlanObjectiveDraftRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Drafts the "about me" section for the assessment named.
    /// </summary>
    Task<PlanAboutMeDraftResult> DraftAboutMeAsync(
        int assessmentId,
        PlanAboutMeDraftRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Drafts one domain's text for the assessment named.
    /// </summary>
    Task<PlanDomainDraftResult> DraftDomainAsync(
        int assessmentId,
        PlanDomainDraftRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs the whole write-up in the request. PrepareWriteUpAsync splits the same work so the
    /// budget check happens before the slow model step.
    /// </summary>
    Task<PlanWriteUpDraftResult> DraftWriteUpAsync(
        int assessmentId,
        PlanWriteUpDraftRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Gathers the pooled prompt and checks the AI budget NOW,
    /// while the caller may still write the friendly message, then returns the slow model
    /// step as a closure for the background job (<see cref="DraftWriteUpAsync"/> after its
    /// up-front checks). A refusal throws <see cref="Application.Plan.PlanDevilsAdvocateException"/>.</summary>
    Task<Func<CancellationToken, Task<PlanWriteUpDraftResult>>> PrepareWriteUpAsync(
        int assessmentId,
        PlanWriteUpDraftRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Drafts routines for the assessment named.
    /// </summary>
    Task<PlanRoutineDraftResult> DraftRoutinesAsync(
        int assessmentId,
        PlanRoutineDraftRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Drafts a risk entry for the assessment named.
    /// </summary>
    Task<PlanRiskDraftResult> DraftRiskAsync(
        int assessmentId,
        PlanRiskDraftRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports how well the notes in the request cover the assessment; it reads and does not draft.
    /// </summary>
    Task<PlanNotesCoverageDto> CheckNotesAsync(
        int assessmentId,
        PlanNotesCheckRequest request,
        CancellationToken cancellationToken = default);
}
