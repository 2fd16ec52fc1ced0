/*
 * Sets a tenant's module ids. The list defaults to an empty array, not null.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public class UpdateTenantModulesRequest
{
    public Guid TenantId { get; set; }

    public int[] ModuleIds { get; set; } = Array.Empty<int>();
}
