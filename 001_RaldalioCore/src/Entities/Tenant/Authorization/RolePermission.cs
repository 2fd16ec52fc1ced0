/*
 * Links one role to one permission by id, with the grant time.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// Maps permissions to roles for access control
/// </summary>
public class RolePermission
{
    public int Id { get; set; }

    public int RoleId { get; set; }
    public int PermissionId { get; set; }
    public DateTime GrantedAt { get; set; }

    /// <summary>
    /// null! only silences the compiler's nullable warning, so these hold null until they are
    /// assigned or loaded.
    /// </summary>
    public virtual Role Role { get; set; } = null!;
    public virtual Permission Permission { get; set; } = null!;
    /// <summary>
    /// Defaults to true, so a new row is a grant unless it is set false.
    /// </summary>
    public bool IsGranted { get; set; } = true;
}
