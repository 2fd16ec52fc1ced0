namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>Where a report came from.</summary>
public enum CommunityReportSource
{
    Participant,
    Checker,
    Staff,
}
