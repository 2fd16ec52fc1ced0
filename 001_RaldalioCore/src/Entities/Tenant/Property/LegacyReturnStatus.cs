namespace Raldalio.Core.Entities.Tenant.Property;

/// <summary>The legacy return status of an issued item.</summary>
public enum LegacyReturnStatus
{
    Returned,
    Damaged,
    Lost,
}
