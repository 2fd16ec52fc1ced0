namespace Raldalio.Core.Roster;

/// <summary>What happened to a shift, for its notification.</summary>
public enum AppointmentChange
{
    Booked,
    Moved,
    Cancelled,
}
