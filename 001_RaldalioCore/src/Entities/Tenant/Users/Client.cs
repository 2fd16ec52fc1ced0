using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Client - someone receiving services / physical residence.
/// Either a physical Client (being cared for) or an Administration Client
/// (an organisation receiving services). ResidenceAddress holds the physical home;
/// PostalAddress can be set if it differs from the residence address.
/// </summary>
public class Client : User
{
    /// <summary>
    /// Every Client is created with its user type already set.
    /// </summary>
    public Client()
    {
        UserType = UserType.Client;
    }

    public string? ClientNumber { get; set; }

    /// <summary>How far ahead of the line this client marks their work. Neither setting here opens a visibility grant - that is a separate, still-wanted call, and nothing in the entry opens one.</summary>
    public CoveragePriority CoveragePriority { get; set; } = CoveragePriority.Standard;

    /// <summary>Whether their work is open to every agency or named to certain ones.</summary>
    public CoverageVisibility CoverageVisibility { get; set; } = CoverageVisibility.Open;
}
