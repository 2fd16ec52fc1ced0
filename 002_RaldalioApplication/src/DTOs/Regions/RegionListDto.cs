using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Application.DTOs.Regions;

/// <summary>
/// Represents a region for the index screen.
/// </summary>
/// <param name="Id">The unique identifier of the region.</param>
/// <param name="Name">The display name of the region.</param>
/// <param name="Code">The short code of the region.</param>
/// <param name="Type">The kind of region.</param>
/// <param name="Description">The description of the region.</param>
/// <param name="DisplayOrder">The position of the region in lists.</param>
/// <param name="IsActive">Whether the region is active.</param>
public record RegionListDto(
    int Id,
    string Name,
    string Code,
    RegionType Type,
    string? Description,
    int DisplayOrder,
    bool IsActive);
