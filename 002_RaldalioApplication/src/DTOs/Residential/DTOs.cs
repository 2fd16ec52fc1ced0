/*
 * Declares the data shapes that carry residential-service data in and out of the application
 * layer: evacuation plans, household bank accounts and their transactions, weekly meal plans and
 * served-meal logs, a large multi-section onboarding record, and a person's health professionals.
 * Most areas come in pairs: a Dto that adds an Id, an owning key and timestamps, and a Save, Add,
 * Create or Update request that holds only the editable fields. Several Update requests simply
 * inherit their Dto, so a section is read and written with the same field set. The only logic is
 * DocumentCompletionPercent, which is recomputed from the document checklist each time it is read.
 */
namespace Raldalio.Application.DTOs.Residential
{
    /// <summary>
    /// Every field is nullable, so a request can leave any of them unset. It holds no site or plan
    /// id of its own.
    /// </summary>
    public class SaveEvacuationPlanRequest
    {
        public string? AssemblyPoint { get; set; }
        public string? PrimaryExit { get; set; }
        public string? SecondaryExit { get; set; }
        public string? PlanDetails { get; set; }
        public string? ReviewedBy { get; set; }
        /// <summary>
        /// LastReviewed and NextReviewDue are independent values, and nothing in this shape ties
        /// the next due date to the last review.
        /// </summary>
        public DateTime? LastReviewed { get; set; }
        public DateTime? NextReviewDue { get; set; }
    }
}

namespace Raldalio.Application.DTOs.Residential
{
    /// <summary>
    /// Read shape of a household bank account that belongs to one site. It also carries SiteId,
    /// CurrentBalance and CreatedAt, which SaveHouseholdAccountRequest does not have.
    /// </summary>
    public class HouseholdAccountDto
    {
        public int Id { get; set; }
        public int SiteId { get; set; }
        public string BankAccountName { get; set; } = string.Empty;
        /// <summary>
        /// Held as a string, so leading zeros and any separators are kept exactly as entered rather
        /// than being parsed as a number.
        /// </summary>
        public string BankAccountNumber { get; set; } = string.Empty;
        /// <summary>
        /// The money fields here and on the transactions are decimal, so base-ten amounts such as
        /// 0.10 are stored exactly rather than approximated as they would be with double.
        /// </summary>
        public decimal AllocatedAmount { get; set; }
        public Raldalio.Core.Enums.Frequency AllocationFrequency { get; set; }
        public decimal CurrentBalance { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// Omits Id, SiteId, CurrentBalance and CreatedAt, so a client cannot set the balance through
    /// this request. The strings default to empty rather than null.
    /// </summary>
    public class SaveHouseholdAccountRequest
    {
        public string BankAccountName { get; set; } = string.Empty;
        public string BankAccountNumber { get; set; } = string.Empty;
        public decimal AllocatedAmount { get; set; }
        public Raldalio.Core.Enums.Frequency AllocationFrequency { get; set; }
    }

    /// <summary>
    /// One movement on a household account, linked by AccountId. It carries both the Amount and the
    /// RunningBalance after that movement, along with audit fields that the create request does not
    /// have.
    /// </summary>
    public class HouseholdTransactionDto
    {
        public int Id { get; set; }
        public int AccountId { get; set; }
        public Raldalio.Core.Enums.HouseholdTransactionType TransactionType { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        /// <summary>
        /// The create request has no RunningBalance, so this value is never supplied by the client.
        /// </summary>
        public decimal RunningBalance { get; set; }
        /// <summary>
        /// Nullable, so a transaction may stand alone with no linked expense.
        /// </summary>
        public int? ExpenseId { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid CreatedBy { get; set; }
    }

    /// <summary>
    /// Has no AccountId, RunningBalance, CreatedAt or CreatedBy. Amount is a plain decimal, and
    /// nothing in this shape restricts its sign or ties it to TransactionType.
    /// </summary>
    public class CreateHouseholdTransactionRequest
    {
        public Raldalio.Core.Enums.HouseholdTransactionType TransactionType { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public int? ExpenseId { get; set; }
    }
}

namespace Raldalio.Application.DTOs.Residential
{
    /// <summary>
    /// A site's plan for one week, with its meals held in Items. The list starts empty rather than
    /// null, so callers can enumerate it straight after construction.
    /// </summary>
    public class MealPlanDto
    {
        public int Id { get; set; }
        public int SiteId { get; set; }
        /// <summary>
        /// A full DateTime. Nothing here forces it onto a particular weekday or strips the time
        /// part.
        /// </summary>
        public DateTime WeekStartDate { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// IsActive is not in SaveMealPlanRequest, so it cannot be set through a save.
        /// </summary>
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        public List<MealPlanItemDto> Items { get; set; } = new();
    }

    public class MealPlanItemDto
    {
        public int Id { get; set; }
        public int PlanId { get; set; }
        /// <summary>
        /// System.DayOfWeek, where Sunday is 0 and Saturday is 6. Nothing in these shapes stops two
        /// items in one plan from sharing the same day and MealType.
        /// </summary>
        public DayOfWeek DayOfWeek { get; set; }
        public Raldalio.Core.Enums.MealType MealType { get; set; }
        public string Description { get; set; } = string.Empty;
    }

    /// <summary>
    /// Unlike the household account request, this request carries its own SiteId. Its nested items
    /// have no Id or PlanId.
    /// </summary>
    public class SaveMealPlanRequest
    {
        public int SiteId { get; set; }
        public DateTime WeekStartDate { get; set; }
        public string? Notes { get; set; }
        public List<SaveMealPlanItemRequest> Items { get; set; } = new();
    }

    public class SaveMealPlanItemRequest
    {
        public DayOfWeek DayOfWeek { get; set; }
        public Raldalio.Core.Enums.MealType MealType { get; set; }
        public string Description { get; set; } = string.Empty;
    }
}

namespace Raldalio.Application.DTOs.Residential
{
    /// <summary>
    /// Records one meal at a site on a given date. Unlike the plan, it is keyed by a concrete Date
    /// rather than by a weekday within a week.
    /// </summary>
    public class MealLogDto
    {
        public int Id { get; set; }
        public int SiteId { get; set; }
        public DateTime Date { get; set; }
        public Raldalio.Core.Enums.MealType MealType { get; set; }
        /// <summary>
        /// A string with an empty default, not a bool, so what it holds is free text.
        /// </summary>
        public string WasServed { get; set; } = string.Empty;
        /// <summary>
        /// Nullable Guid, so a log can be saved with no preparer recorded.
        /// </summary>
        public Guid? PreparedBy { get; set; }
        public string? Notes { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class SaveMealLogRequest
    {
        public int SiteId { get; set; }
        public DateTime Date { get; set; }
        public Raldalio.Core.Enums.MealType MealType { get; set; }
        public string WasServed { get; set; } = string.Empty;
        public Guid? PreparedBy { get; set; }
        public string? Notes { get; set; }
    }
}

namespace Raldalio.Application.DTOs.Residential
{
    /// <summary>
    /// The full onboarding record for one user. It groups the entry decision, the move-in dates,
    /// the publish status and checks, child lists, single sections, four staged reviews and
    /// transition observations. Every list and section is initialised, so nested reads such as
    /// Health.KnownDiagnoses do not fail on a newly constructed record.
    /// </summary>
    public class OnboardingRecordDto
    {
        public int Id { get; set; }
        public int UserId { get; set; }

        public Raldalio.Core.Enums.OnboardingEntryDecisionStatus EntryDecisionStatus { get; set; }
        public DateTime? EntryDecisionDate { get; set; }
        public int? DecisionMadeBy { get; set; }
        /// <summary>
        /// The display names travel beside the int keys DecisionMadeBy and RecordOwner, but the
        /// update request carries only the keys.
        /// </summary>
        public string? DecisionMadeByName { get; set; }
        public string? DecisionReason { get; set; }
        public string? DelayRequirements { get; set; }
        public string? ConditionalControls { get; set; }
        public bool ConfirmedNoEntryUntilReady { get; set; }
        public string? DecisionSupportDescription { get; set; }
        public string? AuthorisedDecisions { get; set; }
        public string? InfoSharingWith { get; set; }
        public string? ContactRestrictions { get; set; }
        public int? RecordOwner { get; set; }
        public string? RecordOwnerName { get; set; }

        public DateTime? ProposedMoveInDate { get; set; }
        public DateTime? ActualMoveInDate { get; set; }

        public Raldalio.Core.Enums.OnboardingPublishStatus PublishStatus { get; set; }
        public DateTime? PublishedDate { get; set; }
        /// <summary>
        /// The seven publish checks are independent bools. Nothing in this class derives
        /// PublishStatus from them or requires them to be true before a publish.
        /// </summary>
        public bool PublishCheckEntryRequirementsMet { get; set; }
        public bool PublishCheckConsentRecorded { get; set; }
        public bool PublishCheckAboutPersonRecorded { get; set; }
        public bool PublishCheckMedicationInstructionsAvailable { get; set; }
        public bool PublishCheckCriticalAlertsClear { get; set; }
        public bool PublishCheckRoutineRecorded { get; set; }
        public bool PublishCheckStaffBriefed { get; set; }

        public DateTime CreatedDate { get; set; }
        public DateTime LastUpdatedDate { get; set; }

        /// <summary>
        /// DocumentChecklist feeds DocumentCompletionPercent, and OutstandingItems and KeyPeople
        /// are added to one row at a time through their own Add requests.
        /// </summary>
        public List<OnboardingDocumentChecklistItemDto> DocumentChecklist { get; set; } = new();
        public List<OnboardingOutstandingItemDto> OutstandingItems { get; set; } = new();
        public List<OnboardingKeyPersonDto> KeyPeople { get; set; } = new();

        public OnboardingAboutPersonDto AboutPerson { get; set; } = new();
        public OnboardingHealthDto Health { get; set; } = new();
        public OnboardingSafetyDto Safety { get; set; } = new();
        public List<OnboardingHealthCheckItemDto> HealthChecks { get; set; } = new();
        public List<OnboardingRiskCardDto> Risks { get; set; } = new();
        public OnboardingLifeProfileDto LifeProfile { get; set; } = new();
        public List<OnboardingRoutineScheduleItemDto> RoutineSchedule { get; set; } = new();
        public List<OnboardingSelfCareItemDto> SelfCare { get; set; } = new();
        public List<OnboardingActivityDto> Activities { get; set; } = new();

        public OnboardingReviewOneWeekDto ReviewOneWeek { get; set; } = new();
        public OnboardingReviewOneMonthDto ReviewOneMonth { get; set; } = new();
        public OnboardingReviewPlanDueDto ReviewPlanDue { get; set; } = new();
        public OnboardingReviewPlanPublishedDto ReviewPlanPublished { get; set; } = new();

        public List<OnboardingTransitionObservationDto> Observations { get; set; } = new();

        /// <summary>
        /// A get-only property, so it is recalculated on every read and cannot be set from input.
        /// The result is a whole-number percentage from 0 to 100.
        /// </summary>
        public int DocumentCompletionPercent
        {
            get
            {
                // An empty checklist returns 0. Without this guard the sum would be 0.0 divided by
                // 0, which in double arithmetic gives NaN rather than a percentage.
                if (DocumentChecklist.Count == 0) return 0;
                // Every status other than Outstanding counts as received, so any further enum
                // values added later will also count.
                int received = DocumentChecklist.Count(d => d.Status != Raldalio.Core.Enums.OnboardingDocumentReceiptStatus.Outstanding);
                // For example, 3 received out of 7 gives 300.0 / 7 = 42.86, which rounds to 43.
                // Math.Round rounds halves to even by default, so 1 of 8 (12.5) gives 12 and 3 of
                // 8 (37.5) gives 38.
                return (int)Math.Round(100.0 * received / DocumentChecklist.Count);
            }
        }
    }

    /// <summary>
    /// Carries only the entry-decision, publish and safety fields of the record. Names, dates,
    /// PublishedDate and the child lists are absent, so they cannot be set through this request.
    /// The bool and enum fields have no nullable form: a missing JSON property arrives as false or
    /// the enum's zero value rather than "unchanged".
    /// </summary>
    public class UpdateOnboardingRecordRequest
    {
        public Raldalio.Core.Enums.OnboardingEntryDecisionStatus EntryDecisionStatus { get; set; }
        public DateTime? EntryDecisionDate { get; set; }
        public int? DecisionMadeBy { get; set; }
        public string? DecisionReason { get; set; }
        public string? DelayRequirements { get; set; }
        public string? ConditionalControls { get; set; }
        public bool ConfirmedNoEntryUntilReady { get; set; }
        public string? DecisionSupportDescription { get; set; }
        public string? AuthorisedDecisions { get; set; }
        public string? InfoSharingWith { get; set; }
        public string? ContactRestrictions { get; set; }
        public int? RecordOwner { get; set; }

        public Raldalio.Core.Enums.OnboardingPublishStatus PublishStatus { get; set; }
        public bool PublishCheckEntryRequirementsMet { get; set; }
        public bool PublishCheckConsentRecorded { get; set; }
        public bool PublishCheckAboutPersonRecorded { get; set; }
        public bool PublishCheckMedicationInstructionsAvailable { get; set; }
        public bool PublishCheckCriticalAlertsClear { get; set; }
        public bool PublishCheckRoutineRecorded { get; set; }
        public bool PublishCheckStaffBriefed { get; set; }

        /// <summary>The safety section, sent whole with the record.</summary>
        public OnboardingSafetyDto Safety { get; set; } = new();
    }

    /// <summary>
    /// One row of the document checklist. Its Status is the only field that
    /// DocumentCompletionPercent looks at.
    /// </summary>
    public class OnboardingDocumentChecklistItemDto
    {
        public int Id { get; set; }
        public Raldalio.Core.Enums.OnboardingDocumentType DocumentType { get; set; }
        public Raldalio.Core.Enums.OnboardingDocumentReceiptStatus Status { get; set; }
    }

    /// <summary>
    /// Carries only Status, so a row's DocumentType cannot be changed through an update.
    /// </summary>
    public class UpdateOnboardingDocumentChecklistItemRequest
    {
        public Raldalio.Core.Enums.OnboardingDocumentReceiptStatus Status { get; set; }
    }

    /// <summary>
    /// Something still awaited before or after entry. WouldDelayEntry flags the items that hold
    /// entry back, and nothing in this shape links it to EntryDecisionStatus.
    /// </summary>
    public class OnboardingOutstandingItemDto
    {
        public int Id { get; set; }
        public string Description { get; set; } = string.Empty;
        public string? RequestedFrom { get; set; }
        public string? Owner { get; set; }
        public DateTime? DueDate { get; set; }
        public string? InterimInstruction { get; set; }
        public bool WouldDelayEntry { get; set; }
    }

    public class AddOnboardingOutstandingItemRequest
    {
        public string Description { get; set; } = string.Empty;
        public string? RequestedFrom { get; set; }
        public string? Owner { get; set; }
        public DateTime? DueDate { get; set; }
        public string? InterimInstruction { get; set; }
        public bool WouldDelayEntry { get; set; }
    }

    /// <summary>
    /// A person linked to the onboarding, with a Role and free-text notes on their authority and on
    /// when staff should contact them.
    /// </summary>
    public class OnboardingKeyPersonDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public Raldalio.Core.Enums.OnboardingKeyPersonRole Role { get; set; }
        public string? ContactDetails { get; set; }
        public string? AuthorityConsent { get; set; }
        public string? WhenStaffContact { get; set; }
    }

    public class AddOnboardingKeyPersonRequest
    {
        public string Name { get; set; } = string.Empty;
        public Raldalio.Core.Enums.OnboardingKeyPersonRole Role { get; set; }
        public string? ContactDetails { get; set; }
        public string? AuthorityConsent { get; set; }
        public string? WhenStaffContact { get; set; }
    }

    /// <summary>
    /// Only WhatIsImportant and Strengths carry a source, a source date and a status. The remaining
    /// fields are plain text. The status enums are nullable, so "not yet set" stays distinct from
    /// the enum's zero value.
    /// </summary>
    public class OnboardingAboutPersonDto
    {
        public string? WhatIsImportant { get; set; }
        public string? WhatIsImportantSource { get; set; }
        public DateTime? WhatIsImportantSourceDate { get; set; }
        public Raldalio.Core.Enums.OnboardingInfoConfirmedStatus? WhatIsImportantStatus { get; set; }

        public string? Strengths { get; set; }
        public string? StrengthsSource { get; set; }
        public DateTime? StrengthsSourceDate { get; set; }
        public Raldalio.Core.Enums.OnboardingInfoConfirmedStatus? StrengthsStatus { get; set; }

        public string? Likes { get; set; }
        public string? Dislikes { get; set; }

        public string? CultureFaithIdentity { get; set; }
        public string? BuildingTrustRapport { get; set; }
        public string? HowCommunicates { get; set; }
        public string? HowExpressesChoice { get; set; }
    }

    /// <summary>
    /// Inherits every field of the Dto, so the section is sent whole. A property left out of the
    /// request arrives as null, the same as one deliberately cleared.
    /// </summary>
    public class UpdateOnboardingAboutPersonRequest : OnboardingAboutPersonDto { }

    /// <summary>
    /// Of the health fields, only KnownDiagnoses has the source, date and status tracking used in
    /// the about-person section.
    /// </summary>
    public class OnboardingHealthDto
    {
        public string? GpPracticeDetails { get; set; }
        public string? PharmacyArrangements { get; set; }
        public string? KnownDiagnoses { get; set; }
        public string? DiagnosesSource { get; set; }
        public DateTime? DiagnosesSourceDate { get; set; }
        public Raldalio.Core.Enums.OnboardingHealthInfoStatus? DiagnosesStatus { get; set; }
        public string? PainIllnessSigns { get; set; }
        public string? EmergencyThresholds { get; set; }
        public string? MedicationSupportLevel { get; set; }
        public string? MedicationStorage { get; set; }
        public string? MedicationObservations { get; set; }
        public string? MedicationQueryContact { get; set; }
    }

    /// <summary>
    /// Like the about-person update, it reuses the Dto's fields unchanged and sends the health
    /// section whole.
    /// </summary>
    public class UpdateOnboardingHealthRequest : OnboardingHealthDto { }

    /// <summary>
    /// The safety section: support through distress, fire and evacuation, and other restrictive
    /// practices. It is saved with the record.
    /// </summary>
    public class OnboardingSafetyDto
    {
        public string? DistressSigns { get; set; }
        public string? SupportsThatHelp { get; set; }
        public string? SupportsToAvoid { get; set; }
        public string? AskForSupportWhen { get; set; }
        public string? EmergencyContact { get; set; }

        /// <summary>
        /// YesNoUnknown fields here are not nullable, so an unset one takes the enum's zero value.
        /// FireEmergencyStatus just below is nullable and can be left empty.
        /// </summary>
        public Raldalio.Core.Enums.YesNoUnknown TakesPartInFireDrills { get; set; }
        public string? FireDrillInvolvement { get; set; }
        public string? FireConfidenceProvision { get; set; }
        public string? FireEmergencyDecisionMaking { get; set; }
        public Raldalio.Core.Enums.OnboardingHealthInfoStatus? FireEmergencyStatus { get; set; }
        public string? DrillPracticeNotes { get; set; }
        public string? RealEvacuationResponse { get; set; }
        public string? EvacuationSupport { get; set; }
        public string? StaffSafetyResponse { get; set; }
        public string? DrillWithholdApproaches { get; set; }
        public string? MoveAwayInstruction { get; set; }
        /// <summary>
        /// The five mobility flags are plain bools defaulting to false, so false covers both "no"
        /// and "not answered".
        /// </summary>
        public bool WheelchairUser { get; set; }
        public bool BedBound { get; set; }
        public bool NoStairs { get; set; }
        public bool NoLift { get; set; }
        public bool SpecialEvacuationEquipment { get; set; }
        public string? EvacuationEquipmentSupport { get; set; }
        public string? HearingLossEvacuationInstruction { get; set; }
        public Raldalio.Core.Enums.YesNoUnknown DeafWhenAlarmGoesOff { get; set; }
        public string? NightEvacuationArrangements { get; set; }
        public string? ExtraTimeToWakeRequired { get; set; }
        public string? DressingAssistanceRequired { get; set; }
        public string? ExtraEvacuationTimeRequired { get; set; }
        /// <summary>
        /// PeepActive sits beside PeepLocation and EvacuationChairLocation, but nothing in this
        /// shape requires a location when the answer is yes.
        /// </summary>
        public Raldalio.Core.Enums.YesNoUnknown PeepActive { get; set; }
        public string? PeepLocation { get; set; }
        public string? EvacuationChairLocation { get; set; }
        public Raldalio.Core.Enums.YesNoUnknown StaffTrainedInEquipmentUse { get; set; }
        public Raldalio.Core.Enums.YesNoUnknown ManualHandlingNoteReviewed { get; set; }

        public string? OtherRestrictivePractices { get; set; }
        public Raldalio.Core.Enums.YesNoUnknown RestrictiveRightsReviewRequired { get; set; }
        /// <summary>
        /// Nullable, so it can stay empty even when RestrictiveRightsReviewRequired says a review
        /// is needed.
        /// </summary>
        public DateTime? RestrictiveRightsReviewCompletedDate { get; set; }
    }

    /// <summary>
    /// Close in shape to HealthProfessionalDto, but it uses CheckType instead of Category and a
    /// free-text StaffSupportRequired instead of a bool with a note.
    /// </summary>
    public class OnboardingHealthCheckItemDto
    {
        public int Id { get; set; }
        public Raldalio.Core.Enums.HealthProfessionalCategory CheckType { get; set; }
        public string? OtherTypeName { get; set; }
        public string? Name { get; set; }
        public string? Phone { get; set; }
        public string? Location { get; set; }
        public Raldalio.Core.Enums.HealthProfessionalFrequency? Frequency { get; set; }
        public DateTime? LastCompleted { get; set; }
        public DateTime? NextDue { get; set; }
        public string? StaffSupportRequired { get; set; }
        /// <summary>
        /// UseInMyPlan on this and the other list rows marks one row individually, while
        /// LifeProfile uses one flag per section.
        /// </summary>
        public bool UseInMyPlan { get; set; }
    }

    public class AddOnboardingHealthCheckItemRequest
    {
        public Raldalio.Core.Enums.HealthProfessionalCategory CheckType { get; set; }
        public string? OtherTypeName { get; set; }
        public string? Name { get; set; }
        public string? Phone { get; set; }
        public string? Location { get; set; }
        public Raldalio.Core.Enums.HealthProfessionalFrequency? Frequency { get; set; }
        public DateTime? LastCompleted { get; set; }
        public DateTime? NextDue { get; set; }
        public string? StaffSupportRequired { get; set; }
        public bool UseInMyPlan { get; set; }
    }

    /// <summary>
    /// A single risk entry. Every text field is nullable, so a card can be saved with no risk
    /// named.
    /// </summary>
    public class OnboardingRiskCardDto
    {
        public int Id { get; set; }
        public string? RiskOrVulnerability { get; set; }
        public string? TriggersEarlySigns { get; set; }
        public string? PreventionSafeguards { get; set; }
        public string? RequiredStaffResponse { get; set; }
        public string? Escalation { get; set; }
        public string? Source { get; set; }
        public DateTime? ReviewDate { get; set; }
        public bool UseInMyPlan { get; set; }
    }

    public class AddOnboardingRiskCardRequest
    {
        public string? RiskOrVulnerability { get; set; }
        public string? TriggersEarlySigns { get; set; }
        public string? PreventionSafeguards { get; set; }
        public string? RequiredStaffResponse { get; set; }
        public string? Escalation { get; set; }
        public string? Source { get; set; }
        public DateTime? ReviewDate { get; set; }
        public bool UseInMyPlan { get; set; }
    }

    /// <summary>
    /// Each run of text fields is followed by its own UseSection flag (A to D), and those flags
    /// mark the whole section for the plan rather than single fields.
    /// </summary>
    public class OnboardingLifeProfileDto
    {
        public string? WeekdayRoutine { get; set; }
        public string? WeekendRoutine { get; set; }
        public string? FixedRoutines { get; set; }
        public string? ChangeSupport { get; set; }
        public bool UseSectionAInMyPlan { get; set; }

        public string? NewActivitiesToExplore { get; set; }
        public string? CommunityAccessConsiderations { get; set; }
        public bool UseSectionBInMyPlan { get; set; }

        public string? WellbeingSupports { get; set; }
        public string? WellbeingTriggers { get; set; }
        public string? StaffShouldDo { get; set; }
        public string? StaffShouldAvoid { get; set; }
        public bool UseSectionCInMyPlan { get; set; }

        public string? BedroomPrivacySensory { get; set; }
        public string? CompatibilityConsiderations { get; set; }
        public string? EquipmentChanges { get; set; }
        public string? NightSupport { get; set; }
        public bool UseSectionDInMyPlan { get; set; }
        public bool UseSectionEInMyPlan { get; set; }
    }

    public class UpdateOnboardingLifeProfileRequest : OnboardingLifeProfileDto { }

    /// <summary>
    /// TimeOfDay is free text rather than a time type, so this shape gives the rows no natural sort
    /// order.
    /// </summary>
    public class OnboardingRoutineScheduleItemDto
    {
        public int Id { get; set; }
        public string? TimeOfDay { get; set; }
        public string? WhatCurrentlyHappens { get; set; }
        public string? WhatPersonDoes { get; set; }
        public string? SupportRequired { get; set; }
        public string? PreferencesRisks { get; set; }
    }

    public class AddOnboardingRoutineScheduleItemRequest
    {
        public string? TimeOfDay { get; set; }
        public string? WhatCurrentlyHappens { get; set; }
        public string? WhatPersonDoes { get; set; }
        public string? SupportRequired { get; set; }
        public string? PreferencesRisks { get; set; }
    }

    /// <summary>
    /// Each row is fixed to one Area. The update request below has no Area, and these types include
    /// no Add request for self-care, so rows are edited rather than created through them.
    /// </summary>
    public class OnboardingSelfCareItemDto
    {
        public int Id { get; set; }
        public Raldalio.Core.Enums.OnboardingSelfCareArea Area { get; set; }
        public string? CurrentAbility { get; set; }
        public string? SupportRequired { get; set; }
        public string? PreferencesConsent { get; set; }
        public string? RisksEquipment { get; set; }
    }

    public class UpdateOnboardingSelfCareItemRequest
    {
        public string? CurrentAbility { get; set; }
        public string? SupportRequired { get; set; }
        public string? PreferencesConsent { get; set; }
        public string? RisksEquipment { get; set; }
    }

    public class OnboardingActivityDto
    {
        public int Id { get; set; }
        public string? ActivityRelationship { get; set; }
        /// <summary>
        /// Free text here, unlike the HealthProfessionalFrequency enum used for health checks.
        /// </summary>
        public string? Frequency { get; set; }
        public string? LocationContact { get; set; }
        public string? Transport { get; set; }
        public string? SupportRequired { get; set; }
        public Raldalio.Core.Enums.OnboardingActivityPreference Preference { get; set; }
    }

    public class AddOnboardingActivityRequest
    {
        public string? ActivityRelationship { get; set; }
        public string? Frequency { get; set; }
        public string? LocationContact { get; set; }
        public string? Transport { get; set; }
        public string? SupportRequired { get; set; }
        public Raldalio.Core.Enums.OnboardingActivityPreference Preference { get; set; }
    }

    /// <summary>
    /// The first of four staged reviews. Each has its own status enum, a fixed set of checklist
    /// bools and free-text Comments, and is sent whole through an Update request that inherits it.
    /// </summary>
    public class OnboardingReviewOneWeekDto
    {
        public DateTime? ReviewDate { get; set; }
        public Raldalio.Core.Enums.OnboardingReviewStatus Status { get; set; }
        public bool PersonSafeAndSettling { get; set; }
        public bool MedicationHealthInPlace { get; set; }
        public bool CriticalAlertsAccurate { get; set; }
        public bool ImmediateRoutinesConfirmed { get; set; }
        public bool MissingInfoHasOwner { get; set; }
        public bool FeedbackSought { get; set; }
        public string? Comments { get; set; }
    }

    public class UpdateOnboardingReviewOneWeekRequest : OnboardingReviewOneWeekDto { }

    /// <summary>
    /// Uses the same ReviewDate, Status and Comments pattern as the one-week review, with its own
    /// set of checks.
    /// </summary>
    public class OnboardingReviewOneMonthDto
    {
        public DateTime? ReviewDate { get; set; }
        public Raldalio.Core.Enums.OnboardingReviewStatus Status { get; set; }
        public bool RoutinesAndSupportConfirmed { get; set; }
        public bool CommunityActivitiesContinuing { get; set; }
        public bool SafeguardsReviewed { get; set; }
        public bool StaffingCompatibilitySuitable { get; set; }
        public bool HealthFollowUpUnderstood { get; set; }
        public bool NewPreferencesAdded { get; set; }
        public bool MyPlanInfoIdentified { get; set; }
        public string? Comments { get; set; }
    }

    public class UpdateOnboardingReviewOneMonthRequest : OnboardingReviewOneMonthDto { }

    public class OnboardingReviewPlanDueDto
    {
        /// <summary>
        /// This stage is keyed by a DueDate rather than a ReviewDate, and its status uses the
        /// separate OnboardingPlanDueStatus enum.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public Raldalio.Core.Enums.OnboardingPlanDueStatus Status { get; set; }
        public bool PersonInvolvedInPlan { get; set; }
        public bool FamilyContributed { get; set; }
        public bool RoutinesPreferencesGoalsTransferred { get; set; }
        public bool HealthSafeguardsCurrent { get; set; }
        public bool TransitionObservationsConsidered { get; set; }
        public bool OutstandingActionsResolved { get; set; }
        public bool DraftReadyForReview { get; set; }
        public string? Comments { get; set; }
    }

    public class UpdateOnboardingReviewPlanDueRequest : OnboardingReviewPlanDueDto { }

    public class OnboardingReviewPlanPublishedDto
    {
        /// <summary>
        /// Separate from OnboardingRecordDto.PublishedDate. Nothing in these shapes keeps the two
        /// dates equal.
        /// </summary>
        public DateTime? PublishedDate { get; set; }
        public Raldalio.Core.Enums.OnboardingPlanPublishedStatus Status { get; set; }
        public bool PlanApprovedAndPublished { get; set; }
        public bool StaffHaveAccess { get; set; }
        public bool AlertsTransferredCorrectly { get; set; }
        public bool StaffAdvisedPrimaryRecord { get; set; }
        public bool EntryRecordMarkedSuperseded { get; set; }
        public bool EntryRecordRetained { get; set; }
        public string? Comments { get; set; }
    }

    public class UpdateOnboardingReviewPlanPublishedRequest : OnboardingReviewPlanPublishedDto { }

    /// <summary>
    /// A dated note from the transition period, filed under an Area, with what was learned and what
    /// was done about it.
    /// </summary>
    public class OnboardingTransitionObservationDto
    {
        public int Id { get; set; }
        public DateTime? ObservationDate { get; set; }
        public Raldalio.Core.Enums.OnboardingObservationArea Area { get; set; }
        public string? WhatWasLearned { get; set; }
        public string? ActionTaken { get; set; }
    }

    public class AddOnboardingObservationRequest
    {
        public DateTime? ObservationDate { get; set; }
        public Raldalio.Core.Enums.OnboardingObservationArea Area { get; set; }
        public string? WhatWasLearned { get; set; }
        public string? ActionTaken { get; set; }
    }

    /// <summary>
    /// A flat summary row for one client's review, giving the review's label, its date and whether
    /// it is overdue. IsOverdue is a stored bool rather than computed from Date, so it reflects the
    /// moment the row was built.
    /// </summary>
    public class OnboardingReviewAlertDto
    {
        public int UserId { get; set; }
        public string ClientName { get; set; } = string.Empty;
        public string ReviewLabel { get; set; } = string.Empty;
        public DateTime Date { get; set; }
        public bool IsOverdue { get; set; }
    }
}

namespace Raldalio.Application.DTOs.Residential
{
    /// <summary>
    /// A professional linked to one user. SupportStaffRequired is a bool with a separate free-text
    /// note, while the onboarding health-check row uses a single text field.
    /// </summary>
    public class HealthProfessionalDto
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public Raldalio.Core.Enums.HealthProfessionalCategory Category { get; set; }
        public string? OtherCategoryName { get; set; }
        public string? Name { get; set; }
        public string? Phone { get; set; }
        public string? Location { get; set; }
        public Raldalio.Core.Enums.HealthProfessionalFrequency? Frequency { get; set; }
        public DateTime? LastCompleted { get; set; }
        public DateTime? NextDue { get; set; }
        public bool SupportStaffRequired { get; set; }
        public string? SupportStaffNote { get; set; }
    }

    /// <summary>
    /// Omits Id and UserId, so the owner and the row being saved are not part of the request body.
    /// </summary>
    public class SaveHealthProfessionalRequest
    {
        public Raldalio.Core.Enums.HealthProfessionalCategory Category { get; set; }
        public string? OtherCategoryName { get; set; }
        public string? Name { get; set; }
        public string? Phone { get; set; }
        public string? Location { get; set; }
        public Raldalio.Core.Enums.HealthProfessionalFrequency? Frequency { get; set; }
        public DateTime? LastCompleted { get; set; }
        public DateTime? NextDue { get; set; }
        public bool SupportStaffRequired { get; set; }
        public string? SupportStaffNote { get; set; }
    }
}
