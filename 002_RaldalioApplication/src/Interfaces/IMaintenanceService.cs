using Raldalio.Application.DTOs.Maintenance;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Scheduled maintenance windows: the current status, the schedule, and each window's lifecycle.
/// </summary>
public interface IMaintenanceService
{
    /// <summary>Whether maintenance is in progress right now.</summary>
    Task<MaintenanceStatusDto> GetCurrentStatusAsync();

    /// <summary>Every scheduled window.</summary>
    Task<List<MaintenanceWindowDto>> GetScheduledWindowsAsync();

    /// <summary>Schedule a new window.</summary>
    Task<MaintenanceWindowDto> ScheduleMaintenanceAsync(CreateMaintenanceWindowRequest request, Guid createdBy);

    /// <summary>Change a scheduled window.</summary>
    Task<MaintenanceWindowDto> UpdateMaintenanceAsync(Guid maintenanceId, UpdateMaintenanceWindowRequest request, Guid modifiedBy);

    /// <summary>Start a window now.</summary>
    Task<MaintenanceWindowDto> StartMaintenanceAsync(Guid maintenanceId, Guid modifiedBy);

    /// <summary>End a running window.</summary>
    Task<MaintenanceWindowDto> EndMaintenanceAsync(Guid maintenanceId, Guid modifiedBy);

    /// <summary>Cancel a window. False when it could not be cancelled.</summary>
    Task<bool> CancelMaintenanceAsync(Guid maintenanceId, Guid modifiedBy);
}
