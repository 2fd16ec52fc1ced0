using Raldalio.Core.Enums;

namespace Raldalio.Application.Exceptions;

/// <summary>
/// A sign-in name that has an account on the organisation already also has
/// one on another organisation on the same server — the organisations are
/// told apart by their address, not by the name somebody types. Carrying
/// which organisation, rather than a bare refusal, lets the words say so
/// rather than promising somebody signed in somewhere that they did not.
/// </summary>
public sealed class PlatformOrganisationException(Guid tenantId, string? tenantName) : InvalidOperationException($"This sign-in name has an account on another ValraNix organisation on this server{(string.IsNullOrWhiteSpace(tenantName) || tenantName == tenantId.ToString() ? "" : $" ({tenantName})")}, so it cannot be taken by somebody here as well.")
{
    /// <summary>
    /// The organisation name is left out of the message when it is blank or is only the id as text,
    /// so no bare guid is shown to anyone.
    /// </summary>
    public Guid TenantId { get; } = tenantId;

    public string? TenantName { get; } = tenantName;
}
