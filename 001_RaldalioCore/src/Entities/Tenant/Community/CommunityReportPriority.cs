namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>How urgently a report needs dealing with.</summary>
public enum CommunityReportPriority
{
    Normal,
    High,
    Urgent,
}
