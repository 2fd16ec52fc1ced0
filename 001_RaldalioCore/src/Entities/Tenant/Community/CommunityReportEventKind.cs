namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>What happened on a report.</summary>
public enum CommunityReportEventKind
{
    Opened,
    Note,
    Assigned,
    Actioned,
    Closed,
}
