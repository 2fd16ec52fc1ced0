namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// One identified risk behind a safety-plan priority.
/// </summary>
public sealed record CopyPlanRisk
{
    /// <summary>Risk identifier.</summary>
    public required int Id { get; init; }

    /// <summary>Area of the client's life the risk belongs to.</summary>
    public required int LifeDomainId { get; init; }

    /// <summary>Risk title.</summary>
    public required string Title { get; init; }

    /// <summary>Risk category.</summary>
    public required string Category { get; init; }

    /// <summary>Description of the risk.</summary>
    public string Description { get; init; }

    /// <summary>Warning signs that the risk is becoming more likely.</summary>
    public string EarlyWarningSigns { get; init; }

    /// <summary>Safeguards against the risk.</summary>
    public string Safeguards { get; init; }

    /// <summary>Why the risk was resolved, when it has been resolved.</summary>
    public string ResolvedReason { get; init; }

    /// <summary>Free-text notes.</summary>
    public string Notes { get; init; }

    /// <summary>True when the risk has been resolved.</summary>
    public required bool IsResolved { get; init; }

    /// <summary>The probability of the risk, as it reads on its own.</summary>
    public string ProbabilityDisplay { get; init; }

    /// <summary>The severity of the risk, as it reads on its own.</summary>
    public string SeverityDisplay { get; init; }
}
