/*
 * Carries the fields for creating a role, checked by data annotations when validation runs.
 */
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Roles;

public class CreateRoleRequest
{
    [Required]
    [StringLength(100, MinimumLength = 3)]
    public string RoleName { get; set; } = string.Empty;

    [Required]
    public AuthorityLevel AuthorityLevel { get; set; }

    /// <summary>
    /// Unlike in the clone request, rank is a plain int here, so a missing rank binds as 0 and
    /// fails the 1 to 10000 range.
    /// </summary>
    [Required]
    [Range(1, 10000, ErrorMessage = "Rank must be between 1 (lowest) and 10000 (highest authority)")]
    public int Rank { get; set; }

    [StringLength(500)]
    public string? Description { get; set; }

    public int? ParentRoleId { get; set; }

    public RoleType RoleType { get; set; }

    public List<string>? PermissionKeys { get; set; }

    public bool? Rostered { get; set; }

    public bool? SitsOnBoard { get; set; }
}
