namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Who a feed post is shown to.</summary>
public enum CommunityFeedAudience
{
    Friends,
    Everyone,
}
