namespace Raldalio.Application.Search;
/// <summary>
/// Extractor that recognises no date predicates.
/// </summary>
public sealed class NoOpSmartSearchPredicateExtractor : ISmartSearchPredicateExtractor
{
    /// <summary>
    /// Always returns null, which callers see as no extraction rather than an extraction with empty
    /// dates.
    /// </summary>
    public Task<SearchPredicateExtraction?> ExtractAsync(
        string residualText,
        CancellationToken cancellationToken = default) =>
            Task.FromResult<SearchPredicateExtraction?>(null);
}
