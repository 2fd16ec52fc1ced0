namespace Raldalio.Core.Entities.Tenant.Roster;

/// <summary>What an availability request asks for.</summary>
public enum AvailabilityAsk
{
    Day,
    Weekly,
    Stop,
    Remove,
    ClientAway,
}
