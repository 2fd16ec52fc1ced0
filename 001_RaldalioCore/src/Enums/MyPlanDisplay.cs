using Raldalio.Core.Plan;

namespace Raldalio.Core.Enums;

/// <summary>Plain-language labels for the support-plan enums. The enums themselves are unchanged;
/// these extensions are the single source of user-facing wording, so a label can be polished without
/// a migration and without touching the numeric values the enums store.</summary>
public static class MyPlanDisplay
{
    /// <summary>What a live support-plan objective is called on a person's screen. The
    /// <see cref="MyPlanObjectiveType"/> only decides where on a person's screen the row is shown.</summary>
    public static string Display(this MyPlanObjectiveType type) => type switch
    {
        MyPlanObjectiveType.Goal => "Goal",
        MyPlanObjectiveType.SupportNeed => "Support need",
        MyPlanObjectiveType.MedicationTracking => "Medication tracking",
        _ => "Goal",
    };

    /// <summary>
    /// Unknown statuses show their enum name instead of a guessed label.
    /// </summary>
    public static string Display(this MyPlanObjectiveStatus status) => status switch
    {
        MyPlanObjectiveStatus.Draft => "Draft",
        MyPlanObjectiveStatus.Active => "Active",
        MyPlanObjectiveStatus.Achieved => "Achieved",
        MyPlanObjectiveStatus.NotAchieved => "Not achieved",
        MyPlanObjectiveStatus.OnHold => "On hold",
        MyPlanObjectiveStatus.Closed => "Closed",
        MyPlanObjectiveStatus.NoLongerRelevant => "No longer relevant",
        _ => status.ToString(),
    };

    /// <summary>
    /// Achieved, NoLongerRelevant, Close and NotAchieved are the decisions that Ends treats as
    /// closing a commitment.
    /// </summary>
    public static string Display(this MyPlanObjectiveDecision decision) => decision switch
    {
        MyPlanObjectiveDecision.ContinueAsIs => "Continue as is",
        MyPlanObjectiveDecision.Adjust => "Adjust",
        MyPlanObjectiveDecision.Achieved => "Achieved",
        MyPlanObjectiveDecision.NoLongerRelevant => "No longer relevant",
        MyPlanObjectiveDecision.OnHold => "On hold",
        MyPlanObjectiveDecision.CarryForward => "Carry forward",
        MyPlanObjectiveDecision.Close => "Close",
        MyPlanObjectiveDecision.SteppedDown => "Stepped down",
        MyPlanObjectiveDecision.NotAchieved => "Not achieved",
        _ => decision.ToString(),
    };

    /// <summary>The review decisions that end a commitment rather than carrying it on.</summary>
    public static bool Ends(this MyPlanObjectiveDecision decision) => decision is
        MyPlanObjectiveDecision.Achieved or MyPlanObjectiveDecision.NoLongerRelevant
        or MyPlanObjectiveDecision.Close or MyPlanObjectiveDecision.NotAchieved;

    /// <summary>
    /// Support level labels; any member not listed here shows its raw enum name.
    /// </summary>
    public static string Display(this MyPlanSupportLevel level) => level switch
    {
        MyPlanSupportLevel.IndependenceBuilding => "Independence building",
        MyPlanSupportLevel.Supervised => "Supervised",
        MyPlanSupportLevel.FullAssistance => "Full assistance",
        MyPlanSupportLevel.PreferenceOnly => "Preference only",
        MyPlanSupportLevel.PersonManaged => "Person managed",
        _ => level.ToString(),
    };

    /// <summary>
    /// Assessment type labels; any member not listed here shows its raw enum name.
    /// </summary>
    public static string Display(this MyPlanAssessmentType type) => type switch
    {
        MyPlanAssessmentType.Comprehensive => "Comprehensive",
        MyPlanAssessmentType.Checkpoint => "Checkpoint",
        MyPlanAssessmentType.AnnualReflection => "Annual reflection",
        _ => type.ToString(),
    };

    /// <summary>"Awaiting review" rather than the enum's own word — <c>Submitted</c> reads as technical.</summary>
    public static string Display(this MyPlanAssessmentStatus status) => status switch
    {
        MyPlanAssessmentStatus.Draft => "Draft",
        MyPlanAssessmentStatus.Submitted => "Awaiting review",
        MyPlanAssessmentStatus.Reviewed => "Reviewed",
        MyPlanAssessmentStatus.Finalized => "Finalised",
        MyPlanAssessmentStatus.Returned => "Returned for changes",
        _ => status.ToString(),
    };

    /// <summary>Reads as consent, not capacity — "my client doesn't comment" is a choice.</summary>
    public static string Display(this MyPlanParticipationLevel level) => level switch
    {
        MyPlanParticipationLevel.LedByClient => "Led it",
        MyPlanParticipationLevel.ClientParticipated => "Took part",
        MyPlanParticipationLevel.ClientInformedSeparately => "Informed separately",
        MyPlanParticipationLevel.ClientNotInvolved => "Not involved",
        _ => level.ToString(),
    };

    /// <summary>
    /// Probability labels for a plan risk; they pair with the severity labels that follow.
    /// </summary>
    public static string Display(this MyPlanRiskProbability probability) => probability switch
    {
        MyPlanRiskProbability.Improbable => "Improbable",
        MyPlanRiskProbability.Occasional => "Occasional",
        MyPlanRiskProbability.Probable => "Probable",
        _ => probability.ToString(),
    };

    /// <summary>Severity wording for a plan risk.</summary>
    public static string Display(this MyPlanRiskSeverity severity) => severity switch
    {
        MyPlanRiskSeverity.Marginal => "Marginal",
        MyPlanRiskSeverity.Moderate => "Moderate",
        MyPlanRiskSeverity.Critical => "Critical",
        _ => severity.ToString(),
    };

    /// <summary>What the routine's start time is actually recording: a single time with no end,
    /// so the label means "at about this time" — never a window.</summary>
    public static string Display(this MyPlanPreferredTime time) => time switch
    {
        MyPlanPreferredTime.EarlyMorning => "Early morning",
        MyPlanPreferredTime.Morning => "Morning",
        MyPlanPreferredTime.Midday => "Midday",
        MyPlanPreferredTime.Afternoon => "Afternoon",
        MyPlanPreferredTime.Evening => "Evening",
        MyPlanPreferredTime.Night => "Night",
        MyPlanPreferredTime.AsNeeded => "As needed",
        _ => time.ToString(),
    };

    /// <summary>The time expected to need support — "before work" / "06:00 to 09:00". When
    /// <see cref="RoutineWindows.Normal"/> yields no end for <paramref name="until"/>, it collapses to
    /// the single time; the recorded value is never mutated.</summary>
    public static string Display(this MyPlanPreferredTime time, MyPlanPreferredTime? until)
    {
        // A null result from RoutineWindows.Normal means there is no end to show, so only the
        // start label is rendered.
        return RoutineWindows.Normal(time, until) is { } end
            ? $"{time.Display()} to {end.Display()}"
            : time.Display();
    }

    /// <summary>One copy is shared by every renderer so the screens and the printed plan cannot drift.</summary>
    public static string Display(this MyPlanRoutinePriority priority) => priority switch
    {
        MyPlanRoutinePriority.MustDo => "Must do",
        _ => "Standard",
    };

    /// <summary>Only <see cref="MyPlanRoutinePriority.MustDo"/> gets a badge — standard routines show none.</summary>
    public static string Badge(this MyPlanRoutinePriority priority) => priority switch
    {
        MyPlanRoutinePriority.MustDo => "Must do",
        _ => string.Empty,
    };

    /// <summary>Every flag reads its own three letters, in Mon–Sun order, so two seeded days always
    /// render in one predictable order.</summary>
    public static string Display(this MyPlanDaysOfWeek days)
    {
        // The named composites are compared for exact equality first, so a set equal to Weekdays
        // reads "Weekdays" rather than "Mon, Tue, Wed, Thu, Fri".
        if (days == MyPlanDaysOfWeek.None) return "No days set";
        if (days == MyPlanDaysOfWeek.Daily) return "Daily";
        if (days == MyPlanDaysOfWeek.Weekdays) return "Weekdays";
        // A set that only partly overlaps a composite, such as Weekend plus Monday, falls through
        // to the per-day list.
        if (days == MyPlanDaysOfWeek.Weekend) return "Weekend";

        // Seven slots, because at most seven day flags can be listed.
        var parts = new List<string>(7);
        if (days.HasFlag(MyPlanDaysOfWeek.Monday)) parts.Add("Mon");
        if (days.HasFlag(MyPlanDaysOfWeek.Tuesday)) parts.Add("Tue");
        if (days.HasFlag(MyPlanDaysOfWeek.Wednesday)) parts.Add("Wed");
        if (days.HasFlag(MyPlanDaysOfWeek.Thursday)) parts.Add("Thu");
        if (days.HasFlag(MyPlanDaysOfWeek.Friday)) parts.Add("Fri");
        if (days.HasFlag(MyPlanDaysOfWeek.Saturday)) parts.Add("Sat");
        if (days.HasFlag(MyPlanDaysOfWeek.Sunday)) parts.Add("Sun");
        // A value with no recognised day flag, such as undefined bits, reads the same as None.
        return parts.Count == 0 ? "No days set" : string.Join(", ", parts);
    }

    /// <summary>
    /// The phrase is meant to follow a count, as in "3 times a week".
    /// </summary>
    public static string Display(this MyPlanFrequencyPeriod period) => period switch
    {
        MyPlanFrequencyPeriod.Day => "a day",
        MyPlanFrequencyPeriod.Week => "a week",
        MyPlanFrequencyPeriod.Fortnight => "a fortnight",
        MyPlanFrequencyPeriod.Month => "a month",
        _ => period.ToString(),
    };

    /// <summary>Who the sheet shows, from the union of who provides this domain. When our organisation
    /// is involved, <paramref name="providerName"/> (the active company on the launch) attributes the
    /// provider explicitly and leads; the generic fallback covers it before a name is known.</summary>
    public static string Display(this MyPlanDomainSupportSource source, string? providerName = null)
    {
        // None is handled up front because HasFlag(None) is true for every value.
        if (source == MyPlanDomainSupportSource.None) return "Not chosen yet";
        var parts = new List<string>(4);
        // A blank providerName falls back to the generic wording; a non-blank one is trimmed
        // before it is shown.
        if (source.HasFlag(MyPlanDomainSupportSource.VelneRex))
            parts.Add(string.IsNullOrWhiteSpace(providerName) ? "Our organisation" : providerName.Trim());
        if (source.HasFlag(MyPlanDomainSupportSource.AnotherProvider)) parts.Add("Another provider");
        if (source.HasFlag(MyPlanDomainSupportSource.Family)) parts.Add("Family");
        if (source.HasFlag(MyPlanDomainSupportSource.SelfSufficient)) parts.Add("I support myself");
        // Values carrying only unrecognised bits read as not chosen.
        return parts.Count == 0 ? "Not chosen yet" : string.Join(", ", parts);
    }

    /// <summary>Plain-language name of the meeting an assessment records.</summary>
    public static string Display(this MyPlanAssessmentMeetingType meeting) => meeting switch
    {
        MyPlanAssessmentMeetingType.InitialPlanningDiscussion => "Initial planning discussion",
        MyPlanAssessmentMeetingType.InitialReviewDiscussion => "Initial review discussion",
        MyPlanAssessmentMeetingType.GoalReviewMeeting => "Goal review meeting",
        MyPlanAssessmentMeetingType.FinalPlanDiscussion => "Final plan discussion",
        MyPlanAssessmentMeetingType.Other => "Other meeting",
        _ => meeting.ToString(),
    };

    /// <summary>The change a review recorded for one risk.</summary>
    public static string Display(this MyPlanAssessmentRiskAction action) => action switch
    {
        MyPlanAssessmentRiskAction.New => "New",
        MyPlanAssessmentRiskAction.Updated => "Updated",
        MyPlanAssessmentRiskAction.Resolved => "Resolved",
        MyPlanAssessmentRiskAction.NoChange => "No change",
        _ => action.ToString(),
    };

    /// <summary>Sentence case throughout, to match the codebase.</summary>
    public static string Display(this MyPlanCheckpointTrigger trigger) => trigger switch
    {
        MyPlanCheckpointTrigger.GoalStalled => "Goal stalled",
        MyPlanCheckpointTrigger.RepeatedBarrier => "Repeated barrier",
        MyPlanCheckpointTrigger.DomainDueForReview => "Domain due for review",
        MyPlanCheckpointTrigger.RiskConcern => "Risk concern",
        MyPlanCheckpointTrigger.PersonRequested => "The person asked",
        MyPlanCheckpointTrigger.SupportNotWorking => "Support not working",
        MyPlanCheckpointTrigger.ConsistencyDropping => "Consistency dropping",
        MyPlanCheckpointTrigger.Other => "Other",
        _ => trigger.ToString(),
    };

    /// <summary>
    /// Checkpoint priority labels; unknown values show the enum name.
    /// </summary>
    public static string Display(this MyPlanCheckpointPriority priority) => priority switch
    {
        MyPlanCheckpointPriority.Low => "Low",
        MyPlanCheckpointPriority.Medium => "Medium",
        MyPlanCheckpointPriority.High => "High",
        MyPlanCheckpointPriority.Urgent => "Urgent",
        _ => priority.ToString(),
    };

    /// <summary>
    /// Contact method labels; unknown values show the enum name.
    /// </summary>
    public static string Display(this MyPlanContactMethod method) => method switch
    {
        MyPlanContactMethod.InPerson => "In person",
        MyPlanContactMethod.PhoneCall => "Phone call",
        MyPlanContactMethod.VideoCall => "Video call",
        MyPlanContactMethod.Email => "Email",
        MyPlanContactMethod.NotDiscussed => "Not discussed",
        _ => method.ToString(),
    };

    /// <summary>Present-tense kind for a journal entry, shown as a badge.</summary>
    public static string Display(this MyPlanJournalEntryType type) => type switch
    {
        MyPlanJournalEntryType.Progress => "Progress",
        MyPlanJournalEntryType.Barrier => "Barrier",
        MyPlanJournalEntryType.Celebration => "Celebration",
        MyPlanJournalEntryType.Reflection => "Reflection",
        MyPlanJournalEntryType.Review => "Review",
        MyPlanJournalEntryType.RoutineCompletion => "Routine",
        MyPlanJournalEntryType.RiskConcern => "Risk concern",
        MyPlanJournalEntryType.PersonsVoice => "In their words",
        MyPlanJournalEntryType.SupportDelivered => "Support delivered",
        MyPlanJournalEntryType.ChoiceAndControl => "Choice and control",
        MyPlanJournalEntryType.VariationOrIssue => "Variation or issue",
        MyPlanJournalEntryType.FollowUpNeeded => "Follow-up needed",
        _ => type.ToString(),
    };

    /// <summary>Plain-language name of an incident type.</summary>
    public static string Display(this TypeOfIncident type) => type switch
    {
        TypeOfIncident.Injury => "Injury",
        TypeOfIncident.SelfHarm => "Self harm",
        TypeOfIncident.VerbalAbuse => "Verbal abuse",
        TypeOfIncident.Aggression => "Aggression",
        TypeOfIncident.PhysicalAssault => "Physical assault",
        TypeOfIncident.SexualAssault => "Sexual assault",
        TypeOfIncident.Abuse => "Abuse",
        TypeOfIncident.EpilepticSeizure => "Epileptic seizure",
        TypeOfIncident.MedicationError => "Medication error",
        TypeOfIncident.HospitalAdmission => "Hospital admission",
        TypeOfIncident.Theft => "Theft",
        TypeOfIncident.SociallyOffensiveBehaviour => "Socially offensive behaviour",
        TypeOfIncident.PoliceArrest => "Police arrest",
        TypeOfIncident.DeathOfClient => "Death of client",
        TypeOfIncident.Fire => "Fire",
        _ => type.ToString(),
    };

    /// <summary>The titles of the person-centred profile's sections.</summary>
    public static string Display(this MyPlanAboutMeSectionType section) => section switch
    {
        MyPlanAboutMeSectionType.WhoAmI => "Who am I",
        MyPlanAboutMeSectionType.HopesAndAmbitions => "Hopes and ambitions",
        MyPlanAboutMeSectionType.WhatWorksWell => "What works well",
        MyPlanAboutMeSectionType.WhatNeedsToChange => "What needs to change",
        MyPlanAboutMeSectionType.HowToKeepMeSafe => "How to keep me safe",
        MyPlanAboutMeSectionType.HowToCommunicateWithMe => "How to communicate with me",
        MyPlanAboutMeSectionType.WhatPeopleLikeAboutMe => "What people like about me",
        MyPlanAboutMeSectionType.WhatMattersToMe => "What matters to me",
        MyPlanAboutMeSectionType.HowBestToSupportMe => "How best to support me",
        MyPlanAboutMeSectionType.Communication => "Communication",
        MyPlanAboutMeSectionType.CultureFaithIdentity => "Culture, faith, identity",
        MyPlanAboutMeSectionType.ImportantPeople => "Important people",
        MyPlanAboutMeSectionType.HowToKnowWhenImStruggling => "How to know when I am struggling",
        _ => section.ToString(),
    };
}
