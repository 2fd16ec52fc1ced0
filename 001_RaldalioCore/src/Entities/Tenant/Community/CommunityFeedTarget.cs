namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Which feed surface a reaction is on.</summary>
public enum CommunityFeedTarget
{
    Post,
    Comment,
}
