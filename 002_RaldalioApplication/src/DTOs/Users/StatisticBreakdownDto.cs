using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// One breakdown of a user statistic: the respondents counted against <see cref="Denominator"/>,
/// split into ordered buckets.
/// </summary>
public sealed record StatisticBreakdownDto
{
    /// <summary>The key of the statistic this breakdown came from.</summary>
    public string Key { get; init; } = string.Empty;

    /// <summary>The group the statistic belongs to.</summary>
    public string Group { get; init; } = string.Empty;

    /// <summary>The count each bucket's rate is taken against.</summary>
    public int Denominator { get; init; }

    /// <summary>Whether summing the buckets may exceed the denominator.</summary>
    public bool IsMultiValued { get; init; }

    /// <summary>
    /// How many respondent rows recorded nothing against this statistic; these are neither a bucket nor part of
    /// <see cref="Denominator"/>.
    /// </summary>
    public int NotRecorded { get; init; }

    /// <summary>The buckets, in display order.</summary>
    public IReadOnlyList<StatisticBucketDto> Buckets { get; init; } = [];
}

/// <summary>
/// One bucket of a statistic breakdown; its Count is measured against the parent breakdown's
/// Denominator.
/// </summary>
public sealed record StatisticBucketDto
{
    public string Label { get; init; } = string.Empty;

    public int Count { get; init; }

    /// <summary>
    /// The identifier, stored value or year range below each apply only to some statistics, so each
    /// stays null where the bucket is not of that kind.
    /// </summary>
    public int? Id { get; init; }

    public string? Value { get; init; }

    /// <summary>
    /// Lower bound in years of an age-style bucket.
    /// </summary>
    public int? FromYears { get; init; }

    /// <summary>
    /// Upper bound in years of an age-style bucket.
    /// </summary>
    public int? ToYears { get; init; }
}
