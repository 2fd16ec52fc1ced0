using Raldalio.Core.Comms;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One file in the Comms library: a letterhead background image, or an attachment. Its bytes are kept on
/// disk rather than in the table; this row holds where to find them.
///
/// <para>
/// A live row. Removing one is a soft delete, never outright.
/// </para>
/// </summary>
public class CommsFile
{
    /// <summary>
    /// Store key; a letterhead logo or a signature image points at a file by this number.
    /// </summary>
    public int Id { get; set; }

    /// <summary>What kind of file it is - see <see cref="CommsFileKind"/>.</summary>
    public CommsFileKind Kind { get; set; }

    /// <summary>The file's own name, kept just the way it was picked, rather than the name under which its bytes are found on disk.</summary>
    public string FileName { get; set; } = "";

    /// <summary>
    /// The file's media type, kept so it can be served without opening it.
    /// </summary>
    public string ContentType { get; set; } = "";

    /// <summary>The bytes' size, so size limits can be worked out without opening them.</summary>
    public long Bytes { get; set; }

    /// <summary>
    /// The file's own path under this tenant's file area.
    /// </summary>
    public string StoragePath { get; set; } = "";

    /// <summary>The letter this file belongs to, or null for one kept in the library on its own.</summary>
    public int? LetterId { get; set; }

    /// <summary>
    /// When the file was uploaded, and by whom.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }

    /// <summary>
    /// Removing a file sets this flag; the row and the bytes on disk are kept.
    /// </summary>
    public bool IsDeleted { get; set; }
}
