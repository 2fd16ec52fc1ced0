/*
 * Defines a region with a required name and code, an active flag, a type and a display position,
 * and owns the districts under it through Districts.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Interfaces;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Root of a two-level region → district hierarchy.
/// </summary>
public class Region : IArchivableReferenceData
{
    public int Id { get; set; }

    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    [Required]
    [MaxLength(20)]
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// False hides this region in dropdowns.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public RegionType Type { get; set; } = RegionType.RegionalCouncil;

    [MaxLength(200)]
    public string? Description { get; set; }

    /// <summary>
    /// Sort key for listing regions; it is zero when not set.
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null, so districts can be added without a null check.
    /// </summary>
    public virtual ICollection<District> Districts { get; set; } = new List<District>();
}
