/*
 * Carries the plan shapes: caseload feed items, filter options and the paged query, currency rows,
 * and the requests and results for drafting About Me and life-domain sections of an assessment.
 * All are plain mutable classes. Lists and dictionaries start empty, and nullable members mark
 * what a caller may leave out. Several string fields hold fixed words, such as Kind and Tone.
 */
namespace Raldalio.Application.DTOs.Plan;

public sealed class CaseloadFeedItemDto
{
    public string About { get; set; } = string.Empty;
    public int AboutId { get; set; }
    /// <summary>
    /// AboutId is read together with this flag; the id alone does not say which kind of record it
    /// is.
    /// </summary>
    public bool AboutIsClient { get; set; }
    public string Author { get; set; } = string.Empty;
    public int AuthorId { get; set; }
    public string Body { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string? Goal { get; set; }
    public int Id { get; set; }
    public string Kind { get; set; } = string.Empty;
    /// <summary>
    /// PhotoIds starts empty; Status, Goal and Title are nullable.
    /// </summary>
    public List<int> PhotoIds { get; set; } = new();
    public bool Pinned { get; set; }
    public int? Status { get; set; }
    public string? Title { get; set; }
    public string Type { get; set; } = string.Empty;
    public DateTime When { get; set; }
}

public sealed class CaseloadFeedOptionDto
{
    public string Label { get; set; } = string.Empty;
    /// <summary>What a pick of this option sends back: an id, or the server's word.</summary>
    public string? Value { get; set; }
    /// <summary>
    /// Count always holds a number, even where Value is null.
    /// </summary>
    public int Count { get; set; }
}

public sealed class CaseloadFeedQuery
{
    /// <summary>
    /// From and To are nullable; nothing here checks that From comes before To.
    /// </summary>
    public DateTime? From { get; set; }
    public string? Kind { get; set; }
    public CaseloadFeedScope Scope { get; set; }
    public string? Search { get; set; }
    public DateTime? To { get; set; }
    /// <summary>
    /// Each id or word list starts empty.
    /// </summary>
    public List<int> AuthorIds { get; set; } = new();
    public List<int> AboutIds { get; set; } = new();
    public List<int> GoalIds { get; set; } = new();
    public List<string> Categories { get; set; } = new();
    public List<string> Review { get; set; } = new();
    /// <summary>
    /// A nullable flag, so an unset value stays distinct from false.
    /// </summary>
    public bool? Pinned { get; set; }
    /// <summary>The cursor of the page before; null for the first page.</summary>
    public string? After { get; set; }
    /// <summary>
    /// Page size as sent; it defaults to zero, and nothing here bounds it.
    /// </summary>
    public int Take { get; set; }
    /// <summary>Whether the counts and options come back with this page.</summary>
    public bool Counts { get; set; }
}

public sealed class CurrencyRowDto
{
    public string Label { get; set; } = string.Empty;
    /// <summary>The status word's tone ("ok", "warn", "bad"); empty or "neutral" reads plain.</summary>
    public string Tone { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
}

public sealed class PlanAboutMeDraftRequest
{
    /// <summary>
    /// Keyed by string with nullable values, so a key can be present with no text.
    /// </summary>
    public Dictionary<string, string?> Current { get; set; } = new();
    public string? ManagerBrief { get; set; }
    public List<PlanAboutMeDomainContextDto> Domains { get; set; } = new();
}

public sealed class PlanAssessmentBlockDto
{
    public string Body { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public int? LifeDomainId { get; set; }
    public string? ObjectiveKey { get; set; }
    public string Place { get; set; } = string.Empty;
    public string? RiskKey { get; set; }
    public string Title { get; set; } = string.Empty;
}

public sealed class PlanAssessmentExtrasDto
{
    public List<string> AboutMeUnchanged { get; set; } = new();
    /// <summary>
    /// Counts by string key, unlike AboutMeUnchanged, which only lists keys.
    /// </summary>
    public Dictionary<string, int> AboutMeUsed { get; set; } = new();
    public List<string> Answered { get; set; } = new();
    public DateTime? AssessmentDate { get; set; }
    public string? CommunicationHelp { get; set; }
    public List<string> CommunicationHelpers { get; set; } = new();
    public string? ConversationNotes { get; set; }
    public DateTime? ConversationNotesWrittenAt { get; set; }
    /// <summary>
    /// GmNotes and ObjectiveExtras map string keys to per-key detail objects; both start empty.
    /// </summary>
    public Dictionary<string, PlanAssessmentGmNoteDto> GmNotes { get; set; } = new();
    public List<PlanAssessmentHelperDto> Helpers { get; set; } = new();
    public string? NotesForApprover { get; set; }
    public string? NotPresentReason { get; set; }
    public Dictionary<string, PlanAssessmentObjectiveExtrasDto> ObjectiveExtras { get; set; } = new();
    public List<PlanAssessmentParticipantDto> Participants { get; set; } = new();
    /// <summary>
    /// Presence is non-null text, while NotPresentReason is nullable.
    /// </summary>
    public string Presence { get; set; } = string.Empty;
    public string? PreviousSupportType { get; set; }
    /// <summary>
    /// SupportType always holds text, while PreviousSupportType is nullable.
    /// </summary>
    public string SupportType { get; set; } = string.Empty;
    public List<string> VoiceCapture { get; set; } = new();
    public PlanWriteUpDraftStateDto? WriteUpDraft { get; set; }
    public PlanWritingVoiceDto? WrittenAs { get; set; }
}

public sealed class PlanDomainDraftRecordDto
{
    public string Key { get; set; } = string.Empty;
    /// <summary>"goal", "support-need" or "risk".</summary>
    public string Kind { get; set; } = string.Empty;
    /// <summary>
    /// Statement and WhereWeAre are nullable, so a record can carry only its Key and Kind.
    /// </summary>
    public string? Statement { get; set; }
    public string? WhereWeAre { get; set; }
}

public sealed class PlanDomainDraftRequest
{
    public int LifeDomainId { get; set; }
    /// <summary>
    /// Declared nullable but set to an empty list, so these are null only when a caller sets them
    /// to null.
    /// </summary>
    public List<string>? AreaOptions { get; set; } = new();
    public List<string>? RiskCategoryOptions { get; set; } = new();
    public string? WorkingWell { get; set; }
    public string? GetThere { get; set; }
    public string? ManagerBrief { get; set; }
    public List<PlanDomainDraftRecordDto> Records { get; set; } = new();
}

/// <summary>
/// Every member is nullable, so a draft risk can fill any subset of its fields.
/// </summary>
public sealed class PlanDomainDraftRiskDto
{
    public string? Summary { get; set; }
    public string? Description { get; set; }
    public string? EarlyWarningSigns { get; set; }
    public string? Safeguards { get; set; }
    public string? Category { get; set; }
    public string? Source { get; set; }
    public string? SourceLabel { get; set; }
}

public sealed class PlanNotesCoverageRowDto
{
    /// <summary>"domain" or "about-me".</summary>
    public string Kind { get; set; } = string.Empty;
    /// <summary>
    /// Two nullable keys; Kind names the row's sort, and nothing here forces the matching key to be
    /// set.
    /// </summary>
    public int? LifeDomainId { get; set; }
    public string? SectionKey { get; set; }
    /// <summary>The domain's or the section's name, as shown.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>The words of the notes that speak to it; null when nothing does.</summary>
    public string? Source { get; set; }
    /// <summary>
    /// Nullable, like Source.
    /// </summary>
    public string? Note { get; set; }
}

public sealed class PlanReviewPositionDto
{
    public int RoleId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A numeric Rank sits beside the name, as on NoteTierOptionDto.
    /// </summary>
    public int Rank { get; set; }
}

public sealed class PlanWriteUpDomainDto
{
    public string DomainName { get; set; } = string.Empty;
    /// <summary>
    /// GetThereEmpty, NotRated, RatingEmpty and SupportEmpty are independent booleans; the class
    /// does not derive one from another.
    /// </summary>
    public bool GetThereEmpty { get; set; }
    public int LifeDomainId { get; set; }
    public bool NotRated { get; set; }
    public string OthersSupporting { get; set; } = string.Empty;
    public bool RatingEmpty { get; set; }
    public bool SupportEmpty { get; set; }
}
