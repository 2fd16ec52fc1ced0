namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Where a host change request stands.</summary>
public enum CommunityHostChangeStatus
{
    Pending,
    Approved,
    Declined,
}
