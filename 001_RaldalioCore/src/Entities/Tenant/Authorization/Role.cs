using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// Role in the tenant's access control system
/// </summary>
public class Role
{
    /// <summary>
    /// Unique identifier for the role
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The name of the role
    /// </summary>
    public string RoleName { get; set; } = string.Empty;

    /// <summary>
    /// Higher number means more senior role in care staff hierarchy
    /// </summary>
    public int Rank { get; set; }

    /// <summary>
    /// Authority level this role grants within Raldalio
    /// </summary>
    public AuthorityLevel AuthorityLevel { get; set; } = AuthorityLevel.Staff;

    /// <summary>
    /// Administers Raldalio is a yes-or-no switch, separate from the band: it is
    /// not a band (no authority level) and not a permission in the atom sense
    /// (not assessed).
    /// </summary>
    public bool AdministersRaldalio { get; set; }

    /// <summary>
    /// Parent role ID for role hierarchy (self-referencing foreign key)
    /// </summary>
    public int? ParentRoleId { get; set; }

    /// <summary>
    /// Indicates if this is a system role that cannot be deleted
    /// </summary>
    public bool IsSystemRole { get; set; }

    /// <summary>
    /// Role description or notes
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Where the role came from: seeded with the platform, or built by a
    /// tenant admin. Display grouping only; does not change what a role grants.
    /// </summary>
    public RoleSource Source { get; set; }

    /// <summary>
    /// What kind of role this is — the layer of the permission picture it
    /// belongs to. Early step: the data exists, Permissions P1 reads it to
    /// show the layers, nothing grants from it yet.
    /// </summary>
    public RoleType RoleType { get; set; }

    /// <summary>
    /// Whether the role is active for user assignment
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// When this role was created
    /// </summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// GUID of the user who created this role
    /// </summary>
    public Guid CreatedBy { get; set; }

    // Navigation properties
    public virtual Role? ParentRole { get; set; }
    /// <summary>
    /// Built from ParentRoleId; a role with no parent is at the top.
    /// </summary>
    public virtual ICollection<Role> ChildRoles { get; set; } = new List<Role>();
    /// <summary>
    /// Users holding this role.
    /// </summary>
    public virtual ICollection<Raldalio.Core.Entities.Tenant.Users.User> Users { get; set; } = new List<Raldalio.Core.Entities.Tenant.Users.User>();
    public virtual ICollection<RolePermission> RolePermissions { get; set; } = new List<RolePermission>();
    public virtual ICollection<RoleBundle> RoleBundles { get; set; } = new List<RoleBundle>();
}
