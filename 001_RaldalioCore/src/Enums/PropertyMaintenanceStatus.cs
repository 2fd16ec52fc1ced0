/*
 * Maintenance job states numbered from zero, so Scheduled is the default value.
 */
namespace Raldalio.Core.Enums;

public enum PropertyMaintenanceStatus
{
    Scheduled = 0,
    InProgress = 1,
    Completed = 2,
    Cancelled = 3
}
