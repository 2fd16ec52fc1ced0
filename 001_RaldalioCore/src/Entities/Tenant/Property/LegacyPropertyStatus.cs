namespace Raldalio.Core.Entities.Tenant.Property;

/// <summary>The legacy status of a property item.</summary>
public enum LegacyPropertyStatus
{
    Available,
    Issued,
    Retired,
}
