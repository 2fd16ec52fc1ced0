/*
 * Gathers one person's onboarding into a single row: the pre-entry entry decision, the proposed
 * move-in date, the publish-check flags and the audit stamps. Section data hangs off it in two
 * shapes. Single sections are reached through one-to-one navigations, and repeating lists are held
 * in collections. Each review section class carries this record's OnboardingRecordId and a Record
 * navigation back to it.
 */
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

public class OnboardingRecord
{
    public int Id { get; set; }

    // ── Section 1: Pre-entry (client-scoped) ─────────────────────────────────
    public int UserId { get; set; }
    /// <summary>
    /// Starts at NotSet, so a new record has no decision yet; the decision date, decider and reason
    /// fields beside it are nullable and start null.
    /// </summary>
    public OnboardingEntryDecisionStatus EntryDecisionStatus { get; set; } = OnboardingEntryDecisionStatus.NotSet;
    public DateTime? EntryDecisionDate { get; set; }
    public int? DecisionMadeByUserId { get; set; }
    public string? DecisionReason { get; set; }
    public string? DelayRequirements { get; set; }
    public string? ConditionalControls { get; set; }
    public bool ConfirmedNoEntryUntilReady { get; set; }
    public string? DecisionSupportDescription { get; set; }
    public string? AuthorisedDecisions { get; set; }
    public string? InfoSharingWith { get; set; }
    public string? ContactRestrictions { get; set; }
    /// <summary>
    /// Nullable, so a record can exist without a named owner.
    /// </summary>
    public int? RecordOwnerUserId { get; set; }

    // ── Section 2: Pre-entry move-in ─────────────────────────────────────────
    public DateTime? ProposedMoveInDate { get; set; }

    // ── Section 3: Publish Check (my-plan-entry transition) ──────────────────
    public DateTime? PublishedDate { get; set; }

    /// <summary>
    /// New records start in PreEntry.
    /// </summary>
    public OnboardingPublishStatus PublishStatus { get; set; } = OnboardingPublishStatus.PreEntry;

    /// <summary>
    /// These are seven independent booleans, each defaulting to false, and this class does not
    /// combine them into any overall result.
    /// </summary>
    public bool PublishCheckEntryRequirementsMet { get; set; }
    public bool PublishCheckConsentRecorded { get; set; }
    public bool PublishCheckAboutPersonRecorded { get; set; }
    public bool PublishCheckMedicationInstructionsAvailable { get; set; }
    public bool PublishCheckCriticalAlertsClear { get; set; }
    public bool PublishCheckRoutineRecorded { get; set; }
    public bool PublishCheckStaffBriefed { get; set; }

    // ── Audit ─────────────────────────────────────────────────────────────────
    public DateTime CreatedDate { get; set; }
    /// <summary>
    /// The update time is non-nullable, but the user who made the update may be null.
    /// </summary>
    public DateTime LastUpdatedDate { get; set; }
    public int? LastUpdatedByUserId { get; set; }

    // Auto-seed lifecycle for the Review Health check list
    public bool HealthChecksSeeded { get; set; }

    // ── Navigation — 1-to-1 sections ─────────────────────────────────────────
    public virtual User Client { get; set; } = null!;
    /// <summary>
    /// These are initialised with null! only to satisfy nullable checks, so on a fresh instance
    /// each one holds null until it is assigned, despite its non-nullable type.
    /// </summary>
    public virtual OnboardingAboutPerson AboutPerson { get; set; } = null!;
    public virtual OnboardingHealth Health { get; set; } = null!;
    public virtual OnboardingLifeProfile LifeProfile { get; set; } = null!;
    public virtual OnboardingReviewOneWeek ReviewOneWeek { get; set; } = null!;
    public virtual OnboardingReviewOneMonth ReviewOneMonth { get; set; } = null!;
    public virtual OnboardingReviewPlanDue ReviewPlanDue { get; set; } = null!;
    public virtual OnboardingReviewPlanPublished ReviewPlanPublished { get; set; } = null!;

    // ── Navigation — collections ─────────────────────────────────────────────
    public virtual ICollection<OnboardingDocumentChecklistItem> DocumentChecklist { get; set; }
        = new List<OnboardingDocumentChecklistItem>();

    /// <summary>
    /// Like DocumentChecklist above, each collection starts as an empty list, so items can be added
    /// to a new record without creating the list first.
    /// </summary>
    public virtual ICollection<OnboardingOutstandingItem> OutstandingItems { get; set; }
        = new List<OnboardingOutstandingItem>();

    public virtual ICollection<OnboardingKeyPerson> KeyPeople { get; set; }
        = new List<OnboardingKeyPerson>();

    public virtual ICollection<OnboardingHealthCheckItem> HealthChecks { get; set; }
        = new List<OnboardingHealthCheckItem>();

    public virtual ICollection<OnboardingRiskCard> Risks { get; set; }
        = new List<OnboardingRiskCard>();

    public virtual ICollection<OnboardingRoutineScheduleItem> RoutineSchedule { get; set; }
        = new List<OnboardingRoutineScheduleItem>();

    public virtual ICollection<OnboardingSelfCareItem> SelfCare { get; set; }
        = new List<OnboardingSelfCareItem>();

    public virtual ICollection<OnboardingActivity> Activities { get; set; }
        = new List<OnboardingActivity>();

    public virtual ICollection<OnboardingTransitionObservation> Observations { get; set; }
        = new List<OnboardingTransitionObservation>();
}
