/*
 * Runs the global search through the cached sender with allowStale false, so an outdated cached
 * answer is not used.
 */
using Raldalio.Application.DTOs.Search;
using Raldalio.Client.Offline;

namespace Raldalio.Client;

public partial class RaldalioApiClient
{
    /// <summary>Raldalio-wide search.</summary>
    public async Task<GlobalSearchDto> SearchAsync(
        string term, int people = 6, CancellationToken cancellationToken = default)
    {
        // The term is escaped into the query, and people caps the number of people, six by
        // default.
        var response = await SendCachedAsync<GlobalSearchDto>(
            HttpMethod.Get,
            $"api/screens/search?term={Uri.EscapeDataString(term)}&people={people}",
            null, "The search did not complete", allowStale: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // An answer with no data throws rather than returning null.
        return response.Data
            ?? throw new ApiException(Messages.Search.SearchNotCompleted());
    }
}
