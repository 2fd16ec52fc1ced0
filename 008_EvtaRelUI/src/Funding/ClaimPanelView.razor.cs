/*
 * Code-behind for a Blazor component that shows one claim and lets the person act on it. It builds
 * its display text from Panel and Panel.Source: the field list, status word and tone, and a
 * one-line wait or outcome sentence. It decides which actions appear by combining the permission
 * parameters with the claim's own reach flags. It opens invoices and decision workflows. While a
 * decision workflow is open it is held in _decision, and saving it tells the payment block, raises
 * OnDecided, and, outside a window, announces the claim as changed on the hub. OnParametersSet
 * closes the declaration section only when a different panel instance arrives.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding.Workflows;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using static Raldalio.Client.Funding.FundingText;

namespace EvtaRel.UI.Funding;

/// <summary>THE PANEL this file exists for — a claim, as a thing to be decided.</summary>
public partial class ClaimPanelView
{
    /// <summary>
    /// The standing host's own fragment: its header back chevron.
    /// </summary>
    [Parameter]
    public bool CanBack { get; set; } = true;

    [Parameter]
    public string BackTitle { get; set; } = "Back to the list";

    /// <summary>The claim shown.</summary>
    [Parameter, EditorRequired]
    public ClaimPanel Panel { get; set; }

    /// <summary>
    /// Whether the person may open the contractor's record from here. Without it the
    /// link is hidden rather than disabled.
    /// </summary>
    [Parameter]
    public bool CanOpenContractor { get; set; }

    /// <summary>Whether the panel is in its own window.</summary>
    [Parameter]
    public bool Windowed { get; set; }

    /// <summary>Whether a window could be opened at all.</summary>
    [Parameter]
    public bool CanPopOut { get; set; }

    [Parameter]
    public EventCallback OnPopOut { get; set; }

    [Parameter]
    public EventCallback OnBack { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; }

    [Inject] private IRecordPopout Popout { get; set; }

    [Inject] private IFileOpener Files { get; set; }

    /// <summary>
    /// Holds the user message from the last failed invoice open; it is cleared at the start of each
    /// attempt so an earlier error disappears once a later open succeeds.
    /// </summary>
    private string _invoiceFailure;

    private async Task OpenInvoiceAsync(Guid? documentId)
    {
        _invoiceFailure = null;
        try
        {
            // Any exception from opening is caught here and shown as a message rather than
            // escaping to the renderer.
            await InvoiceWindows.OpenAsync(Popout, Files, Api, Panel.Source, documentId);
        }
        catch (Exception ex)
        {
            _invoiceFailure = ex.ToUserMessage();
        }
    }

    private void OpenDecision(ClaimDecisionScope scope)
    {
        // Each call builds a fresh workflow and subscribes to it before storing it, so its events
        // are wired before the markup can show it.
        var flow = new ClaimDecisionWorkflow(Api, Panel.Source, scope);
        flow.Changed += StateHasChanged;
        flow.Saved += savedId =>
        {
            // The payment block reference can be null, so it is only told of the decided scope
            // when it exists.
            _decisionBlock?.Decided(scope);
            // Started without being awaited, so the Saved handler returns before OnDecided and the
            // hub notice complete.
            DecidedAsync();
        };
        // Clearing _decision on close removes the workflow from the markup; the explicit re-render
        // is needed because the event comes from outside the component's own handlers.
        flow.Closed += () => { _decision = null; StateHasChanged(); };
        _decision = flow;
    }

    private ClaimPaymentBlock _decisionBlock;

    private ClaimDecisionWorkflow _decision;

    /// <summary>The claim's own fields, plus the corrected-on note if it has one.</summary>
    private IReadOnlyList<PanelField> ClaimFields
    {
        get
        {
            // With no CorrectedOn, the panel's list is returned as is; with one, a new list is
            // built with an extra "Corrected" field, e.g. the stamp followed by " by " and the
            // corrector's name.
            if (Panel.Source.CorrectedOn is not DateTime at)
                return Panel.ClaimFields;
            return [.. Panel.ClaimFields,
                new PanelField("Corrected", Stamp(at) + " by " + Or(Panel.Source.CorrectedByName))];
        }
    }

    /// <summary>Whether the person may act on this claim's review.</summary>
    [Parameter]
    public bool CanReview { get; set; }

    [Parameter]
    public bool CanFinance { get; set; }

    [Parameter]
    public bool CanPay { get; set; }

    /// <summary>The review permission AND the claim's own gate.</summary>
    private bool ReviewsHere => CanReview && Panel.Source.ReviewReaches;

    /// <summary>Whether the person may set the rule from here.</summary>
    private bool SetsRuleHere => (CanReview || CanFinance) && Panel.Source.RuleReaches;

    [Parameter]
    public EventCallback OnDecided { get; set; }

    [Inject] private RecordPopoutHub Hub { get; set; }

    private async Task DecidedAsync()
    {
        await OnDecided.InvokeAsync();
        // Only a panel outside its own window raises the hub event, keyed by the "claim" topic and
        // the claim's id.
        if (!Windowed) Hub.RaiseRecordChanged(ClaimKind, Panel.Source.Id);
    }

    /// <summary>The hub topic for a claim.</summary>
    public const string ClaimKind = "claim";

    /// <summary>Open the client's Funding tab.</summary>
    [Parameter]
    public EventCallback OnOpenClient { get; set; }

    [Parameter]
    public EventCallback<int> OnOpenContractor { get; set; }

    [Inject] private AuthFlow Auth { get; set; }

    private bool _declarationOpen;

    protected override void OnParametersSet()
    {
        // The comparison is by reference: the same ClaimPanel object passed again keeps the
        // declaration open, but a new instance resets it even if its content is equal.
        if (!ReferenceEquals(_for, Panel))
        {
            _for = Panel;
            _declarationOpen = false;
        }
    }

    private ClaimPanel _for;

    private string StatusWord => Panel.Source.Payment.StateWord;

    /// <summary>
    /// The tone is worked out against today's date, so the same claim can change tone from one day
    /// to the next.
    /// </summary>
    private FundingTone StatusTone => PaymentsText.Tone(Panel.Source.Payment, DateTime.Today);

    private bool HasAnyNote => Panel.HasNote || Panel.HasAdminNote;

    /// <summary>
    /// True only when some check's What is exactly "Nothing attached"; the match is ordinal and
    /// case-sensitive.
    /// </summary>
    private bool NothingAttachedIsALook => Panel.Source.Payment.Checks.Any(c => c.What == "Nothing attached");

    private string WaitLine
    {
        get
        {
            ClaimPaymentDto p = Panel.Source.Payment;
            DateTime now = DateTime.Today;
            // Whole days between today and the date part of WaitingSince; a WaitingSince of
            // yesterday at 23:00 gives 1, which reads "yesterday".
            string age = Ago((now - p.WaitingSince.Date).Days);
            // Denied and Held each have a fallback sentence: Denied when neither name nor stage
            // was recorded, Held when there is no hold stage or it is None. Every state not
            // listed, Waiting included, goes to the last arm. That arm shows the cleared line only
            // for Waiting with a Cleared review.
            return p.State switch
            {
                PaymentQueueState.Denied => p.DeniedByName is null && p.DeniedStage is null
                    ? "Denied " + Stamp(p.DeniedOn ?? p.WaitingSince) + " — the old system recorded no reason, no name and no stage"
                    : $"Denied by {Or(p.DeniedByName)} {PaymentQueueRules.StageCaption(p.DeniedStage)} · {Stamp(p.DeniedOn ?? p.WaitingSince)}",
                PaymentQueueState.Held => p.HoldStage is null or ClaimHoldStage.None
                    ? "Held " + Stamp(p.HeldOn ?? p.WaitingSince) + " in the old app"
                    : $"Held by {Or(p.HeldByName)} {Stamp(p.HeldOn ?? p.WaitingSince)} · {age}",
                PaymentQueueState.Confirmed => $"Confirmed by {Or(p.ConfirmedByName)} {Stamp(p.ConfirmedOn ?? p.WaitingSince)} · for the next direct credit",
                PaymentQueueState.Paid => Panel.PaidLine,
                PaymentQueueState.InReview => Panel.Source.ReviewStatus == ClaimReviewStatus.PendingPay
                    ? "With Finance · " + age
                    : "Waiting on a review · " + age,
                PaymentQueueState.OffPeriod => "Its period ends " + Day(Panel.Source.ClaimEndDate) + " · confirming it pays it in advance",
                PaymentQueueState.Credit => "Credit · money back onto what is left to spend · entered " + Stamp(Panel.Source.CreatedOn),
                _ => p.State == PaymentQueueState.Waiting && Panel.Source.ReviewStatus == ClaimReviewStatus.Cleared
                    ? $"Cleared {Stamp(Panel.Source.DateReviewed ?? p.WaitingSince)} by {Or(Panel.Source.ReviewedByName)} · waiting {age}"
                    : "Entered " + Stamp(Panel.Source.CreatedOn) + " · waiting " + age,
            };
        }
    }

    /// <summary>
    /// Zero and negative counts, such as a WaitingSince later than today, both read "today".
    /// </summary>
    private static string Ago(int days) => days <= 0 ? "today" : days == 1 ? "yesterday" : $"{days} days ago";
}
