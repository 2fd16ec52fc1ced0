using Raldalio.Core.Funding;

namespace Raldalio.Application.Interfaces;

/// <summary>Copy-from-costing pure report for one service client: each planned step with
/// the plan detail it touches; DTO-free (the service maps it to <c>CostingCopyResultDto</c>).</summary>
public sealed record CostingCopyOutcome(
    int ServiceClientId,
    string? CostingName,
    IReadOnlyList<(PlanCopyStep Step, int PlanDetailId)> Steps)
{
    /// <summary>
    /// Counts are recomputed from Steps on every read, one pass per kind; a step whose kind is none
    /// of the four is counted nowhere, so the four totals can sum to less than Steps.Count.
    /// </summary>
    public Raldalio.Application.DTOs.Services.CostingCopyResultDto Counts => new()
    {
        Added = Steps.Count(s => s.Step.Kind == PlanCopyKind.Add),
        Changed = Steps.Count(s => s.Step.Kind == PlanCopyKind.Change),
        Stopped = Steps.Count(s => s.Step.Kind == PlanCopyKind.Stop),
        Unchanged = Steps.Count(s => s.Step.Kind == PlanCopyKind.Same),
    };
}
