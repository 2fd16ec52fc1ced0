using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The Generation button and the kind page: one run kind on one level.
/// Propose shows the candidates in the producer order without writing anything; Commit
/// writes the pass, its lines and the producer's own decision records in one transaction.
/// </summary>
public interface IGenerationService
{
    /// <summary>
    /// The Generation Run History page: passes, newest first — the
    /// standing record of whether the field team remembered to run it.
    /// </summary>
    Task<List<GenerationPassDto>> GetPassesAsync();

    /// <summary>
    /// One pass in full, for the Generation Output Page: the run
    /// record, its lines each carrying the money that line produced, and — where an action pair
    /// belongs to this pass — the Start/No Longer Required choice and its name and time. Null where
    /// <paramref name="passId"/> names no pass.
    /// </summary>
    Task<GenerationPassDetailDto?> GetPassDetailAsync(int passId);

    /// <summary>
    /// The Generation Ready Document: every active hours agreement and every
    /// support document whose kind would make them due today, each with the money it would
    /// produce and the period-end that kind derives from the calendar — so the manager sees
    /// what running generation now would do before it's run. Nothing here writes; the sweeps
    /// re-derive all of this at the moment of commit.
    /// </summary>
    Task<List<GenerationReadyDto>> GetReadinessAsync();

    /// <summary>
    /// Shows the candidates for one run kind in producer order and writes nothing. CommitAsync
    /// re-checks every candidate inside its own write, so a proposal is never a promise that a line
    /// will be committed. What a manager sees here may differ from what is written if a source
    /// record changes in between, because eligibility is decided again at commit. Marks, left-out
    /// lines and no-fee lines passed to commit only name candidates taken from this list. They
    /// never bypass a source record's own eligibility. For that reason a proposal is safe to show
    /// repeatedly with no side effects, and running it twice gives two independent views rather
    /// than two reservations.
    /// </summary>
    Task<GenerationProposalDto> ProposeAsync(GenerationKind kind);

    /// <summary>
    /// Commits one run. <paramref name="marks"/> is the Generation Ready Document's per-line
    /// money confirmation: a candidate line the manager marked is priced
    /// from the rate shown rather than recomputed, and one a shipped money rule won't compute is
    /// committed with a zero figure. <paramref name="leftOut"/> is the same page's own "Not
    /// charged this time" marks: those candidates are cleared off the
    /// anniversary the way the Previous-staff page's own "No charge this time" clears one
    /// (PersonSupportProjectionSweep.cs) — left undecided for them, they're offered the same run
    /// again and again. The re-check inside the write stays the authority either way — both lists
    /// name candidates, never a bypass of a source record's own eligibility.
    /// And <paramref name="noFeeDue"/>: a support line the manager marked writes its
    /// own nothing-due decision rather than being left to re-run — the same shape, for a kind no
    /// producer reaches. A line that turned out to owe money keeps its own run even when marked.
    /// </summary>
    Task<(GenerationPassDto? Pass, string Message)> CommitAsync(
        GenerationKind kind,
        int actingUserId,
        IReadOnlyList<GenerationMarkDto>? marks = null,
        IReadOnlyList<int>? leftOut = null,
        IReadOnlyList<GenerationMarkDto>? noFeeDue = null);

    /// <summary>
    /// The one generation line's support claim, opened from its document:
    /// the CONTRACTOR ID the document's own term row names, and the charge descriptor's
    /// line code won't supply — .ContractorIdForLineCode rather than .SupportClaimProducerReferences. Null where
    /// the line is no support line, or its document names no contractor.
    /// </summary>
    Task<GenerationClaimDetailDto?> GetSupportClaimDetailAsync(int serviceLineId);

    /// <summary>
    /// The one generation line a committed service document's own charge was produced:
    /// the same producer-reference read the charge cards'
    /// "produced by generation" note uses, exposed so the document can offer its line's claim at
    /// document level without going through the charge panel.
    /// </summary>
    Task<SupportProjectionDto?> ProjectDocumentAsync(int serviceDocumentId);

    /// <summary>
    /// The same support claim, opened the way the Generation Output Page
    /// shows it: the CONTRACTOR ID the generation line's own document names — the manager
    /// reading the page sees the claim without the significance/activity mirror the document queries.
    /// </summary>
    Task<GenerationClaimDetailDto?> GetCommittedClaimDetailAsync(int generationLineId);

    /// <summary>
    /// The generation line a committed claim was written by, for the Claim Run Page's
    /// claim-level drill-down — through the same producer-reference
    /// chain the generation output page reads its own line's claim by. Null where the claim
    /// names no service document.
    /// </summary>
    Task<GenerationLineDto?> GetClaimRunLineAsync(int serviceClaimId);
}
