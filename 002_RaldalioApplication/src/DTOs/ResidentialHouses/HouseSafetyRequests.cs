/*
 * Request bodies for a house's safety records: saving, reviewing and closing a hazard, and saving
 * and reviewing its evacuation plan. Every member is nullable, so whatever a body omits binds as
 * null.
 */
using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

public sealed class SaveHazardRequest
{
    public DateTime? DateIdentified { get; set; }
    public string? Area { get; set; }
    public string? Hazard { get; set; }
    public string? WhoMayBeHarmed { get; set; }
    public string? PossibleHarm { get; set; }
    public RiskLevel? Likelihood { get; set; }
    public RiskLevel? Consequence { get; set; }
    public string? Controls { get; set; }
    public string? FurtherAction { get; set; }

    /// <summary>
    /// The responsible person as an account id; PersonResponsibleName below holds them as plain
    /// text instead.
    /// </summary>
    public int? PersonResponsibleUserId { get; set; }

    public string? PersonResponsibleName { get; set; }

    public DateTime? Target { get; set; }
    public DateTime? NextReview { get; set; }

    /// <summary>
    /// Mirrors HazardDto.ModifiedAt, so a client can send back the timestamp it last read for the
    /// hazard.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }

    /// <summary>
    /// Nullable, unlike the empty-list default on SaveHouseNoteRequest.AlsoHouseIds, so an omitted
    /// list stays distinguishable from an empty one.
    /// </summary>
    public List<int>? AlsoHouseIds { get; set; }
}

public sealed class ReviewHazardRequest
{
    public DateTime? ReviewedOn { get; set; }
    public string? Note { get; set; }
    public RiskLevel? Likelihood { get; set; }
    public RiskLevel? Consequence { get; set; }

    public string? Controls { get; set; }

    public DateTime? NextReview { get; set; }
}

public sealed class CloseHazardRequest
{
    public string? ActionTaken { get; set; }
}

public sealed class SaveEvacuationPlanRequest
{
    public string? AssemblyPoint { get; set; }
    public string? PrimaryExit { get; set; }
    public string? SecondaryExit { get; set; }
    public string? Details { get; set; }
}

public sealed class ReviewPlanRequest
{
    public DateTime? ReviewedOn { get; set; }

    public int? ReviewerUserId { get; set; }

    /// <summary>The printed name beside the signature, where there is no account to link.</summary>
    public string? ReviewerName { get; set; }

    public string? Note { get; set; }

    public DateTime? NextReviewDue { get; set; }
}
