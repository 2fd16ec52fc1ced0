namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Where a join request stands.</summary>
public enum CommunityJoinRequestStatus
{
    Pending,
    Approved,
    Declined,
}
