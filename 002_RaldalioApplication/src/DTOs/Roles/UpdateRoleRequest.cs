using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Roles;

public class UpdateRoleRequest
{
    /// <summary>
    /// Display name, e.g. "Facilitator", "Team Leader", "Area Manager".
    /// </summary>
    [Required]
    [StringLength(100, MinimumLength = 3)]
    public string RoleName { get; set; } = string.Empty;

    /// <summary>
    /// With a non-nullable enum, Required cannot catch an omitted value, which binds as the enum's
    /// default member.
    /// </summary>
    [Required]
    public AuthorityLevel AuthorityLevel { get; set; }

    /// <summary>Numeric rank within the authority level</summary>
    [Required]
    [Range(1, 10000, ErrorMessage = "Rank must be between 1 (lowest) and 10000 (highest authority)")]
    public int Rank { get; set; }

    /// <summary>
    /// Null is allowed; only the length is capped.
    /// </summary>
    [StringLength(500)]
    public string? Description { get; set; }

    /// <summary>
    /// Optional. The role that sits directly above this one in the
    /// hierarchy (e.g. set on Team Leader to point at Facilitator).
    /// Null leaves the position with no parent - typically a top-level
    /// position like Area Manager. Direct reports are never defined here;
    /// they are derived from the roles whose ParentRoleId points at this one.
    /// </summary>
    public int? ParentRoleId { get; set; }

    /// <summary>
    /// Whether this position counts as a rostered position. Null leaves
    /// the current value unchanged.
    /// </summary>
    public bool? Rostered { get; set; }

    /// <summary>
    /// Whether this position sits on the board. Null leaves the current
    /// value unchanged.
    /// </summary>
    public bool? SitsOnBoard { get; set; }

    /// <summary>
    /// The kind of position. Null leaves the current value unchanged.
    /// </summary>
    public Raldalio.Core.Enums.RoleType? RoleType { get; set; }

    /// <summary>
    /// Defaults to true, so a body that omits it keeps or makes the role active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
