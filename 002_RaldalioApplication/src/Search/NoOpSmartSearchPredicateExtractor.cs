namespace Raldalio.Application.Search;
/// <summary>
/// Extractor that recognises no date predicates.
/// </summary>
public sealed class NoOpSmartSearchPredicateExtractor : ISmartSearchPredicateExtractor
{
    /// <summary>
    /// Always falls back: no dates, and the whole residual text left as the name text, so callers
    /// search that text as before.
    /// </summary>
    public Task<SearchPredicateExtraction> ExtractAsync(
        string residualText,
        CancellationToken cancellationToken = default) =>
            Task.FromResult(SearchPredicateExtraction.Fell(residualText));
}
