namespace Raldalio.Application.Search;
/// <summary>Date predicates recognised within the residual text.</summary>
public sealed record SearchPredicateExtraction(
    SearchDatePredicates Dates,
    string NameText,
    string ConsumedText)
{
    /// <summary>The result that fell back: no dates, and the whole text left to search as before.</summary>
    public static SearchPredicateExtraction Fell(string residualText) => new(new SearchDatePredicates(), residualText, string.Empty);
}
