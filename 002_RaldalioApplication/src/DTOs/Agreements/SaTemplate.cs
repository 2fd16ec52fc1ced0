using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Agreements;

/// <summary>One row of the Service Agreement Templates list.</summary>
public class SaTemplateListDto
{
    public int Id { get; set; }

    public int ServiceTypeId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string ServiceTypeName { get; set; } = string.Empty;

    public string AgreementTypeLabel { get; set; } = string.Empty;

    public bool IsActive { get; set; }

    public int SectionCount { get; set; }

    /// <summary>The published version number, null while still a draft.</summary>
    public int? PublishedVersionNumber { get; set; }

    /// <summary>
    /// True while an unpublished draft version exists, alongside any published one.
    /// </summary>
    public bool HasDraft { get; set; }

    /// <summary>
    /// Null while the template is not archived.
    /// </summary>
    public DateTime? ArchivedOn { get; set; }
}

/// <summary>The Template detail's working set.</summary>
public class SaTemplateDetailDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public int ServiceTypeId { get; set; }

    public string ServiceTypeName { get; set; } = string.Empty;

    /// <summary>
    /// Carried as an int; AgreementTypeOptions gives the labels.
    /// </summary>
    public int AgreementType { get; set; }

    /// <summary>
    /// When false, the agreement type may not be changed for this template.
    /// </summary>
    public bool CanChangeType { get; set; }

    public string AgreementTypeLabel { get; set; } = string.Empty;

    public List<SaOptionDto> ServiceTypeOptions { get; set; } = new();

    public List<SaOptionDto> AgreementTypeOptions { get; set; } = new();

    public bool IsActive { get; set; }

    /// <summary>The meta line under the title.</summary>
    public string Meta { get; set; } = string.Empty;

    /// <summary>The title's version chip: "Draft" / "Version 2 (Draft)" / "Version 2".</summary>
    public string VersionChip { get; set; } = string.Empty;

    /// <summary>The single word in the two-state headline: "draft" / "published".</summary>
    public string StateWord { get; set; } = string.Empty;

    /// <summary>The lifecycle teaching line, under the meta line.</summary>
    public string Lifecycle { get; set; } = string.Empty;

    public string HistoryLink { get; set; } = string.Empty;

    /// <summary>
    /// The version being edited or viewed; sections belong to this version.
    /// </summary>
    public int OpenVersionId { get; set; }

    public int OpenVersionNumber { get; set; }

    public string PrimaryLabel { get; set; } = string.Empty;

    public string PrimaryTitle { get; set; } = string.Empty;

    public bool CanArchive { get; set; }

    /// <summary>
    /// Null when there is no client to preview against.
    /// </summary>
    public SaPreviewClientDto? PreviewClient { get; set; }

    public List<SaTemplateVersionDto> Versions { get; set; } = new();

    public List<SaTemplateSectionDto> Sections { get; set; } = new();

    public bool HasDraft { get; set; }
}

/// <summary>One row of the version history: number, state, when + who, what changed, agreement count.</summary>
public class SaTemplateVersionDto
{
    public int Id { get; set; }

    public int VersionNumber { get; set; }

    public string Tag { get; set; } = string.Empty;

    public string StateWord { get; set; } = string.Empty;

    public string Who { get; set; } = string.Empty;

    public string? WhatChanged { get; set; }

    /// <summary>"18 agreements generated" / "No agreements generated yet".</summary>
    public string AgreementCount { get; set; } = string.Empty;

    /// <summary>
    /// The raw count behind the AgreementCount wording.
    /// </summary>
    public int Agreements { get; set; }

    public int SectionCount { get; set; }
}

/// <summary>One section of a Template — a clause cross-reference or a text-only Content section.</summary>
public class SaTemplateSectionDto
{
    public int Id { get; set; }

    public int Number { get; set; }

    /// <summary>
    /// Position in the template; Number is the shown numbering and may differ from SortOrder.
    /// </summary>
    public int SortOrder { get; set; }

    public string Kind { get; set; } = string.Empty;

    public string Glyph { get; set; } = string.Empty;

    /// <summary>Null for a Content (text-only) section; the cross-reference's clause heading otherwise.</summary>
    public string? ClauseTitle { get; set; }

    public string? TitleOverride { get; set; }

    public List<SaPrintOptionDto> PrintOptions { get; set; } = new();

    public string Label { get; set; } = string.Empty;

    public string? Note { get; set; }

    public string? Body { get; set; }

    public bool IsEmpty { get; set; }

    /// <summary>
    /// Carried as an int; ClauseId is set instead for a clause cross-reference.
    /// </summary>
    public int SectionType { get; set; }

    public int? ClauseId { get; set; }

    public string? Used { get; set; }

    public string? PrintSummary { get; set; }

    public string? PrintFixedNote { get; set; }

    /// <summary>
    /// Null when there is no printed rendering.
    /// </summary>
    public AgreementDocument? Printed { get; set; }

    public bool PageBreakBefore { get; set; }

    public SaSectionPrintsOn PrintsOn { get; set; }

    public string? PrintsOnNote { get; set; }

    /// <summary>
    /// True when this section is left out for the preview client.
    /// </summary>
    public bool LeftOutForClient { get; set; }

    public string? SaveScope { get; set; }

    /// <summary>How many other templates hold this clause still.</summary>
    public int OtherTemplates { get; set; }

    public string? SnapshotNote { get; set; }
}
