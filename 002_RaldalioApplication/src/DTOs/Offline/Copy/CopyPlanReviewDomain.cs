namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// One life-domain row for the copy plan's <i>Year in Review</i> table — a
/// rating, the previous year's rating (when there was one), a target rating
/// and the free-text fields.
/// </summary>
public sealed record CopyPlanReviewDomain
{
    /// <summary>Id of the life domain.</summary>
    public int LifeDomainId { get; init; }

    /// <summary>Current rating. <c>0</c> if the domain wasn't rated.</summary>
    public int Rating { get; init; }

    /// <summary>Previous year's rating for the same domain; null when there was no prior review.</summary>
    public int? PreviousRating { get; init; }

    /// <summary>Rating the user aims for next year.</summary>
    public int? TargetRating { get; init; }

    /// <summary>Plain-text <i>what's working well</i> answer.</summary>
    public string? WorkingWell { get; init; }

    /// <summary>Plain-text <i>what needs improvement / next-year target</i> answer.</summary>
    public string? GetThere { get; init; }

    /// <summary>Plain-text <i>year in review</i> sentence.</summary>
    public string? YearInReview { get; init; }

    /// <summary>Per-domain support level label. Empty when none was given.</summary>
    public string SupportLevelDisplay { get; init; } = string.Empty;

    /// <summary>Label for who can provide the support level above. Empty when none was given.</summary>
    public string SupportSourceDisplay { get; init; } = string.Empty;
}
