/*
 * Feature flags looked up by key, with switches that can be scoped to one tenant or one user.
 */
namespace Raldalio.Core.Interfaces;

public interface IFeatureFlagService
{
    /// <summary>
    /// Takes a tenant id and a user id; the enable and disable methods below each take their own id
    /// instead.
    /// </summary>
    Task InitializeAsync(Guid tenantId, Guid userId);
    bool IsEnabled(string flagKey);
    Task<bool> IsEnabledAsync(string flagKey);
    Task EnableForTenantAsync(string flagKey, Guid tenantId);
    Task DisableForTenantAsync(string flagKey, Guid tenantId);
    Task EnableForUserAsync(string flagKey, Guid userId);
    Task DisableForUserAsync(string flagKey, Guid userId);
    Task RefreshAsync();
}
