namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>The checker's or staff's decision on a message, post or comment.</summary>
public enum CommunityMessageStatus
{
    Visible,
    Held,
    Removed,
}
