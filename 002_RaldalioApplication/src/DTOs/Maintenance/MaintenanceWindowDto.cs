/*
 * Two immutable records carry maintenance data: a full maintenance window with schedule and audit
 * fields, and a compact current-status snapshot.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Maintenance;

/// <summary>
/// Actual times and modification fields are nullable, while scheduled times and creation fields
/// must always be supplied.
/// </summary>
public record MaintenanceWindowDto(
    Guid Id,
    MaintenanceMode Mode,
    MaintenanceUrgency UrgencyLevel,
    DateTime ScheduledStartUtc,
    DateTime ScheduledEndUtc,
    DateTime? ActualStartUtc,
    DateTime? ActualEndUtc,
    MaintenanceStatus Status,
    string? Reason,
    string? InternalNotes,
    bool ForceDisconnect,
    DateTime CreatedAt,
    Guid CreatedBy,
    DateTime? ModifiedAt,
    Guid? ModifiedBy);

/// <summary>
/// Mode, urgency and times are nullable so they can be left empty; the last three parameters have
/// defaults and may be omitted.
/// </summary>
public record MaintenanceStatusDto(
    bool IsInMaintenance,
    MaintenanceMode? Mode,
    MaintenanceUrgency? UrgencyLevel,
    string? Reason,
    DateTime? ScheduledEndUtc,
    DateTime? ScheduledStartUtc,
    bool ForceDisconnect = false,
    DateTime? RestartAtUtc = null,
    int? RestartBackInSeconds = null);
