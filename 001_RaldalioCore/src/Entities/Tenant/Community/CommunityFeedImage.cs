namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One photo on this tenant's own community feed. Bytes are stored on the tenant file system
/// rather than in the database itself; this row holds where to find them.
/// </summary>
public class CommunityFeedImage
{
    /// <summary>
    /// Store key; the image bytes are found through StoragePath, not held in the row.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// The feed post this image belongs to, or null while it is not yet attached to one.
    /// </summary>
    public long? PostId { get; set; }

    /// <summary>Who uploaded it.</summary>
    public int UploadedByParticipantId { get; set; }

    /// <summary>Relative path under this tenant's own image directory.</summary>
    public string StoragePath { get; set; } = string.Empty;

    /// <summary>
    /// The image's media type, kept so the file can be served without opening it.
    /// </summary>
    public string ContentType { get; set; } = string.Empty;
    /// <summary>
    /// The size of the stored file, in bytes.
    /// </summary>
    public int Bytes { get; set; }
    /// <summary>
    /// Width and height in pixels, kept so a screen can lay the image out before loading it.
    /// </summary>
    public int Width { get; set; }
    public int Height { get; set; }
    /// <summary>
    /// Text describing the image for someone who cannot see it; null when none was given.
    /// </summary>
    public string? AltText { get; set; }
    /// <summary>
    /// The image's place among those on the same post.
    /// </summary>
    public int SortOrder { get; set; }
    public DateTime CreatedUtc { get; set; }
}
