namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>What a member hears about from a room.</summary>
public enum CommunityNotificationLevel
{
    All,
    Mentions,
    None,
}
