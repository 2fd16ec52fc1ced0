using Raldalio.Core.Comms;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One letter, in full - what it is about, its body, and whether it carries a letterhead and
/// signature.
///
/// <para>
/// A live row: Comms lets one be created, named, changed, saved and removed. Sending one is a
/// separate step of its own.
/// </para>
/// </summary>
public class CommsLetter
{
    /// <summary>
    /// Store key; a send keeps this number even after the letter is deleted.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Its name, the way it is listed and found.</summary>
    public string Name { get; set; } = "";

    /// <summary>Which channel it is to go out on, fixed at the moment it is created.</summary>
    public CommsChannel Channel { get; set; }

    /// <summary>
    /// Whether it is available to everyone who may write letters here rather than kept only for
    /// the person who made it.
    /// </summary>
    public bool IsShared { get; set; }

    /// <summary>
    /// Subject line for an email; a letter can be left without one.
    /// </summary>
    public string? Subject { get; set; }

    /// <summary>The letter as it was written.</summary>
    public string Body { get; set; } = "";

    /// <summary>
    /// Whether it is drawn out on the organisation's letterhead rather than left plain.
    /// </summary>
    public bool Letterhead { get; set; }

    /// <summary>
    /// Whether the author's signature block is added at the end.
    /// </summary>
    public bool Signature { get; set; }

    /// <summary>
    /// Audit columns; CreatedBy is the person whose letter it stays when IsShared is false.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }

    /// <summary>Soft-deleted, never removed outright.</summary>
    public bool IsDeleted { get; set; }
    /// <summary>
    /// Set together with IsDeleted when the letter is removed.
    /// </summary>
    public DateTime? DeletedAt { get; set; }
    public int? DeletedBy { get; set; }
}
