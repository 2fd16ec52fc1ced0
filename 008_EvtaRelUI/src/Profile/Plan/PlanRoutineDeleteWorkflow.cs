/*
 * Runs a one-step wizard that deletes a routine from the plan. SetReason stores the typed reason,
 * and CanNext checks the same request that FinishAsync later sends. On a successful call the
 * routine's id is passed to Done.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>
/// Deletes a routine from the plan, with an optional reason.
/// </summary>
public sealed class PlanRoutineDeleteWorkflow : WfWorkflow
{
    private readonly IRaldalioApiClient _api;

    public PlanRoutineDeleteWorkflow(IRaldalioApiClient api, string clientName, PlanRoutineEditDto routine)
    {
        _api = api;
        Routine = routine;
        ClientName = clientName;
        Subtitle = routine.Name;
    }

    public PlanRoutineEditDto Routine { get; }

    public string ClientName { get; }

    public override string Eyebrow => ClientName;

    public override string Title => "Delete routine";

    public override IReadOnlyList<string> StepNames => [Title];

    public override string FinishLabel => "Delete routine";

    public override bool IsDanger => true;

    public override bool Wide => false;

    /// <summary>
    /// A blocked routine shows its block text here in place of the default line, and CanNext stays
    /// false.
    /// </summary>
    public override string Rule => Routine.Blocked ?? "Nothing is deleted until you press Delete routine.";

    public bool IsMustDo => Routine.Priority == MyPlanRoutinePriority.MustDo;

    public string Reason { get; private set; } = string.Empty;

    public void SetReason(string reason) { Reason = reason; Notify(); }

    public sealed override bool CanNext
    {
        // Builds the request with the current Reason so PlanRoutineRules.Refusal judges exactly
        // what FinishAsync would send.
        get => Routine.Blocked == null && !IsBusy
            && PlanRoutineRules.Refusal(new DeletePlanRoutineRequest { Reason = Reason }) is null;
    }

    /// <summary>
    /// A reason of only spaces does not count as a change, so discarding it asks nothing.
    /// </summary>
    public override bool IsDirty => Reason.Trim().Length > 0;

    public override string DiscardLine => "The routine stays on the plan.";

    protected override async Task FinishAsync()
    {
        // Done is reached only when RunAsync reports success; otherwise the wizard stays open with
        // the reason kept.
        if (await RunAsync(() => _api.DeletePlanRoutineAsync(Routine.ClientId, Routine.Id, new DeletePlanRoutineRequest { Reason = Reason })))
            Done(Routine.Id);
    }
}
