using Raldalio.Application.DTOs.PlatformAdmin;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// C-001 slice — tenant-admin lifecycle management across the fleet.
/// Used by IT_SYS_ADM only. Each operation requires the caller's <c>TEN</c>
/// permission key; handlers perform the check before invoking the service.
/// </summary>
public interface ITenantManagementService
{
    /// <summary>
    /// Lists every tenant on the platform with its database coordinates and absolute URL,
    /// alphabetical by name, optionally narrowed to one status. The URL is computed here so the
    /// dialog need not know the DNS suffix.
    /// </summary>
    Task<List<TenantListItemDto>> GetAllTenantsAsync(TenantStatus? statusFilter = null);

    /// <summary>
    /// Fetches full detail for one tenant including the connection string
    /// and suspension reason. Returns null when the tenant is not found.
    /// </summary>
    Task<TenantDetailDto?> GetTenantByIdAsync(Guid tenantId);

    /// <summary>
    /// Creates a tenant and fully provisions its dedicated database and
    /// admin user. Returns the full tenant detail on success.
    /// Throws <see cref="InvalidOperationException"/> on validation failure
    /// (duplicate subdomain) or infrastructure failure.
    /// </summary>
    Task<TenantDetailDto> CreateTenantAsync(CreateTenantRequest request, Guid createdBy);

    /// <summary>
    /// Shared suspend / unsuspend / terminate / activate path. Audits the
    /// change, transitions the tenant status, and — for Terminated — drops
    /// its database. Returns false when the tenant is not found.
    /// </summary>
    Task<bool> UpdateTenantStatusAsync(
        Guid tenantId,
        UpdateTenantStatusRequest request,
        Guid modifiedBy);

    /// <summary>
    /// One tenant's health snapshot panel.
    /// Open for Designer + SysAdmin — this is the acute "hotspot" panel IT
    /// lingers on when a tenant has a problem.
    /// </summary>
    Task<TenantHealthMetricsDto?> GetTenantHealthAsync(Guid tenantId);

    /// <summary>
    /// C-001 slice — what IT has done to a tenant lately, newest first.
    /// Tenant-scoped: names or ids other tenants and this array stays empty.
    /// </summary>
    Task<List<TenantActivityLogDto>> GetTenantActivityAsync(
        Guid tenantId, DateTime? since = null, int limit = 100);
}
