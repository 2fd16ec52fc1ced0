namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Who a room is for.</summary>
public enum CommunityRoomAudience
{
    Shared,
    Clients,
    Staff,
}
