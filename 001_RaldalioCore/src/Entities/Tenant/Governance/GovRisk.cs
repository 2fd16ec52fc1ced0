using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

/// <summary>
/// One risk on the register.
/// </summary>
public class GovRisk
{
    public int Id { get; set; }

    /// <summary>
    /// The risk's number on the register, kept apart from Id.
    /// </summary>
    public int Number { get; set; }
    public string Title { get; set; } = "";
    public string Category { get; set; } = "";
    /// <summary>
    /// Held as ints here, unlike the RiskLevel enum on house hazards.
    /// </summary>
    public int Likelihood { get; set; }
    public int Consequence { get; set; }
    public string? PotentialImpact { get; set; }

    /// <summary>The controls already in place - the register row's standing description.</summary>
    public string? Controls { get; set; }

    /// <summary>What is done about it.</summary>
    public string? Treatment { get; set; }
    public int? OwnerId { get; set; }
    /// <summary>
    /// Required, so every risk carries a review date.
    /// </summary>
    public DateTime NextReview { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}

/// <summary>One compliance requirement, how often it falls due, and when it was last done.</summary>
public class GovCompliance
{
    public int Id { get; set; }
    public string Requirement { get; set; } = "";
    /// <summary>
    /// Free text, "Annual" by default.
    /// </summary>
    public string Frequency { get; set; } = "Annual";
    public int? OwnerId { get; set; }
    /// <summary>
    /// Required. LastDone stays null until the first completion.
    /// </summary>
    public DateTime NextDue { get; set; }
    public string? Evidence { get; set; }
    public DateTime? LastDone { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}

/// <summary>
/// A governance document - a policy or a procedure.
/// </summary>
public class GovDocument
{
    public int Id { get; set; }
    public GovDocumentKind Kind { get; set; }
    public string Title { get; set; } = "";
    public string Area { get; set; } = "";
    public int? OwnerId { get; set; }
    /// <summary>
    /// Required, and held as written text, not as a user id.
    /// </summary>
    public string ApprovedBy { get; set; } = "";

    /// <summary>The governing body that adopted it. Sparse.</summary>
    public string? OwnerBody { get; set; }

    /// <summary>
    /// Hides the document from members and carers.
    /// </summary>
    public bool BoardOnly { get; set; }

    /// <summary>Who the document applies to.</summary>
    public PolicyReaders Readers { get; set; }

    public string? WrittenBy { get; set; }

    /// <summary>The review date the document itself carries.</summary>
    public DateTime? NextReview { get; set; }

    /// <summary>
    /// Set together with ArchivedBy and ArchivedReason when the document is archived.
    /// </summary>
    public DateTime? ArchivedAt { get; set; }
    public int? ArchivedBy { get; set; }
    public string? ArchivedReason { get; set; }

    /// <summary>What replaced it.</summary>
    public int? ReplacedById { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}

/// <summary>One approved version of a document, Number counted within that document.</summary>
public class GovDocumentVersion
{
    public int Id { get; set; }
    public int DocumentId { get; set; }

    /// <summary>1..n within the document; 0 on a migrated row that was never given a number.</summary>
    public int Number { get; set; }
    public int? FileId { get; set; }

    /// <summary>The text - for a document that has no file.</summary>
    public string? Body { get; set; }

    /// <summary>When the version was approved.</summary>
    public DateTime ApprovedOn { get; set; }

    /// <summary>Who approved this version.</summary>
    public string ApprovedBy { get; set; } = "";

    /// <summary>The decision item that made this the in-force version.</summary>
    public int? DecisionItemId { get; set; }

    /// <summary>
    /// May differ from ApprovedOn.
    /// </summary>
    public DateTime? InForceFrom { get; set; }

    /// <summary>What changed this time.</summary>
    public string? WhatChanged { get; set; }

    /// <summary>The version's own name, e.g. "v2.0".</summary>
    public string? Summary { get; set; }

    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }

    /// <summary>
    /// Set when an approved version is withdrawn. Its reason goes in TakenBackReason.
    /// </summary>
    public DateTime? TakenBackAt { get; set; }
    public int? TakenBackBy { get; set; }
    public string? TakenBackReason { get; set; }

    /// <summary>True only on a row written from a historical edit during migration.</summary>
    public bool FromHistory { get; set; }

    /// <summary>
    /// Carried on migrated history rows.
    /// </summary>
    public string? FileVersion { get; set; }
    public string? HistoryBy { get; set; }

    /// <summary>False on a version that was never given a number.</summary>
    public bool Numbered { get; set; } = true;
}

/// <summary>
/// An unapproved edit to a document, until it is approved onto the register as a new version.
/// </summary>
public class GovDocumentDraft
{
    public int Id { get; set; }
    public int DocumentId { get; set; }

    /// <summary>The version this edit was made from.</summary>
    public int? BaseVersionId { get; set; }
    public int? SourceFileId { get; set; }
    public string? SourceText { get; set; }

    /// <summary>The reviewable text.</summary>
    public string Body { get; set; } = "[]";

    /// <summary>What the cleaner removed, stored next to the result rather than discarded.</summary>
    public string? LeftOut { get; set; }
    public string? ApprovedBy { get; set; }
    public DateTime? ApprovedOn { get; set; }

    public int? ForMeetingId { get; set; }
    public string? WhatChanged { get; set; }

    /// <summary>The version's own name, e.g. "v2.0".</summary>
    public string? Summary { get; set; }

    /// <summary>The drafted file. Null is "no draft file".</summary>
    public int? FileId { get; set; }

    public string? History { get; set; }

    public string? ChangedLines { get; set; }

    public string? Proposal { get; set; }

    public string? Checks { get; set; }

    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }

    /// <summary>
    /// Copied to the version when it is approved.
    /// </summary>
    public bool Numbered { get; set; } = true;
}

/// <summary>
/// One document file - a PDF, a Word document, or plain text.
/// </summary>
public class GovFile
{
    public int Id { get; set; }
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";

    /// <summary>Where the bytes are stored: a path relative to the tenant file root.</summary>
    public string StoragePath { get; set; } = "";
    /// <summary>
    /// The size in bytes.
    /// </summary>
    public long Bytes { get; set; }

    /// <summary>Hidden from members and carers.</summary>
    public bool BoardOnly { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
}
