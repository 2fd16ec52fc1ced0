/*
 * Carries service-agreement data between screens and the code that serves them: submission table
 * rows and detail pages with their generation log, hub counts, request bodies for editing template
 * sections, template details and mail wording, and the results of sending and of clause
 * assistance. Every type here holds only auto-properties, with no behaviour and no shared state.
 * Strings and lists start empty rather than null, while nullable members mark values that may be
 * absent or left unset by a caller.
 */
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Agreements;

/// <summary>One row of the submission screen's table.</summary>
public class SaSubmissionRowDto
{
    /// <summary>
    /// Id is the row's own key; ClientId is the client's, so the two usually differ.
    /// </summary>
    public int Id { get; set; }

    public int ClientId { get; set; }

    public string Reference { get; set; } = string.Empty;

    public string ClientName { get; set; } = string.Empty;

    public string ServiceLine { get; set; } = string.Empty;

    public string ServiceManager { get; set; } = string.Empty;

    public string Nasc { get; set; } = string.Empty;

    /// <summary>"Pending" (not sent yet) or "Sent".</summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Null when no signing date is held for the row.
    /// </summary>
    public DateTime? SignedOn { get; set; }

    /// <summary>When it was first sent; null before that.</summary>
    public DateTime? SentOn { get; set; }

    /// <summary>
    /// Ready-made text shown beside the send state; empty until filled.
    /// </summary>
    public string SentLabel { get; set; } = string.Empty;

    /// <summary>
    /// Held as display text rather than an id; null when nothing supersedes this row.
    /// </summary>
    public string? SupersededBy { get; set; }

    public int Version { get; set; }
}

/// <summary>A line of the Service Agreement Generation Log.</summary>
public class SaTrailEntryDto
{
    public DateTime When { get; set; }

    public string What { get; set; } = string.Empty;
}

/// <summary>One submission detail page.</summary>
public class SaSubmissionDetailDto
{
    public int Id { get; set; }

    public int ClientId { get; set; }

    public string Reference { get; set; } = string.Empty;

    public string ClientName { get; set; } = string.Empty;

    public string VersionChip { get; set; } = string.Empty;

    public string StateWord { get; set; } = string.Empty;

    public string Meta { get; set; } = string.Empty;

    public string Bar { get; set; } = string.Empty;

    /// <summary>
    /// Fields starts as an empty list, so a detail page with no fields still renders.
    /// </summary>
    public List<SaFieldDto> Fields { get; set; } = new();

    /// <summary>
    /// Mail starts as a new instance, so callers can read its members without a null check.
    /// </summary>
    public SaMailDraftDto Mail { get; set; } = new();

    public bool CanSend { get; set; }

    public bool CanReopen { get; set; }

    public string WhatHappensTitle { get; set; } = string.Empty;

    public List<string> WhatHappens { get; set; } = new();

    /// <summary>
    /// Log entries are kept in the order they were added; the list is empty by default.
    /// </summary>
    public List<SaTrailEntryDto> Trail { get; set; } = new();
}

/// <summary>
/// Plain integer counts, each zero until set.
/// </summary>
public class SaHubCountsDto
{
    public int TemplatesActive { get; set; }

    public int TemplatesArchived { get; set; }

    public int ServiceTypes { get; set; }

    public int ClausesActive { get; set; }

    public int ClausesTotal { get; set; }

    public int ClausesAbandoned { get; set; }

    public int Placeholders { get; set; }

    public int Unsent { get; set; }

    public int SignedTotal { get; set; }
}

public class SaAddSectionRequest
{
    /// <summary>
    /// Left null, it names no section to insert before.
    /// </summary>
    public int? BeforeSectionId { get; set; }

    /// <summary>
    /// Set together with a null SectionType for a cross-reference; for other sections, SectionType
    /// is set instead.
    /// </summary>
    public int? ClauseId { get; set; }

    /// <summary>Null for a cross-reference (ClauseId set).</summary>
    public int? SectionType { get; set; }
}

public class SaReorderRequest
{
    /// <summary>
    /// The order of ids in this list is the order being asked for.
    /// </summary>
    public List<int> SectionIds { get; set; } = new();
}

public class SaSectionHeadingRequest
{
    /// <summary>Null reverts to the clause's own words.</summary>
    public string? Title { get; set; }
}

public class SaOptionDto
{
    public int Id { get; set; }

    public string Label { get; set; } = string.Empty;
}

public class SaSectionPrintsOnRequest
{
    /// <summary>
    /// Not nullable, so if unset it holds the enum's zero value.
    /// </summary>
    public SaSectionPrintsOn PrintsOn { get; set; }
}

public class SaCopyTemplateRequest
{
    public string? Name { get; set; }
}

public class SaTemplateDetailsRequest
{
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// ServiceTypeId and AgreementType are plain ints and stay zero if a caller leaves them out.
    /// </summary>
    public int ServiceTypeId { get; set; }

    public int AgreementType { get; set; }
}

public class SaPublishRequest
{
    /// <summary>
    /// Optional; null when no change note is given.
    /// </summary>
    public string? WhatChanged { get; set; }
}

public class SaCreateTemplateRequest
{
    public string Name { get; set; } = string.Empty;

    public int ServiceTypeId { get; set; }

    public int AgreementType { get; set; }
}

public class SaSendResultDto
{
    /// <summary>
    /// Not nullable here, unlike the submission row's SentOn, since a result exists only after a
    /// send.
    /// </summary>
    public DateTime SentOn { get; set; }

    public string MailTo { get; set; } = string.Empty;

    public string SentBy { get; set; } = string.Empty;

    public List<string> WhatHappened { get; set; } = new();
}

/// <summary>The mail wording for one client: the subject and body, with the standard wording beside them.</summary>
public class SaMailWordingDto
{
    public string Subject { get; set; } = string.Empty;

    public string Body { get; set; } = string.Empty;

    public bool IsStandard { get; set; }

    public string StandardSubject { get; set; } = string.Empty;

    public string StandardBody { get; set; } = string.Empty;

    /// <summary>
    /// Null when no client is named for the preview.
    /// </summary>
    public string? PreviewClient { get; set; }

    public string? SavedLine { get; set; }

    public List<SaMailTokenDto> Tokens { get; set; } = new();
}

public class SaMailWordingRequest
{
    /// <summary>
    /// Subject and Body are both nullable, so a request may carry either one alone.
    /// </summary>
    public string? Subject { get; set; }

    public string? Body { get; set; }
}

public class SaClauseAssistResult
{
    public string Suggestion { get; set; } = string.Empty;

    /// <summary>A heading read off the prose (empty when there is none).</summary>
    public string Heading { get; set; } = string.Empty;

    /// <summary>Tokens that were in the clause but did not survive the proposed wording.</summary>
    public List<string> TokensLost { get; set; } = new();
}

public class SaClauseAssistRequest
{
    public string Kind { get; set; } = string.Empty;

    /// <summary>
    /// Text and Brief are both optional; Kind is the only field that defaults to an empty string.
    /// </summary>
    public string? Text { get; set; }

    public string? Brief { get; set; }
}

public class SaClauseNameResult
{
    public string Name { get; set; } = string.Empty;
}

public class SaClauseNameRequest
{
    public string? Text { get; set; }
}
