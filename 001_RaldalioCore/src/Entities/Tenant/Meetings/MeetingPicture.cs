using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// One uploaded picture belonging to one meeting, carried verbatim
/// inside its own meeting's package instead of sitting under
/// <c>wwwroot/uploads/</c> from the one single shared tenant database.
/// A garbage upload may persist this row before any readability decision is
/// made there; its own endpoint then named the file unusable rather than
/// pretending it was a particular brand of file it could not read — a
/// browser-signalled Excel workbook and an Excel slideshow are not told
/// apart by the browser at all, so <c>ContentType</c> stored here is
/// never used either to decline userland content or to route it anywhere.
/// Deleted rows keep their file — an undo of deletion needs it.
/// </summary>
public class MeetingPicture
{
    /// <summary>
    /// The picture's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The meeting that owns this picture.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>
    /// The name as uploaded.
    /// </summary>
    public string FileName { get; set; } = string.Empty;
    /// <summary>
    /// Kept as sent; nothing decides from it.
    /// </summary>
    public string ContentType { get; set; } = string.Empty;
    /// <summary>
    /// Size in bytes; long so files over 2 GB still fit.
    /// </summary>
    public long Bytes { get; set; }
    /// <summary>App-root-confined storage path.</summary>
    public string StoragePath { get; set; } = string.Empty;
    /// <summary>Always the current host, Rule U2.</summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Required: every picture names its creator.
    /// </summary>
    public int CreatedBy { get; set; }
    /// <summary>
    /// Soft delete: the stored file is kept so the deletion can be undone.
    /// </summary>
    public bool IsDeleted { get; set; }
}
