using Raldalio.Core.Comms;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One letterhead customisation. Every field is independent, so the parts that are set are used
/// and the rest fall back to the tenant's own organisation details.
/// </summary>
public class CommsLetterhead
{
    /// <summary>
    /// Store key for one letterhead customisation.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Which letterhead layout is used.</summary>
    public LetterheadLayout Layout { get; set; }

    /// <summary>
    /// Brand colour as a #RRGGBB hex string.
    /// </summary>
    public string Accent { get; set; } = "#0f5c63";

    /// <summary>
    /// Each of these falls back to the tenant's own organisation details when it is null.
    /// </summary>
    public string? OrganisationName { get; set; }
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Website { get; set; }
    public string? Footer { get; set; }

    /// <summary>Uploaded logo file, held as a <see cref="CommsFile"/>.</summary>
    public int? LogoFileId { get; set; }

    /// <summary>
    /// When the letterhead was last changed, and by whom.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
