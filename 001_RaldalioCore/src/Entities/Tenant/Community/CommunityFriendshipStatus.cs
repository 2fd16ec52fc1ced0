namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Where a friendship stands.</summary>
public enum CommunityFriendshipStatus
{
    Requested,
    Accepted,
    Declined,
    Ended,
}
