using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A fire inspection or fire evacuation drill.</summary>
public sealed class SaveFireLogRequest
{
    /// <summary>Inspection or drill.</summary>
    public FireLogKind? Kind { get; set; }

    /// <summary>Checked or held on.</summary>
    public DateTime? OccurredOn { get; set; }

    /// <summary>What time.</summary>
    public TimeSpan? OccurredAt { get; set; }

    /// <summary>Who did it.</summary>
    public string? ConductedBy { get; set; }

    /// <summary>How it went.</summary>
    public FireInspectionResult? Result { get; set; }

    /// <summary>What was checked.</summary>
    public string? ItemsChecked { get; set; }

    /// <summary>What was found or not worked.</summary>
    public string? IssuesFound { get; set; }

    /// <summary>When the next is due.</summary>
    public DateTime? NextDueOn { get; set; }

    /// <summary>How many took part.</summary>
    public int? ParticipantCount { get; set; }

    /// <summary>How long it took, in minutes.</summary>
    public int? EvacuationMinutes { get; set; }

    /// <summary>Anything that happened.</summary>
    public string? Observations { get; set; }

    /// <summary>Why a drill was held.</summary>
    public string? Reason { get; set; }

    /// <summary>How it went.</summary>
    public string? Outcome { get; set; }

    /// <summary>What has to be done now.</summary>
    public string? ActionRequired { get; set; }

    /// <summary>The record's version, for the concurrency check.</summary>
    public DateTime? ModifiedAt { get; set; }

    /// <summary>Other houses the same drill was held at.</summary>
    public List<int>? AlsoHouseIds { get; set; }
}
