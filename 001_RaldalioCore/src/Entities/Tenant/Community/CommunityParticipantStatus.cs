namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Where a participant stands.</summary>
public enum CommunityParticipantStatus
{
    Active,
    Suspended,
    Removed,
}
