namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Where a report stands.</summary>
public enum CommunityReportStatus
{
    Open,
    InReview,
    Closed,
}
