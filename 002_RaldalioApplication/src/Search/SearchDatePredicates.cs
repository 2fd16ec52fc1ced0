namespace Raldalio.Application.Search;
/// <summary>
/// The date predicates a search may carry.
/// </summary>
public sealed partial record SearchDatePredicates
{
    /// <summary>
    /// Each field is an optional bound of a From/To pair, and either bound may be set without the
    /// other.
    /// </summary>
    public DateTime? StartDateFrom { get; init; }

    public DateTime? StartDateTo { get; init; }

    public DateTime? DateOfBirthFrom { get; init; }

    public DateTime? DateOfBirthTo { get; init; }

    public DateTime? ReferredFrom { get; init; }

    public DateTime? ReferredTo { get; init; }

    /// <summary>Whether any of the date bounds is set.</summary>
    public bool HasAny =>
        StartDateFrom.HasValue || StartDateTo.HasValue
        || DateOfBirthFrom.HasValue || DateOfBirthTo.HasValue
        || ReferredFrom.HasValue || ReferredTo.HasValue;
}
