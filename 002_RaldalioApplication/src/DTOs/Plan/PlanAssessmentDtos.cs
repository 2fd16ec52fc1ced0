using Raldalio.Core.Enums;
using Raldalio.Core.Plan;
using System.Text.Json.Serialization;

namespace Raldalio.Application.DTOs.Plan;

public class PlanAssessmentDto
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public string? ClientName { get; set; }
    public int AuthorId { get; set; }
    public string? AuthorName { get; set; }

    public MyPlanAssessmentType AssessmentType { get; set; }
    public MyPlanAssessmentStatus Status { get; set; }

    // Why a checkpoint, for the reviewer to read: the trigger, written in
    // plain words, and (for an alert) the objective it concerns.
    public MyPlanCheckpointTrigger? TriggerType { get; set; }
    public string? TriggerDetail { get; set; }
    public int? TriggerObjectiveId { get; set; }

    // The worker rates how important it is to meet soon for this checkpoint;
    // null on a planned assessment.
    public MyPlanCheckpointPriority? Priority { get; set; }

    // Where the worker actually saw the person for this assessment.
    public MyPlanContactMethod? ContactMethod { get; set; }

    // How the person took part in this assessment. On every assessment type.
    public MyPlanParticipationLevel ParticipationLevel { get; set; }
    public string? Participants { get; set; }
    public string? InformationSources { get; set; }
    public List<PlanAssessmentMeetingDto> Meetings { get; set; } = new();
    public string? PersonsOwnWords { get; set; }
    public string? PersonsView { get; set; }
    public string? PersonsReflection { get; set; }
    public string? SatisfactionWithSupport { get; set; }
    public string? SatisfactionWithPlan { get; set; }
    public string? OverallImpression { get; set; }
    public string? ImmediatePriorities { get; set; }
    public string? ChangesAgreed { get; set; }
    public string? SuccessIndicator { get; set; }
    public string? NewPriorities { get; set; }
    public string? YearSummary { get; set; }

    public DateTime DateCreated { get; set; }
    public DateTime? DateCompleted { get; set; }
    public DateTime? SubmittedDate { get; set; }

    public DateTime? ReviewedDate { get; set; }
    public int? ReviewedById { get; set; }
    public string? ReviewedByName { get; set; }
    public string? ReviewComment { get; set; }

    // The state of the assessment's review right now: "none" (nothing to
    // review), "in_review" (someone holds it), or "returned" (it came back
    // with a comment and has not been resubmitted).
    public string ReviewState { get; set; } = "none";

    // When the general manager finalised it: the conversation is done and
    // the plan is live. Null until then.
    public DateTime? LivenedDate { get; set; }
    public string? LivenedByName { get; set; }

    // Set once the client has signed the service agreement. The assessment
    // reads ready once this is set or the assessment type is one that does
    // not make an agreement
    // (<see cref="AssessmentChainRules.MakesAgreement"/>).
    public bool ServiceAgreementSigned { get; set; }

    /// <summary>
    /// Computed from AssessmentType, so it is left out of JSON both ways; a serialized value would
    /// only echo the type.
    /// </summary>
    [JsonIgnore]
    public bool NeedsNoAgreement => !AssessmentChainRules.MakesAgreement(AssessmentType);

    /// <summary>
    /// True when the agreement is signed or the type makes none. Kept off the wire with the line
    /// above, so a client sending it back cannot set it; it is always recomputed from
    /// ServiceAgreementSigned and AssessmentType.
    /// </summary>
    [JsonIgnore]
    public bool ReadyToFinalise => ServiceAgreementSigned || NeedsNoAgreement;

    // A named lock on the assessment, held from when an editor opens it
    // until it is released. All null when the assessment is free.
    public int? LockedById { get; set; }
    public string? LockedByName { get; set; }
    public DateTime? LockedAt { get; set; }

    // What the person looking at it opened is read-only.
    public bool IsViewOnly { get; set; }

    // The review this assessment was sent for is being held by a General
    // Manager. Null when nothing holds it.
    public int? GmHeldById { get; set; }
    public string? GmHeldByName { get; set; }
    public DateTime? GmHeldAt { get; set; }

    // What the person looking at this assessment may do with it, worked out
    // here so the page never mirrors the rules.
    public PlanAssessmentViewerActsDto Acts { get; set; } = new();

    // Per-life-domain ratings for this assessment, in the plan's order.
    public List<PlanAssessmentDomainDto> Domains { get; set; } = new();

    // This assessment's ratings on each objective, in the plan's order.
    public List<int> ObjectiveRatings { get; set; } = new();

    // How many months a failed checkpoint's record is remembered for.
    // Null when the review settings have not loaded.
    public int? CheckpointCarryMonths { get; set; }

    // The rulings on what each cell on this assessment's checklist holds.
    // Null when the rulings have not been computed.
    public PlanHoldsDto? Holds { get; set; }

    // Whether this assessment's workers may still enter a Reason on a tick.
    public bool ReadsLiveReasons { get; set; }

    public List<PlanAssessmentObjectiveDto> Objectives { get; set; } = new();
    public List<PlanAssessmentRiskDto> Risks { get; set; } = new();
    public List<PlanAssessmentAboutMeDto> AboutMe { get; set; } = new();

    public PlanAssessmentExtrasDto? Extras { get; set; }

    // The assessment this one follows, for the info pop-up a worker opens
    // from the header. Null when there is no earlier assessment.
    public PlanAssessmentPreviousDto? Previous { get; set; }
}

// What the person wrote in their own voice, section by section.
public class PlanWritingVoiceDto
{
    public string? AboutMe { get; set; }

    public string? Domain { get; set; }

    public string? Goals { get; set; }

    public string? SupportNeeds { get; set; }

    public string? Risks { get; set; }
}

// The ruling each kind of cell on a client's checklist carries: goals,
// support needs and risks.
public class PlanHoldsDto
{
    /// <summary>
    /// All three rulings start as awaiting review, so a holds object built without rulings never
    /// reads as settled.
    /// </summary>
    public PlanDomainCoverage Goals { get; set; } = PlanDomainCoverage.TbcAwaitingReview;
    public PlanDomainCoverage SupportNeeds { get; set; } = PlanDomainCoverage.TbcAwaitingReview;
    public PlanDomainCoverage Risks { get; set; } = PlanDomainCoverage.TbcAwaitingReview;

    // The services the client's cell names, in the words the client gave.
    public string? ServiceNames { get; set; }

    // The assessment type the cell's decision names.
    public string? GoalsRequiredBy { get; set; }
    public string? SupportNeedsRequiredBy { get; set; }
    public string? RisksRequiredBy { get; set; }
}

public class PlanAssessmentGmNoteDto
{
    /// <summary>
    /// Never null; an empty note is an empty string.
    /// </summary>
    public string Text { get; set; } = string.Empty;

    // The General Manager's name, so the checkpoint can read who wrote the note.
    public string? AuthorName { get; set; }

    // When the note was written, for sorting notes written together.
    public DateTime? WrittenAt { get; set; }
}

// What the General Manager's decision on this objective asked for beyond the
// decision itself: the action taken, a re-open's note and reason, an end's
// outcome, and a move's reason. Recorded is each piece read back as one
// short line.
public class PlanAssessmentObjectiveExtrasDto
{
    /// <summary>
    /// One short line per recorded piece, so it is empty when the decision asked for nothing more.
    /// </summary>
    public List<string> Recorded { get; set; } = new();
    public string? Action { get; set; }
    public string? ReopenReason { get; set; }
    public string? ReopenNote { get; set; }
    public string? EndOutcome { get; set; }
    public string? MoveReason { get; set; }
}

public class PlanAssessmentMeetingDto
{
    public MyPlanAssessmentMeetingType MeetingType { get; set; }
    public DateTime MeetingDate { get; set; }
    public string? Notes { get; set; }
    public int SortOrder { get; set; }
}

public class PlanAssessmentDomainDto
{
    public int LifeDomainId { get; set; }

    // The life domain's name, carried from the plan so the list names each
    // row without the page resolving ids against a second lookup.
    public string Name { get; set; } = string.Empty;

    public int SortOrder { get; set; }

    /// <summary>
    /// Starts as awaiting review until a ruling sets it.
    /// </summary>
    public PlanDomainCoverage Coverage { get; set; } = PlanDomainCoverage.TbcAwaitingReview;

    // Whether the worker has recorded this area as worked on this assessment.
    public bool IsRated { get; set; }
    public List<PlanAssessmentStageDto> Stages { get; set; } = new();
    public List<string> ConversationStarters { get; set; } = new();

    // The rating as this client's last assessment recorded it. Null when
    // this client has never been rated on this domain.
    public int? PreviousRating { get; set; }

    // The target as this client's last assessment recorded it. Null when
    // there is none.
    public int? PreviousTarget { get; set; }

    // The previous assessment's words on this area, so the worker can keep
    // them. Null on a first assessment.
    public string? PreviousWorkingWell { get; set; }
    public string? PreviousGetThere { get; set; }

    // What the assessment being completed records.
    public int NewRating { get; set; }
    public string? WorkingWell { get; set; }
    public int? TargetRating { get; set; }
    public string? GetThere { get; set; }

    public string? YearInReview { get; set; }

    public MyPlanSupportLevel SupportLevel { get; set; }
    public MyPlanDomainSupportSource SupportSource { get; set; }
    public string? SupportDetails { get; set; }

    // The rating from this client's latest assessment that recorded one,
    // with who did it and when. Null where there is no earlier assessment
    // for this client and domain.
    public PlanCarriedRatingDto? CarriedFrom { get; set; }

    // The life domain's words. Null when the life-domain content is not
    // loaded.
    public string? Description { get; set; }
    public string? RiskCues { get; set; }

    // The previous assessment's support detail and source. Null where the
    // previous assessment recorded none.
    public MyPlanDomainSupportSource? PreviousSupportSource { get; set; }
    public string? PreviousSupportDetails { get; set; }

    // How many check-in journals this client has on this area.
    public int JournalCount { get; set; }

    // Earlier ratings of this area, newest first.
    public List<PlanAssessmentDomainHistoryDto> History { get; set; } = new();

    // The check-in journals this client has on this area, newest first.
    public List<PlanAssessmentJournalDto> Journals { get; set; } = new();
}

public class PlanAssessmentDomainHistoryDto
{
    public DateTime Date { get; set; }
    public MyPlanAssessmentType AssessmentType { get; set; }
    public string? AuthorName { get; set; }
    public bool IsRated { get; set; }
    /// <summary>
    /// Read together with IsRated: Rating always holds a number, even on a row that was not rated.
    /// </summary>
    public int Rating { get; set; }
    public int? TargetRating { get; set; }
    public string? WorkingWell { get; set; }
    public string? GetThere { get; set; }
}

// A check-in journal this client has on a life domain.
public class PlanAssessmentJournalDto
{
    // The journal's own text.
    public string Text { get; set; } = string.Empty;
    public string? AuthorName { get; set; }
    public DateTime Date { get; set; }
}

public class PlanAssessmentStageDto
{
    public int Rating { get; set; }
    public string Name { get; set; } = string.Empty;

    // What the rating above means for this person.
    public string? Summary { get; set; }
}

public class PlanAssessmentObjectiveDto
{
    // Null for an objective added on this assessment that has not been saved
    // as a live objective yet; set once it has been.
    public int? ObjectiveId { get; set; }
    /// <summary>
    /// IsNew travels beside ObjectiveId; a new objective has no decision yet, so Decision arrives
    /// null with it.
    /// </summary>
    public bool IsNew { get; set; }

    // The objective's place on the plan, held in the editing page until a
    // save builds MyPlanObjective rows.
    public string Key { get; set; } = string.Empty;
    public MyPlanObjectiveType ObjectiveType { get; set; }
    public int LifeDomainId { get; set; }
    /// <summary>
    /// Ids of risks this objective links to; empty when none.
    /// </summary>
    public List<int> LinkedRiskIds { get; set; } = new();

    public string? Category { get; set; }

    public string? Statement { get; set; }
    public string? WhereWeAre { get; set; }
    public string? WhatStaffDo { get; set; }
    public string? Safeguards { get; set; }
    public string? ClosingStatement { get; set; }
    public MyPlanSupportLevel SupportLevel { get; set; }
    /// <summary>
    /// Hours is a float, so values like 1.5 survive, but small rounding may show on large sums.
    /// </summary>
    public float Hours { get; set; }

    // The frequency sentence and its window, stored on the objective itself.
    public int? FrequencyTimesPerPeriod { get; set; }
    public MyPlanFrequencyPeriod? FrequencyPeriod { get; set; }
    public int? FrequencyWindowWeeks { get; set; }

    public int? ReviewCadenceMonths { get; set; }
    public string? WhenToReview { get; set; }

    // The General Manager's current decision on each objective. A new
    // objective arrives with no decision at all.
    public MyPlanObjectiveDecision? Decision { get; set; }
    public string? AdjustedSupportActions { get; set; }
    public string? InitialObservations { get; set; }
    public string? ProgressComment { get; set; }

    public List<PlanAssessmentMilestoneDto> Milestones { get; set; } = new();
    public List<PlanAssessmentMilestoneGroupDto> MilestoneGroups { get; set; } = new();
    public List<PlanAssessmentMarkerGroupDto> MarkerGroups { get; set; } = new();
    public List<PlanAssessmentRoutineDto> Routines { get; set; } = new();

    // Where the objective stands on the worker's plan.
    public MyPlanObjectiveStatus? LiveStatus { get; set; }

    // When the objective was finished.
    public DateTime? LiveEndedOn { get; set; }

    // Why a live ongoing objective was ended.
    public string? LiveClosingStatement { get; set; }

    // The newest journal on the objective, the current marker state and the
    // consistency rate. Null travels as no readout.
    public DateTime? LastJournal { get; set; }
    public string? CurrentMarkerStage { get; set; }
    /// <summary>
    /// Decimal keeps the rate exact across the wire; null means no rate to show.
    /// </summary>
    public decimal? ConsistencyRate { get; set; }

    // The objective's alert rule values. An enabled flag off suppresses that
    // alert kind entirely; all default true.
    public bool AlertBarrierEnabled { get; set; } = true;
    public int? AlertBarrierThreshold { get; set; }
    public bool AlertStalledEnabled { get; set; } = true;
    public int? AlertStalledWeeks { get; set; }
    public bool AlertConsistencyEnabled { get; set; } = true;
    public int? AlertConsistencyDropPercent { get; set; }
    public bool AlertNoJournalsEnabled { get; set; } = true;
    public int? AlertNoJournalsWeeks { get; set; }
    public bool AlertNoEvidenceEnabled { get; set; } = true;
    public bool AlertRiskConcernEnabled { get; set; } = true;
}

// A milestone on an objective. Each worker's tick is carried as a ticks
// list, one entry per worker.
public class PlanAssessmentMilestoneDto
{
    // Null for a milestone added here that has not been saved as a live row
    // yet; set once it has been.
    public int? LiveMilestoneId { get; set; }
    public bool IsNew { get; set; }

    // SortOrder is this milestone's number within the series. Description
    // is what the objective reads as now; LiveDescription is the
    // assessment's own earlier words when it differs.
    public int SortOrder { get; set; }
    public string? Description { get; set; }
    public string? LiveDescription { get; set; }

    // One entry per worker on this milestone.
    public List<PlanStepTickDto> Ticks { get; set; } = new();

    // Whether this milestone has reached its target. AwaitingJournalApproval
    // additionally tells the client to keep it undone and watch for the
    // evidence approval.
    public bool IsCompleted { get; set; }
    public bool AwaitingJournalApproval { get; set; }
}

// One worker's sign on a milestone or a marker: who ticked it, when, how
// many journals stand behind it. Shared by milestones and markers.
public class PlanStepTickDto
{
    // Whether there is a tick at all to report.
    public bool Ticked { get; set; }

    public string? ByName { get; set; }
    /// <summary>
    /// At is not nullable, so a row with Ticked false still carries a date; read it only when
    /// Ticked is true.
    /// </summary>
    public DateTime At { get; set; }
    public int JournalCount { get; set; }
    public string? Note { get; set; }
}

// One tick or untick on one worker's slot. Exactly one of the two keys is
// set.
public class PlanStepTickRequest
{
    /// <summary>
    /// Exactly one of MilestoneId and MarkerId should be set; the other stays null.
    /// </summary>
    public int? MilestoneId { get; set; }
    public int? MarkerId { get; set; }
    /// <summary>
    /// True ticks the slot, false removes the tick; Note is read only on a tick.
    /// </summary>
    public bool Tick { get; set; }

    // Optional words, on the tick only.
    public string? Note { get; set; }
}

// The refreshed tick set after a tick or an untick.
public class PlanStepTickResultDto
{
    public List<PlanStepTickDto> Ticks { get; set; } = new();

    /// <summary>
    /// Both flags come back with the refreshed ticks so the page can update the milestone without a
    /// second fetch.
    /// </summary>
    public bool IsCompleted { get; set; }

    public bool AwaitingJournalApproval { get; set; }
}

// A group milestones render in under one objective.
public class PlanAssessmentMilestoneGroupDto
{
    // Null for a group added here that has not been saved as a live row yet; set
    // once it has been.
    public int? LiveMilestoneGroupId { get; set; }
    public bool IsNew { get; set; }

    public int SortOrder { get; set; }
    public string? GroupTitle { get; set; }
    public string? LiveGroupTitle { get; set; }
    public List<PlanAssessmentMilestoneDto> Milestones { get; set; } = new();
}

// A group markers render in under one objective, carrying its own
// consistency target.
public class PlanAssessmentMarkerGroupDto
{
    // Null for a group added here that has not been saved as a live row yet; set
    // once it has been.
    public int? LiveMarkerGroupId { get; set; }
    public bool IsNew { get; set; }

    public int SortOrder { get; set; }
    public string? GroupTitle { get; set; }
    public string? LiveGroupTitle { get; set; }
    /// <summary>
    /// A new group starts with a consistency target of 5 unless a value is given.
    /// </summary>
    public int ConsistencyTarget { get; set; } = 5;
    public List<PlanAssessmentMarkerDto> Markers { get; set; } = new();
}

// One marker on an objective. Each worker's mark is a ticks list entry.
public class PlanAssessmentMarkerDto
{
    // Null for a marker added here that has not been saved as a live row
    // yet; set once it has been.
    public int? LiveMarkerId { get; set; }
    public bool IsNew { get; set; }

    // Description is what the objective reads as now; LiveDescription is
    // the assessment's own earlier words when it differs.
    public int SortOrder { get; set; }
    public string? Description { get; set; }
    public string? LiveDescription { get; set; }

    // One entry per worker on this marker.
    public List<PlanStepTickDto> Ticks { get; set; } = new();

    // How many check-in journals stand behind this marker.
    public int JournalCount { get; set; }
}

// A routine on an objective.
public class PlanAssessmentRoutineDto
{
    // Null for a routine added here that has not been saved as a live row
    // yet; set once it has been.
    public int? LiveRoutineId { get; set; }
    public bool IsNew { get; set; }

    public string? Category { get; set; }
    public string? TaskName { get; set; }
    public string? Instructions { get; set; }
    public string? Safeguards { get; set; }
    public MyPlanPreferredTime PreferredTime { get; set; }

    // The other end of a time window: null reads the single preferred time.
    public MyPlanPreferredTime? PreferredTimeUntil { get; set; }
    public MyPlanDaysOfWeek Days { get; set; }
    public MyPlanRoutinePriority Priority { get; set; }
    public bool CanDefer { get; set; }

    // The routine's target, one shape per tracking style: Quantity takes
    // TargetDone out of TargetOutOf ("0 out of 3"), Frequency takes
    // TargetTimes per TargetPeriod ("2 per Month"), None leaves all null.
    public int? TargetDone { get; set; }
    public int? TargetOutOf { get; set; }
    public int? TargetTimes { get; set; }
    public MyPlanFrequencyPeriod? TargetPeriod { get; set; }
}

// A risk on the plan, as this assessment records it.
public class PlanAssessmentRiskDto
{
    // Null for a risk added here that has not been saved as a live row yet.
    public int? RiskId { get; set; }
    public bool IsNew { get; set; }
    /// <summary>
    /// Like the objective Key, this names a risk that has no RiskId yet.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    // The risk list groups each risk under its domain's own heading.
    public int LifeDomainId { get; set; }

    public string? Category { get; set; }
    public string? Summary { get; set; }
    public string? Description { get; set; }
    public string? EarlyWarningSigns { get; set; }
    public string? Safeguards { get; set; }
    public MyPlanRiskProbability Probability { get; set; }
    public MyPlanRiskSeverity Severity { get; set; }
    public string? ResolvedReason { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// A risk that arrives without an action is kept.
    /// </summary>
    public MyPlanAssessmentRiskAction Action { get; set; } = MyPlanAssessmentRiskAction.Keep;
}

public class PlanAssessmentAboutMeDto
{
    public MyPlanAboutMeSectionType SectionType { get; set; }
    public string? Content { get; set; }

    // The previous assessment's words for this section. Null on a first
    // assessment or where the previous assessment had no words.
    public string? PreviousContent { get; set; }
}

// The assessment this one follows, carried for what the worker sees when
// they open the information pop-up from the header.
public class PlanAssessmentPreviousDto
{
    public int AssessmentId { get; set; }
    public DateTime Date { get; set; }
    public MyPlanAssessmentType AssessmentType { get; set; }
    public string? AuthorName { get; set; }
    public string? Participants { get; set; }
    public string? PersonsOwnWords { get; set; }
    /// <summary>
    /// The arrangement the previous assessment recorded, shown in the pop-up.
    /// </summary>
    public string? SupportType { get; set; }
}

// An assessment this worker has not finished, for the assessments index.
public class PlanAssessmentDraftSummaryDto
{
    public int Id { get; set; }
    public MyPlanAssessmentType AssessmentType { get; set; }
    public MyPlanAssessmentStatus Status { get; set; }
    public int AuthorId { get; set; }
    public string? AuthorName { get; set; }
    public DateTime DateCreated { get; set; }

    // When it was last saved. Null on a draft that was never saved.
    public DateTime? LastSaved { get; set; }

    // The lock holder, if any.
    public int? LockedById { get; set; }
    public string? LockedByName { get; set; }
    public DateTime? LockedAt { get; set; }
    /// <summary>
    /// Set when the lock holder is someone other than the viewer, so the index can flag it without
    /// comparing ids.
    /// </summary>
    public bool LockedByOther { get; set; }

    /// <summary>
    /// Starts true: a summary built without setting this offers the discard choice.
    /// </summary>
    public bool Discardable { get; set; } = true;
}

// Who holds the assessment and how idle they are, for a refused open or save.
public class PlanAssessmentLockConflictDto
{
    /// <summary>
    /// Not nullable here: a conflict always names a holder and a time.
    /// </summary>
    public int LockedById { get; set; }
    public string? LockedByName { get; set; }
    public DateTime LockedAt { get; set; }

    // The holder's register in plain words, such as "active".
    public string Staleness { get; set; } = "active";

    // Whole minutes since the lock was last refreshed.
    public int MinutesAgo { get; set; }

    public string? Reason { get; set; }
}

// What the person looking at an assessment may do with it.
public class PlanAssessmentViewerActsDto
{
    public bool MayEdit { get; set; }
    /// <summary>
    /// Starts true, so an acts object nobody filled in reads as already reviewed rather than as
    /// waiting on a reviewer.
    /// </summary>
    public bool Reviewed { get; set; } = true;
    public bool IsGeneralManager { get; set; }
    public bool MayStartReview { get; set; }
    public bool MayHandBack { get; set; }
    public bool MayDecide { get; set; }

    public bool DecidedIt { get; set; }
    public bool WritesGmNotes { get; set; }
    public string? NoReviewerWords { get; set; }

    public bool AuthorAtTopRank { get; set; }
}

// The review settings: which mode reviews run in, which roles take part,
// the position functions, and the checkpoint cycle.
public class PlanReviewSettingsDto
{
    /// <summary>
    /// Mode starts at 1 when nothing sets it.
    /// </summary>
    public int Mode { get; set; } = 1;
    public List<int> RoleIds { get; set; } = new();
    public List<PlanReviewPositionDto> Positions { get; set; } = new();

    /// <summary>
    /// The highest review rank and how many reviewers hold it.
    /// </summary>
    public int TopReviewerRank { get; set; }
    public int TopRankReviewers { get; set; }

    public List<string> ReviewerPositions { get; set; } = new();

    // The active checkpoint cycle, in months. Twelve until changed.
    public int CycleMonths { get; set; } = 12;

    // How many months a failed checkpoint's carried record persists for.
    public int CheckpointCarryMonths { get; set; } = 3;

    // The choices offered for the cycle and the carry window.
    public List<int> AllCycleMonths { get; set; } = new();
    public List<int> AllCarryMonths { get; set; } = new();
}

// A previous rating and target carried forward, with who recorded it and
// when. Stale marks a carry under a window that has since changed length.
public class PlanCarriedRatingDto
{
    public int AssessmentId { get; set; }
    public DateTime DoneOn { get; set; }
    public string? AuthorName { get; set; }
    public int Rating { get; set; }
    public int? TargetRating { get; set; }
    /// <summary>
    /// True when the window this carry was made under has changed length since.
    /// </summary>
    public bool Stale { get; set; }
}

// The review settings saved back: a null cycle or carry value is kept at
// its current value.
public class UpdatePlanReviewSettingsRequest
{
    public int Mode { get; set; }

    // A submitted list replaces the stored role membership wholesale.
    public List<int> RoleIds { get; set; } = new();

    /// <summary>
    /// Null leaves the stored cycle as it is; a number replaces it.
    /// </summary>
    public int? CycleMonths { get; set; }
    /// <summary>
    /// Null leaves the stored carry window as it is.
    /// </summary>
    public int? CheckpointCarryMonths { get; set; }
}

public class PlanAssessmentLaunchDto
{
    // The arrangements behind a client's plan. Empty when the client has
    // none yet.
    public List<string> SupportTypes { get; set; } = new();
    public List<string> Purchased { get; set; } = new();

    // Which assessment is suggested as up next.
    public string? Suggested { get; set; }

    // The assessment types the worker may start.
    public List<MyPlanAssessmentType> AssessmentTypes { get; set; } = new();

    // The arrangement the previous plan recorded, if any.
    public string? PreviousSupportType { get; set; }

    // Whether the client has any service lines recorded.
    public bool HasServiceLines { get; set; }

    // The current checklist rulings. Null when the client has none.
    public PlanHoldsDto? Holds { get; set; }

    // The life domains standing on the client's plan right now, in the
    // plan's own order.
    public List<PlanLaunchDomainDto> Domains { get; set; } = new();
}

public class PlanLaunchDomainDto
{
    public int LifeDomainId { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class StartPlanAssessmentRequest
{
    public MyPlanAssessmentType AssessmentType { get; set; }

    // The unfinished draft to discard when the worker chooses to start anew:
    // nothing is discarded without this id naming it.
    public int? DiscardDraftId { get; set; }

    // The life domains chosen from a checkpoint's trigger list.
    public List<int>? CheckpointDomains { get; set; }

    // The objective an alert concerns and which kind of alert it was.
    public int? AlertObjectiveId { get; set; }
    public MyPlanAlertKind? AlertKind { get; set; }

    // The checkpoint's trigger and priority, both chosen at start.
    public MyPlanCheckpointTrigger? TriggerType { get; set; }
    public string? TriggerDetail { get; set; }
    public MyPlanCheckpointPriority? Priority { get; set; }

    /// <summary>
    /// Starts as "direct" when the request does not name a support type.
    /// </summary>
    public string SupportType { get; set; } = "direct";
}

public class ReviewPlanAssessmentRequest
{
    public bool Approved { get; set; }
    public string? Comment { get; set; }
}

// The General Manager's act on a held review.
public class PlanReviewHoldRequest
{
    public PlanReviewHoldAct Act { get; set; }
}

// The answer to opening an assessment.
public class PlanAssessmentOpenResult
{
    /// <summary>
    /// Null when the open was refused; Conflict then says who holds it.
    /// </summary>
    public PlanAssessmentDto? Assessment { get; set; }

    // Who holds the assessment and how long, when that holder is another
    // user.
    public PlanAssessmentLockConflictDto? Conflict { get; set; }

    /// <summary>
    /// Empty when nothing was taken back on open.
    /// </summary>
    public List<PlanAssessmentBlockDto> TakenBack { get; set; } = new();

    /// <summary>
    /// Null when no token comes with the answer.
    /// </summary>
    public string? ContentToken { get; set; }
}

public class PlanAssessmentSubmitResult
{
    /// <summary>
    /// Read with Blocks: a submit that is held up may carry no assessment.
    /// </summary>
    public PlanAssessmentDto? Assessment { get; set; }

    /// <summary>
    /// Empty when nothing held up the submit.
    /// </summary>
    public List<PlanAssessmentBlockDto> Blocks { get; set; } = new();
}
