/*
 * Lists one feature flag with its rollout strategy and tenant counts; the rollout percentage is
 * worked out from those counts on each read and is not stored.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public class FeatureFlagListItemDto
{
    public int FeatureFlagId { get; set; }

    public string FlagKey { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public bool IsEnabledGlobally { get; set; }

    public RolloutStrategy RolloutStrategy { get; set; }

    public int EnabledTenantCount { get; set; }

    public int TotalTenantCount { get; set; }

    /// <summary>
    /// Casting to decimal before dividing keeps the fraction, so 3 of 12 tenants gives 25; a zero
    /// tenant total returns 0 instead of dividing by zero.
    /// </summary>
    public decimal RolloutPercentage =>
        TotalTenantCount > 0
            ? (decimal)EnabledTenantCount / TotalTenantCount * 100m
            : 0m;

    public DateTime CreatedAt { get; set; }
}
