using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Admin;

/// <summary>The declaration for each of the tenant's service types, with the rating scale and the
/// list of domains it can be asked against.</summary>
public class ServiceTypeAssessmentsDto
{
    /// <summary>
    /// Every domain and rating stage offered, shared by all types; each type's own Domains and
    /// ObjectiveRatings refer to these by id and rating.
    /// </summary>
    public List<PlanDomainRefDto> Domains { get; set; } = new();
    public List<PlanRatingStageRefDto> Stages { get; set; } = new();
    public List<ServiceTypeAssessmentDto> Types { get; set; } = new();
}

public class PlanDomainRefDto
{
    public int LifeDomainId { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class PlanRatingStageRefDto
{
    public int Rating { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class ServiceTypeAssessmentDto
{
    /// <summary>
    /// The id the type-level set requests act on.
    /// </summary>
    public int ServiceTypeId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// How many clients sit under the type, so a change's reach can be shown before it is made.
    /// </summary>
    public int ClientCount { get; set; }
    /// <summary>
    /// False when nothing has been set for the type, in which case the lists below stay empty.
    /// </summary>
    public bool IsConfigured { get; set; }

    /// <summary>The supports this service type can purchase, as named bits so the cell carries the
    /// whole set. A set bit can be cleared only once no client supports post to it of that kind.</summary>
    public ServicePurchase SupportTypes { get; set; }

    /// <summary>The hazard kinds a person may purchase a single unit of without supporting post to
    /// one — a meal, a barrier, a mitigation.</summary>
    public ServicePurchase HazardOptional { get; set; }

    /// <summary>False when a client that has supports post to the set holds still by default,
    /// without having found them — so a fresh copy of the assessment leaves their hours running.</summary>
    public bool SupersedeOnReissue { get; set; }

    /// <summary>Whether the hours stop at the end date the assessment document carries for each client, rather than running on without one — a housing subsidy, say.</summary>
    public bool HoursStopAtDocumentEnd { get; set; }

    /// <summary>Whether the same end date stops the <i>fixed claims</i> of a support being <i>delivered</i> after it — a housing subsidy, say — rather than leaving each one able to be credited on into the next reissue or the close after. Locks the credit to the reject that covers the day, so the client sees it.</summary>
    public bool ClaimsStopAtDocumentEnd { get; set; }

    /// <summary>Whether the service drawn under it counts against the client's monthly service-hours rate. On this rather than on the line, so a claim never has to test it.</summary>
    public bool CountsOnHours { get; set; }

    /// <summary>Whether the service is delivered where a person lives. On this rather than on the
    /// product, so a claim never has to test it.</summary>
    public bool IsResidential { get; set; }

    /// <summary>The tenant's own wording for the measure, to print alongside the number. Null where
    /// neither a rate nor a per-item cost is kept.</summary>
    public string? RateWord { get; set; }

    /// <summary>The tenant's own wording for the agreement's settled name for the line.</summary>
    public string? RateContract { get; set; }

    /// <summary>The supports assigned to the service type, one per life domain it covers. Empty
    /// until one is set on any domain.</summary>
    public List<ServiceTypeDomainCoverageDto> Domains { get; set; } = new();

    /// <summary>The ratings a goal can be assigned to against this service type.</summary>
    public List<int> ObjectiveRatings { get; set; } = new();

    /// <summary>The holds a client may take from the supports under this type.</summary>
    public Plan.PlanHoldsDto Holds { get; set; } = new();

    /// <summary>
    /// Never null; an empty string means there is nothing to show.
    /// </summary>
    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// Both flags are nullable so one can change without resending the other; a request with neither
/// changes nothing.
/// </summary>
public class SetServiceTypeDocumentEndRequest
{
    /// <summary>Whether the hours stop at the document's end date; omitted leaves that as it is</summary>
    public bool? Hours { get; set; }

    /// <summary>Whether the fixed claims do; omitted leaves that as it is</summary>
    public bool? Claims { get; set; }
}

public class SetServiceTypeCountsOnHoursRequest
{
    /// <summary>
    /// Replaces CountsOnHours outright; there is no omitted case here.
    /// </summary>
    public bool Counts { get; set; }
}

public class SetServiceTypeReissueRequest
{
    /// <summary>
    /// Sets SupersedeOnReissue directly.
    /// </summary>
    public bool Supersedes { get; set; }
}

public class SetServiceTypeHazardRequest
{
    /// <summary>The hazard kinds the service type may be purchased on their own, as a bitmask.</summary>
    public ServicePurchase Optional { get; set; }
}

/// <summary>What the service type covers within a life domain.</summary>
public class ServiceTypeDomainCoverageDto
{
    /// <summary>
    /// Refers to a LifeDomainId from the shared Domains list.
    /// </summary>
    public int LifeDomainId { get; set; }
    public PlanDomainCoverage Coverage { get; set; }
}

/// <summary>
/// SupportTypes and Holds are nullable so omitting them leaves them as they are, while Domains and
/// ObjectiveRatings start empty rather than null.
/// </summary>
public class UpdateServiceTypeAssessmentRequest
{
    /// <summary>The supports this service type may be purchased under, as named bits.</summary>
    public ServicePurchase? SupportTypes { get; set; }

    /// <summary>The supports per life domain; omitted leaves the assignments as they are.</summary>
    public List<ServiceTypeDomainCoverageDto> Domains { get; set; } = new();

    /// <summary>The ratings a goal can be assigned to against this service type.</summary>
    public List<int> ObjectiveRatings { get; set; } = new();

    /// <summary>The holds a client may take from the supports under this type.</summary>
    public Plan.PlanHoldsDto? Holds { get; set; }
}
