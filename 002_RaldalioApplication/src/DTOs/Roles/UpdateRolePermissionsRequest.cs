using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// Replaces the role's whole permission set; it is not a list of additions.
/// </summary>
public class UpdateRolePermissionsRequest
{
    /// <summary>
    /// List of permission keys to grant to this role.
    /// Pass empty list to remove all permissions.
    /// Permissions not in this list will be revoked.
    /// </summary>
    [Required]
    public List<string> PermissionKeys { get; set; } = new();
}
