namespace Raldalio.Core.Entities.Tenant.Roster;

/// <summary>Where an availability request stands.</summary>
public enum AvailabilityAskState
{
    Pending,
    Approved,
    Declined,
}
