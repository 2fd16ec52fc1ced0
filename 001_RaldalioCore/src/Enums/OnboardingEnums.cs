namespace Raldalio.Core.Enums;

public enum OnboardingDocumentReceiptStatus
{
    /// <summary>
    /// Values start at 1; zero means no status was recorded.
    /// </summary>
    Outstanding = 1,
    Received = 2,
    NotApplicable = 3,
    Required = Outstanding
}

public enum OnboardingDocumentType
{
    /// <summary>
    /// Documents are grouped into blocks from 1, 10, 30 and 40; add new documents inside their
    /// group's block.
    /// </summary>
    NascNeedsAssessment = 1,
    ServiceAllocationFunding = 2,
    ReferralTransitionInfo = 3,
    CurrentSupportPlan = 4,

    GpDetailsHealthSummary = 10,
    PharmacyDetails = 11,
    MedicationListRecord = 12,
    PrnInstructions = 13,
    HealthPassport = 14,
    SpecialistReports = 15,
    ConditionSpecificSupport = 16,
    HealthCheckSchedule = 17,
    AllergiesAdverseReactions = 18,
    ImmunisationInfo = 19,
    NutritionalRequirements = 20,

    CurrentRisksSafetyInfo = 30,
    BehaviourSupportPlan = 31,
    MentalWellbeingCrisisPlan = 32,
    RecentIncidentInfo = 33,
    SafeguardingConcerns = 34,
    RestrictivePracticeDocs = 35,

    WelfareGuardianEpoaPppr = 40,
    CourtOrders = 41,
    ConsentInfoSharing = 42,
    FinancialManagementRss = 43,

    /// <summary>
    /// These follow the group that starts at 40, with no block of their own.
    /// </summary>
    EmergencyAfterHoursContacts = 44,
    PersonalPropertyInventory = 45,

    AllocationOrFunding = ServiceAllocationFunding,
    ReferralInformation = ReferralTransitionInfo,
    GpDetails = GpDetailsHealthSummary,
    MedicationList = MedicationListRecord,
    ConditionInstructions = ConditionSpecificSupport,
    AllergyInformation = AllergiesAdverseReactions,
    ImmunisationInformation = ImmunisationInfo,
    RiskInformation = CurrentRisksSafetyInfo,
    MentalWellbeingPlan = MentalWellbeingCrisisPlan,
    IncidentHistory = RecentIncidentInfo,
    SafeguardingInformation = SafeguardingConcerns,
    RestrictivePracticeDocumentation = RestrictivePracticeDocs,
    LegalAuthority = WelfareGuardianEpoaPppr,
    CourtOrCompulsoryCare = CourtOrders,
    ConsentAndInformationSharing = ConsentInfoSharing,
    FinancialManagementArrangement = FinancialManagementRss,
    EmergencyContactInformation = EmergencyAfterHoursContacts,
}

/// <summary>
/// One section's entry-decision status.
/// Ready = supported to begin; Conditional = begun with named conditions still unresolved;
/// Delayed = entry cannot proceed as expected. NotSet = not yet decided.
/// </summary>
public enum OnboardingEntryDecisionStatus
{
    /// <summary>
    /// NotSet is 1 rather than zero, so zero matches no decision.
    /// </summary>
    NotSet = 1,
    Ready = 2,
    Delayed = 3,
    Conditional = 4,
    ReadyForEntry = Ready,
    EntryDelayed = Delayed,
    ConditionalEntryApproved = Conditional,
    ConditionalEntry = Conditional,
    NotDone = NotSet,
    NotStarted = NotSet,
}

public enum OnboardingHealthInfoStatus
{
    /// <summary>
    /// Values start at 1; zero is not a valid status.
    /// </summary>
    Current = 1,
    NeedsUpdate = 2,
}

/// <summary>
/// Whether a named observation area still needs confirmation from the person/family.
/// Orthogonal to <see cref="OnboardingHealthInfoStatus"/>: Current/NeedsUpdate is what the
/// health observations establish; ToConfirm/Confirmed is the human verification of what
/// staff observed.
/// </summary>
public enum OnboardingInfoConfirmedStatus
{
    /// <summary>
    /// Values start at 1; zero is not a valid status.
    /// </summary>
    ToConfirm = 1,
    Confirmed = 2,
    Unknown = ToConfirm
}

public enum OnboardingKeyPersonRole
{
    /// <summary>
    /// Values start at 1; zero is not a valid role.
    /// </summary>
    FamilyWhanau = 1,
    WelfareGuardian = 2,
    Advocate = 3,
    Nasc = 4,
    Gp = 5,
    Pharmacy = 6,
    Specialist = 7,
    DayService = 8,
    Other = 9
}

public enum OnboardingObservationArea
{
    /// <summary>
    /// Values start at 1; zero is not a valid area.
    /// </summary>
    Routine = 1,
    Preference = 2,
    Communication = 3,
    Health = 4,
    Risk = 5,
    Community = 6,
    Relationship = 7,
}

/// <summary>
/// Processing-window status (`PlanDueStatusId`) — derived from the
/// 60/90-day clock and the plan's current status, not stored independently. NotStarted = days
/// 0–59 with no plan record; InProgress = days 0–59 with a plan record; ReadyForReview = days
/// 60–89 awaiting managerial decision; Overdue = 90+ days past entry.
/// </summary>
public enum OnboardingPlanDueStatus
{
    /// <summary>
    /// For example, day 75 gives ReadyForReview and day 95 gives Overdue.
    /// </summary>
    NotStarted = 1,
    InProgress = 2,
    ReadyForReview = 3,
    Overdue = 4,
    Completed = ReadyForReview,
    AdvisedAndSaved = 5,
    DocumentSaved = 6,
}

/// <summary>
/// Whether staff/management have marked the plan as published and available to support providers.
/// EntryRecordClosed is set when the person moves on from the
/// onboarding entry period into the core service journey.
/// </summary>
public enum OnboardingPlanPublishedStatus
{
    /// <summary>
    /// Values start at 1; zero is not a valid status.
    /// </summary>
    NotPublished = 1,
    Published = 2,
    EntryRecordClosed = 3,
    EntryRecordOnly = EntryRecordClosed,
    Completed = EntryRecordClosed,
    Open = NotPublished,
}

/// <summary>
/// Distinguishes person-entered onboarding from staff-reviewed once published/locked.
/// PreEntry = before the start; Published = available to support providers;
/// Superseded = replaced by newer info.
/// </summary>
public enum OnboardingPublishStatus
{
    /// <summary>
    /// Values start at 1; zero is not a valid status.
    /// </summary>
    PreEntry = 1,
    Published = 2,
    Superseded = 3,
}

public enum OnboardingReviewStatus
{
    /// <summary>
    /// Values start at 1; zero is not a valid status.
    /// </summary>
    NotDue = 1,
    Due = 2,
    Complete = 3,
    Completed = Complete
}

/// <summary>
/// A self-care area the person was observed handling themselves.
/// </summary>
public enum OnboardingSelfCareArea
{
    /// <summary>
    /// Values start at 1; zero is not a valid area.
    /// </summary>
    PersonalCareDressingGrooming = 1,
    EatingDrinkingMealPrep = 2,
    ToiletingContinence = 3,
    MobilityTransfers = 4,
    LaundryCleaningHousehold = 5,
    MoneyShoppingBelongings = 6,
    ActivitiesOfDailyLiving = PersonalCareDressingGrooming,
    NutritionMealsAndTextures = EatingDrinkingMealPrep,
    ContinenceAndToileting = ToiletingContinence,
    MobilityAndTransfers = MobilityTransfers,
    CleaningLaundryAndHouseholdManagement = LaundryCleaningHousehold
}

/// <summary>
/// What a support provider decides to do about one observed activity at the start of entry.
/// </summary>
public enum OnboardingActivityPreference
{
    /// <summary>
    /// Values start at 1; zero means nothing has been decided.
    /// </summary>
    Continue = 1,
    Change = 2,
    Stop = 3,
    ToConfirm = 4,
    None = 5,
    StopChange = 6,
}

/// <summary>
/// A yes or no answer on the onboarding record that may not be known yet; zero is unknown.
/// </summary>
public enum YesNoUnknown
{
    Unknown = 0,
    Yes = 1,
    No = 2,
}
