namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Which side ended a friendship.</summary>
public enum CommunityFriendshipEndedBy
{
    Low,
    High,
    Staff,
}
