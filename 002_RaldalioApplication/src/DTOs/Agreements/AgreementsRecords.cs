using Raldalio.Core.Enums;
using Raldalio.Core.Agreements;
namespace Raldalio.Application.DTOs.Agreements;

public sealed class AgreementAssessmentChoiceDto
{
    public int AssessmentId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Meta { get; set; } = string.Empty;
    /// <summary>When the assessment was held, in words.</summary>
    public string Date { get; set; } = string.Empty;
    /// <summary>The assessment is not the live plan (not yet approved, or replaced).</summary>
    public bool NotLive { get; set; }
}

public sealed class AgreementBarDto
{
    public int? AgreementId { get; set; }
    public int LineId { get; set; }
    public bool Show { get; set; }
    public string Title { get; set; } = string.Empty;
    public string LineName { get; set; } = string.Empty;
    public string Line { get; set; } = string.Empty;
    public string? HazardLine { get; set; }
    /// <summary>What to do next, as the bar words it; empty when nothing is owed.</summary>
    public string Act { get; set; } = string.Empty;
}

public sealed class AgreementGoalChoiceDto
{
    public int GoalId { get; set; }
    public AgreementGoalGroup Group { get; set; }
    public string Meta { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
}

public sealed class AgreementLabelValueDto
{
}

public sealed class AgreementSignatureDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    /// <summary>When and how the signature was captured, in words.</summary>
    public string Captured { get; set; } = string.Empty;
    public bool HasInk { get; set; }
    /// <summary>Whose side the signature is for; null for an extra signer of a migrated agreement.</summary>
    public SaSigneeSide? Side { get; set; }
}

public sealed class AgreementStaffSignerDto
{
    public string Name { get; set; } = string.Empty;
    public int UserId { get; set; }
}

public sealed class LineAgreementRowDto
{
    public int Id { get; set; }
    public string Period { get; set; } = string.Empty;
    public string Template { get; set; } = string.Empty;
    public bool IsMigrated { get; set; }
    public DateTime SortDate { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? Detail { get; set; }
    /// <summary>The status chip's look.</summary>
    public string Tone { get; set; } = string.Empty;
    /// <summary>When it went to NASC, in words.</summary>
    public string Sent { get; set; } = string.Empty;
}

/// <summary>A template that holds a clause, at the clause version it holds.</summary>
public sealed class SaClauseHolderDto
{
    public string Name { get; set; } = string.Empty;
    public string? ServiceTypeName { get; set; }
    public int? VersionNumber { get; set; }
    public bool IsActive { get; set; }
}

public sealed class SaClauseListDto
{
    public string Category { get; set; } = string.Empty;
    public int Id { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>The line under the name in the list.</summary>
    public string? Subtitle { get; set; }
    /// <summary>A clause started and never given wording.</summary>
    public bool IsAbandoned { get; set; }
}

public sealed class SaClauseSaveRequest
{
    public string Category { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    /// <summary>The clause's wording.</summary>
    public string Content { get; set; } = string.Empty;
}

public sealed class SaFieldDto
{
    public string Label { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}

public sealed class SaMailDraftDto
{
    public string To { get; set; } = string.Empty;
    public string Cc { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    /// <summary>What the email was prefilled from, said under its heading.</summary>
    public string? Prefill { get; set; }
    public string? AttachmentName { get; set; }
    public string? AttachmentNote { get; set; }
}

public sealed class SaMailTokenDto
{
    public string Example { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public bool Resolved { get; set; }
    /// <summary>The group the token is listed under.</summary>
    public string Group { get; set; } = string.Empty;
    /// <summary>The placeholder as it is written into the wording.</summary>
    public string Token { get; set; } = string.Empty;
}

public sealed class SaPlaceholderDto
{
    public string Category { get; set; } = string.Empty;
    public string Example { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    /// <summary>Whether it resolves for the preview client.</summary>
    public bool Resolved { get; set; }
}

public sealed class SaPreviewChoiceDto
{
    public int ClientId { get; set; }
    public string Meta { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public sealed class SaPrintOptionDto
{
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public bool On { get; set; }
}

/// <summary>A placeholder and what it resolves to for the preview client.</summary>
public sealed class SaResolvedTokenDto
{
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}

public sealed class SaSectionPrintRequest
{
    /// <summary>The keys of the print options ticked on.</summary>
    public List<string> Fields { get; set; } = new();
}

public sealed class SaSendRequest
{
    public string Body { get; set; } = string.Empty;
    public string Cc { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string To { get; set; } = string.Empty;
}

public sealed class SignAgreementRequest
{
    public string ImagePng { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Relationship { get; set; } = string.Empty;
    public SaSigneeSide Side { get; set; }
    public int? SignerUserId { get; set; }
}
