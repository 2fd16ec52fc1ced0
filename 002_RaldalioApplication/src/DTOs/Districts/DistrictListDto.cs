using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Application.DTOs.Districts;

/// <summary>
/// Lightweight DTO for district dropdown lists
/// </summary>
public record DistrictListDto(
    int Id,
    string Name,
    string Code,
    DistrictType Type,
    int RegionId,
    string RegionName,
    int DisplayOrder,
    bool IsActive
);
