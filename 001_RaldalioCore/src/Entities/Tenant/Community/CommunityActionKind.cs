namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>What a moderation action does to a participant.</summary>
public enum CommunityActionKind
{
    Warning,
    Mute,
    Suspend,
    Ban,
}
