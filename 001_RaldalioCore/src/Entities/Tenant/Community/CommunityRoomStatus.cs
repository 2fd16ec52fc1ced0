namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Where a room stands.</summary>
public enum CommunityRoomStatus
{
    Active,
    Pending,
    Paused,
    Closed,
}
