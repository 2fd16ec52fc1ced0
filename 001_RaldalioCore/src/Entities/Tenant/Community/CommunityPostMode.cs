namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Who may post in a room.</summary>
public enum CommunityPostMode
{
    Everyone,
    HostOnly,
}
