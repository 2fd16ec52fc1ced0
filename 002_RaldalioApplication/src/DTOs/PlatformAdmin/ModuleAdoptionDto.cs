/*
 * Describes one module's adoption across tenants. AdoptionPercentage is computed on each read, so
 * 5 enabled out of 20 tenants gives 25, and a zero total gives 0.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.PlatformAdmin;

public class ModuleAdoptionDto
{
    public int ModuleId { get; set; }

    public string ModuleKey { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public ModuleCategory Category { get; set; }

    public int EnabledTenantCount { get; set; }

    public int TotalTenantCount { get; set; }

    public decimal AdoptionPercentage =>
        TotalTenantCount > 0
            ? (decimal)EnabledTenantCount / TotalTenantCount * 100m
            : 0m;
}
