using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The per-service-type assessment-type settings: which coverages
/// each type requires and entitles, whether a reissue supersedes or stacks, and whether
/// document ends and hours count. All administrator-editable, nest-smart, audited.
/// </summary>
public interface IPlanCoverageService
{
    /// <summary>
    /// The full grid across every service type; the Set methods return this same shape after their
    /// change.
    /// </summary>
    Task<ServiceTypeAssessmentsDto> GetAsync();

    /// <summary>Replace one service type's configured set (coverage keys on, others off).</summary>
    Task<ServiceTypeAssessmentsDto> UpdateAsync(
        int serviceTypeId,
        UpdateServiceTypeAssessmentRequest request);

    /// <summary>Flip the reissue switch (supersedes = true). Fails if no required coverage has
    /// a third assessment form. Returns the refreshed grid.</summary>
    Task<(ServiceTypeAssessmentsDto Grid, bool Ok)> SetReissueAsync(int serviceTypeId, bool supersedes);

    /// <summary>Set whether document ends count toward a coverage's hours
    /// (required coverage only; no-op elsewhere). Returns the refreshed grid.</summary>
    Task<(ServiceTypeAssessmentsDto Grid, bool Ok)> SetDocumentEndAsync(int serviceTypeId, bool? hours, bool? claims);

    /// <summary>Set whether one-to-one counts toward a coverage's hours (required coverage
    /// only; otherwise a no-op). Mirrors <see cref="SetDocumentEndAsync"/>. Returns the
    /// refreshed grid.</summary>
    Task<(ServiceTypeAssessmentsDto Grid, bool Ok)> SetCountsOnHoursAsync(int serviceTypeId, bool counts);

    /// <summary>Set a service type's whittled-side hazard condition (Optional, or None to clear) -- the
    /// same state a client's own service purchase can set. Returns the refreshed grid.</summary>
    Task<(ServiceTypeAssessmentsDto Grid, bool Ok)> SetHazardAsync(int serviceTypeId, Core.Enums.ServicePurchase optional);

    /// <summary>The effective combined grid for one client's purchased service types.</summary>
    Task<PlanCoverageRules.Combined> ForClientAsync(int clientId);

    /// <summary>The effective support-plan signature actors for a client's purchased service types.</summary>
    Task<IReadOnlyList<PlanHoldsRules.TypeHolds>> HoldsForClientAsync(int clientId);
}
