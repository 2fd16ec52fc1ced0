/*
 * Describes a residential site at two levels of detail. The list shape carries identity, address,
 * region, status, certification and occupancy. The full shape inherits it and adds room counts,
 * manager, rental and property-manager details. The save request flattens the editable fields of
 * both into one body, without Id, CurrentOccupancy or CreatedAt.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class ResidentialSiteListDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string? ShortCode { get; set; }
    public ResidentialRegion Region { get; set; }
    public SiteStatus Status { get; set; }
    public SiteCertificationStatus CertificationStatus { get; set; }
    public DateTime? CertificationExpiresAt { get; set; }
    /// <summary>
    /// Capacity and CurrentOccupancy are separate integers. Nothing here keeps occupancy at or
    /// below capacity or above zero.
    /// </summary>
    public int Capacity { get; set; }
    public int CurrentOccupancy { get; set; }
}

/// <summary>
/// Because this inherits from the list shape, any field added to ResidentialSiteListDto also
/// appears on the detail shape.
/// </summary>
public class ResidentialSiteDto : ResidentialSiteListDto
{
    /// <summary>
    /// TotalRooms and ClientRooms are independent counts. No rule here keeps ClientRooms within
    /// TotalRooms.
    /// </summary>
    public int TotalRooms { get; set; }
    public int ClientRooms { get; set; }
    public Guid? ManagerId { get; set; }
    /// <summary>
    /// Every rental field is nullable, so a site with no rental details recorded leaves them all
    /// null.
    /// </summary>
    public string? RentalOwner { get; set; }
    public string? RentalNumber { get; set; }
    public decimal? RentalAmount { get; set; }
    public decimal? BondPaid { get; set; }
    public DateTime? FirstRentalPaymentDate { get; set; }
    public bool? RentalInAdvance { get; set; }
    public Frequency? RentalFrequency { get; set; }
    public ResidentialPaymentMethod? RentalPaymentMethod { get; set; }
    /// <summary>
    /// RentalPaymentDay is a plain nullable int. No range is enforced on it here.
    /// </summary>
    public int? RentalPaymentDay { get; set; }
    public string? PropertyManagerName { get; set; }
    public string? PropertyManagerPhone { get; set; }
    public string? PropertyManagerEmail { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class SaveResidentialSiteRequest
{
    public string Name { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string? ShortCode { get; set; }
    public ResidentialRegion Region { get; set; }
    /// <summary>
    /// These initializers apply when a caller omits the fields. For example, a JSON body with no
    /// Status or CertificationStatus yields Active and NotCertified.
    /// </summary>
    public SiteStatus Status { get; set; } = SiteStatus.Active;
    public SiteCertificationStatus CertificationStatus { get; set; } = SiteCertificationStatus.NotCertified;
    public int Capacity { get; set; }
    public int TotalRooms { get; set; }
    public int ClientRooms { get; set; }
    public Guid? ManagerId { get; set; }
    public DateTime? CertificationExpiresAt { get; set; }
    public string? RentalOwner { get; set; }
    public string? RentalNumber { get; set; }
    public decimal? RentalAmount { get; set; }
    public decimal? BondPaid { get; set; }
    public DateTime? FirstRentalPaymentDate { get; set; }
    public bool? RentalInAdvance { get; set; }
    public Frequency? RentalFrequency { get; set; }
    public ResidentialPaymentMethod? RentalPaymentMethod { get; set; }
    public int? RentalPaymentDay { get; set; }
    public string? PropertyManagerName { get; set; }
    public string? PropertyManagerPhone { get; set; }
    public string? PropertyManagerEmail { get; set; }
}
