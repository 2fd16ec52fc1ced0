namespace Raldalio.Core.Enums;

/// <summary>A person's availability; cast to UserStatus, so it keeps UserStatus's numbers.</summary>
public enum AvailabilityStatus
{
    Active = 1,
    OnLeave = 2,
    OnHold = 3,
    Suspended = 4,
    Training = 5,
}
