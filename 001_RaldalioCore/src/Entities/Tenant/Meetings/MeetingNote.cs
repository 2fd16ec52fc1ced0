using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// A saved agenda note — deliberately NOT
/// <c>WorkerClientText</c>, which mixes client and user categories and stays
/// out of this tenancy. Ready for
/// use at launch; none of this tenancy's host screens, participant screens,
/// chart overlays, attendance screens or event rows consume it yet.
/// </summary>
public class MeetingNote
{
    /// <summary>Longest <see cref="Text"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int TextMax = 2000;

    /// <summary>
    /// The note's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The meeting the note belongs to.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>
    /// Nullable: a plain column python's undefined would otherwise be
    /// inexpressible; no write
    /// path here ever omits it yet, every future endpoint's job to say what
    /// belongs when it does.
    /// </summary>
    public int? ItemId { get; set; }
    /// <summary>Longest <see cref="TextMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// An id, not a name:
    /// the host's "Meetings — host names only" choice later resolves it to a
    /// display name, never to anyone's login or identity number.
    /// </summary>
    public int UserId { get; set; }
    /// <summary>
    /// When the note was saved.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>Nullable by construction — nothing in this model ever needs this field's own non-null value.</summary>
    public DateTime? ModifiedAt { get; set; }
}
