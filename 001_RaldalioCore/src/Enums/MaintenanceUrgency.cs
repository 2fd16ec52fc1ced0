/*
 * Four urgency levels numbered from zero, so Low is the default value.
 */
namespace Raldalio.Core.Enums;

public enum MaintenanceUrgency
{
    Low = 0,
    Medium = 1,
    High = 2,
    Critical = 3
}
