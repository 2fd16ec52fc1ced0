using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Plan;

/// <summary>
/// Carries one piece of text to be reworded. The reworded text comes back alone in
/// PlanTextAdjustResult.Text.
/// </summary>
public class PlanTextAdjustRequest
{
    /// <summary>
    /// Defaults to empty rather than null, so a body that leaves it out still binds to a string.
    /// </summary>
    public string Text { get; set; } = string.Empty;
    public string FieldLabel { get; set; } = string.Empty;
    /// <summary>
    /// Optional; when left out of the JSON it stays null, not empty.
    /// </summary>
    public string? Voice { get; set; }

    public string? Instruction { get; set; }

    /// <summary>Who's at the door — for the household names the drafts use.</summary>
    public string? ClientFirstName { get; set; }
}

/// <summary>
/// Holds only the rewritten text. Nothing here records what was changed or why.
/// </summary>
public class PlanTextAdjustResult
{
    public string Text { get; set; } = string.Empty;
}

// --- The drafting ladder: "Draft for me" on the goal form, then the routines that go with a goal. ---

public class PlanObjectiveDraftRequest
{
    /// <summary>
    /// Nullable so a goal that has not been saved yet can still be drafted. ObjectiveKey is the
    /// identifier that is always present.
    /// </summary>
    public int? ObjectiveId { get; set; }     // the goal being drafted — so its saved picture goes in
    public string ObjectiveKey { get; set; } = string.Empty;
    public MyPlanObjectiveType? ObjectiveType { get; set; }
    public int? LifeDomainId { get; set; }
    public string? Statement { get; set; }
    public string? WhereWeAre { get; set; }
    public string? WhatStaffDo { get; set; }
    public string? Safeguards { get; set; }
    public string? Category { get; set; }
    /// <summary>
    /// Both lists start empty, not null, so a body that omits them binds to a list with no items.
    /// An explicit JSON null still leaves them null.
    /// </summary>
    public List<string> AreaOptions { get; set; } = new();
    public List<string> RoutineTasks { get; set; } = new();
    public string? ManagerBrief { get; set; }
    public string? Voice { get; set; }
}

/// <summary>
/// Every field is nullable, so a part the draft did not produce stays null instead of being sent as
/// an empty string.
/// </summary>
public class PlanObjectiveDraftResult
{
    public string? Statement { get; set; }
    public MyPlanSupportLevel? SupportLevel { get; set; }
    public string? WhereWeAre { get; set; }
    public string? WhatStaffDo { get; set; }
    public string? Safeguards { get; set; }
    /// <summary>
    /// Shares PlanDraftStepDto with the Path of a domain draft, so the console can render both
    /// paths the same way.
    /// </summary>
    public List<PlanDraftStepDto> SuggestedPath { get; set; } = new();
    /// <summary>The field-by-field read of the revised path against the current one — what's kept, extended, rewritten, added, retired, and how far each step motioned. Only on the revise read; the beside-it draft carries none.</summary>
    public List<PlanDraftStepChangeDto> PathChanges { get; set; } = new();
    /// <summary>
    /// Routines are drafted alongside the goal here. PlanRoutineDraftRequest asks for them on their
    /// own.
    /// </summary>
    public List<PlanDraftRoutineDto> SuggestedRoutines { get; set; } = new();
    /// <summary>
    /// A count. It is zero when nothing was read, never null.
    /// </summary>
    public int JournalsRead { get; set; }
    /// <summary>What the read found — the note under the draft.</summary>
    public string? Summary { get; set; }
    /// <summary>The category, when the request offered them — one of its areas of living and hoping.</summary>
    public string? Category { get; set; }
}

public class PlanDraftStepDto
{
    public string? Title { get; set; }
    /// <summary>
    /// A non-nullable enum, so a step sent without a kind binds to the enum's zero value.
    /// </summary>
    public PlanDraftStepKind Kind { get; set; }
    /// <summary>
    /// Milestones and Rungs start as empty lists, so a kind that uses neither carries empty arrays
    /// rather than nulls.
    /// </summary>
    public List<string> Milestones { get; set; } = new();
    public List<string> Rungs { get; set; } = new();
    /// <summary>For an extension: the kind of the path's current step it carries on from — the console shows "carries on from: …".</summary>
    public string? Extends { get; set; }
    /// <summary>For a consistency step: how many days a week is the mark. Null on the other kinds and when the read has none.</summary>
    public int? ConsistencyTarget { get; set; }
}

/// <summary>One step's motion in a revised path — what the console shows beside its card on a revise read.</summary>
public class PlanDraftStepChangeDto
{
    /// <summary>
    /// Not nullable, so every change row names a kind. The words on either side are compared as
    /// plain strings.
    /// </summary>
    public PlanDraftStepKind Kind { get; set; }
    /// <summary>What the step was, in the person's own words — empty for the steps an edit added.</summary>
    public string Now { get; set; } = string.Empty;
    /// <summary>What it is now — the console leaves a step whose two halves match out of the read.</summary>
    public string Becomes { get; set; } = string.Empty;
}

/// <summary>
/// One routine suggestion, shared by objective drafts, routine drafts and domain drafts.
/// </summary>
public class PlanDraftRoutineDto
{
    public string TaskName { get; set; } = string.Empty;
    public string? Instructions { get; set; }
    public string? Safeguards { get; set; }
    /// <summary>
    /// If the JSON leaves these out, the routine defaults to anytime on every day rather than to
    /// the enums' zero values.
    /// </summary>
    public MyPlanPreferredTime PreferredTime { get; set; } = MyPlanPreferredTime.AsNeeded;
    public MyPlanDaysOfWeek Days { get; set; } = MyPlanDaysOfWeek.Daily;
    /// <summary>
    /// No default is set, so Priority falls to the enum's zero member when it is omitted.
    /// </summary>
    public MyPlanRoutinePriority Priority { get; set; }
    public bool CanDefer { get; set; }
}

public class PlanRoutineDraftRequest
{
    public int? ObjectiveId { get; set; }
    public string ObjectiveKey { get; set; } = string.Empty;
    public MyPlanObjectiveType? ObjectiveType { get; set; }
    public int? LifeDomainId { get; set; }
    public string? Statement { get; set; }
    public string? WhatStaffDo { get; set; }
    public string? Safeguards { get; set; }
    public string? Category { get; set; }
    /// <summary>
    /// A non-nullable enum, so a request without a mode binds to the enum's zero member.
    /// </summary>
    public PlanRoutineDraftMode Mode { get; set; }
    public List<string> RoutineTasks { get; set; } = new();
    /// <summary>
    /// Nullable: present only when one existing routine is the subject. Whether it is required
    /// depends on Mode.
    /// </summary>
    public PlanDraftRoutineDto? Routine { get; set; }
    public string? ManagerBrief { get; set; }
}

public class PlanRoutineDraftResult
{
    /// <summary>
    /// Always a list. An empty list means nothing was suggested.
    /// </summary>
    public List<PlanDraftRoutineDto> Routines { get; set; } = new();
    public int JournalsRead { get; set; }
    public string? Summary { get; set; }
}

// --- One About me field: the answer (written words or their voice note) and everything the read said beside it. ---

public class PlanAboutMeDomainContextDto
{
    /// <summary>
    /// Not nullable, so each context row is tied to a life domain. 0 is what a missing id binds to.
    /// </summary>
    public int LifeDomainId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Both ratings are nullable, so "not rated" is kept apart from any numeric rating.
    /// </summary>
    public int? Rating { get; set; }
    public int? TargetRating { get; set; }
    public string? WorkingWell { get; set; }
    public string? GetThere { get; set; }
    public string? Supported { get; set; }
    /// <summary>Others' observed words for the domain — supporter notes after the filed plan's renewal — read after the person's own answers.</summary>
    public List<PlanDomainDraftRecordDto> Records { get; set; } = new();
}

public class PlanAboutMeDraftResult
{
    /// <summary>
    /// Keyed by section name. A section the draft left alone has no entry rather than an empty one.
    /// </summary>
    public Dictionary<string, PlanDraftTextDto> Sections { get; set; } = new();
}

public class PlanDraftTextDto
{
    /// <summary>
    /// Text defaults to empty. Source, SourceKind and SourceLabel are optional and say where the
    /// words came from.
    /// </summary>
    public string Text { get; set; } = string.Empty;
    public string? Source { get; set; }
    public string? SourceKind { get; set; }
    public string? SourceLabel { get; set; }
}

/// <summary>
/// Unlike Rating, which has no default, StageName defaults to empty, so a reply missing it
/// serialises as "" not null.
/// </summary>
public class PlanDomainRatingReadDto
{
    public int Rating { get; set; }
    public string StageName { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public string? Source { get; set; }
    public string? SourceKind { get; set; }
    public string? SourceLabel { get; set; }
}

public class PlanDomainDraftResult
{
    /// <summary>
    /// The rating read and both text fields are nullable, so the domain draft can leave any of them
    /// out.
    /// </summary>
    public PlanDomainRatingReadDto? RatingRead { get; set; }
    public PlanDraftTextDto? WorkingWell { get; set; }
    public PlanDraftTextDto? GetThere { get; set; }
    public List<PlanDomainDraftObjectiveDto> NewGoals { get; set; } = new();
    /// <summary>
    /// Rewrites name an existing goal by Key. They do not create goals.
    /// </summary>
    public List<PlanDomainDraftRewriteDto> GoalRewrites { get; set; } = new();
    public List<PlanDomainDraftObjectiveDto> NewSupportNeeds { get; set; } = new();
    public List<PlanDomainDraftRiskDto> NewRisks { get; set; } = new();
    public int JournalsRead { get; set; }
    /// <summary>False while the Goals will not be part of this plan — the half of the ladder "Draft for me" runs is gone.</summary>
    public bool HoldsObjectives { get; set; }
}

public class PlanDomainDraftObjectiveDto
{
    public string Statement { get; set; } = string.Empty;
    public string? WhereWeAre { get; set; }
    public string? WhatStaffDo { get; set; }
    public string? Safeguards { get; set; }
    public string? Category { get; set; }
    public List<PlanDraftRoutineDto> Routines { get; set; } = new();
    public List<PlanDraftStepDto> Path { get; set; } = new();
    public string? Source { get; set; }
    public string? SourceKind { get; set; }
    public string? SourceLabel { get; set; }
}

public class PlanDomainDraftRewriteDto
{
    /// <summary>
    /// Matches the key of an existing goal. WhereWeAre is the only field a rewrite replaces.
    /// </summary>
    public string Key { get; set; } = string.Empty;
    public string WhereWeAre { get; set; } = string.Empty;
    public string? Source { get; set; }
    public string? SourceKind { get; set; }
    public string? SourceLabel { get; set; }
}

public class PlanRiskDraftRequest
{
    public string RiskKey { get; set; } = string.Empty;
    public int? LifeDomainId { get; set; }
    public string? Summary { get; set; }
    public string? Category { get; set; }
    public string? Description { get; set; }
    public string? EarlyWarningSigns { get; set; }
    public string? Safeguards { get; set; }
    /// <summary>
    /// Empty when no options were offered. The result's Category is only meaningful when this list
    /// holds some.
    /// </summary>
    public List<string> CategoryOptions { get; set; } = new();
    public string? ManagerBrief { get; set; }
}

public class PlanRiskDraftResult
{
    public string? Description { get; set; }
    public string? EarlyWarningSigns { get; set; }
    public string? Safeguards { get; set; }
    /// <summary>The category, when the request offered options.</summary>
    public string? Category { get; set; }
}

// --- Check my notes: words seen against what the plan's sections filed — what's in, what's around, what reads
// abandoned, what reads well. ---

public class PlanNotesCheckRequest
{
    /// <summary>
    /// Each row names the kind of category it is. Its Kind falls back to "domain" when left out.
    /// </summary>
    public List<PlanNotesCategoryDto> Categories { get; set; } = new();
}

public class PlanNotesCategoryDto
{
    /// <summary>How the category lands in the words — "domain", "earliertoday" (Step 1's section), "isolation", a When or
    /// an Other — and which of the app's records it reads.</summary>
    public string Kind { get; set; } = "domain";
    /// <summary>For a domain row: its life-domain id — the tick-off reads its rating and its notes on the shelf.</summary>
    public int? LifeDomainId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>The audit's question — which section of the plan reads the answer.</summary>
    public string? Ask { get; set; }
    /// <summary>For an Other: the plan-page section the words came from.</summary>
    public string? SectionKey { get; set; }
}

public class PlanNotesCoverageDto
{
    public List<PlanNotesCoverageRowDto> Rows { get; set; } = new();
}

// --- The write-up: the whole plan from the notes, drafted in one read. Nothing lands unseen —
// every part is the editor's seam: a Suggestion, with the trail of saved words under it; the tick-off does the filing. ---

public class PlanWriteUpDraftRequest
{
    public List<PlanWriteUpDomainDto> Domains { get; set; } = new();
    /// <summary>
    /// A list of plain section names. The empty list means every About me section already has
    /// words.
    /// </summary>
    public List<string> AboutMeEmpty { get; set; } = new();
    /// <summary>Notes ticked off: where a covered category's words landed — from Words the notes held yet.</summary>
    public List<PlanNotesCoverageRowDto> Covered { get; set; } = new();
}

public class PlanWriteUpDraftResult
{
    /// <summary>
    /// Mirrors PlanDomainDraftResult.HoldsObjectives for the whole write-up.
    /// </summary>
    public bool HoldsObjectives { get; set; }
    public List<PlanWriteUpDomainDraftDto> Domains { get; set; } = new();
    /// <summary>
    /// Keyed like PlanAboutMeDraftResult.Sections: one entry per About me section the draft wrote.
    /// </summary>
    public Dictionary<string, PlanDraftTextDto> AboutMe { get; set; } = new();
    public int JournalsRead { get; set; }
}

/// <summary>
/// The write-up runs as a job. The client keeps JobId and polls for a PlanWriteUpDraftPoll.
/// </summary>
public class PlanAssistJobStarted
{
    public string JobId { get; set; } = string.Empty;
}

public class PlanWriteUpDraftPoll
{
    /// <summary>
    /// Draft is nullable separately from Done, so callers check both before reading the draft.
    /// </summary>
    public bool Done { get; set; }
    public PlanWriteUpDraftResult? Draft { get; set; }
}

public class PlanWriteUpDomainDraftDto
{
    /// <summary>
    /// Not nullable: each domain draft is tied to a life domain. Every other part may be null or
    /// empty.
    /// </summary>
    public int LifeDomainId { get; set; }
    public PlanDraftRatingDto? Rating { get; set; }
    public PlanDraftTextDto? WorkingWell { get; set; }
    public PlanDraftTextDto? GetThere { get; set; }
    public PlanDraftTextDto? SupportDetails { get; set; }
    public List<PlanDomainDraftObjectiveDto> NewGoals { get; set; } = new();
    public List<PlanDomainDraftObjectiveDto> NewSupportNeeds { get; set; } = new();
    public List<PlanDomainDraftRiskDto> NewRisks { get; set; } = new();
}

/// <summary>A domain's rating with the words behind it — every rating lands as its own Suggestion.</summary>
public class PlanDraftRatingDto
{
    public int Rating { get; set; }
    public string StageName { get; set; } = string.Empty;
    /// <summary>The note's own words for the rating — why the note holds it at this stage, not the model's account of it.</summary>
    public string? Why { get; set; }
    /// <summary>The notes that carried it — each line names the place it came from.</summary>
    public List<PlanDraftSourceDto> Sources { get; set; } = new();
}

public class PlanDraftSourceDto
{
    /// <summary>
    /// Sentence defaults to empty. Kind and Label are optional tags for where it came from.
    /// </summary>
    public string Sentence { get; set; } = string.Empty;
    public string? Kind { get; set; }
    public string? Label { get; set; }
}

/// <summary>Everything the write-up keeps about the draft it suggested — it lives on the plan version's Criteria, so
/// closing the screen doesn't lose a draft anyone has paid for, and the tick-off knows which of the notes it worked from.</summary>
public class PlanWriteUpDraftStateDto
{
    /// <summary>
    /// A non-nullable DateTime. If it is left out it becomes DateTime.MinValue, not null.
    /// </summary>
    public DateTime DraftedAt { get; set; }
    public string? DraftedByName { get; set; }
    /// <summary>
    /// These are counts per kind of suggestion in the draft. They are not ids.
    /// </summary>
    public int Ratings { get; set; }
    public int WrittenAnswers { get; set; }
    public int AboutMe { get; set; }
    public int Goals { get; set; }
    public int SupportNeeds { get; set; }
    public int Risks { get; set; }
    /// <summary>Words the draft used from a place it updated since the read — what the tick-off repeats, one Suggestion so one decision.</summary>
    public List<string> ToAccept { get; set; } = new();
    /// <summary>The notes' own words each domain's rating rested on — read off the history the words landed in.</summary>
    public Dictionary<int, PlanDraftRatingDto> RatingReasons { get; set; } = new();
    /// <summary>The notes' placements behind each suggested object — what the class console shows around a draft.</summary>
    public Dictionary<string, PlanWriteUpPlaceDto> Places { get; set; } = new();
}

public class PlanWriteUpPlaceDto
{
    public string? Text { get; set; }
    public string? Source { get; set; }
    public string? SourceLabel { get; set; }
    /// <summary>A verbatim note of the person's own words behind a suggestion — quoted, and gone once the saved words carry it.</summary>
    public string? Voice { get; set; }
}


// --- The edit dialog's whole routine rides the one save — name, words, days, priority, and the progress. ---

public class PlanRoutineEditDto
{
    /// <summary>
    /// Carries Id and ClientId, plus For and Blocked, on top of the editable fields in
    /// UpdatePlanRoutineRequest.
    /// </summary>
    public int Id { get; set; }
    public int ClientId { get; set; }
    public string? For { get; set; }
    public string? Name { get; set; }
    public string? Instructions { get; set; }
    public string? Safeguards { get; set; }
    public MyPlanPreferredTime PreferredTime { get; set; }
    /// <summary>
    /// Nullable: null means the routine has a single preferred time rather than a range.
    /// </summary>
    public MyPlanPreferredTime? PreferredTimeUntil { get; set; }
    public MyPlanDaysOfWeek Days { get; set; }
    public MyPlanRoutinePriority Priority { get; set; }
    public bool CanDefer { get; set; }
    /// <summary>
    /// The target fields are all nullable, so a routine can have no target set.
    /// </summary>
    public int? TargetDone { get; set; }
    public int? TargetOutOf { get; set; }
    public int? TargetTimes { get; set; }
    public MyPlanFrequencyPeriod? TargetPeriod { get; set; }
    public string? Blocked { get; set; }
}

/// <summary>
/// Holds the editable fields only. The routine's id travels outside the body.
/// </summary>
public class UpdatePlanRoutineRequest
{
    public string? Name { get; set; }
    public string? Instructions { get; set; }
    public string? Safeguards { get; set; }
    public MyPlanPreferredTime PreferredTime { get; set; }
    public MyPlanPreferredTime? PreferredTimeUntil { get; set; }
    public MyPlanDaysOfWeek Days { get; set; }
    public MyPlanRoutinePriority Priority { get; set; }
    public bool CanDefer { get; set; }
    public int? TargetDone { get; set; }
    public int? TargetOutOf { get; set; }
    public int? TargetTimes { get; set; }
    public MyPlanFrequencyPeriod? TargetPeriod { get; set; }
}

public class DeletePlanRoutineRequest
{
    /// <summary>
    /// Optional. Null and empty are both accepted by the shape.
    /// </summary>
    public string? Reason { get; set; }
}

/// <summary>A fresh routine under one of a service's objectives — the schedule tab's add and the domain's objectives both.</summary>
public class CreatePlanRoutineRequest : UpdatePlanRoutineRequest
{
    /// <summary>
    /// Adds only ObjectiveId to the update fields. An omitted id binds to 0, which is not a
    /// nullable "none".
    /// </summary>
    public int ObjectiveId { get; set; }
}
