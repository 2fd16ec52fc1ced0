/*
 * Records a hazard at a site with likelihood, consequence and overall rating, control measures, a
 * follow-up plan and closure details. The save request omits the overall rating, status and
 * closure fields. A separate request carries only the closing action text.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class SiteHazardDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public DateTime DateIdentified { get; set; }
    public string AreaLocation { get; set; } = string.Empty;
    public string HazardDescription { get; set; } = string.Empty;
    public string WhoMayBeHarmed { get; set; } = string.Empty;
    public string PossibleHarm { get; set; } = string.Empty;
    public RiskLevel Likelihood { get; set; }
    public RiskLevel Consequence { get; set; }
    /// <summary>
    /// OverallRiskRating has no counterpart in the save request, so the caller supplies only
    /// Likelihood and Consequence and never this value.
    /// </summary>
    public RiskLevel OverallRiskRating { get; set; }
    public string? ExistingControlMeasures { get; set; }
    public string? FurtherActionRequired { get; set; }
    public string? PersonResponsible { get; set; }
    public DateTime? TargetCompletionDate { get; set; }
    public DateTime? ReviewDate { get; set; }
    /// <summary>
    /// Status, ClosedBy and ClosedDate exist only on the read shape. Neither the save request nor
    /// the close request lets a caller set them.
    /// </summary>
    public HazardStatus Status { get; set; }
    public Guid? ClosedBy { get; set; }
    public DateTime? ClosedDate { get; set; }
    public string? FurtherActionTaken { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }

    /// <summary>
    /// Pads Id to at least three digits. For example, Id 7 gives HAZ-007, 42 gives HAZ-042 and 1234
    /// gives HAZ-1234, with no truncation.
    /// </summary>
    public string DisplayId => $"HAZ-{Id:D3}";
}

public class SaveSiteHazardRequest
{
    public int SiteId { get; set; }
    public DateTime DateIdentified { get; set; }
    public string AreaLocation { get; set; } = string.Empty;
    public string HazardDescription { get; set; } = string.Empty;
    public string WhoMayBeHarmed { get; set; } = string.Empty;
    public string PossibleHarm { get; set; } = string.Empty;
    public RiskLevel Likelihood { get; set; }
    public RiskLevel Consequence { get; set; }
    public string? ExistingControlMeasures { get; set; }
    public string? FurtherActionRequired { get; set; }
    public string? PersonResponsible { get; set; }
    public DateTime? TargetCompletionDate { get; set; }
    public DateTime? ReviewDate { get; set; }
}

/// <summary>
/// Closing sends only FurtherActionTaken, which may be null.
/// </summary>
public class CloseHazardRequest
{
    public string? FurtherActionTaken { get; set; }
}
