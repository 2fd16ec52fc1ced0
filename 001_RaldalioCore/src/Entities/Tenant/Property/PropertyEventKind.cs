namespace Raldalio.Core.Entities.Tenant.Property;

/// <summary>What happened to a property item.</summary>
public enum PropertyEventKind
{
    Issued,
    Returned,
    Damaged,
    Lost,
    Serviced,
}
