namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>How serious a notice to a participant is.</summary>
public enum CommunityNoticeKind
{
    Information,
    Warning,
    Serious,
}
