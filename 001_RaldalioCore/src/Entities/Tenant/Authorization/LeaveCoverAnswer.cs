namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>The cover's answer to a leave cover request.</summary>
public enum LeaveCoverAnswer
{
    Unanswered,
    Accepted,
    Declined,
}
