namespace Raldalio.Application.Search;
/// <summary>Date predicates recognised within the residual text.</summary>
public sealed record SearchPredicateExtraction(
    SearchDatePredicates Dates,
    string NameText,
    string ConsumedText);
