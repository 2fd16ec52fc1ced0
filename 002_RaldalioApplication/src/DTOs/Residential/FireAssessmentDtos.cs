/*
 * Holds a site's fire-safety records. Inspections, drills and alarm activations each come as a
 * read DTO with Id and CreatedAt, plus a save request that has neither of those fields but the
 * same SiteId and details. EvacuationPlanDto has no Id and no save counterpart, so it is
 * identified by SiteId alone.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class FireInspectionDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public DateTime InspectionDate { get; set; }
    /// <summary>
    /// Defaults to empty and is not nullable, whereas a drill's ConductedBy is optional.
    /// </summary>
    public string ConductedBy { get; set; } = string.Empty;
    public string? ItemsChecked { get; set; }
    public string? IssuesFound { get; set; }
    public string? ActionRequired { get; set; }
    /// <summary>
    /// Nullable, so an inspection can be saved without a next due date.
    /// </summary>
    public DateTime? NextDueDate { get; set; }
    public FireInspectionStatus Status { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class SaveFireInspectionRequest
{
    public int SiteId { get; set; }
    public DateTime InspectionDate { get; set; }
    public string ConductedBy { get; set; } = string.Empty;
    public string? ItemsChecked { get; set; }
    public string? IssuesFound { get; set; }
    public string? ActionRequired { get; set; }
    public DateTime? NextDueDate { get; set; }
    public FireInspectionStatus Status { get; set; }
}

public class FireDrillDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public DateTime DrillDate { get; set; }
    /// <summary>
    /// The time is kept as text beside the DateTime date, and this code sets no format for it.
    /// </summary>
    public string? DrillTime { get; set; }
    public int? ParticipantCount { get; set; }
    /// <summary>
    /// Whole minutes, or null when no evacuation time was given.
    /// </summary>
    public int? EvacuationTimeMinutes { get; set; }
    public string? ConductedBy { get; set; }
    public string? Observations { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class SaveFireDrillRequest
{
    public int SiteId { get; set; }
    public DateTime DrillDate { get; set; }
    public string? DrillTime { get; set; }
    public int? ParticipantCount { get; set; }
    public int? EvacuationTimeMinutes { get; set; }
    public string? ConductedBy { get; set; }
    public string? Observations { get; set; }
}

public class FireAlarmActivationDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public DateTime ActivationDate { get; set; }
    public string? ActivationTime { get; set; }
    /// <summary>
    /// Defaults to empty and is not nullable, unlike Outcome and FurtherActionRequired.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
    public string? Outcome { get; set; }
    public string? FurtherActionRequired { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class SaveFireAlarmActivationRequest
{
    public int SiteId { get; set; }
    public DateTime ActivationDate { get; set; }
    public string? ActivationTime { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string? Outcome { get; set; }
    public string? FurtherActionRequired { get; set; }
}

public class EvacuationPlanDto
{
    public int SiteId { get; set; }
    public string? AssemblyPoint { get; set; }
    public string? PrimaryExit { get; set; }
    public string? SecondaryExit { get; set; }
    public string? PlanDetails { get; set; }
    public string? ReviewedBy { get; set; }
    public DateTime? LastReviewed { get; set; }
    /// <summary>
    /// Like LastReviewed, this stays null until a review date is set.
    /// </summary>
    public DateTime? NextReviewDue { get; set; }
}
