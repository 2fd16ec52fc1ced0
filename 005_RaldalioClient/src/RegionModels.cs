using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Client;

/// <summary>
/// Data transfer object for region reference data.
/// </summary>
public record RegionReferenceDataDto(
    int Id,
    string Name,
    string Code,
    RegionType Type,
    string? Description,
    int DisplayOrder,
    bool IsActive);

/// <summary>
/// Request model for creating a new region.
/// </summary>
public class CreateRegionRequest
{
    /// <summary>
    /// Name and Code start empty rather than null, so an unfilled request serializes empty strings.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    /// <summary>
    /// New regions default to Custom unless the caller picks a type.
    /// </summary>
    public RegionType Type { get; set; } = RegionType.Custom;
    public string? Description { get; set; }
    public int DisplayOrder { get; set; } = 100;
}

/// <summary>
/// Request model for updating an existing region.
/// </summary>
public class UpdateRegionRequest
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public RegionType Type { get; set; } = RegionType.Custom;
    public string? Description { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsActive { get; set; } = true;
}
