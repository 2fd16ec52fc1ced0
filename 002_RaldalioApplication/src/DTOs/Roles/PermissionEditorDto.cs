using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// Everything the Role Permissions editor needs to draw: the subjects it can
/// be about, the default tiles, and every permission key the tenant holds.
/// </summary>
public class PermissionEditorDto
{
    /// <summary>
    /// Each subject the editor can be about; starts empty so the editor draws with no positions
    /// rather than failing on null.
    /// </summary>
    public List<PermissionSubjectDto> Positions { get; set; } = new();

    public List<BandDefaultsDto> Bands { get; set; } = new();

    /// <summary>
    /// Every permission key the tenant holds, each worded in the tenant's own vocabulary.
    /// </summary>
    public List<PermissionEntryDto> Permissions { get; set; } = new();

    public List<NewPermissionDto> NewKeys { get; set; } = new();
}

/// <summary>
/// HolderPositions and BandDefaults count zero unless the caller fills them in.
/// </summary>
public record NewPermissionDto(string Key, DateTime AddedAt, int HolderPositions = 0, int BandDefaults = 0);

/// <summary>
/// One key, as the tenant's own vocabulary words it.
/// </summary>
public record PermissionEntryDto(
    string Key,
    string Name,
    string Subject,
    string Line,
    IReadOnlyList<string>? Requires = null);
