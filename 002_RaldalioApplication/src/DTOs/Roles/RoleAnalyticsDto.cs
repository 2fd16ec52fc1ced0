/*
 * Read-only shapes for role reporting: whole-tenant counts, per-authority-level breakdowns, audit
 * summaries, and a full and a short view of a single role. The types carry no behaviour. RoleDto
 * holds a subset of the fields in RoleDetailDto, so the short view can be filled from the same
 * data as the full one.
 */
using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// Comprehensive analytics data for roles and permissions
/// </summary>
public class RoleAnalyticsDto
{
    /// <summary>
    /// Each count is an independent field, and nothing here checks totals against each other.
    /// </summary>
    public int TotalRoles { get; set; }
    public int ActiveRoles { get; set; }
    public int SystemRoles { get; set; }
    public int CustomRoles { get; set; }
    public int TotalPermissions { get; set; }
    public int TotalUsers { get; set; }
    public int UsersWithRoles { get; set; }
    public int UsersWithoutRoles { get; set; }

    public List<RoleUsageDto> RoleUsage { get; set; } = new();
    /// <summary>
    /// The lists start empty rather than null, so a report with no data still gives readable
    /// collections.
    /// </summary>
    public List<AuthorityLevelDistributionDto> AuthorityLevelDistribution { get; set; } = new();
    public List<PermissionUsageDto> MostUsedPermissions { get; set; } = new();
    public List<PermissionUsageDto> LeastUsedPermissions { get; set; } = new();
}

public class AuthorityLevelDistributionDto
{
    public AuthorityLevel AuthorityLevel { get; set; }
    /// <summary>
    /// The display name is carried as its own string next to the enum value, so a client need not
    /// map the enum itself.
    /// </summary>
    public string AuthorityLevelName { get; set; } = string.Empty;
    public int RoleCount { get; set; }
    public int UserCount { get; set; }
    public double PercentageOfUsers { get; set; }
}

public class RoleAuditSummaryDto
{
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public int TotalChanges { get; set; }
    public int PermissionChanges { get; set; }
    public int UserAssignments { get; set; }
    public DateTime? LastModifiedAt { get; set; }
    /// <summary>
    /// A string here, while RoleLastModifiedDto.LastModifiedBy is a nullable Guid. Mapping between
    /// the two needs a conversion.
    /// </summary>
    public string? LastModifiedBy { get; set; }
}

public class RoleDetailDto
{
    public int Id { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public AuthorityLevel AuthorityLevel { get; set; }
    public int Rank { get; set; }
    public bool IsSystemRole { get; set; }
    public string? Description { get; set; }
    public bool IsActive { get; set; }
    public RoleType RoleType { get; set; }
    public int UserCount { get; set; }
    /// <summary>
    /// A plain list of strings, unlike the grouped PermissionDto lists used elsewhere in the role
    /// DTOs.
    /// </summary>
    public List<string> Permissions { get; set; } = new();
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Not nullable, unlike the nullable modifier fields in the audit shapes, so every detail view
    /// carries a creator id.
    /// </summary>
    public Guid CreatedBy { get; set; }
}

public class RoleLastModifiedDto
{
    public int RoleId { get; set; }
    public DateTime? LastModifiedAt { get; set; }
    public Guid? LastModifiedBy { get; set; }
    public string? LastAction { get; set; }
}

public class RoleDto
{
    public int Id { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int Rank { get; set; }
    public AuthorityLevel AuthorityLevel { get; set; }
    public bool IsSystemRole { get; set; }
}
