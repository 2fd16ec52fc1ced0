using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Agreements;

/// <summary>
/// A single section that belongs to one <see cref="SaTemplateVersion"/>. Mirrors the shape of
/// <see cref="SaSection"/> but is scoped to a version rather than a document.
/// </summary>
public class SaTemplateVersionSection
{
    /// <summary>
    /// Kept separate from document sections, so editing a template does not touch documents already
    /// created.
    /// </summary>
    public int Id { get; set; }
    public int VersionId { get; set; }
    public SaSectionType SectionType { get; set; }
    /// <summary>
    /// Set when the section comes from a clause; null otherwise.
    /// </summary>
    public int? ClauseId { get; set; }
    public int SortOrder { get; set; }
    public string? Title { get; set; }
    public bool PageBreakBefore { get; set; }

    /// <summary>
    /// Comma-separated print-field keys. Null = no print-field annotations.
    /// </summary>
    public string? PrintFields { get; set; }

    /// <summary>
    /// Which print target the print fields go on. Values come from
    /// <see cref="SaSectionPrintsOn"/>. Null = nothing tagged yet.
    /// </summary>
    public SaSectionPrintsOn? PrintsOn { get; set; }

    // Navigation properties
    public virtual SaTemplateVersion Version { get; set; } = null!;
    public virtual SaClause? Clause { get; set; }
}
