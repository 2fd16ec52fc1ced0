using ValraNix.DocumentStorage.Enums;

namespace ValraNix.DocumentStorage.Models;

/// <summary>
/// File-metadata row for a generic document attached to an arbitrary entity. Documents form a
/// version chain through <see cref="PreviousVersionId"/>.
///
/// The owning entity is the hierarchical pair (<see cref="EntityType"/>, <see cref="EntityId"/>):
/// EntityType names the kind of entity (e.g. "ClientProfile", "Order"), EntityId is that
/// entity's identifier.
/// </summary>
public class Document
{
    public Guid Id { get; set; }

    public string EntityType { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;
    public string? SubCategory { get; set; }

    public string OriginalFileName { get; set; } = string.Empty;
    /// <summary>Relative storage path (DocumentPathGenerator) — never a URL.</summary>
    public string StoragePath { get; set; } = string.Empty;
    public long FileSize { get; set; }
    public string ContentType { get; set; } = string.Empty;
    /// <summary>Hash of the file content.</summary>
    public string Hash { get; set; } = string.Empty;

    /// <summary>
    /// The first upload is version 1; a later version points back through PreviousVersionId.
    /// </summary>
    public int VersionNumber { get; set; } = 1;
    public Guid? PreviousVersionId { get; set; }

    /// <summary>
    /// Set in UTC when the object is created, so this value is normally sent instead of the
    /// database default.
    /// </summary>
    public DateTime UploadedAt { get; set; } = DateTime.UtcNow;
    public Guid UploadedBy { get; set; }

    /// <summary>Soft-delete marker — null means active.</summary>
    public DateTime? DeletedAt { get; set; }
    public Guid? DeletedBy { get; set; }

    public string? Description { get; set; }
    /// <summary>
    /// Null means the document never expires.
    /// </summary>
    public DateTime? ExpiresAt { get; set; }
    /// <summary>
    /// Defaults to Normal, which is the third enum member, not the zero value.
    /// </summary>
    public DocumentAccessLevel AccessLevel { get; set; } = DocumentAccessLevel.Normal;

    /// <summary>
    /// Null means the document has not been verified.
    /// </summary>
    public DateTime? VerifiedAt { get; set; }
    public Guid? VerifiedBy { get; set; }
}
