/*
 * Reports whether support mode is active, with optional ids and names for the original and
 * impersonated tenants.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public class SupportModeStatusDto
{
    public bool IsInSupportMode { get; set; }

    public Guid? OriginalTenantId { get; set; }

    public string? OriginalTenantName { get; set; }

    public Guid? ImpersonatedTenantId { get; set; }

    public string? ImpersonatedTenantName { get; set; }
}
