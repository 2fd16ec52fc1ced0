/*
 * Carries a resident's placement at a site. The read shape adds Id, site and client display names,
 * the active flag, the creation time and the funding-withheld flag. The save request holds only
 * the fields a caller supplies.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class ResidentialDetailDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public string SiteName { get; set; } = string.Empty;       // denormalised for UI
    public int ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;     // denormalised for UI
    public ResidentialBand Band { get; set; }
    public ResidentialDisabilityType DisabilityType { get; set; }
    /// <summary>
    /// DailyRate and SubsidyAmount are decimal, so money keeps exact cents. SubsidyAmount is
    /// nullable, so an unset subsidy stays distinct from zero.
    /// </summary>
    public decimal DailyRate { get; set; }
    public decimal? SubsidyAmount { get; set; }
    public string? PurchaseUnitCode { get; set; }
    public DateTime EntryDate { get; set; }
    /// <summary>
    /// A null ExitDate means no exit date is recorded. Nothing in these types ties it to IsActive.
    /// </summary>
    public DateTime? ExitDate { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool FundingWithheld { get; set; }
}

/// <summary>
/// Id, IsActive, CreatedAt, the two names and FundingWithheld are absent here, so a caller cannot
/// set them through this request.
/// </summary>
public class SaveResidentialDetailRequest
{
    public int SiteId { get; set; }
    public int ClientId { get; set; }
    public ResidentialBand Band { get; set; }
    public ResidentialDisabilityType DisabilityType { get; set; }
    public decimal DailyRate { get; set; }
    public decimal? SubsidyAmount { get; set; }
    public string? PurchaseUnitCode { get; set; }
    public DateTime EntryDate { get; set; }
    public DateTime? ExitDate { get; set; }
}
