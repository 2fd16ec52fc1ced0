/*
 * Collects a reason and asks the API to withdraw one rate version, naming it by the schedule's
 * funder and service type and by the version's EffectiveFrom day. Finishing opens once the trimmed
 * reason is not blank. The reply either ends the workflow with the returned id or leaves it open
 * with a failure message.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Core;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Payments.Workflows;

/// <summary>
/// Withdraw a version whose day has not come yet. It never comes into force; the version before it
/// stays in force, and a corrected version may be added on the same day.
/// </summary>
[WorkflowBody(typeof(RatesBody))]
public sealed class RateWithdrawWorkflow : WfWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly RateScheduleDto _schedule;
    private readonly RateVersionDto _version;

    public RateWithdrawWorkflow(
        IRaldalioApiClient api,
        RateScheduleDto schedule,
        RateVersionDto version)
    {
        _api = api;
        _schedule = schedule;
        _version = version;
        Reason = "";
    }

    public override string Eyebrow => "Rates";
    /// <summary>
    /// The version is named by its start day in the NZ culture's day, short month and year.
    /// </summary>
    public override string Title => "Withdraw the version of " + _version.EffectiveFrom.ToString("d MMM yyyy", NzCulture.Nz);
    public override IReadOnlyList<string> StepNames => ["Withdraw"];
    public override string FinishLabel => "Withdraw version";
    public override bool IsDanger => true;
    public override bool Wide => false;

    public override string Rule =>
        "It never comes into force. The version before it stays in force. A corrected version may then be added on the same day.";

    public override bool CanNext => Reason.Trim().Length > 0;
    /// <summary>
    /// Tested untrimmed, unlike CanNext, so a reason of only spaces is dirty but cannot be sent.
    /// </summary>
    public override bool IsDirty => Reason.Length > 0;
    public override string DiscardLine => "The reason you typed will be lost.";

    public string Reason { get; private set; }

    public void SetReason(string v) { Reason = v; Notify(); }

    protected override async Task FinishAsync()
    {
        RateWriteResultDto? result = null;

        // The request carries the start day, not a version id, so the funder, service type and day
        // together pick the version.
        if (!await RunAsync(async () => result = await _api.WithdrawRateVersionAsync(new WithdrawRateVersionRequest
        {
            FunderId = _schedule.FunderId,
            ServiceTypeId = _schedule.ServiceTypeId,
            EffectiveFrom = _version.EffectiveFrom,
            Reason = Reason,
        }))) return;

        // When Ok is false, the reply's Problem or the fixed text is shown and the workflow stays
        // open.
        if (result != null && result.Ok) Done(result.Id);
        else { Failure = result?.Problem ?? "The version was not withdrawn."; Notify(); }
    }
}
