namespace Raldalio.Core.Enums;

/// <summary>The legacy status of an appointment.</summary>
public enum AppointmentStatus
{
    Scheduled = 0,
    Accepted = 1,
    Locked = 2,
    Deleted = 3,
    Declined = 4,
    Completed = 5,
}
