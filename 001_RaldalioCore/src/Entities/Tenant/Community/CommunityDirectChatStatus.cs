namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Where a direct chat stands.</summary>
public enum CommunityDirectChatStatus
{
    Active,
    Ended,
}
