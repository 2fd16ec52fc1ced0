/*
 * Plain data shapes for grouped permission listings, vocabulary rows and template requests, with
 * no logic of their own. Each string and list starts non-null, so an empty one can be read without
 * null checks.
 */
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// Has the same shape as PermissionCategoryDto, so code that fills one can fill the other the same
/// way.
/// </summary>
public class PermissionGroupDto
{
    public string Category { get; set; } = string.Empty;
    public List<PermissionDto> Permissions { get; set; } = new();
}

/// <summary>One line of the vocabulary, for the vocabulary table.</summary>
public sealed record PermissionLineDto(string Key, string Subject, string Line);

public class ApplyTemplateRequest
{
    public string TemplateKey { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true, so a request that leaves this out asks for replacement.
    /// </summary>
    public bool ReplaceExisting { get; set; } = true;
}

public class PermissionCategoryDto
{
    public string Category { get; set; } = string.Empty;
    public List<PermissionDto> Permissions { get; set; } = new();
}
