namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One user's signature, added beneath whatever they send as themselves.
///
/// <code>
/// _________________________
/// SignOff,
///
/// Name
/// Position
/// Phone
/// Email.
/// [Signature image below]
/// </code>
/// </summary>
public class CommsSignature
{
    /// <summary>
    /// Store key; there is one signature for each account, through UserId.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Which account this belongs to.</summary>
    public int UserId { get; set; }

    /// <summary>
    /// The closing line, exactly as it comes out underneath their last paragraph.
    /// </summary>
    public string? SignOff { get; set; }

    /// <summary>The person signing it - the name under the sign-off.</summary>
    public string? Name { get; set; }

    /// <summary>Their role - carer, support worker, coordinator - written out the way it reads.</summary>
    public string? Position { get; set; }
    /// <summary>
    /// Contact lines shown under Position; a null one is left out.
    /// </summary>
    public string? Phone { get; set; }
    public string? Email { get; set; }

    /// <summary>An image shown at the foot of it - their own hand-written signature, held as a file.</summary>
    public int? ImageFileId { get; set; }

    /// <summary>
    /// When the signature was last changed.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
}
