/*
 * Carries one district's details: its type, its region's id and name, display order and active
 * flag.
 */
namespace Raldalio.Application.DTOs.Districts;

public record DistrictDetailDto(
    int Id,
    string Name,
    string Code,
    Raldalio.Core.Entities.Tenant.Users.DistrictType Type,
    int RegionId,
    string RegionName,
    int DisplayOrder,
    bool IsActive);
