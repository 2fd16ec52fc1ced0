/*
 * Holds one fire log row for a house. Kind tells which of the grouped inspection, drill or alarm
 * fields apply, and the others stay null.
 */
using Raldalio.Core.Houses;

namespace Raldalio.Core.Entities.Tenant.Houses;

/// <summary>An evacuation drill, a fire alarm going off, or a device inspection.</summary>
public class ResidentialFireLog : HouseRecord
{
    public int HouseId { get; set; }
    public FireLogKind Kind { get; set; }
    public DateTime OccurredOn { get; set; }
    /// <summary>
    /// An optional time of day on OccurredOn.
    /// </summary>
    public TimeSpan? OccurredAt { get; set; }

    // Inspection
    public string? ConductedBy { get; set; }
    public FireInspectionResult? Result { get; set; }
    public string? ItemsChecked { get; set; }
    public string? IssuesFound { get; set; }
    public DateTime? NextDueOn { get; set; }

    // Drill
    public int? ParticipantCount { get; set; }
    public int? EvacuationMinutes { get; set; }
    public string? Observations { get; set; }

    // Alarm
    public string? Reason { get; set; }
    public string? Outcome { get; set; }

    /// <summary>
    /// Sits outside the three groups, so a row of any kind can carry it.
    /// </summary>
    public string? ActionRequired { get; set; }
}
