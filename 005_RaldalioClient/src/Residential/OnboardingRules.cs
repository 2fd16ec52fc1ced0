/*
 * Holds the shared rules for a residential onboarding record: which Transition Hub sections may be
 * edited, how far the publish check has got, how an update request is built, when transition
 * reviews fall due, and the wording shown for each enum value. The same publish-check booleans on
 * the record are read twice, by section key in IsLocked and by check key in Ticked, so ticking a
 * check both counts towards publishing and closes the section that check points to. RecordRequest
 * is the write path: it copies each field it sets from the current record and changes at most one
 * check and the publish status. Everything is static, and each result depends only on the record,
 * the keys and the date passed in.
 */
using Raldalio.Application.DTOs.Residential;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Residential;

/// <summary>
/// The Transition Hub rules shared by the clients.
/// </summary>
/// <remarks>
/// <see cref="LockingCheck"/> maps every saved section to the one publish check
/// that closes it.
/// </remarks>
public static class OnboardingRules
{
    /// <summary>
    /// Section keys. Sections, LockingCheck, IsLocked and CanChange switch on these strings, and
    /// PublishChecks points each check at one of them. The check keys are a separate set of
    /// strings, except that "consent" is both a section key and a check key, which RecordRequest
    /// relies on when it compares the check against Consent.
    /// </summary>
    public const string Documents = "documents";
    public const string Consent   = "consent";
    public const string Person    = "person";
    public const string Health    = "health";
    public const string Safety    = "safety";
    public const string Life      = "life";
    /// <summary>
    /// Reviews has no publish check behind it, so IsLocked gives false for it and CanChange keeps
    /// it open to a manager even after the record is published.
    /// </summary>
    public const string Reviews   = "reviews";
    /// <summary>
    /// Publish is the check list itself, not a section with its own check; CanChange leaves it open
    /// until the record is published, whatever checks are ticked.
    /// </summary>
    public const string Publish   = "publish";

    /// <summary>The hub sections and their captions.</summary>
    public static readonly IReadOnlyList<(string Key, string Label)> Sections =
    [
        (Documents, "Documents"),
        (Consent,   "Consent"),
        (Person,    "Person"),
        (Health,    "Health"),
        (Safety,    "Safety"),
        (Life,      "Current life"),
        (Reviews,   "Reviews"),
        (Publish,   "Publish check"),
    ];

    /// <summary>
    /// The publish check that locks a section. <see langword="null"/> for
    /// sections that no check locks.
    /// </summary>
    public static string? LockingCheck(string section) => section switch
    {
        Documents => "Essential entry requirements met",
        Consent   => "Consent and decision-making roles recorded",
        Person    => "About the person information recorded",
        Health    => "Medication instructions available",
        Safety    => "Critical alerts contain clear staff actions",
        Life      => "Current routine and activities recorded",
        _         => null,
    };

    /// <summary>Whether the record has been published.</summary>
    public static bool IsPublished(OnboardingRecordDto r)
        => r.PublishStatus == OnboardingPublishStatus.Published;

    /// <summary>
    /// Whether the section's own publish check has been ticked, which locks it.
    /// </summary>
    public static bool IsLocked(OnboardingRecordDto r, string section) => section switch
    {
        Documents => r.PublishCheckEntryRequirementsMet,
        Consent   => r.PublishCheckConsentRecorded,
        Person    => r.PublishCheckAboutPersonRecorded,
        Health    => r.PublishCheckMedicationInstructionsAvailable,
        Safety    => r.PublishCheckCriticalAlertsClear,
        Life      => r.PublishCheckRoutineRecorded,
        _         => false,
    };

    /// <summary>
    /// Whether the section's inputs can be changed right now.
    ///
    /// Reviews stay open; the publish check closes once published; every other
    /// section closes once locked or published.
    /// </summary>
    public static bool CanChange(OnboardingRecordDto r, string section, bool canManage)
        => canManage && section switch
        {
            Publish => !IsPublished(r),
            Reviews => true,
            _       => !IsLocked(r, section) && !IsPublished(r),
        };

    /// <summary>Whether a publish check has been ticked.</summary>
    public static bool Ticked(OnboardingRecordDto r, string check) => check switch
    {
        "entry"      => r.PublishCheckEntryRequirementsMet,
        "consent"    => r.PublishCheckConsentRecorded,
        "about"      => r.PublishCheckAboutPersonRecorded,
        "medication" => r.PublishCheckMedicationInstructionsAvailable,
        "alerts"     => r.PublishCheckCriticalAlertsClear,
        "routine"    => r.PublishCheckRoutineRecorded,
        "briefed"    => r.PublishCheckStaffBriefed,
        _            => false,
    };

    /// <summary>How many of the checks are ticked.</summary>
    public static int TickedCount(OnboardingRecordDto r)
        => PublishChecks.Count(c => Ticked(r, c.Key));

    /// <summary>True when every check is ticked and the record is not yet published.</summary>
    public static bool CanPublish(OnboardingRecordDto r)
        => !IsPublished(r) && TickedCount(r) == PublishChecks.Count;

    /// <summary>
    /// Assemble an update payload with one decision field or check changed.
    ///
    /// Every other field is carried over from the record. <paramref name="check"/>
    /// is the key of the check being ticked, or
    /// <see langword="null"/> when the caller is only settling the decision.
    /// </summary>
    public static UpdateOnboardingRecordRequest RecordRequest(
        OnboardingRecordDto r, string? check = null, bool value = false, bool publish = false)
        => new()
        {
            EntryDecisionStatus                          = r.EntryDecisionStatus,
            EntryDecisionDate                            = r.EntryDecisionDate,
            DecisionMadeBy                               = r.DecisionMadeBy,
            DecisionReason                               = r.DecisionReason,
            DelayRequirements                            = r.DelayRequirements,
            ConditionalControls                          = r.ConditionalControls,
            ConfirmedNoEntryUntilReady                   = r.ConfirmedNoEntryUntilReady,
            DecisionSupportDescription                   = r.DecisionSupportDescription,
            AuthorisedDecisions                          = r.AuthorisedDecisions,
            InfoSharingWith                              = r.InfoSharingWith,
            ContactRestrictions                          = r.ContactRestrictions,
            RecordOwner                                  = r.RecordOwner,
            PublishStatus                                = publish ? OnboardingPublishStatus.Published : r.PublishStatus,
            PublishCheckEntryRequirementsMet             = check == "entry"      ? value : r.PublishCheckEntryRequirementsMet,
            PublishCheckConsentRecorded                  = check == Consent      ? value : r.PublishCheckConsentRecorded,
            PublishCheckAboutPersonRecorded              = check == "about"      ? value : r.PublishCheckAboutPersonRecorded,
            PublishCheckMedicationInstructionsAvailable  = check == "medication" ? value : r.PublishCheckMedicationInstructionsAvailable,
            PublishCheckCriticalAlertsClear              = check == "alerts"     ? value : r.PublishCheckCriticalAlertsClear,
            PublishCheckRoutineRecorded                  = check == "routine"    ? value : r.PublishCheckRoutineRecorded,
            PublishCheckStaffBriefed                     = check == "briefed"    ? value : r.PublishCheckStaffBriefed,
            Safety                                       = r.Safety,
        };

    /// <summary>
    /// What more should be added before a section is accurate enough to trust.
    /// <see langword="null"/> when there is nothing to flag.
    /// </summary>
    public static string? TickWarning(OnboardingRecordDto r, string check) => check switch
    {
        "consent"    when r.KeyPeople.Count == 0 =>
            "No people or services are recorded under People and services involved.",
        "medication" when r.HealthChecks.All(c => string.IsNullOrWhiteSpace(c.Name)) =>
            "No health professional is named under Health checks and monitoring.",
        "alerts" when r.Risks.All(k => string.IsNullOrWhiteSpace(k.RiskOrVulnerability)) =>
            "No risk or safeguard is recorded under Critical alerts, safeguards and risks.",
        _ => null,
    };

    /// <summary>One week after the entry decision.</summary>
    public static DateTime? OneWeekDue(OnboardingRecordDto r)
        => r.EntryDecisionDate?.Date.AddDays(7);

    /// <summary>One month after the entry decision.</summary>
    public static DateTime? OneMonthDue(OnboardingRecordDto r)
        => r.EntryDecisionDate?.Date.AddMonths(1);

    /// <summary>
    /// A completed review stays completed; otherwise it is due once the day
    /// arrives and not before.
    /// </summary>
    public static OnboardingReviewStatus ReviewState(
        OnboardingReviewStatus stored, DateTime? due, DateTime today)
        => stored == OnboardingReviewStatus.Completed ? OnboardingReviewStatus.Completed
         : due is not null && due.Value.Date <= today.Date
            ? OnboardingReviewStatus.Due
            : OnboardingReviewStatus.NotDue;

    /// <summary>
    /// Overdue once the due date arrives unless completed; otherwise the stored
    /// status.
    /// </summary>
    public static OnboardingPlanDueStatus PlanDueState(
        OnboardingReviewPlanDueDto p, DateTime today)
        => p.Status != OnboardingPlanDueStatus.Completed
           && p.DueDate is { } due && due.Date <= today.Date
            ? OnboardingPlanDueStatus.Overdue
            : p.Status;

    /// <summary>
    /// Turns a review status, usually the one worked out by ReviewState, into its caption; NotDue
    /// and any value not listed read "Not due".
    /// </summary>
    public static string ReviewWord(OnboardingReviewStatus s) => s switch
    {
        OnboardingReviewStatus.Due       => "Due",
        OnboardingReviewStatus.Completed => "Complete",
        _                                => "Not due",
    };

    /// <summary>
    /// Pairs with ReviewWord: Due gets "warn", Completed gets "ok", and NotDue or any other value
    /// gets no tone at all.
    /// </summary>
    public static string? ReviewTone(OnboardingReviewStatus s) => s switch
    {
        OnboardingReviewStatus.Due       => "warn",
        OnboardingReviewStatus.Completed => "ok",
        _                                => null,
    };

    /// <summary>
    /// Completed is shown as "Ready for review" rather than as done. NotStarted and any value not
    /// listed fall through to "Not started", so Overdue only appears when PlanDueState or the
    /// stored status produces it.
    /// </summary>
    public static string PlanDueWord(OnboardingPlanDueStatus s) => s switch
    {
        OnboardingPlanDueStatus.Completed  => "Ready for review",
        OnboardingPlanDueStatus.Overdue    => "Overdue",
        OnboardingPlanDueStatus.InProgress => "In progress",
        _                                  => "Not started",
    };

    /// <summary>
    /// Only Completed and Overdue carry a tone; InProgress, NotStarted and anything else return
    /// null.
    /// </summary>
    public static string? PlanDueTone(OnboardingPlanDueStatus s) => s switch
    {
        OnboardingPlanDueStatus.Completed  => "ok",
        OnboardingPlanDueStatus.Overdue    => "error",
        _                                  => null,
    };

    /// <summary>
    /// EntryRecordOnly reads "Entry record closed"; any value other than it and Published reads
    /// "Not published".
    /// </summary>
    public static string PlanPublishedWord(OnboardingPlanPublishedStatus s) => s switch
    {
        OnboardingPlanPublishedStatus.Published      => "Published",
        OnboardingPlanPublishedStatus.EntryRecordOnly => "Entry record closed",
        _                                            => "Not published",
    };

    /// <summary>
    /// Superseded has its own caption, but IsPublished matches Published alone, so a superseded
    /// record is not treated as published by CanChange, CanPublish or RecordRequest. Any other
    /// value reads "Pre-entry".
    /// </summary>
    public static string PublishWord(OnboardingPublishStatus s) => s switch
    {
        OnboardingPublishStatus.Published  => "Published",
        OnboardingPublishStatus.Superseded => "Superseded",
        _                                  => "Pre-entry",
    };

    /// <summary>
    /// The three positive decisions have their own wording; any other status, including the
    /// default, reads "Not yet approved for entry".
    /// </summary>
    public static string DecisionWord(OnboardingEntryDecisionStatus s) => s switch
    {
        OnboardingEntryDecisionStatus.ReadyForEntry        => "Ready for entry",
        OnboardingEntryDecisionStatus.EntryDelayed         => "Entry delayed",
        OnboardingEntryDecisionStatus.ConditionalEntryApproved => "Conditional entry approved",
        _ => "Not yet approved for entry",
    };

    /// <summary>
    /// Outstanding is the fallback caption. OutstandingDocuments counts only items whose status is
    /// exactly Outstanding, so Received and NotApplicable both leave the count alone.
    /// </summary>
    public static string ReceiptWord(OnboardingDocumentReceiptStatus s) => s switch
    {
        OnboardingDocumentReceiptStatus.Received => "Received",
        OnboardingDocumentReceiptStatus.NotApplicable => "Not applicable",
        _ => "Outstanding",
    };

    /// <summary>
    /// Nullable input: null and any value other than Unknown or Confirmed give an empty string, so
    /// nothing is shown. Unknown is worded as "To confirm".
    /// </summary>
    public static string InfoWord(OnboardingInfoConfirmedStatus? s) => s switch
    {
        OnboardingInfoConfirmedStatus.Unknown => "To confirm",
        OnboardingInfoConfirmedStatus.Confirmed => "Confirmed",
        _ => "",
    };

    /// <summary>
    /// Same shape as InfoWord: null and unlisted values give an empty string, while Current and
    /// NeedsUpdate have captions.
    /// </summary>
    public static string HealthInfoWord(OnboardingHealthInfoStatus? s) => s switch
    {
        OnboardingHealthInfoStatus.Current     => "Current",
        OnboardingHealthInfoStatus.NeedsUpdate => "Needs update",
        _                                      => "",
    };

    /// <summary>An answer in words; Unknown gives null, so its row is left out.</summary>
    public static string? YesNo(YesNoUnknown v) => v switch
    {
        YesNoUnknown.Yes => "Yes",
        YesNoUnknown.No  => "No",
        _                => null,
    };

    /// <summary>
    /// Each listed role gets a readable name; any role not listed reads "Other".
    /// </summary>
    public static string RoleWord(OnboardingKeyPersonRole r) => r switch
    {
        OnboardingKeyPersonRole.FamilyWhanau    => "Family or whānau",
        OnboardingKeyPersonRole.WelfareGuardian => "Welfare guardian",
        OnboardingKeyPersonRole.Advocate        => "Advocate",
        OnboardingKeyPersonRole.Nasc            => "NASC",
        OnboardingKeyPersonRole.Gp              => "GP",
        OnboardingKeyPersonRole.Pharmacy        => "Pharmacy",
        OnboardingKeyPersonRole.Specialist      => "Specialist",
        OnboardingKeyPersonRole.DayService      => "Day service",
        _                                       => "Other",
    };

    /// <summary>
    /// Continue, Change and Stop have their own words; any other preference, including an unset
    /// one, reads "To confirm".
    /// </summary>
    public static string PreferenceWord(OnboardingActivityPreference p) => p switch
    {
        OnboardingActivityPreference.Continue => "Continue",
        OnboardingActivityPreference.Change   => "Change",
        OnboardingActivityPreference.Stop     => "Stop",
        _                                     => "To confirm",
    };

    /// <summary>
    /// The switch has only the discard arm, so every area is shown by its enum name; a value with
    /// no name would show as its number.
    /// </summary>
    public static string AreaWord(OnboardingObservationArea a) => a switch
    {
        _ => a.ToString(),
    };

    /// <summary>
    /// Five areas are listed, and the fallback "Money, shopping and belongings" covers every other
    /// value, including any value added to the enum later.
    /// </summary>
    public static string SelfCareWord(OnboardingSelfCareArea a) => a switch
    {
        OnboardingSelfCareArea.ActivitiesOfDailyLiving               => "Personal care, dressing and grooming",
        OnboardingSelfCareArea.NutritionMealsAndTextures             => "Eating, drinking and meal preparation",
        OnboardingSelfCareArea.ContinenceAndToileting                => "Toileting and continence",
        OnboardingSelfCareArea.MobilityAndTransfers                  => "Mobility and transfers",
        OnboardingSelfCareArea.CleaningLaundryAndHouseholdManagement => "Laundry, cleaning and household tasks",
        _ => "Money, shopping and belongings",
    };

    /// <summary>
    /// The wording comes from the category's DisplayName, which is also given the free-text other
    /// value.
    /// </summary>
    public static string CheckTypeWord(HealthProfessionalCategory c, string? other)
        => c.DisplayName(other);

    /// <summary>
    /// The null arm sits before the discard arm, so f.Value is only read when a value is present.
    /// Any frequency besides SixMonthly and AsNeeded is shown by its enum name.
    /// </summary>
    public static string FrequencyWord(HealthProfessionalFrequency? f) => f switch
    {
        HealthProfessionalFrequency.SixMonthly => "Six-monthly",
        HealthProfessionalFrequency.AsNeeded   => "As needed",
        null                                   => "",
        _                                      => f.Value.ToString(),
    };

    // The document types are numbered in tens, which gives the groups a stable
    // order without storing one.
    public static string DocumentGroup(OnboardingDocumentType t)
    {
        // The type is compared by its number. For example, a value of 25 fails v < 10, passes v <
        // 30, and lands in DocumentGroups[1].
        var v = (int)t;
        // The tests run from the smallest bound up, so each type falls into the first range it
        // fits. Group 0 is below 10, group 1 spans 10 to 29, group 2 spans 30 to 39, and
        // everything from 40 up, including any new type, goes to group 3. Negative values land in
        // group 0.
        return v < 10 ? DocumentGroups[0]
             : v < 30 ? DocumentGroups[1]
             : v < 40 ? DocumentGroups[2]
             :          DocumentGroups[3];
    }

    // Anything not listed falls back to its enum name.
    public static string DocumentWord(OnboardingDocumentType t) => t switch
    {
        OnboardingDocumentType.NascNeedsAssessment           => "Current NASC needs assessment",
        OnboardingDocumentType.AllocationOrFunding           => "Service allocation or funding confirmation",
        OnboardingDocumentType.ReferralInformation           => "Referral and transition information",
        OnboardingDocumentType.CurrentSupportPlan            => "Current support plan, ISP or My Plan",
        OnboardingDocumentType.GpDetails                     => "GP details and available health summary",
        OnboardingDocumentType.PharmacyDetails               => "Current pharmacy details",
        OnboardingDocumentType.MedicationList                => "Current medication list and administration record",
        OnboardingDocumentType.PrnInstructions               => "PRN instructions",
        OnboardingDocumentType.HealthPassport                => "Health Passport or equivalent",
        OnboardingDocumentType.SpecialistReports             => "Available specialist reports or instructions",
        OnboardingDocumentType.ConditionInstructions         => "Condition-specific support instructions",
        OnboardingDocumentType.HealthCheckSchedule           => "Health-check and monitoring schedule",
        OnboardingDocumentType.AllergyInformation            => "Allergies and adverse reactions",
        OnboardingDocumentType.ImmunisationInformation       => "Immunisation information where relevant",
        OnboardingDocumentType.NutritionalRequirements       => "Nutritional requirements and dietary needs",
        OnboardingDocumentType.RiskInformation               => "Current risks and safety information",
        OnboardingDocumentType.BehaviourSupportPlan          => "Behaviour support plan, if applicable",
        OnboardingDocumentType.MentalWellbeingPlan           => "Mental wellbeing or crisis plan, if applicable",
        OnboardingDocumentType.IncidentHistory               => "Relevant recent incident information",
        OnboardingDocumentType.SafeguardingInformation       => "Known safeguarding concerns and controls",
        OnboardingDocumentType.RestrictivePracticeDocumentation => "Restrictive practice documentation, if applicable",
        OnboardingDocumentType.LegalAuthority                => "Welfare guardian, EPOA or PPPR documents",
        OnboardingDocumentType.CourtOrCompulsoryCare         => "Court, compulsory care, treatment or contact orders",
        OnboardingDocumentType.ConsentAndInformationSharing  => "Consent and information-sharing records",
        OnboardingDocumentType.FinancialManagementArrangement => "Financial management and RSS arrangements",
        OnboardingDocumentType.EmergencyContactInformation   => "Emergency and after-hours contacts",
        OnboardingDocumentType.PersonalPropertyInventory     => "Personal property inventory",
        _ => t.ToString(),
    };

    /// <summary>The optional detail suggested for a few document types.</summary>
    public static string? DocumentHint(OnboardingDocumentType t) => t switch
    {
        OnboardingDocumentType.NascNeedsAssessment   => "Needs, allocation and relevant assessment information.",
        OnboardingDocumentType.AllocationOrFunding   => "Service type, support level, effective date and exceptional arrangements.",
        OnboardingDocumentType.PharmacyDetails       => "Packaging, delivery and contact arrangements.",
        OnboardingDocumentType.ConditionInstructions => "For example seizure, diabetes, asthma, dysphagia, bowel, continence, skin, nutrition or mobility.",
        OnboardingDocumentType.HealthCheckSchedule   => "Including blood tests where directed, dental, vision, hearing and specialist follow-up.",
        OnboardingDocumentType.NutritionalRequirements => "Special diets, textures, allergies, cultural preferences or feeding support.",
        OnboardingDocumentType.IncidentHistory       => "Enough to understand patterns, triggers and safe responses.",
        _ => null,
    };

    // The server labels a due transition review in its own words; this maps
    // them to the client's wording.
    public static string ReviewLabel(string serverLabel) => serverLabel switch
    {
        "One-Week Review"  => "One-week transition review",
        "One-Month Review" => "One-month transition review",
        "My Plan Due"      => "My Plan due",
        "My Plan Published" => "My Plan to publish",
        _ => serverLabel,
    };

    /// <summary>
    /// The index order must match the thresholds in DocumentGroup, which reads entries 0 to 3 by
    /// position; reordering or removing an entry moves documents into the wrong heading or throws.
    /// </summary>
    public static readonly IReadOnlyList<string> DocumentGroups =
    [
        "Referral, needs and funding",
        "Health and medication information",
        "Safeguarding, risk and behaviour",
        "Legal, consent, financial and personal records",
    ];

    /// <summary>How many of the checklist documents are still outstanding.</summary>
    public static int OutstandingDocuments(OnboardingRecordDto r)
        => r.DocumentChecklist.Count(d => d.Status == OnboardingDocumentReceiptStatus.Outstanding);

    /// <summary>
    /// How many transition reviews are due. My Plan counts as one of them once
    /// it is overdue.
    /// </summary>
    public static int ReviewsDue(OnboardingRecordDto r, DateTime today)
        => (ReviewState(r.ReviewOneWeek.Status, OneWeekDue(r), today) == OnboardingReviewStatus.Due ? 1 : 0)
         + (ReviewState(r.ReviewOneMonth.Status, OneMonthDue(r), today) == OnboardingReviewStatus.Due ? 1 : 0)
         + (PlanDueState(r.ReviewPlanDue, today) == OnboardingPlanDueStatus.Overdue ? 1 : 0);

    /// <summary>
    /// One line of the publish check.
    ///
    /// <paramref name="Key"/> is what <see cref="OnboardingRules.Ticked"/>,
    /// <see cref="OnboardingRules.TickWarning"/> and
    /// <see cref="OnboardingRules.RecordRequest"/> key on.
    ///
    /// <paramref name="Section"/> is the Transition Hub section the check points
    /// to. <c>briefed</c> has no single place to record it.
    /// </summary>
    public sealed record CheckItem(string Key, string Label, string? Section);

    /// <summary>
    /// The publish check, in the order staff work through it.
    /// </summary>
    public static readonly IReadOnlyList<CheckItem> PublishChecks =
    [
        new("entry",      "Essential entry requirements met or safe interim controls approved", Documents),
        new("consent",    "Consent and decision-making roles recorded",                         Consent),
        new("about",      "About the person information recorded",                              Person),
        new("medication", "Medication instructions available",                                  Health),
        new("alerts",     "Critical alerts contain clear staff actions",                        Safety),
        new("routine",    "Current routine and activities recorded",                            Life),
        new("briefed",    "Core staff briefed before first support",                            null),
    ];
}
