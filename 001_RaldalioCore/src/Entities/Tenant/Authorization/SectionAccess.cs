namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>How a viewer reaches a record section.</summary>
public enum SectionAccess
{
    Open,
    Absent,
    Request,
    Reason,
}
