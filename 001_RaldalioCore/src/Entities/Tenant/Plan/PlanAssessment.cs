using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>
/// One assessment of a client's plan. It moves through draft, submitted and returned states to
/// finalised, and then into the live objectives.
/// </summary>
public class PlanAssessment
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public int AuthorId { get; set; }

    // Core assessment fields
    public MyPlanAssessmentType AssessmentType { get; set; }
    public MyPlanAssessmentStatus Status { get; set; }
    public MyPlanParticipationLevel ParticipationLevel { get; set; }
    /// <summary>
    /// Null when the assessment was not started by a checkpoint trigger.
    /// </summary>
    public MyPlanCheckpointTrigger? TriggerType { get; set; }
    public string? TriggerDetail { get; set; }

    public MyPlanCheckpointPriority? Priority { get; set; }

    public MyPlanContactMethod? ContactMethod { get; set; }
    /// <summary>
    /// The objective that started the assessment, if any.
    /// </summary>
    public int? TriggerObjectiveId { get; set; }

    // What the person said/meant (person-facing answers)
    public string? PersonsOwnWords { get; set; }

    public string? PersonsView { get; set; }
    public string? PersonsReflection { get; set; }

    // Satisfaction + understanding (Changes & Improvements)
    public string? SatisfactionWithSupport { get; set; }

    public string? SatisfactionWithPlan { get; set; }

    // Final impression paragraph.
    public string? OverallImpression { get; set; }

    // What needs doing straight away (immediate outstanding actions).
    public string? ImmediatePriorities { get; set; }

    public string? ChangesAgreed { get; set; }

    // What "progress" looks like, in measurable terms.
    public string? SuccessIndicator { get; set; }

    // The next period's priorities — what this assessment/plan will work on.
    public string? NewPriorities { get; set; }

    // A prose summary of what happened this year.
    public string? YearSummary { get; set; }

    // Participants + information sources — free text.
    public string? Participants { get; set; }

    public string? InformationSources { get; set; }

    /// <summary>
    /// Confirms that these parts of the plan were looked at during the assessment.
    /// </summary>
    public bool AboutMeReviewed { get; set; }

    public bool SupportHoursReviewed { get; set; }
    public bool HazardAssessmentReviewed { get; set; }

    // Audit
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Null until the assessment is completed, and EffectiveDate falls back to DateCreated until
    /// then.
    /// </summary>
    public DateTime? DateCompleted { get; set; }

    // Effective date of the record — DateCompleted when finished, else DateCreated.
    public DateTime EffectiveDate => DateCompleted ?? DateCreated;

    public bool IsFinalized => Status == MyPlanAssessmentStatus.Finalized;
    /// <summary>
    /// Finalized falls outside IsOpen. A status in neither group makes both properties false.
    /// </summary>
    public bool IsOpen => Status is MyPlanAssessmentStatus.Draft or MyPlanAssessmentStatus.Submitted or MyPlanAssessmentStatus.Returned;
    public DateTime? SubmittedDate { get; set; }
    public int? ReviewedById { get; set; }
    public DateTime? ReviewedDate { get; set; }
    public string? ReviewComment { get; set; }

    // Stamps the instant the manager turns a finalised assessment's content
    // into the live objective.
    public DateTime? LivenedDate { get; set; }

    /// <summary>
    /// Null until the finalised content has been turned into the live objective.
    /// </summary>
    public int? LivenedById { get; set; }

    // Open-assessment claim: who holds the editor, and since when.
    public int? LockedById { get; set; }

    /// <summary>
    /// A stale lock is not expired here. Any timeout has to be applied by whoever reads LockedAt.
    /// </summary>
    public DateTime? LockedAt { get; set; }

    // Manager hold: a submitted assessment parked aside to be picked back up
    // and resubmitted.
    public int? GmHeldById { get; set; }

    /// <summary>
    /// Both fields are set when the manager holds the assessment, and null otherwise.
    /// </summary>
    public DateTime? GmHeldAt { get; set; }

    // Wizard-only working draft; server-opaque JSON text.
    public string? WizardExtras { get; set; }

    public virtual ICollection<PlanAssessmentObjective> Objectives { get; set; } = new List<PlanAssessmentObjective>();

    public virtual ICollection<PlanAssessmentDomainRating> DomainRatings { get; set; } = new List<PlanAssessmentDomainRating>();
}
