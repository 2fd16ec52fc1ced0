/*
 * Carries one planned purchase as plain settable properties with no logic; category and frequency
 * travel both as enum values and as display text.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

public class PlannedPurchaseDto
{
    public int Id { get; set; }
    public int ServiceLineId { get; set; }

    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }

    /// <summary>
    /// Nothing here ties this text to Category, so whoever fills the object must set both.
    /// </summary>
    public string CategoryDisplay { get; set; } = string.Empty;
    public PurchaseCategory Category { get; set; }

    public decimal Amount { get; set; }

    public PurchaseFrequency Frequency { get; set; }
    public string FrequencyDisplay { get; set; } = string.Empty;

    public string? LifeDomain { get; set; }
    public bool FromPlanReview { get; set; }

    public bool IsActive { get; set; }
    public DateTime DateCreated { get; set; }
}
