using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// Pairs a role with a section it is gated on, and the kind of gate.
/// Takes effect on login. SectionKey is the section's wire permission key,
/// our pattern, no fixed values; Management gates reference
/// PermissionKeys.Management.
/// </summary>
public class RoleSectionGate
{
    /// <summary>
    /// Read at login, so a change shows only after the user logs in again.
    /// </summary>
    public int Id { get; set; }
    public int RoleId { get; set; }
    public string SectionKey { get; set; } = string.Empty;
    /// <summary>
    /// What kind of gate the role has on this section.
    /// </summary>
    public SectionGateKind Kind { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
