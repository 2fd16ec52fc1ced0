/*
 * Describes a daily rate keyed by region, band and disability type over an effective date range.
 * The read shape adds Id and IsActive, and the save request carries neither.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class ResidentialFundingRateDto
{
    public int Id { get; set; }
    public ResidentialRegion Region { get; set; }
    public ResidentialBand Band { get; set; }
    public ResidentialDisabilityType DisabilityType { get; set; }
    public decimal DailyRate { get; set; }
    public DateTime EffectiveFrom { get; set; }
    /// <summary>
    /// A null EffectiveTo leaves the range with no recorded end. Nothing here keeps EffectiveTo
    /// after EffectiveFrom.
    /// </summary>
    public DateTime? EffectiveTo { get; set; }
    public bool IsActive { get; set; }
}

public class SaveResidentialFundingRateRequest
{
    public ResidentialRegion Region { get; set; }
    public ResidentialBand Band { get; set; }
    public ResidentialDisabilityType DisabilityType { get; set; }
    public decimal DailyRate { get; set; }
    public DateTime EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
}
