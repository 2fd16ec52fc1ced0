namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Year-at-a-glance counts that drive the <i>Year in Review</i> block of
/// the annual copy plan.
/// </summary>
public sealed record CopyPlanOutcomeCounts
{
    /// <summary>Goals newly set in this planning cycle.</summary>
    public int NewGoals { get; init; }

    /// <summary>Existing goals that were revised.</summary>
    public int Revised { get; init; }

    /// <summary>Goals that were ended.</summary>
    public int Ended { get; init; }

    /// <summary>Goals carried over without change.</summary>
    public int Carried { get; init; }

    /// <summary>Life domains with a rating recorded.</summary>
    public int DomainsRated { get; init; }

    /// <summary>Risks noted across the year.</summary>
    public int Risks { get; init; }
}
