namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>How a viewer reaches a record section.</summary>
public enum SectionAccess
{
    Open,
    Absent,
    Request,
    Reason,
    /// <summary>The offline copy holds the section and the viewer may read it.</summary>
    Readable,
    /// <summary>The offline copy's viewer does not hold the section.</summary>
    Hidden,
}
