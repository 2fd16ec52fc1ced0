using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Agreements;

/// <summary>
/// A person signing an agreement. Name and Relationship are free text, so signees need not have
/// accounts.
/// </summary>
public class SaSignee
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public string? Name { get; set; }
    public string? Relationship { get; set; }
    public DateTime DateSigned { get; set; }

    /// <summary>Links to a portal user if the signee is a portal account holder (plan manager, representative, etc.).</summary>
    public int? UserId { get; set; }

    /// <summary>Which side of the agreement this signee represents (Participant / Lsp / Witness).</summary>
    public SaSigneeSide? Side { get; set; }

    /// <summary>
    /// Kept apart from UserId, the portal account the signee is linked to.
    /// </summary>
    public int? SignerUserId { get; set; }

    // Navigation properties
    public virtual SaSigneeSignature? Signature { get; set; }
    public virtual SaDocument Document { get; set; } = null!;
}
