using Raldalio.Core.Enums;

namespace Raldalio.Client;

/// <summary>
/// Data transfer object for disability reference data.
/// </summary>
/// <param name="Id">Unique identifier</param>
/// <param name="Name">Disability name</param>
/// <param name="Type">Disability type (Physical or Mental)</param>
/// <param name="Description">Optional description</param>
/// <param name="DisplayOrder">Display order for UI</param>
/// <param name="IsActive">Whether the disability is active</param>
/// <param name="TypeName">Human-readable type name (read-only, populated by API)</param>
public record DisabilityDto(
    int Id,
    string Name,
    DisabilityType Type,
    string? Description,
    int DisplayOrder,
    bool IsActive,
    string? TypeName = null);

/// <summary>
/// Request model for creating a new disability.
/// </summary>
public class CreateDisabilityRequest
{
    /// <summary>
    /// Name of the disability.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Type of disability (Physical or Mental).
    /// </summary>
    public DisabilityType Type { get; set; }

    /// <summary>
    /// Optional description.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Display order for UI (default: 100).
    /// </summary>
    public int DisplayOrder { get; set; } = 100;
}

/// <summary>
/// Request model for updating an existing disability.
/// </summary>
public class UpdateDisabilityRequest
{
    /// <summary>
    /// Name of the disability.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Type of disability (Physical or Mental).
    /// </summary>
    public DisabilityType Type { get; set; }

    /// <summary>
    /// Optional description.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Display order for UI.
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Whether the disability is active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
