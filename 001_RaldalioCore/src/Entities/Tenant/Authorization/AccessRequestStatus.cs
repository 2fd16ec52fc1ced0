namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>Where a request for access stands.</summary>
public enum AccessRequestStatus
{
    Pending,
    Approved,
    Declined,
    Withdrawn,
    Expired,
}
