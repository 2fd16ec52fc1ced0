/*
 * Declares the data shapes used for a client's dashboard, the caseload feed, paged journal entries
 * and the read view of a client's plan. Almost every type is a plain property bag, and most list
 * and dictionary members start empty rather than null. Only ClientPlanReadDto and PlanReviewDto
 * compute anything: they derive status flags from their own history, draft and timestamps. The
 * plan types nest. ClientPlanReadDto holds a list of PlanReviewDto entries, domain rows, and
 * int-keyed dictionaries of goals, risks and routines, while each review carries its own keyed
 * per-domain, per-goal and per-risk records.
 */
using System.Text.Json.Serialization;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Plan
{
    /// <summary>
    /// Bundles a list of feed items with a list of pinned clients and one flag. Both lists start
    /// empty, so a consumer can iterate them without a null check.
    /// </summary>
    public class CaseloadPinsDto
    {
        public List<CaseloadFeedItemDto> Items { get; set; } = new();

        public List<PinnedClientDto> Clients { get; set; } = new();

        public bool ReviewsJournals { get; set; }
    }

    public class PinnedClientDto
    {
        public int ClientId { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, so a client with no recorded review needs no placeholder date.
        /// </summary>
        public DateTime? LastReview { get; set; }
        public DateTime? AssessmentDueOn { get; set; }
        /// <summary>
        /// Stored apart from AssessmentDueOn and not derived from it here, so whoever fills this
        /// DTO must keep the flag and the date consistent.
        /// </summary>
        public bool AssessmentOverdue { get; set; }
    }

    /// <summary>
    /// Holds the review states as lowercase string literals. Comparing them with plain string
    /// equality is case-sensitive, so "Waiting" would not match Waiting.
    /// </summary>
    public static class CaseloadFeedReview
    {
        public const string Waiting = "waiting";
        public const string Returned = "returned";
        public const string Approved = "approved";
        /// <summary>
        /// The member name differs from its value. Anything keyed on the string must use "held",
        /// not "heldback".
        /// </summary>
        public const string HeldBack = "held";

        /// <summary>
        /// Lists the four constants in the order Waiting, Returned, Approved, HeldBack. A new
        /// constant must also be added here to appear in this list.
        /// </summary>
        public static readonly IReadOnlyList<string> All = new[] { Waiting, Returned, Approved, HeldBack };
    }

    /// <summary>
    /// Describes one page of the caseload feed: its scope, which kinds of entry the reader may read
    /// or review, and the items on the page.
    /// </summary>
    public class CaseloadFeedPageDto
    {
        public CaseloadFeedScope Scope { get; set; }

        public bool ReadsJournals { get; set; }
        public bool ReadsNotes { get; set; }

        public bool ReviewsJournals { get; set; }

        public int ReaderId { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null unless assigned.
        /// </summary>
        public string Next { get; set; }
        /// <summary>
        /// Unlike the list members it has no initializer, so a page built without counts carries
        /// null here.
        /// </summary>
        public CaseloadFeedCountsDto Counts { get; set; }

        /// <summary>
        /// Defaults to true, so a page that never sets it still reports a caseload. Only an
        /// explicit false marks a reader without one.
        /// </summary>
        public bool HasCaseload { get; set; } = true;

        public List<CaseloadFeedItemDto> Items { get; set; } = new();
    }

    /// <summary>
    /// Carries three integer totals and six option lists. All six lists start empty, so a missing
    /// facet shows up as an empty list rather than null.
    /// </summary>
    public class CaseloadFeedCountsDto
    {
        public int Journals { get; set; }
        public int Notes { get; set; }
        public int WaitingOnReader { get; set; }
        public List<CaseloadFeedOptionDto> Authors { get; set; } = new();
        public List<CaseloadFeedOptionDto> About { get; set; } = new();
        public List<CaseloadFeedOptionDto> Goals { get; set; } = new();
        public List<CaseloadFeedOptionDto> Categories { get; set; } = new();
        public List<CaseloadFeedOptionDto> Review { get; set; } = new();
        public List<CaseloadFeedOptionDto> Pinned { get; set; } = new();
    }

    /// <summary>
    /// Fills the client dashboard section by section, as the divider comments mark. Each count sits
    /// beside a list, such as OpenRiskCount beside Risks, and nothing here ties a count to its
    /// list's length.
    /// </summary>
    public class ClientDashboardDto
    {
        public int ClientId { get; set; }

        public bool RosterIsUnread { get; set; }
        public bool RosterWithheld { get; set; }
        /// <summary>
        /// Null means no rating date was supplied.
        /// </summary>
        public DateTime? DomainsRatedOn { get; set; }

        // Account status -------------------------------------
        public List<CurrencyRowDto> Currency { get; set; } = new();
        public DateTime? NextPlanReview { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null when no owner name is set.
        /// </summary>
        public string PlanOwnerName { get; set; }

        /// <summary>
        /// Kept as a string, unlike the MyPlanAssessmentStatus enum that PlanReviewDto uses for the
        /// same kind of state.
        /// </summary>
        public string PendingAssessmentStatus { get; set; }
        public DateTime? PendingAssessmentDate { get; set; }

        // This week ------------------------------------------
        public ThisWeekDto ThisWeek { get; set; } = new();

        public List<VisitDto> NextVisits { get; set; } = new();

        public List<SupportStaffDto> SupportStaff { get; set; } = new();

        // Life domains ---------------------------------------
        public List<DashboardDomainDto> Domains { get; set; } = new();

        // Routines -------------------------------------------
        public int RoutineCount { get; set; }
        public List<RoutineDto> Routines { get; set; } = new();

        // Risk -----------------------------------------------
        public int OpenRiskCount { get; set; }
        public List<AttentionRiskDto> Risks { get; set; } = new();

        // Incidents ------------------------------------------
        public int OpenIncidentCount { get; set; }
        /// <summary>
        /// Held apart from OpenIncidentCount. One counts incidents this year and the other counts
        /// open ones, so neither can be derived from the other here.
        /// </summary>
        public int IncidentsThisYear { get; set; }
        public List<IncidentSummaryDto> Incidents { get; set; } = new();

        /// <summary>
        /// These 30-day totals are separate fields from the Journals and Notes lists, so the lists
        /// may hold fewer entries than the totals.
        /// </summary>
        public int JournalsLast30 { get; set; }
        public int NotesLast30 { get; set; }

        public List<FeedEntryDto> Journals { get; set; } = new();
        public List<FeedEntryDto> Notes { get; set; } = new();
    }

    /// <summary>
    /// Sums up the current week. Hours is a double so part-hours survive.
    /// </summary>
    public class ThisWeekDto
    {
        public int Visits { get; set; }
        public double Hours { get; set; }
        public int StaffCount { get; set; }

        /// <summary>
        /// Nullable, so "no authorised figure" stays distinct from zero authorised hours.
        /// </summary>
        public double? AuthorisedHours { get; set; }
    }

    /// <summary>
    /// Both Start and End are non-nullable DateTime values. If they are never set they hold
    /// DateTime.MinValue.
    /// </summary>
    public class VisitDto
    {
        public int AppointmentId { get; set; }

        public string Key { get; set; }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        /// <summary>
        /// Stored as given, not computed from Start and End, so it reflects the moment the DTO was
        /// filled.
        /// </summary>
        public bool IsNow { get; set; }

        public string StaffName { get; set; }
        /// <summary>
        /// Null unless the visit carries a cancellation reason.
        /// </summary>
        public string CancelledWhy { get; set; }

        public string TypeName { get; set; }

        public string Place { get; set; }
    }

    public class SupportStaffDto
    {
        public int StaffId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Role { get; set; }

        public int Shifts { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime LastShift { get; set; }
    }

    /// <summary>
    /// Rating is always present as an int, while TargetRating is nullable, so a domain can lack a
    /// target.
    /// </summary>
    public class DashboardDomainDto
    {
        public int LifeDomainId { get; set; }
        public string Name { get; set; } = string.Empty;

        public int SortOrder { get; set; }

        public string SupportLevelDisplay { get; set; } = string.Empty;

        public int Rating { get; set; }
        public int? TargetRating { get; set; }

        public string StageWord { get; set; }
    }

    /// <summary>
    /// Days, time and priority arrive as ready-to-show strings that start empty, not null.
    /// </summary>
    public class RoutineDto
    {
        public int Id { get; set; }
        public string DaysDisplay { get; set; } = string.Empty;

        public string TimeDisplay { get; set; } = string.Empty;
        public string PriorityDisplay { get; set; } = string.Empty;
        public string TaskName { get; set; }
        public string DomainName { get; set; }
    }

    public class AttentionRiskDto
    {
        public int Id { get; set; }

        public string Level { get; set; } = string.Empty;

        public string Summary { get; set; }

        public string DomainName { get; set; }

        public string Safeguards { get; set; }

        /// <summary>
        /// Starts as "neutral", so a risk whose tone is never set still carries a usable value.
        /// </summary>
        public string Tone { get; set; } = "neutral";

        public string ProbabilityDisplay { get; set; } = string.Empty;
        public string SeverityDisplay { get; set; } = string.Empty;
        /// <summary>
        /// Non-nullable, unlike PlanRiskDto.DateCreated, which may be null.
        /// </summary>
        public DateTime DateCreated { get; set; }
    }

    /// <summary>
    /// IsOpen is a stored flag and is not derived from DateClosed, so the two can disagree if
    /// filled inconsistently.
    /// </summary>
    public class IncidentSummaryDto
    {
        public int Id { get; set; }
        public DateTime IncidentDate { get; set; }
        public bool IsOpen { get; set; }
        public string Description { get; set; }
        public string TypeDisplay { get; set; } = string.Empty;

        /// <summary>
        /// These nullable times let an incident have no recorded start, end, filing or closing
        /// time.
        /// </summary>
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? DateFiled { get; set; }
        public DateTime? DateClosed { get; set; }

        public string FiledByName { get; set; }

        public string EventsBeforeIncident { get; set; }

        public string OtherPeopleInvolved { get; set; }

        public string ActionsTaken { get; set; }

        /// <summary>
        /// A plain bool paired with FurtherActionComments. The comments string has no initializer
        /// and may be null even when this is true.
        /// </summary>
        public bool FurtherActionRequired { get; set; }

        public string FurtherActionComments { get; set; }

        public string SeverityDisplay { get; set; } = string.Empty;
        public string StatusDisplay { get; set; } = string.Empty;
    }

    /// <summary>
    /// PhotoIds starts empty, so an entry without photos has an empty list.
    /// </summary>
    public class FeedEntryDto
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public string AuthorName { get; set; }
        public DateTime Date { get; set; }

        public string Against { get; set; }

        public List<int> PhotoIds { get; set; } = new();
    }

    /// <summary>
    /// Skip starts at 0 and Take at the literal 20. This value matches
    /// ClientJournalPageDto.DefaultTake but does not reference it, so changing one leaves the other
    /// unchanged.
    /// </summary>
    public sealed class ClientJournalQuery
    {
        public int Skip { get; set; }
        public int Take { get; set; } = 20;

        /// <summary>
        /// Either filter left null applies no restriction on that field.
        /// </summary>
        public int? ObjectiveId { get; set; }

        public int? LifeDomainId { get; set; }
    }

    /// <summary>
    /// Carries one page of journal entries with the overall Total and a HasMore flag.
    /// </summary>
    public sealed class ClientJournalPageDto
    {
        public const int DefaultTake = 20;

        /// <summary>
        /// Upper bound for a page size. Nothing in this type clamps ClientJournalQuery.Take to it.
        /// </summary>
        public const int MaxTake = 100;

        public int ClientId { get; set; }

        public bool ReviewedOnly { get; set; }

        public int Total { get; set; }
        /// <summary>
        /// Stored rather than computed. For example, Total 45 with 20 items read after skipping 20
        /// leaves 5, so the filler would set true.
        /// </summary>
        public bool HasMore { get; set; }

        public List<ClientJournalEntryDto> Items { get; set; } = new();
    }

    /// <summary>
    /// Each entry carries both the MyPlanJournalEntryType enum and a display string Type, and both
    /// an int Status and StatusWord.
    /// </summary>
    public sealed class ClientJournalEntryDto
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public DateTime Written { get; set; }
        public DateTime? SentAt { get; set; }
        public int AuthorId { get; set; }
        public string Author { get; set; } = string.Empty;

        public MyPlanJournalEntryType EntryType { get; set; }
        public string Type { get; set; } = string.Empty;
        public int Status { get; set; }
        public string StatusWord { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;

        public int? ObjectiveId { get; set; }
        public string Goal { get; set; }

        public int? LifeDomainId { get; set; }
        public string Domain { get; set; }

        public List<int> PhotoIds { get; set; } = new();
    }

    /// <summary>
    /// Gathers the plan read view: an optional draft, the review history, the domain rows and
    /// int-keyed goals, risks and routines.
    /// </summary>
    public class ClientPlanReadDto
    {
        public int ClientId { get; set; }

        public PlanDraftDto Draft { get; set; }

        /// <summary>
        /// True only when History is empty. Draft is ignored, so a client with a draft and no
        /// history reports true here and true for HasAssessmentInProgress.
        /// </summary>
        public bool HasNoAssessment => History.Count == 0;

        /// <summary>
        /// True if a draft exists or any review is Submitted or Reviewed. For example, no draft and
        /// one Completed review gives false, and adding a Reviewed one gives true.
        /// </summary>
        public bool HasAssessmentInProgress =>
            Draft != null
            || History.Any(r => r.Status == MyPlanAssessmentStatus.Submitted || r.Status == MyPlanAssessmentStatus.Reviewed);

        public List<PlanReviewDto> History { get; set; } = new();
        public List<PlanDomainDto> Domains { get; set; } = new();
        /// <summary>
        /// Keyed by int. The key is set by whoever fills the dictionary and is not checked here
        /// against the goal's ObjectiveId.
        /// </summary>
        public Dictionary<int, PlanGoalDto> Goals { get; set; } = new();

        public Dictionary<int, PlanRiskDto> Risks { get; set; } = new();
        public Dictionary<int, PlanRoutineDto> Routines { get; set; } = new();
        public List<PlanAboutMeDto> AboutMe { get; set; } = new();
        public string ClientName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Describes one review in a plan's history, with its people, timestamps, the client's voice, a
    /// summary, outcome counts, and keyed per-domain, per-goal and per-risk records.
    /// </summary>
    public class PlanReviewDto
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }

        public MyPlanAssessmentType Type { get; set; }
        public MyPlanAssessmentStatus Status { get; set; }
        /// <summary>The plan's first review, made when the plan was written.</summary>
        public bool IsInitial { get; set; }
        public string TypeDisplay { get; set; } = string.Empty;
        public string StatusDisplay { get; set; } = string.Empty;

        public string AuthorName { get; set; }

        public string ReviewerName { get; set; }

        public string ReviewComment { get; set; }

        public string InReviewByName { get; set; }
        /// <summary>
        /// Null when nobody holds the review. It pairs with InReviewByName and InReviewSince.
        /// </summary>
        public int? InReviewById { get; set; }
        public DateTime? InReviewSince { get; set; }
        public MyPlanParticipationLevel ParticipationLevel { get; set; }
        public string ParticipationDisplay { get; set; } = string.Empty;
        public DateTime Created { get; set; }
        public DateTime? Submitted { get; set; }
        public DateTime? Reviewed { get; set; }
        public DateTime? Completed { get; set; }

        public DateTime? Livened { get; set; }

        /// <summary>
        /// True only for a Reviewed status with no Livened time. For example, Reviewed with Livened
        /// set gives false, and Submitted gives false whatever Livened holds.
        /// </summary>
        public bool ReviewedNotLivened =>
            Status == MyPlanAssessmentStatus.Reviewed && !Livened.HasValue;

        public string ContactMethodDisplay { get; set; }

        public string InformationSources { get; set; }

        public PlanTriggerDto Trigger { get; set; }
        public string SupportTypeDisplay { get; set; }

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public string Short { get; set; } = string.Empty;

        public List<PlanParticipantDto> Participants { get; set; } = new();
        public List<PlanMeetingDto> Meetings { get; set; } = new();
        public PlanVoiceDto Voice { get; set; } = new();
        public PlanSummaryDto Summary { get; set; } = new();
        public PlanOutcomeCountsDto Counts { get; set; } = new();
        /// <summary>
        /// Unlike ClientPlanReadDto.Domains, this is a dictionary keyed by int rather than a list.
        /// </summary>
        public Dictionary<int, PlanReviewDomainDto> Domains { get; set; } = new();
        public Dictionary<int, PlanReviewGoalDto> Goals { get; set; } = new();
        public Dictionary<int, PlanReviewRiskDto> Risks { get; set; } = new();

        public List<PlanAboutMeDto> AboutMe { get; set; } = new();
    }

    /// <summary>
    /// IsReturned is stored on its own. ReturnedByName, ReturnedOn and ReturnNote may be null even
    /// when it is true.
    /// </summary>
    public class PlanDraftDto
    {
        public int Id { get; set; }
        public DateTime StartedDate { get; set; }
        public string AuthorName { get; set; }
        public string TypeDisplay { get; set; } = string.Empty;
        public string StatusDisplay { get; set; } = string.Empty;
        public bool IsReturned { get; set; }
        public string ReturnedByName { get; set; }
        public DateTime? ReturnedOn { get; set; }
        public string ReturnNote { get; set; }
    }

    public class PlanParticipantDto
    {
        public string Name { get; set; } = string.Empty;
        public string Role { get; set; }
        /// <summary>
        /// Marks the participant who is the client among the others.
        /// </summary>
        public bool IsClient { get; set; }
    }

    public class PlanMeetingDto
    {
        public DateTime Date { get; set; }
        public string TypeDisplay { get; set; } = string.Empty;
        public string Notes { get; set; }
    }

    public class PlanTriggerDto
    {
        public string TypeDisplay { get; set; } = string.Empty;
        public string PriorityDisplay { get; set; } = string.Empty;
        public string Detail { get; set; }
        public string GoalStatement { get; set; }
    }

    public class PlanVoiceDto
    {
        public string OwnWords { get; set; }
        public string WhatMatters { get; set; }
        public string Reflection { get; set; }
        public string SatisfactionWithSupport { get; set; }
        public string SatisfactionWithPlan { get; set; }
    }

    public class PlanSummaryDto
    {
        public string Overall { get; set; }
        public string Priorities { get; set; }
        public string Changes { get; set; }
        public string Success { get; set; }
        public string NewPriorities { get; set; }
        public string YearSummary { get; set; }
    }

    /// <summary>
    /// Plain totals for a review's outcomes. Nothing here checks them against the Goals or Risks
    /// dictionaries.
    /// </summary>
    public class PlanOutcomeCountsDto
    {
        public int NewGoals { get; set; }
        public int Revised { get; set; }
        public int Ended { get; set; }
        public int Carried { get; set; }
        public int DomainsRated { get; set; }
        public int Risks { get; set; }
    }

    /// <summary>
    /// IsResolved is separate from ResolvedDate. Score is nullable, while Level is a free string.
    /// </summary>
    public class PlanRiskDto
    {
        public int Id { get; set; }
        public bool IsResolved { get; set; }
        public int? Score { get; set; }
        public string Level { get; set; }
        public DateTime? ResolvedDate { get; set; }

        public DateTime? DateCreated { get; set; }
        public int LifeDomainId { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string EarlyWarningSigns { get; set; }
        public string Safeguards { get; set; }
        public string ResolvedReason { get; set; }
        public string Notes { get; set; }
        public string ProbabilityDisplay { get; set; }
        public string SeverityDisplay { get; set; }

        public string Triggers { get; set; }
        public string Symptoms { get; set; }
        public string SupportGuidance { get; set; }
        public string EmergencyProcedures { get; set; }

        /// <summary>
        /// Starts empty, so a risk with no linked goals has an empty list.
        /// </summary>
        public List<int> GoalIds { get; set; } = new();
    }

    /// <summary>
    /// Describes one life domain in the plan. GoalIds, RiskIds and RoutineIds each start empty.
    /// </summary>
    public class PlanDomainDto
    {
        public int LifeDomainId { get; set; }

        public int SortOrder { get; set; }
        public string Name { get; set; } = string.Empty;
        public string SupportLevelDisplay { get; set; } = string.Empty;

        /// <summary>
        /// An ordered list of stage labels that starts empty.
        /// </summary>
        public List<string> Stages { get; set; } = new();

        public int Rating { get; set; }
        public int? TargetRating { get; set; }
        public string WorkingWell { get; set; }
        public string GetThere { get; set; }
        public string YearInReview { get; set; }

        public string SupportSourceDisplay { get; set; }

        public List<int> GoalIds { get; set; } = new();
        public List<int> RiskIds { get; set; } = new();
        public List<int> RoutineIds { get; set; } = new();

        public string HowSupported { get; set; }

        public DateTime? LastReviewed { get; set; }

        /// <summary>
        /// A plain flag that nothing here derives from other members.
        /// </summary>
        public bool IsUnassigned { get; set; }
    }

    /// <summary>
    /// Decision is a nullable enum paired with DecisionDisplay. Unlike KindDisplay and
    /// StatusDisplay, DecisionDisplay has no initializer and may be null.
    /// </summary>
    public class PlanGoalDto
    {
        public int ObjectiveId { get; set; }

        public int LifeDomainId { get; set; }
        public string Statement { get; set; }
        public MyPlanObjectiveType Kind { get; set; }
        public string KindDisplay { get; set; } = string.Empty;
        public MyPlanObjectiveStatus Status { get; set; }
        public string StatusDisplay { get; set; } = string.Empty;
        public string DecisionDisplay { get; set; }
        public MyPlanObjectiveDecision? Decision { get; set; }

        public string Category { get; set; }
        public string SupportLevelDisplay { get; set; } = string.Empty;

        /// <summary>
        /// A float, unlike the double in ThisWeekDto.Hours and the nullable float in
        /// PlanReviewGoalDto.
        /// </summary>
        public float Hours { get; set; }
        public string Frequency { get; set; }
        public string Cadence { get; set; }

        public List<PlanLadderDto> Ladders { get; set; } = new();
        public List<PlanMilestoneDto> Milestones { get; set; } = new();

        public string WhereWeAre { get; set; }

        public string WhatStaffDo { get; set; }

        public string Safeguards { get; set; }

        public string ProgressComment { get; set; }
        public string WhenToReview { get; set; }

        public DateTime? CreatedOn { get; set; }
        public DateTime? StartedOn { get; set; }
        public DateTime? CompletedOn { get; set; }

        public string NextStep { get; set; }

        /// <summary>
        /// Null unless a hit rate was computed for the goal.
        /// </summary>
        public PlanGoalFrequencyDto HitRate { get; set; }

        public List<int> RiskIds { get; set; } = new();
    }

    /// <summary>
    /// Expected is a decimal and Percent an int. OnTarget is stored, not worked out from them here.
    /// </summary>
    public class PlanGoalFrequencyDto
    {
        public int WindowWeeks { get; set; }
        public int Days { get; set; }
        public decimal Expected { get; set; }
        public int Percent { get; set; }
        public bool OnTarget { get; set; }
        public string Words { get; set; } = string.Empty;
    }

    public class PlanLadderDto : IPathLadder
    {
        public int Order { get; set; }
        public string Title { get; set; }
        public int Target { get; set; }
        public string Rate { get; set; }
        /// <summary>
        /// Starts at -1 rather than 0, so an unset stage can be told apart from a stage of 0.
        /// </summary>
        public int Stage { get; set; } = -1;
        public List<string> Rungs { get; set; } = new();
    }

    /// <summary>
    /// GroupId is nullable, so a milestone can stand outside any group. GroupOrder and GroupTitle
    /// then keep their defaults.
    /// </summary>
    public class PlanMilestoneDto : IPathMilestone
    {
        public string Description { get; set; }
        public bool IsCompleted { get; set; }
        public int Order { get; set; }

        public int? GroupId { get; set; }
        public int GroupOrder { get; set; }
        public string GroupTitle { get; set; }

        public bool UnderReview { get; set; }

        /// <summary>
        /// Null until a completion time is recorded, independent of IsCompleted.
        /// </summary>
        public DateTime? CompletedOn { get; set; }
        public string CompletedBy { get; set; }
    }

    /// <summary>
    /// PreviousRating and TargetRating are nullable, so a first rating can have neither.
    /// </summary>
    public class PlanReviewDomainDto
    {
        public int LifeDomainId { get; set; }
        public int Rating { get; set; }
        public int? PreviousRating { get; set; }
        public int? TargetRating { get; set; }
        public string WorkingWell { get; set; }
        public string GetThere { get; set; }
        public string YearInReview { get; set; }

        public string SupportLevelDisplay { get; set; } = string.Empty;

        public string SupportSourceDisplay { get; set; } = string.Empty;
    }

    /// <summary>
    /// Hours and LadderStage are nullable here. This differs from PlanGoalDto's float Hours and
    /// PlanLadderDto's Stage default of -1.
    /// </summary>
    public class PlanReviewGoalDto
    {
        public int ObjectiveId { get; set; }
        public string Statement { get; set; }
        public MyPlanObjectiveDecision? Decision { get; set; }
        public string DecisionDisplay { get; set; } = string.Empty;
        public bool IsNew { get; set; }
        public string WhereWeAre { get; set; }
        public string ProgressComment { get; set; }
        public string WhatStaffDo { get; set; }
        public string Safeguards { get; set; }
        public string ClosingStatement { get; set; }
        public List<PlanLadderDto> Ladders { get; set; } = new();
        public List<PlanMilestoneDto> Milestones { get; set; } = new();
        public List<PlanRoutineDto> Routines { get; set; } = new();

        public string SupportLevelDisplay { get; set; }
        public string AdjustedSupportActions { get; set; }

        public float? Hours { get; set; }
        public int? LadderStage { get; set; }
        public string Rate { get; set; }
    }

    /// <summary>
    /// Nullable, so a review risk can exist without a RiskId.
    /// </summary>
    public class PlanReviewRiskDto
    {
        public int? RiskId { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string EarlyWarningSigns { get; set; }
        public string Safeguards { get; set; }
        public string ResolvedReason { get; set; }
        public string Notes { get; set; }
        public string ProbabilityDisplay { get; set; }
        public string SeverityDisplay { get; set; }

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public string ActionDisplay { get; set; } = string.Empty;
    }
}
