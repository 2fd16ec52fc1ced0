using Raldalio.Application.DTOs.Search;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Free-text search over the people and team registers.
///
/// This is the last place the dropped RaldalioDbContext still did the work it was keeping — a raw LIKE over
/// ServiceClient/Person — so search is moved onto the new access interfaces alone, and the context used to
/// serve it goes. It searches less than the context did: the name and the date of birth columns the old
/// searches filtered on are the ones a migration emptied, so those two conditions are
/// gone rather than matching nothing. What it keeps is everything that was accepted and is still held.
/// </summary>
public interface IGlobalSearchService
{
    /// <summary>
    /// One tab matches the term against the people register, the other against the team, the way the page
    /// runs its two searches side by side — so people matching never crowds staff out of the answer.
    /// </summary>
    Task<GlobalSearchDto> SearchAsync(string term, int people);
}
