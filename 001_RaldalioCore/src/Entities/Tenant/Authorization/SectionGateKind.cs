namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>What a gated section asks of a viewer: a reason, or a request that is approved.</summary>
public enum SectionGateKind
{
    Reason,
    Request,
}
