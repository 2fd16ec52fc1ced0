using Raldalio.Core;
using Raldalio.Core.Plan;
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;
using Raldalio.Core.StaffReviews;
using Raldalio.Core.Entities.Tenant.Users;



using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.DTOs.Manager;

/// <summary>
/// One page of the to-do list: the kinds it was filtered to, and the rows. Both start empty rather
/// than null, so a page with nothing due serialises as empty arrays.
/// </summary>
public sealed class ManagerToDoListMinuteDto
{
    public List<string> Kinds { get; set; } = new();
    public List<ManagerToDoListRowDto> Rows { get; set; } = new();
}

public sealed class ManagerToDoListRowDto
{
    /// <summary>
    /// Most fields below apply only to some kinds; a row fills the ones its kind uses and leaves
    /// the rest null, zero or false.
    /// </summary>
    public string Kind { get; set; } = string.Empty;            // a ToDoListKinds value
    public string VisitKey { get; set; } = string.Empty;
    public string ClientName { get; set; } = string.Empty;
    public int ClientId { get; set; }
    public DateTime? VisitStart { get; set; }
    public DateTime? VisitEnd { get; set; }
    public DateTime? VisitSlotFrom { get; set; }
    public DateTime? VisitExpiresAt { get; set; }
    /// <summary>
    /// Starts as an empty array, never null, so a row with no teams can be iterated without a
    /// check.
    /// </summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();
    public string? PrimaryTeamName { get; set; }                // the client's own primary team
    public double? HolidayShortHours { get; set; }
    public double? HolidayUsualHours { get; set; }
    public int? PoolSiteId { get; set; }                        // the hub the row was taken at
    public int? PharmacyRequestId { get; set; }
    public int? MeetingId { get; set; }                          // the meeting or appointment
    public int? MeetingActionId { get; set; }                    // an owned action
    public int? MeetingProposalId { get; set; }                  // a proposed appointment
    public string? MeetingRef { get; set; }                      // a VC- join code
    public string? PoolRatio { get; set; }                       // "1:1 24hrs", already described
    public double? PoolFundedHours { get; set; }
    public double? PoolRosteredHours { get; set; }
    public int? ApprovalsCount { get; set; }
    public bool ApprovalsOverdue { get; set; }                  // one quoted past its date
    public int? AssessmentId { get; set; }
    public MyPlanAssessmentType? AssessmentType { get; set; }
    public string? SupportType { get; set; }                    // an ongoing support's line
    public DateTime? ReturnedOn { get; set; }                   // an access request's date line
    public int? ServiceLineId { get; set; }
    public int? ExitDocumentId { get; set; }
    public string? ServiceName { get; set; }
    public DateTime? EndsOn { get; set; }
    public DateTime? ReceivedOn { get; set; }
    public bool LetterSent { get; set; }
    public bool AddedInError { get; set; }
    // The sign-off row behind an access, leave or return to work line — every button
    // acts on that one actual request, not on the last tick the row shows.
    public int? AccessRequestId { get; set; }
    public int? AvailabilityRequestId { get; set; }
    public int? LeaveCoverId { get; set; }
    public DateTime? CoverFrom { get; set; }
    public DateTime? CoverTo { get; set; }
    /// <summary>
    /// Not nullable, so rows that are not access requests carry zero rather than null.
    /// </summary>
    public int AccessDays { get; set; }
    public string? AccessAskerPosition { get; set; }            // "Case Manager" etc
    public string? AccessSubjectKind { get; set; }              // "File", "Notes"…
    // The first row that sent each line back — so the unlock button can put the sign-off
    // back with whoever sent it, not with the Support Manager on duty.
    public int? SubmittedById { get; set; }
    public string? SubmittedByName { get; set; }
    /// <summary>
    /// Not nullable: a row that was never submitted reads as DateTime's default value, not null.
    /// </summary>
    public DateTime SubmittedOn { get; set; }
    public int? PaymentInformationId { get; set; }
    public string? ReturnReason { get; set; }                   // why a claim came back
    public int? CommsSendId { get; set; }                       // one group body's send
    public int CommsReplies { get; set; }                       // the replies back so far
    public int? SurveySendId { get; set; }                      // a feedback survey's send
    public int? SupervisionNoteId { get; set; }                 // the saved supervision
    public PaymentReviewStatus? PaymentStatus { get; set; }
    public bool PaymentResubmitted { get; set; }
    public bool PaymentChangeable { get; set; }
    public DateTime? AddedOn { get; set; }                      // the claim tile's date line
    public bool PastAssessmentDeadline { get; set; }            // past the date the client has to send it
    /// <summary>
    /// Defaults to true, so only a row that explicitly clears it is treated as not yet reviewed.
    /// </summary>
    public bool AssessmentAuthorReviewed { get; set; } = true;  // an adult's, when back to their carer
    /// <summary>
    /// Empty array, never null, when nothing is missing.
    /// </summary>
    public string[] MissingItems { get; set; } = Array.Empty<string>();   // every client short of a consent or an upload
    public string? MissingTab { get; set; }                     // the one client to open — null when there is more than one
    public string? MissingSubjectKind { get; set; }             // the kind behind a standing file card
    // A claim someone else is checking — the row stops for them and says so.
    public int? InReviewById { get; set; }
    public string? InReviewByName { get; set; }
    public DateTime? InReviewSince { get; set; }
    // A worker's own claim for the month — its tile still belongs to them and says it is held
    // back; the number and the hours belong only to it, never to anyone else's.
    public int? OwnInvoiceId { get; set; }
    public string? OwnInvoiceNumber { get; set; }
    public decimal? OwnInvoiceAmount { get; set; }
    public decimal? OwnInvoiceHours { get; set; }
    public bool OwnInvoiceApproved { get; set; }
    public int? AgreementDocumentId { get; set; }
    /// <summary>
    /// Zero on rows that carry no agreement, since the field is not nullable.
    /// </summary>
    public int AgreementVersion { get; set; }
    public string? FormReason { get; set; }
    /// <summary>
    /// Empty array rather than null when the event names no lines.
    /// </summary>
    public string[] UrgentLines { get; set; } = Array.Empty<string>();   // the event's worker lines, named
    public bool AuthorisationEnded { get; set; }
    // A credential record: agreement, permission, pop-up or follow-on.
    public string? CredentialKey { get; set; }
    public string? CredentialState { get; set; }            // Missing / Chase / Leaving / Renew
    public DateTime? CredentialExpires { get; set; }        // a permission's local expiry
    public int? CredentialDaysLeft { get; set; }            // the pop-up; negative past its date
    public string? CredentialCaption { get; set; }
    public string? CredentialDetail { get; set; }
    // A payment permission line that will bring credentials: the row stands for the
    // sync as well as the line, and a good morning sync is never run twice.
    public string? PermissionKey { get; set; }
    public string? PermissionLine { get; set; }
    public int PermissionHolderPositions { get; set; }   // positions already granted it
    public int PermissionBandDefaults { get; set; }      // position-band templates that reach it
    public bool PermissionSyncFailed { get; set; }        // a sync failure, on the row's day
    public int? FormRecordId { get; set; }
    public string? FormType { get; set; }
    public string? FormReference { get; set; }
    public string? FormStep { get; set; }
    public string? FormFrom { get; set; }
    public string? FormNote { get; set; }
    // The step behind the date — what has to be done now and who holds it.
    public string? FormActionWhat { get; set; }
    public DateTime? FormDueAt { get; set; }
    public bool FormOverdue { get; set; }
    public bool FormUrgent { get; set; }
    public bool FormIsStaff { get; set; }
    public bool FormDeclined { get; set; }
    public bool FormActionMust { get; set; }
    /// <summary>
    /// With FormStepCount this gives a position such as step 2 of 5; both are zero on rows without
    /// a form.
    /// </summary>
    public int FormStepNumber { get; set; }
    public int FormStepCount { get; set; }
    public string? FormWith { get; set; }
    public string? FormOutcome { get; set; }
    public int? StaffReviewId { get; set; }
    public int? JournalId { get; set; }
    public string? JournalGoal { get; set; }
    public string? JournalType { get; set; }
    /// <summary>
    /// Counts from zero; a journal never returned reads 0.
    /// </summary>
    public int JournalTimesReturned { get; set; }
    public string? JournalText { get; set; }
    public DateTime? JournalWrittenOn { get; set; }
    public int? AlertObjectiveId { get; set; }
    public string? AlertGoal { get; set; }
    public int? AlertKind { get; set; }
    public string? AlertDetail { get; set; }
    public MyPlanCheckpointPriority? AlertPriority { get; set; }
    public string? UrgentRef { get; set; }
    public string? UrgentSummary { get; set; }
    public string? UrgentWorkerName { get; set; }
    public string? StaffReviewName { get; set; }
    public DateTime? StaffReviewProbationEndsOn { get; set; }
    public StaffPeriodTerm? StaffReviewPeriodTerm { get; set; }
    public int? StaffReviewDaysLeft { get; set; }
    public DateTime? StaffReviewDueOn { get; set; }
    public int? InductionId { get; set; }
    public string? InductionTurn { get; set; }
    // The checkbox being waited on, and how far the induction has come.
    public int? InductionRecordId { get; set; }
    /// <summary>
    /// With InductionWeeks this gives progress such as week 3 of 12; both are zero when there is no
    /// induction.
    /// </summary>
    public int InductionWeek { get; set; }
    public int InductionWeeks { get; set; }
    public string? InductionWeekName { get; set; }
    public string? InductionWaitingOn { get; set; }
    public DateTime? InductionDueOn { get; set; }
    public bool InductionOverdue { get; set; }
    public bool OffboardingIsClient { get; set; }
    public bool OffboardingPropertyOut { get; set; }
    /// <summary>
    /// A mutable list that starts empty, unlike the arrays above, so callers can add items to it.
    /// </summary>
    public List<string> OffboardingOutstanding { get; set; } = new();
    public DateTime? AssessmentDueOn { get; set; }
    public bool AssessmentOverdue { get; set; }
    /// <summary>
    /// Zero on rows without an assessment, as well as on one that is due today.
    /// </summary>
    public int AssessmentDaysPast { get; set; }
    public AssessmentStage? AssessmentStage { get; set; }
    // What the handover details dialog opens on, without a second trip for it.
    public ToDoListHandoverDto? Handover { get; set; }
    /// <summary>
    /// Zero on rows that are not about an agreement.
    /// </summary>
    public int AgreementCount { get; set; }
    public bool AgreementPersonSigned { get; set; }
    public bool AgreementProviderSigned { get; set; }
}

// The line the handover details dialog opens on. Only an exit or a service taken over
// carries one; the transfer note's share of it is all a next service can say.
public sealed class ToDoListHandoverDto
{
    /// <summary>
    /// Every flag defaults to false, so a handover built with only some parts known reads as not
    /// waiting and having no successor.
    /// </summary>
    public bool TransferIsOptional { get; set; }
    public bool ExitWaiting { get; set; }
    public bool HasSuccessorLine { get; set; }
    // The agreement's new service line, when the exit has one.
    public string SuccessorName { get; set; } = string.Empty;
    // The service end dates, looked up only when the line names one.
    public string? SaServiceName { get; set; }
    public bool SaIsSuccessor { get; set; }
    public DateTime? SaReceivedOn { get; set; }
    public DateTime? SaEndsOn { get; set; }
    // The agreement's signing, when the row is on one — what the editor opens on.
    public SaDocumentStatus? AgreementStatus { get; set; }
    public DateTime? AgreementSentOn { get; set; }
}



/// <summary>
/// One client's facts for the manager view. Its fields mirror SmClientDto's deadline and agreement
/// fields, so a change to one usually needs the same change to the other.
/// </summary>
public sealed class ManagerClientFactsDto
{
    public int ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public int? SupportManagerId { get; set; }
    public string? SupportManagerName { get; set; }
    public int[] TeamIds { get; set; } = Array.Empty<int>();
    public int? PrimaryTeamId { get; set; }
    public string? PrimaryTeamName { get; set; }
    // Which assessment deadline is live: MyChoices until the workplan, then MyLife until
    // it is signed. Both tile sources key off it, so only one of the two reads a client
    // at a time; 'None' when there is no authorisation to run against.
    public AssessmentClock Clock { get; set; }
    /// <summary>
    /// Example: a deadline three days away reads -3, one passed two days ago reads 2.
    /// </summary>
    public int DaysPastDeadline { get; set; }            // negative while there is still time
    public DateTime? DeadlineOn { get; set; }
    public string[] ServiceTypes { get; set; } = Array.Empty<string>();
    public AgreementChase? AgreementStep { get; set; }
    public DateTime? AgreementSince { get; set; }
    public int? AgreementDocumentId { get; set; }
    public DateTime? AgreementCreatedOn { get; set; }
    /// <summary>
    /// Counts signatures collected; at 2 the agreement is fully signed and only shown for
    /// attention.
    /// </summary>
    public int AgreementSignatures { get; set; }          // 0-2; 2 means attention only
    /// <summary>
    /// Kept separate from any rollup status, so a count can be shown even when the rollup
    /// disagrees.
    /// </summary>
    public int Submitted { get; set; }                    // how many sections are in, whatever the rollup says
}

public sealed class ManagerDashboardDto
{
    public List<ManagerClientFactsDto> Clients { get; set; } = new();
    /// <summary>
    /// The moment the data was read; deadline day counts are relative to it.
    /// </summary>
    public DateTime AsOf { get; set; }
    /// <summary>
    /// Both Shows flags default to true, so a dashboard built without setting them shows both
    /// sections.
    /// </summary>
    public bool ShowsRoster { get; set; } = true;
    public bool ShowsAgreements { get; set; } = true;    // the agreement row's own read of it
    // The manager's shared list — persisted events and inferred ones mixed, most urgent first.
    public List<ManagerToDoListRowDto> ToDoList { get; set; } = new();
    // The service manager's desk lists a person over their whole team's commitments — the funding
    // to-do the person has no row for, times over plan for that month and over authorisation across
    // the authorisations they run.
    public List<FundingAuthorisationRowDto>? OverFunding { get; set; }
}

// One reminder note: its text, and when it was put up.
public sealed class PersonalReminderDto
{
    public int Id { get; set; }
    public string Text { get; set; } = string.Empty;
    public DateTime AddedAt { get; set; }
    public DateTime? DueDate { get; set; }
    /// <summary>
    /// Alongside DueDate: when true the date is a deadline to finish by, rather than the day the
    /// reminder appears.
    /// </summary>
    public bool DueBy { get; set; }
    public string? DueTime { get; set; }
    // How often the strip should ask again; null = never repeats.
    public ReminderRepeat Repeat { get; set; }
    public int? RepeatMonths { get; set; }
    // Optional link to a record; null = no link shown.
    public string? LinkRoute { get; set; }
    public string? LinkLabel { get; set; }
    public string? LinkKind { get; set; }
    public bool Urgent { get; set; }
    public bool MustDo { get; set; }
    // Quick-snooze: when set, the strip hides the item until its due time,
    // then turns it red and re-asks.
    public bool Snoozed { get; set; }
    public DateTime? SnoozedFromDate { get; set; }
    public string? SnoozedFromTime { get; set; }
}

public sealed class AddPersonalReminderRequest
{
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Null lets the server choose the time; a value sent here is used instead.
    /// </summary>
    public DateTime? AddedAt { get; set; }          // defaulted server-side
    public DateTime? DueDate { get; set; }
    public bool DueBy { get; set; }
    /// <summary>
    /// Kept as text in 24-hour form, for example "09:30", and separate from DueDate.
    /// </summary>
    public string? DueTime { get; set; }            // "HH:mm"
    public ReminderRepeat Repeat { get; set; }
    public int? RepeatMonths { get; set; }
    public string? LinkRoute { get; set; }
    public string? LinkLabel { get; set; }
    public string? LinkKind { get; set; }
    public bool Urgent { get; set; }
    /// <summary>
    /// Nullable on purpose, so "not sent" can be told apart from an explicit false.
    /// </summary>
    public bool? MustDo { get; set; }               // null => infer from link (true when link set)
    public bool Snoozed { get; set; }
    public DateTime? SnoozedFromDate { get; set; }
    public string? SnoozedFromTime { get; set; }
}

/// <summary>
/// The reply when a reminder is marked done: whether it was cleared, and the next occurrence when
/// it repeats, otherwise null.
/// </summary>
public sealed class ReminderDoneDto
{
    public bool Cleared { get; set; }
    public PersonalReminderDto? Next { get; set; }
}
