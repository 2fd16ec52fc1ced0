using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

/// <summary>Why: LifeDomain and FromPlanReview are read-only here in v1 — the
/// request DTO and its LifeDomain parser were removed before any caller could
/// exist, rather than kept as speculative generality no caller proves needed.
/// Setting them needs real case, not a guess. Server derives ServiceLineId
/// from the person's Full-plan agency claim in Services.ServiceComposer.</summary>
public class SavePlannedPurchaseRequest
{
    /// <summary>
    /// ServiceLineId is not here; the server derives it.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }

    public PurchaseCategory Category { get; set; }
    /// <summary>
    /// An amount per Frequency, as on the read shape.
    /// </summary>
    public decimal Amount { get; set; }
    public PurchaseFrequency Frequency { get; set; }

    /// <summary>
    /// Defaults to true, so a new purchase starts active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
