/*
 * Plain data for one maintenance period: scheduled UTC start and end, mode, urgency, status, a
 * public reason and internal notes, plus creation and modification stamps.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Master;

/// <summary>
/// A scheduled or emergency maintenance period.
/// </summary>
public class MaintenanceWindow
{
    public Guid Id { get; set; }
    public MaintenanceMode Mode { get; set; }
    public MaintenanceUrgency UrgencyLevel { get; set; }
    public DateTime ScheduledStartUtc { get; set; }
    public DateTime ScheduledEndUtc { get; set; }
    /// <summary>
    /// The actual times are nullable so they can stay empty until the window really starts or ends,
    /// and they may differ from the scheduled pair.
    /// </summary>
    public DateTime? ActualStartUtc { get; set; }
    public DateTime? ActualEndUtc { get; set; }
    public MaintenanceStatus Status { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string? InternalNotes { get; set; }
    public bool ForceDisconnect { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public Guid? ModifiedBy { get; set; }
}
