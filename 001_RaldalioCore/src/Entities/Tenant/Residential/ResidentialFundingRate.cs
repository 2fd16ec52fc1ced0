/*
 * Stores a daily funding rate for one region, band and disability type, valid from EffectiveFrom
 * to an optional EffectiveTo, with creator and modifier stamps.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

public class ResidentialFundingRate
{
    public int Id { get; set; }
    public ResidentialRegion Region { get; set; }
    public ResidentialBand Band { get; set; }
    public ResidentialDisabilityType DisabilityType { get; set; }
    public decimal DailyRate { get; set; }
    public DateTime EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public Guid? ModifiedBy { get; set; }
    /// <summary>
    /// New rates start active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
