/*
 * Declares the journal review operations as async tasks; the last two members carry default
 * bodies, so an implementation compiles without them and callers then get no data or no effect.
 */
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>Service-layer journal review: the review queue, approvals, returns, pins,
/// undo and hold-back of journals.</summary>
public interface IJournalReviewService
{
    Task<JournalReviewQueueDto> GetQueueAsync();

    Task<JournalReviewDetailDto> GetDetailAsync(int journalId, bool anyStatus = false);

    Task<JournalDecisionResultDto> ApproveAsync(IReadOnlyCollection<int> journalIds, bool releaseHeld = false);

    Task ReturnAsync(int journalId, string note, bool releaseHeld = false);

    Task SetPinnedAsync(int journalId, bool pinned);

    Task SetNotePinnedAsync(int noteId, bool pinned);

    Task<JournalDecisionResultDto> UndoAsync(IReadOnlyCollection<int> journalIds);

    Task<int> HoldBackAsync(int journalId);

    Task<int?> LinkedIncidentAsync(int journalId);

    /// <summary>
    /// Unless overridden, this returns a new empty list without reading anything, whatever the
    /// dates or take.
    /// </summary>
    public Task<List<JournalQueueRowDto>> GetApprovedByMeAsync(DateTime? from, DateTime? to, int take = 200) =>
        Task.FromResult(new List<JournalQueueRowDto>());

    /// <summary>
    /// Unless overridden, this completes at once and writes nothing.
    /// </summary>
    public Task EditWithAuthorAsync(int journalId, string text, string note, bool approve) =>
        Task.CompletedTask;
}
