/*
 * Describes copying a role under a new name; only the name is required and the other fields are
 * nullable.
 */
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Roles;

public class CloneRoleRequest
{
    [Required]
    [StringLength(100, MinimumLength = 3)]
    public string NewRoleName { get; set; } = string.Empty;

    /// <summary>
    /// Range lets a null rank pass, so the 1 to 10000 check applies only when a rank is sent.
    /// </summary>
    [Range(1, 10000, ErrorMessage = "Rank must be between 1 (lowest authority) and 10000 (highest)")]
    public int? Rank { get; set; }

    [StringLength(500)]
    public string? Description { get; set; }

    public AuthorityLevel? AuthorityLevel { get; set; }

    public int? ParentRoleId { get; set; }

    public bool ClearParent { get; set; }

    public bool? Rostered { get; set; }

    public bool? SitsOnBoard { get; set; }
}
