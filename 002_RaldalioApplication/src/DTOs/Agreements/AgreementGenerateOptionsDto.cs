using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Agreements;

public class AgreementTemplateChoiceDto
{
    public int TemplateId { get; set; }

    public int VersionId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Meta { get; set; } = string.Empty;

    public int ClauseCount { get; set; }

    public bool HasAboutMe { get; set; }

    public bool HasSupportNeeds { get; set; }

    public List<AgreementGoalGroup> Groups { get; set; } = new();
}

/// <summary>
/// Everything the generate screen needs for one client and line; the Start and AgainOf fields only
/// matter when reopening or replacing.
/// </summary>
public class AgreementGenerateOptionsDto
{
    public int ClientId { get; set; }

    public int LineId { get; set; }

    /// <summary>The client's first name.</summary>
    public string ClientFirstName { get; set; } = string.Empty;

    /// <summary>
    /// The Service Agreement headline. Blank when no line is known.
    /// </summary>
    public string TemplateHead { get; set; } = string.Empty;

    public List<AgreementTemplateChoiceDto> Templates { get; set; } = new();

    public List<AgreementAssessmentChoiceDto> Assessments { get; set; } = new();

    /// <summary>
    /// The client's Goals, for "Embed all Client Goals" and "Manually
    /// select Client Goals".
    /// </summary>
    public List<AgreementGoalChoiceDto> Goals { get; set; } = new();

    /// <summary>
    /// The client's Support Need Goals, in the same shape as Goals, for
    /// "Manually select Client Support Needs".
    /// </summary>
    public List<AgreementGoalChoiceDto> SupportNeeds { get; set; } = new();

    /// <summary>
    /// Prefills the hours; the request sends its own SupportHours and CoordinationHours back, so
    /// these are starting values only.
    /// </summary>
    public double SupportHours { get; set; }

    public double CoordinationHours { get; set; }

    /// <summary>
    /// Prefills the fee; the request may override it through SetupFee or drop it with
    /// IncludeSetupFee.
    /// </summary>
    public decimal SetupFee { get; set; }

    /// <summary>The template to open on, if any.</summary>
    public int? StartTemplateId { get; set; }

    /// <summary>The clauses ticked at opening.</summary>
    public List<int>? StartTicked { get; set; }

    /// <summary>"Set a date" / "Confirm date" shown beside Performance start.</summary>
    public string TitlePageLine { get; set; } = string.Empty;

    /// <summary>
    /// Null when no assessment is chosen at opening.
    /// </summary>
    public int? AssessmentId { get; set; }

    /// <summary>
    /// The document being replaced (null for a new step).
    /// </summary>
    public int? AgainOf { get; set; }

    /// <summary>
    /// True when this is the first agreement for the client (asks
    /// "Has the client agreed to support?").
    /// </summary>
    public bool FirstAgreement { get; set; }

    /// <summary>
    /// The person count for the About Me stories and conversation points.
    /// </summary>
    public int AboutCount { get; set; }

    /// <summary>
    /// The standing refusal-to-consent wording.
    /// </summary>
    public string? Refusal { get; set; }

    public string LineLabel { get; set; } = string.Empty;
}

/// <summary>
/// Posted to generate an agreement; goals come as ids, and an empty GoalIds list embeds no goals.
/// </summary>
public class GenerateAgreementRequest
{
    public int LineId { get; set; }

    public int TemplateId { get; set; }

    public double SupportHours { get; set; }

    public double CoordinationHours { get; set; }

    public int? AssessmentId { get; set; }

    /// <summary>
    /// Replace an agreement that never left the draft: the old one is
    /// superseded and the new one takes its place.
    /// </summary>
    public int? ReplaceAgreementId { get; set; }

    public List<int> GoalIds { get; set; } = new();

    /// <summary>
    /// Defaults to true, so a request that omits the field still charges the setup fee.
    /// </summary>
    public bool IncludeSetupFee { get; set; } = true;

    /// <summary>
    /// Null leaves the fee to be taken from elsewhere; a value here stands in for the offered
    /// SetupFee.
    /// </summary>
    public decimal? SetupFee { get; set; }
}

/// <summary>
/// One goal group whose content changed since the agreement was generated, with the label of the
/// action that rebuilds it.
/// </summary>
public class AgreementChangedGroupDto
{
    public AgreementGoalGroup Group { get; set; }

    public string Line { get; set; } = string.Empty;

    public string RebuildLabel { get; set; } = string.Empty;
}

/// <summary>
/// The full view of one generated agreement: its text, signatures, display strings and the flags
/// that gate each action.
/// </summary>
public class AgreementRecordDto
{
    public int Id { get; set; }

    public int ClientId { get; set; }

    public string ClientName { get; set; } = string.Empty;

    public int LineId { get; set; }

    public string LineLabel { get; set; } = string.Empty;

    public string LineName { get; set; } = string.Empty;

    public string LinePeriod { get; set; } = string.Empty;

    public AgreementStep Step { get; set; }

    public SaDocumentStatus Status { get; set; }

    public int Version { get; set; }

    public bool IsMigrated { get; set; }

    /// <summary>
    /// Null when the record carries no document.
    /// </summary>
    public AgreementDocument? Document { get; set; }

    /// <summary>
    /// Set once another agreement has replaced this one.
    /// </summary>
    public int? ReplacedById { get; set; }

    public string ClientFirstName { get; set; } = string.Empty;

    public string Provider { get; set; } = string.Empty;

    public string ViewerFirstName { get; set; } = string.Empty;

    public List<AgreementSignatureDto> Signatures { get; set; } = new();

    public List<AgreementStaffSignerDto> StaffSigners { get; set; } = new();

    public List<string> PersonRelationships { get; set; } = new();

    public List<string> ExtraRelationships { get; set; } = new();

    public string SigningSentence { get; set; } = string.Empty;

    public string NowWord { get; set; } = string.Empty;

    public string NowLine { get; set; } = string.Empty;

    public string StoredAs { get; set; } = string.Empty;

    public string LockedNote { get; set; } = string.Empty;

    public string Period { get; set; } = string.Empty;

    public string GeneratedOn { get; set; } = string.Empty;

    /// <summary>
    /// Where this record's text came from, report by report.
    /// </summary>
    public List<AgreementLabelValueDto> Provenance { get; set; } = new();

    public List<AgreementChangedGroupDto> Changed { get; set; } = new();

    public HazardCellDto Hazard { get; set; } = new();

    public string ReviewDue { get; set; } = string.Empty;

    public List<string> FinaliseEffects { get; set; } = new();

    /// <summary>
    /// Read from Status, not stored, so it cannot disagree with the status sent alongside.
    /// </summary>
    public bool IsSuperseded => Status == SaDocumentStatus.Superseded;

    /// <summary>
    /// Null when publishing is not held; otherwise the text says why.
    /// </summary>
    public string? PublishHeld { get; set; }

    public bool MadeInPc3 { get; set; }

    public bool HeldUnlinked { get; set; }

    /// <summary>
    /// Null when signing is not held; otherwise the text says why.
    /// </summary>
    public string? SignHeld { get; set; }

    public bool CanSignPerson { get; set; }

    public bool CanChange { get; set; }

    public bool CanChangeHazard { get; set; }

    public bool CanGenerateAgain { get; set; }

    public bool CanDiscard { get; set; }

}
