using Raldalio.Core.Houses;

namespace Raldalio.Core.Entities.Tenant.Houses;

/// <summary>
/// The hazard register entry. A house has its own register rather than living inside Governance.
/// </summary>
public class ResidentialHazard : HouseRecord
{
    public int HouseId { get; set; }
    public string AreaLocation { get; set; } = "";
    public string HazardDescription { get; set; } = "";
    public string WhoMayBeHarmed { get; set; } = "";
    public string PossibleHarm { get; set; } = "";
    /// <summary>
    /// Medium on all three ratings by default, so a new entry starts at a neutral rating.
    /// </summary>
    public RiskLevel Likelihood { get; set; } = RiskLevel.Medium;
    public RiskLevel Consequence { get; set; } = RiskLevel.Medium;

    /// <summary>The overall rating, held as its own value next to Likelihood and Consequence.</summary>
    public RiskLevel OverallRiskRating { get; set; } = RiskLevel.Medium;

    public string? ExistingControlMeasures { get; set; }
    public string? FurtherActionRequired { get; set; }
    /// <summary>
    /// Set when the person has an account. Otherwise PersonResponsibleName holds who it is.
    /// </summary>
    public int? PersonResponsibleUserId { get; set; }

    /// <summary>Who, when that person has no account.</summary>
    public string? PersonResponsibleName { get; set; }
    public DateTime? TargetCompletionDate { get; set; }
    public HazardStatus Status { get; set; } = HazardStatus.Open;
    public DateTime? NextReviewDue { get; set; }
    /// <summary>
    /// Set together with ClosedAt when the hazard is closed. A review copies both into
    /// ClosedByBefore and ClosedAtBefore.
    /// </summary>
    public int? ClosedBy { get; set; }
    public DateTime? ClosedAt { get; set; }
    public string? FurtherActionTaken { get; set; }
    /// <summary>
    /// When the entry was last changed. Kept apart from DateIdentified, which does not move.
    /// </summary>
    public DateTime? ChangedAt { get; set; }
    /// <summary>
    /// Not nullable, so every entry carries the day the hazard was found.
    /// </summary>
    public DateTime DateIdentified { get; set; }
}

/// <summary>One review of a hazard: what was seen, what the risk was then, and what it is now.</summary>
public class ResidentialHazardReview : HouseRecord
{
    public int HazardId { get; set; }
    /// <summary>
    /// No default, so every review must state its kind explicitly.
    /// </summary>
    public HazardReviewKind Kind { get; set; }
    public DateTime ReviewedOn { get; set; }
    public string? Note { get; set; }

    /// <summary>
    /// These six hold the ratings as they stood before and after the review, so the history
    /// survives a later change to the hazard.
    /// </summary>
    public RiskLevel LikelihoodBefore { get; set; }
    public RiskLevel ConsequenceBefore { get; set; }
    public RiskLevel RatingBefore { get; set; }
    public RiskLevel LikelihoodAfter { get; set; }
    public RiskLevel ConsequenceAfter { get; set; }
    public RiskLevel RatingAfter { get; set; }

    /// <summary>
    /// The control measures before and after the review. Null is "not recorded this time", never empty.
    /// </summary>
    public string? ControlsBefore { get; set; }
    public string? ControlsAfter { get; set; }

    /// <summary>Who closed the hazard and when, as it stood before the review.</summary>
    public int? ClosedByBefore { get; set; }
    /// <summary>
    /// Kept so that a review which reopens or closes the hazard can be reversed.
    /// </summary>
    public DateTime? ClosedAtBefore { get; set; }

    /// <summary>The hazard's further action taken, as it stood before the review.</summary>
    public string? ActionTakenBefore { get; set; }

    /// <summary>The next review due, as set by this review.</summary>
    public DateTime? NextReviewDue { get; set; }
}

/// <summary>
/// The house's single evacuation plan. Not a HouseRecord: HouseId is the key, one plan per house.
/// </summary>
public class ResidentialEvacuationPlan
{
    /// <summary>
    /// The primary key, which allows one plan per house. Adding a second plan means updating this
    /// row.
    /// </summary>
    public int HouseId { get; set; }

    // Sparse: null is "not recorded", never an empty string.
    public string? AssemblyPoint { get; set; }
    public string? PrimaryExit { get; set; }
    public string? SecondaryExit { get; set; }
    public string? PlanDetails { get; set; }
    /// <summary>Due for review. Null is "no next review set".</summary>
    public DateTime? NextReviewDue { get; set; }

    /// <summary>The old database key the plan was migrated from, so a re-run can be recognised.</summary>
    public string? LegacyKey { get; set; }

    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }

    /// <summary>
    /// Act by default. Other provenance values mark rows that came in some other way.
    /// </summary>
    public RecordProvenance Source { get; set; } = RecordProvenance.Act;
}

/// <summary>
/// One dated review of the evacuation plan - when it was conducted, by whom, and what came of it.
/// </summary>
public class ResidentialEvacuationPlanReview : HouseRecord
{
    /// <summary>
    /// A house may hold many of these rows, unlike the single plan row.
    /// </summary>
    public int HouseId { get; set; }
    /// <summary>The date the review was conducted.</summary>
    public DateTime ReviewedOn { get; set; }
    /// <summary>Set when the reviewer is a known user; carried alongside the name either way.</summary>
    public int? ReviewedByUserId { get; set; }
    /// <summary>Who reviewed it, as written.</summary>
    public string? ReviewedByName { get; set; }
    public string? Note { get; set; }

    /// <summary>The next review due, as set by this review.</summary>
    public DateTime? NextReviewDue { get; set; }
}
