/*
 * Holds a display summary of one role as plain properties with no logic.
 */
namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// A summary of one position: its authority, rank, holders and switches.
/// </summary>
public class PositionSummaryDto
{
    public int RoleId { get; set; }

    public string RoleName { get; set; } = string.Empty;

    /// <summary>
    /// The authority level arrives here as text, not as the enum the role requests use, and an
    /// unset value is an empty string.
    /// </summary>
    public string AuthorityLevel { get; set; } = string.Empty;

    public int Rank { get; set; }

    public int AuthorityOrder { get; set; }

    public string? ReportsTo { get; set; }

    public int HolderCount { get; set; }

    public int BundleCount { get; set; }

    public int DirectKeyCount { get; set; }

    public bool IsActive { get; set; }

    public bool Rostered { get; set; }

    /// <summary>
    /// This is nullable, so a role with no outside kind carries null rather than zero.
    /// </summary>
    public int? OutsideKind { get; set; }

    public bool WorkedWithOnly { get; set; }

    public bool SitsOnBoard { get; set; }

    public bool Administers { get; set; }

    public bool AdministratorOnPerson { get; set; }

    public string Source { get; set; } = string.Empty;
}
