namespace Raldalio.Core.Entities.Tenant.Pharmacies;

/// <summary>A pharmacy that pharmacy people belong to.</summary>
public class PharmacyOrganization
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
