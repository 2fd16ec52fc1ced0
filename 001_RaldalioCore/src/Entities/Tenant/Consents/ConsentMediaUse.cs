namespace Raldalio.Core.Entities.Tenant.Consents;

/// <summary>How photographs or recordings may be used.</summary>
public enum ConsentMediaUse
{
    InternalOnly,
    Public,
}
