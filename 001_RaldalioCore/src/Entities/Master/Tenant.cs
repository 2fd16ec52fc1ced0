using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Master;

/// <summary>An organisation on the platform: the platform itself, or a customer it supplies.</summary>
public class Tenant
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int TenantTypeId { get; set; }
    public TenantStatus Status { get; set; }
}
