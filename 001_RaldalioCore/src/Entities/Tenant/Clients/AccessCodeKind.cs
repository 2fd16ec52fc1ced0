namespace Raldalio.Core.Entities.Tenant.Clients;

/// <summary>What a meeting place's access code opens.</summary>
public enum AccessCodeKind
{
    KeySafe,
    Door,
    Gate,
    Alarm,
    Other,
}
