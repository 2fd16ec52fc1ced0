using Raldalio.Core.Houses;

namespace Raldalio.Core.Entities.Tenant.Houses;

/// <summary>
/// A file against residential care - the house, or one thing that belongs to a house.
/// One table for every kind, so the bytes, name and hash columns come once.
/// </summary>
public class ResidentialFile : HouseRecord
{
    public int HouseId { get; set; }
    /// <summary>
    /// Names the table that EntityId points into.
    /// </summary>
    public ResidentialFileKind Kind { get; set; }

    /// <summary>The row this file belongs to, within the table named by Kind.</summary>
    public int EntityId { get; set; }
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    public long FileSize { get; set; }
    /// <summary>
    /// Required alongside the bytes themselves.
    /// </summary>
    public string ContentHash { get; set; } = "";
    /// <summary>
    /// Declared non-null with no default, so the bytes must be set before saving.
    /// </summary>
    public byte[] FileData { get; set; } = null!;
    public DateTime UploadedAt { get; set; }
    public int? UploadedBy { get; set; }

    /// <summary>Stamped on the old row by a replacement. Null is the live file.</summary>
    public DateTime? SupersededAt { get; set; }
}
