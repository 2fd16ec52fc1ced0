using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Everything written against a person's caseload, for their feed.
/// </summary>
public interface ICaseloadFeedService
{
    Task<CaseloadFeedDto> GetFeedAsync();

    Task<CaseloadFeedDto> GetFeedAsync(
        CaseloadFeedScope scope,
        int? clientId);

    /// <summary>
    /// What one person has written.
    /// </summary>
    /// <param name="authorId">The writer's user id.</param>
    /// <param name="take">How many to bring back.</param>
    Task<List<CaseloadFeedItemDto>> GetNotesWrittenByAsync(int authorId, int take);

    /// <summary>One journal note.</summary>
    Task<JournalReviewDetailDto?> GetJournalAsync(int journalId);

    /// <summary>
    /// Unlike GetNotesWrittenByAsync, take is optional here; leaving it null places no count limit
    /// of its own.
    /// </summary>
    Task<List<CaseloadFeedItemDto>> GetWrittenByAsync(int authorId, int? take = null);

    /// <summary>
    /// These defaults return empty results rather than throwing, so an implementation without pins
    /// or paging still answers with nothing found.
    /// </summary>
    Task<CaseloadPinsDto> GetPinsAsync() => Task.FromResult(new CaseloadPinsDto());

    /// <summary>
    /// One page of the feed, filtered by <see cref="CaseloadFeedQuery"/>.
    /// </summary>
    Task<CaseloadFeedPageDto> GetPageAsync(CaseloadFeedQuery query) => Task.FromResult(new CaseloadFeedPageDto());
}
