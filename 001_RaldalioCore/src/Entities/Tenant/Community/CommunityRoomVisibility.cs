namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Who can find a room.</summary>
public enum CommunityRoomVisibility
{
    Listed,
    Hidden,
}
