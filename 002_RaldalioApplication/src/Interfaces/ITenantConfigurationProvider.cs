namespace Raldalio.Application.Interfaces
{
    using Raldalio.Application.DTOs;
    using Raldalio.Core.Enums;

    /// <summary>
    /// Provides access to tenant configuration throughout the request lifecycle
    /// </summary>
    public interface ITenantConfigurationProvider
    {
        /// <summary>
        /// Gets the current tenant configuration
        /// </summary>
        /// <returns>Tenant configuration DTO or null if not configured</returns>
        TenantConfiguration? GetConfiguration();

        /// <summary>
        /// Sets the current tenant configuration
        /// </summary>
        /// <param name="config">Tenant configuration to set</param>
        void SetConfiguration(TenantConfiguration config);

        /// <summary>
        /// Checks if a specific module is enabled for the current tenant
        /// </summary>
        /// <param name="moduleName">Module name to check</param>
        /// <returns>True if module is enabled, false otherwise</returns>
        bool IsModuleEnabled(string moduleName);

        /// <summary>
        /// Gets the tenant type for the current tenant
        /// </summary>
        /// <returns>Tenant type enum value</returns>
        TenantTypeId GetTenantType();

        /// <summary>
        /// Gets whether the current tenant is a demo tenant.
        /// Used to exclude demo tenants from billing/financial calculations.
        /// </summary>
        /// <returns>True if tenant is a demo tenant, false otherwise</returns>
        bool IsDemo { get; }

        /// <summary>
        /// True once a tenant is established for this scope — a tenant was set by
        /// the platform-host resolver, or resolved from the authenticated claims.
        /// An empty tenant guid (the SQL-served entities) still counts as configured.
        /// </summary>
        bool IsConfigured { get; }
    }
}
