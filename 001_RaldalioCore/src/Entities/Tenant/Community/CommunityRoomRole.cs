namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>A member's role in a room.</summary>
public enum CommunityRoomRole
{
    Member,
    Host,
}
