using Raldalio.Application.DTOs.PlatformAdmin;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Platform-owner feature flag administration. Manages feature flag catalogue
/// and rollout configuration.
/// </summary>
public interface IFeatureFlagAdministrationService
{
    /// <summary>
    /// Gets all feature flags with calculated tenant counts.
    /// </summary>
    Task<List<FeatureFlagListItemDto>> GetAllFeatureFlagsAsync();

    /// <summary>
    /// Gets detailed information for a specific feature flag.
    /// </summary>
    Task<FeatureFlagDetailDto?> GetFeatureFlagByKeyAsync(string flagKey);

    /// <summary>
    /// Creates a new feature flag.
    /// </summary>
    Task<FeatureFlagDetailDto> CreateFeatureFlagAsync(CreateFeatureFlagRequest request, Guid createdBy);

    /// <summary>
    /// Updates rollout configuration for a feature flag.
    /// </summary>
    Task<bool> UpdateFeatureFlagRolloutAsync(UpdateFeatureFlagRolloutRequest request, Guid modifiedBy);

    /// <summary>
    /// Deletes a feature flag.
    /// </summary>
    Task<bool> DeleteFeatureFlagAsync(string flagKey);

    /// <summary>
    /// Calculates how many tenants would be affected by a gradual rollout percentage.
    /// </summary>
    Task<int> CalculateGradualRolloutTenantCountAsync(int percentage);
}
