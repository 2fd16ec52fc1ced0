using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Agreements;

/// <summary>
/// A versioned snapshot of an <see cref="SaTemplate"/>. Edits happen against the latest
/// non-deprecated version; signed documents pin to their version at creation time and are
/// never affected by later edits.
/// </summary>
public class SaTemplateVersion
{
    /// <summary>
    /// VersionNumber counts up within one template; Id is unique across all templates.
    /// </summary>
    public int Id { get; set; }
    public int TemplateId { get; set; }
    public int VersionNumber { get; set; }
    /// <summary>
    /// Decides which version takes edits; documents keep the version they were created from.
    /// </summary>
    public SaTemplateVersionState State { get; set; }
    /// <summary>
    /// Free-text note of what differs from the previous version.
    /// </summary>
    public string? WhatChanged { get; set; }
    public DateTime DateCreated { get; set; }
    public int? CreatedById { get; set; }
    public DateTime? DatePublished { get; set; }
    public int? PublishedById { get; set; }

    // Navigation properties
    public virtual SaTemplate Template { get; set; } = null!;
    public virtual ICollection<SaTemplateVersionSection> Sections { get; set; } = new List<SaTemplateVersionSection>();
}
