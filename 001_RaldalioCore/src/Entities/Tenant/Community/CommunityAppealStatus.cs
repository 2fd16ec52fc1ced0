namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Where an appeal stands.</summary>
public enum CommunityAppealStatus
{
    Pending,
    Upheld,
    Overturned,
}
