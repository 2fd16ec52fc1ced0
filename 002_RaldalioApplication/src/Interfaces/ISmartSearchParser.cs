namespace Raldalio.Application.Interfaces;

/// <summary>
/// Turns free text into a structured search filter, from the tenant's reference data.
/// </summary>
public interface ISmartSearchParser
{
    /// <summary>Parses a natural-language query, returning a structured filter on success.</summary>
    Task<Raldalio.Application.Search.SmartSearchParseResult> ParseAsync(string query, int? currentUserId = null);

    /// <summary>Reloads the tenant's reference-data cache.</summary>
    Task RefreshCacheAsync();
}
