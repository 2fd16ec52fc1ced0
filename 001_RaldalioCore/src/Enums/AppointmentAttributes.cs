namespace Raldalio.Core.Enums;

/// <summary>What a visit counts for.</summary>
[Flags]
public enum AppointmentAttributes
{
    None = 0,
    Claimable = 1,
    Payable = 2,
    Sleepover = 4,
    Coordination = 8,
    Review = 16,
}
