using Raldalio.Core.Comms;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One sending domain registered with the email-sending service, and where its verification stands.
/// </summary>
public class CommsDomain
{
    /// <summary>
    /// Store key for one sending domain.
    /// </summary>
    public int Id { get; set; }

    /// <summary>The domain, the way it was entered.</summary>
    public string Domain { get; set; } = "";

    /// <summary>
    /// Where verification stands; CheckedAt marks the last check and VerifiedAt when it passed.
    /// </summary>
    public CommsDomainStatus Status { get; set; }

    /// <summary>The DKIM tokens given for the domain, to be put in its DNS records.</summary>
    public string? DkimTokens { get; set; }

    /// <summary>
    /// When the domain was registered, and by whom.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? CheckedAt { get; set; }
    public DateTime? VerifiedAt { get; set; }
}
