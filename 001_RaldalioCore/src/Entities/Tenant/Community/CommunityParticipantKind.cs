namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Whether a participant is a client or staff.</summary>
public enum CommunityParticipantKind
{
    Client,
    Staff,
}
