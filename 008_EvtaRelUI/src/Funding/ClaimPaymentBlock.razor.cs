/*
 * Renders one claim's payment area as one of two sections, and writes the payment decisions a user
 * makes there. The Decision section shows either the outcome of a write that just succeeded, or
 * the buttons this user may use in the claim's state: confirm in two steps, take a confirmation
 * back, release, clear a review, or open a decision dialog through OnOpenDecision. The denied or
 * held details show only while no outcome is set. The Details section shows an optional editor for
 * the payee's review rule, the bank fields the claim pays into, and a three-step progress list.
 * Per-claim state is tied to the Panel instance held in _for and is cleared whenever a different
 * instance arrives. Every write goes through Run or SaveRuleAsync, which set _busy, record an
 * outcome or an error, and raise OnDecided so the caller reads again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding.Workflows;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// A claim's payments block — the direct-credit detail, or the decision that places it.
/// <see cref="Section"/> decides which of the two the page puts on screen.
/// </summary>
public partial class ClaimPaymentBlock : ComponentBase, IDisposable
{
    /// <summary>
    /// Every derived property reads Panel.Source. OnParametersSet compares this reference, not the
    /// claim id, to decide whether the block's own state still applies.
    /// </summary>
    [Parameter] [EditorRequired] public ClaimPanel Panel { get; set; } = null!;

    /// <summary>
    /// Combined with PaymentQueueRules.CanDecide for the claim's state. Without it, only the
    /// manager's clear button can appear.
    /// </summary>
    [Parameter] public bool CanDecide { get; set; }

    /// <summary>a confirmation, release, clear or rule save wrote — the caller reads the queue again</summary>
    [Parameter] public EventCallback OnDecided { get; set; }

    /// <summary>whether the caller may write the client's payment-information record.</summary>
    [Parameter] public bool CanSetRule { get; set; }

    /// <summary>
    /// With Decision, only the decision area and the denied or held details render. Otherwise the
    /// rule editor, the pay fields and the progress list render.
    /// </summary>
    [Parameter] public ClaimPaymentSection Section { get; set; } = ClaimPaymentSection.Details;

    /// <summary>
    /// Counts only together with SentBack: a reviewer sees the clear button on a sent-back claim
    /// even when CanDecide is false.
    /// </summary>
    [Parameter] public bool CanReview { get; set; }

    /// <summary>
    /// Pay in advance, hold and deny write nothing here. Their buttons only raise this callback
    /// with the chosen scope.
    /// </summary>
    [Parameter] public EventCallback<ClaimDecisionScope> OnOpenDecision { get; set; }

    private bool IsDecision => Section == ClaimPaymentSection.Decision;

    /// <summary>
    /// ManagerCanClear is true only when both the review right and a SentBack hold stage are
    /// present.
    /// </summary>
    private bool SentBack => P.HoldStage == ClaimHoldStage.SentBack;
    private bool ManagerCanClear => CanReview && SentBack;

    /// <summary>
    /// Short name for the claim's payment DTO. It is read again on every access, so it always
    /// follows the current Panel.
    /// </summary>
    private ClaimPaymentDto P => Panel.Source.Payment;
    /// <summary>
    /// Passed to the look-again flag on each render. It is a static property, so it is read fresh
    /// every time.
    /// </summary>
    private static DateTime Today => DateTime.Today;
    /// <summary>
    /// A review status of Confirmed is what PaymentQueueRules.CanDecide receives as the
    /// awaiting-finance flag.
    /// </summary>
    private bool AwaitingFinance => Panel.Source.ReviewStatus == ClaimReviewStatus.Confirmed;

    /// <summary>
    /// After a successful save, the values in _saved win over the panel's values until a different
    /// Panel arrives. For example, the panel says EveryClaim and the user saves OverLimit 500 Week.
    /// EffectiveRule then reads OverLimit, even if the same Panel instance still reports
    /// EveryClaim.
    /// </summary>
    private ClaimReviewRule EffectiveRule => _saved?.Rule ?? P.ReviewRule;
    /// <summary>
    /// Tested with _saved != null rather than falling back with ??. A save with no limit (any rule
    /// but OverLimit) must stay null, not fall back to P.ReviewLimit. The period below follows the
    /// same pattern.
    /// </summary>
    private decimal? EffectiveLimit => _saved != null ? _saved.Value.Limit : P.ReviewLimit;
    private ClaimReviewPeriod? EffectivePeriod => _saved != null ? _saved.Value.Period : P.ReviewPeriod;

    /// <summary>
    /// The outcome a decision was closed into is kept here — and only for that claim, because
    /// the component is reused as the selection changes and its confirmation of the one claim
    /// must never be printed against another.
    /// </summary>
    private sealed record Outcome(string Title, string Glyph, string Line);
    /// <summary>
    /// One step of the progress list. Number is shown until Done, and a check mark is shown after
    /// that.
    /// </summary>
    private sealed record Rung(string Number, string Label, string Meta, bool Done);

    /// <summary>
    /// The Panel instance that _outcome, _error, _confirming and the rule editor belong to. Run
    /// captures it before a write, to tell whether the selection moved during the await.
    /// </summary>
    private ClaimPanel? _for;
    /// <summary>
    /// When set, the Decision section prints this in place of the buttons and hides the denied and
    /// held details.
    /// </summary>
    private Outcome? _outcome;
    /// <summary>
    /// Runs on every parameter set. Because of the reference check, a parent re-render with the
    /// same Panel keeps a pending confirm step, an outcome and unsaved rule edits. Any new Panel
    /// instance, even one for the same claim, clears them all.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (ReferenceEquals(_for, Panel)) return;
        _for = Panel;
        _confirming = false;
        _outcome = null;
        _error = null;
        // the saved rule, the review and its answer all belong to the claim this block
        // was writing. ResetRule re-reads Panel.Source.Payment.
        _saved = null;
        _ruleSaved = false;
        // Must run after _saved is cleared, so the editor loads from the new panel's payment
        // values and not from an earlier claim's save.
        ResetRule();
    }

    /// <summary>
    /// Loads the editor from the effective values. With no stored limit or period, it uses 1200 and
    /// Month. The rule editor's Cancel button also calls this, so Cancel restores the last saved
    /// values if a save has happened.
    /// </summary>
    private void ResetRule()
    {
        _rule = EffectiveRule;
        _limit = EffectiveLimit ?? 1200m;
        _period = EffectivePeriod ?? ClaimReviewPeriod.Month;
    }


    /// <summary>
    /// Its Closed token is handed to Editors.Track. With no cascaded lifetime, a default token is
    /// passed.
    /// </summary>
    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }
    [Inject]
    private EditorRegistry Editors { get; set; } = null!;
    [Inject]
    private SaveStatusState SaveStatus { get; set; } = null!;
    [Inject]
    private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// The registration handle from Editors.Track. Dispose releases it.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// The callback reports "Claim review rule" only while the editor differs from the effective
    /// rule. It returns null before any Panel has been taken, and whenever nothing is unsaved.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => _for == null || !RuleChanged
            ? null : "Claim review rule", Lifetime?.Closed ?? default);

    /// <summary>
    /// Only the editor registration is released. A write still awaiting in Run or SaveRuleAsync is
    /// not cancelled.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// A different rule always counts as a change. Limit and period count only under OverLimit. A
    /// null stored limit is compared as -1, so the 1200 default that ResetRule loads already counts
    /// as a change. A null stored period is compared as Month, the same default, so a null period
    /// alone does not.
    /// </summary>
    private bool RuleChanged =>
        _rule != EffectiveRule
        || _rule == ClaimReviewRule.OverLimit
            && (_limit != (EffectiveLimit ?? -1m) || _period != (EffectivePeriod ?? ClaimReviewPeriod.Month));

    // Enum.TryParse, never Enum.Parse: an option tag's value attribute stops agreeing
    // with the parsed value when the option set changes underneath the page.
    private void SetRule(ChangeEventArgs e) =>
        _rule = Enum.TryParse<ClaimReviewRule>(e.Value?.ToString(), out var r) ? r : ClaimReviewRule.EveryClaim;

    /// <summary>
    /// Same pattern as SetRule: a value that does not parse falls back to Month instead of
    /// throwing.
    /// </summary>
    private void SetPeriod(ChangeEventArgs e) =>
        _period = Enum.TryParse<ClaimReviewPeriod>(e.Value?.ToString(), out var p) ? p : ClaimReviewPeriod.Month;

    /// <summary>
    /// Writes the editor's rule to the payment-information record. Limit and period are sent only
    /// with OverLimit; otherwise both go as null.
    /// </summary>
    private async Task SaveRuleAsync(int arrangementId)
    {
        // _busy disables the Save and Cancel buttons while the request runs. Clearing _error drops
        // any message left by an earlier write.
        _busy = true; _error = null;
        // The status entry lives until the method returns. It is marked as succeeded or failed
        // inside the try and catch.
        using var status = SaveStatus.Begin("Claim review rule");
        try
        {
            await Api.SetClaimReviewRuleAsync(arrangementId, new SetClaimReviewRuleRequest
            {
                Rule = _rule,
                Limit = _rule == ClaimReviewRule.OverLimit ? _limit : null,
                Period = _rule == ClaimReviewRule.OverLimit ? _period : null,
            });
            // Stored only after the API call returns, and in the same shape as the request. The
            // Effective values then equal the editor, RuleChanged turns false, and the Saved line
            // replaces the buttons. A failed call leaves _saved as it was.
            _saved = (_rule, _rule == ClaimReviewRule.OverLimit ? _limit : null,
                _rule == ClaimReviewRule.OverLimit ? _period : null);
            _ruleSaved = true;
            await status.SucceededAsync();
            // Raised last, after the local state already shows the save. If it throws, the catch
            // turns that into _error as well.
            await OnDecided.InvokeAsync();
        }
        catch (Exception ex) { _error = ex.ToUserMessage(); await status.FailedAsync(_error); }
        finally { _busy = false; }
    }

    // ── what the claim's route pays into, read off the panel ───────────────────────────

    /// <summary>
    /// The bank fields the claim pays into.
    /// </summary>
    private IReadOnlyList<PanelField> PayFields =>
        P.Route == DirectCreditRoute.PaidDirect
            ? new[]
            {
                new PanelField("Paid into", "No bank row — paid to the provider itself", false, true),
                new PanelField("Reference", FundingText.Or(Panel.Source.Reference), true),
            }
            : new List<PanelField>
            {
                PanelField.Of("Bank account", P.BankAccount, true),
                PanelField.Of("Account name", P.BankAccountName, false),
                PanelField.Of("Particulars", P.Particulars, true),
                PanelField.Of("Code", P.Code, true),
                PanelField.Of("Reference on the bank line", P.BankReference, true),
            }.Concat(SplitFields).ToArray();

    /// <summary>
    /// The split the payee asked for, with the IRD part's own bank fields read off the
    /// claim's pair row.
    /// </summary>
    private IReadOnlyList<PanelField> SplitFields
    {
        // Empty when the claim has no IRD part, so the Concat in PayFields adds nothing for a
        // plain claim.
        get
        {
            if (Panel.Source.IrdPart is not { } ird) return Array.Empty<PanelField>();
            // The own part and the IRD amount come from ClaimSplitFold and the claim. The IRD
            // account uses the constant below when there is no pair row or the row has no account.
            // Particulars and code have no such fallback.
            return new[]
            {
                new PanelField("Their own part", FundingText.Cents(ClaimSplitFold.OwnPart(Panel.Source)), true),
                new PanelField("Paid to IRD in their name", FundingText.Cents(ird) + " · "
                    + ClaimSplitFold.Rate(Panel.Source), true),
                PanelField.Of("IRD's account", Panel.Source.IrdPartRow?.Payment.BankAccount
                    ?? IrdPaymentAccount, true),
                PanelField.Of("IRD particulars", Panel.Source.IrdPartRow?.Payment.Particulars, true),
                PanelField.Of("IRD code", Panel.Source.IrdPartRow?.Payment.Code, true),
            };
        }
    }

    /// <summary>
    /// Shown as the IRD account only when the pair row gives none.
    /// </summary>
    private const string IrdPaymentAccount = "03-0049-0001100-027";

    /// <summary>
    /// Chooses the explanation by route. The default branch splits three ways: the claim carries an
    /// IRD part (both lines are paid together), the claim is the own part of a pair (PairClaimId is
    /// set), or it is a plain single line.
    /// </summary>
    private string PayFoot
    {
        get
        {
            var s = Panel.Source;
            // Formatted with the invariant culture and "0.##", so 12.5 prints as "12.5%" and 10 as
            // "10%". With no rate, the text reads "their rate".
            var rate = s.IrdRate is { } r ? $"{r.ToString("0.##", CultureInfo.InvariantCulture)}%" : "their rate";
            return P.Route switch
            {
                DirectCreditRoute.PaidDirect => P.State == PaymentQueueState.Credit
                    ? "A credit is money back onto what the client has left to spend. It has no bank row and nothing to confirm."
                    : "This claim is paid to the provider itself, so it was paid when it was recorded. It is never on a direct credit.",
                DirectCreditRoute.IrdPart =>
                    $"The part of {s.ReferenceShown ?? "this invoice"} {s.PayeeName ?? "the contractor"} has asked us to pay to IRD — {rate}"
                    + (s.PairInvoiced is { } inv ? " of " + FundingText.Cents(inv) : "")
                    + " — paid into IRD's account in their name. It is a claim of its own because it goes to a different bank account, and it moves with the contractor's claim.",
                DirectCreditRoute.ClientArrangement =>
                    $"Paid into {s.ClientName}'s own account, because {s.PayeeName ?? "whoever is paid"} is not paid direct. One line on the direct credit, with every other claim to them on this service authorisation.",
                _ => s.IrdPart is { } part
                    ? $"{s.PayeeName ?? "Whoever is paid"} asked to be paid in two parts: {FundingText.Cents(ClaimSplitFold.OwnPart(s))} into their own account, "
                        + $"and {FundingText.Cents(part)} — {ClaimSplitFold.Rate(s)} of the {FundingText.Cents(s.Amount)} invoiced — into IRD's account in their name. "
                        + "The direct credit pays it as two lines; everything done to this claim is done to both."
                    : s.PairClaimId is not null
                        ? $"This is {s.PayeeName ?? "the contractor"}'s own part: they asked us to send {rate}"
                            + (s.PairInvoiced is { } invoiced ? " of the " + FundingText.Cents(invoiced) + " invoiced" : "")
                            + " to IRD in their name. That part is a second claim, paid into IRD's account; the two go to different bank accounts and move together."
                        : $"One line on the direct credit, with every other claim to {s.PayeeName ?? "whoever is paid"} on this service authorisation.",
            };
        }
    }

    // ── the rule this claim is reviewed under ──────────────────────────────────────────

    private string RuleFoot =>
        $"Changing this writes to {Panel.Source.ClientName}'s payment information record for {Panel.Payee} — it decides which of their "
        + "FUTURE claims come back for review, and it does not affect this one.";

    /// <summary>
    /// A null HoldStage is treated the same as Migrated.
    /// </summary>
    private bool Migrated => P.HoldStage is null or ClaimHoldStage.Migrated;

    /// <summary>
    /// A migrated hold has no recorded return stage or date, so fixed answers are shown, and
    /// releasing it goes to Pending. Other holds show where PaymentQueueRules.ReturnsTo sends the
    /// claim. The look-again field is marked as an answer only when no date is set.
    /// </summary>
    private IReadOnlyList<PanelField> HoldFields => Migrated
        ? new[]
        {
            new PanelField("Reason", P.HoldReason is { Length: > 0 } reason ? reason : "Held in the old app"),
            new PanelField("Returns to", "Not recorded — releasing puts it at Pending", IsAnswer: true),
            new PanelField("Look again", "Not set", IsAnswer: true),
        }
        : new[]
        {
            PanelField.Of("Reason", P.HoldReason, false),
            new PanelField("Sent back to", "Funding › Review"),
            new PanelField("Returns to", PaymentQueueRules.ReturnsTo(P.HeldAtStatus, Panel.Source.ReviewStatus)),
            new PanelField("Look again", P.HoldLookAgainOn is { } d ? FundingText.Day(d) : "No date set",
                IsAnswer: P.HoldLookAgainOn is null),
        };

    /// <summary>
    /// The "Denied by" field carries the denial stamp as extra text when DeniedOn is set, and null
    /// otherwise.
    /// </summary>
    private IReadOnlyList<PanelField> DenyFields => new[]
    {
        PanelField.Of("Reason", P.DenyReason, false),
        new PanelField("Denied at", PaymentQueueRules.StageWords(P.DeniedStage)),
        new PanelField("Denied by", FundingText.Or(P.DeniedByName), false, false,
            P.DeniedOn is { } d ? FundingText.Stamp(d) : null),
    };

    /// <summary>
    /// The date clause is added only when DeniedOn has a value.
    /// </summary>
    private string DenyFoot =>
        $"Nothing pays this claim and no direct credit takes it. {FundingText.Cents(Panel.Source.Amount)} went back onto what {Panel.Source.ClientName} has left to spend"
        + (P.DeniedOn is { } d ? " on " + FundingText.Stamp(d) : "") + ". A corrected claim is entered as a new one, with its own review.";

    private string DecisionFoot => "Every review, confirmation, hold, release, denial and correction on this claim is in the People centre's log against "
        + Panel.Source.ClientName + ", with who and when. The direct credit's own log holds what it did.";

    // ── the hold decision: confirm, hold, release, deny ────────────────────────────────

    private static readonly (ClaimDecisionScope Scope, string Label)[] DecisionActs =
    [
        (ClaimDecisionScope.Advance, "Pay in advance…"),
        (ClaimDecisionScope.Hold, "Hold with a reason…"),
        (ClaimDecisionScope.Deny, "Deny with a reason…"),
    ];

    /// <summary>
    /// Shown in the second confirm step. A split claim names its IRD part. The own part of a pair
    /// says its IRD part moves with it. A plain claim gets neither clause.
    /// </summary>
    private string ConfirmAsk => FundingText.Cents(Panel.Source.Amount) + " including GST joins the open direct credit, paid to " + Panel.Payee
        + (Panel.Source.IrdPart is { } part
            ? ", " + FundingText.Cents(part) + " of it into IRD's account in their name"
            : Panel.Source.PairClaimId is not null ? ", with this invoice's IRD part moving with it" : "")
        + ". Nothing leaves the bank until that direct credit is run.";

    /// <summary>
    /// Set by Run, or by SaveRuleAsync, from ex.ToUserMessage(). Only the decision area prints it.
    /// </summary>
    private string? _error;

    /// <summary>
    /// _confirming is the second step of Confirm for payment. _busy disables the buttons while a
    /// write runs.
    /// </summary>
    private bool _confirming, _busy;

    /// <summary>
    /// The rule editor's working values. They are loaded by ResetRule and changed by the select and
    /// input handlers.
    /// </summary>
    private ClaimReviewRule _rule;
    private decimal _limit;
    private ClaimReviewPeriod _period;
    /// <summary>
    /// The last rule this block wrote for the current Panel. It is null until a save succeeds, and
    /// cleared when the Panel changes.
    /// </summary>
    private (ClaimReviewRule Rule, decimal? Limit, ClaimReviewPeriod? Period)? _saved;
    /// <summary>
    /// Lets the Saved line show once the editor matches the saved rule again. It is cleared for a
    /// new Panel.
    /// </summary>
    private bool _ruleSaved;

    /// <summary>
    /// Sets the outcome for a decision made elsewhere, without writing anything itself. Any scope
    /// other than Hold, Advance or Deny reads as Corrected. It does not check _for, so the outcome
    /// applies to whichever Panel is current. StateHasChanged is needed because the call comes from
    /// outside the block's own event handlers.
    /// </summary>
    public void Decided(ClaimDecisionScope scope)
    {
        _outcome = scope switch
        {
            ClaimDecisionScope.Hold => new Outcome("Held", "⏸",
                "Held today by you. It is back in Funding › Review for a manager to chase, off the direct credit, and nothing pays it until it is released."),
            ClaimDecisionScope.Advance => new Outcome("Paid in advance", "✓",
                "Confirmed today by you, before its service period ends. The next direct credit takes it; you can take the confirmation back until it runs."),
            ClaimDecisionScope.Deny => new Outcome("Denied", "✕", "Denied today by you. "
                + $"{FundingText.Cents(Panel.Source.Amount)} goes back onto what {Panel.Source.ClientName} has left to spend, and nothing pays this claim."),
            _ => new Outcome("Corrected", "✓",
                "Corrected today by you. The claim reads its new purpose and service period when the list is read again."),
        };
        StateHasChanged();
    }

    /// <summary>
    /// The final step of the two-step confirm. Only this claim's id is sent, with Confirm set to
    /// true.
    /// </summary>
    private Task ConfirmAsync() => Run(() => Api.ConfirmClaimsAsync(new() { ClaimIds = new[] { Panel.Source.Id }, Confirm = true }),
        new Outcome("Confirmed for payment", "✓",
            "Confirmed today by you. It is in line for the next direct credit, and it leaves this queue when that runs."));

    /// <summary>
    /// The same endpoint as ConfirmAsync with Confirm set to false, which puts the claim back in
    /// line to be confirmed.
    /// </summary>
    private Task UnconfirmAsync() => Run(() => Api.ConfirmClaimsAsync(new() { ClaimIds = new[] { Panel.Source.Id }, Confirm = false }),
        new Outcome("Confirmation taken back", "↩",
            "Taken back today by you. It is off the direct credit and back in the queue to be confirmed again."));

    /// <summary>
    /// The outcome text is built when the button is clicked, before the write. ReturnsTo therefore
    /// reads the held-at stage from the claim as it was before the release.
    /// </summary>
    private Task ReleaseAsync() => Run(() => Api.ReleaseClaimAsync(Panel.Source.Id),
        new Outcome("Released into the queue", "✓", Migrated
            ? "Released today by you. The hold is lifted and it is back in the queue at Pending."
            : "Released today by you. The hold is lifted, it drops off Funding › Review, and it is back in the queue at " + PaymentQueueRules.ReturnsTo(P.HeldAtStatus, Panel.Source.ReviewStatus) + "."));

    /// <summary>
    /// Offered only through ManagerCanClear. It sends a Clear review action for this claim.
    /// </summary>
    private Task ClearReviewAsync() => Run(
        () => Api.ReviewClaimAsync(Panel.Source.Id, new() { Action = ClaimReviewAction.Clear }),
        new Outcome("Review cleared", "✓",
            "Cleared today by you. The hold is lifted, it drops off Funding › Review, and it is back in the payments queue as Reviewed."));

    /// <summary>
    /// Shared path for the single-claim writes. For example, the user clicks Release and then
    /// selects another claim before the call returns. OnParametersSet has already set _for to the
    /// new Panel, so the stale outcome or error is dropped, while OnDecided is still raised.
    /// </summary>
    private async Task Run(Func<Task> write, Outcome outcome)
    {
        _busy = true; _error = null;
        // Captured before the await, so the comparison below can tell whether the selection
        // changed while the write was in flight.
        var forPanel = _for;
        try
        {
            // If the write throws, the outcome and OnDecided are both skipped, and only the error
            // path runs.
            await write();
            // The block keeps what was decided until the queue reads again, and only while the
            // same claim is still selected.
            if (ReferenceEquals(forPanel, _for))
            {
                _outcome = outcome;
                _confirming = false;
            }
            // An exception thrown from the caller's handler also lands in the catch and shows as
            // _error for the same claim.
            await OnDecided.InvokeAsync();
        }
        catch (Exception ex) { if (ReferenceEquals(forPanel, _for)) _error = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    // ── the markup ─────────────────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The decision section returns early, so it never mixes with the detail blocks. The denied
        // or held details appear below the decision area only until an outcome replaces them.
        if (IsDecision)
        {
            BuildDecision(builder);
            if (P.State == PaymentQueueState.Denied && _outcome is null) BuildDenied(builder);
            if (P.State == PaymentQueueState.Held && _outcome is null) BuildHeld(builder);
            return;
        }
        // The rule editor appears only when the claim has a payment-information record and does
        // not pay the provider itself.
        if (Panel.Source.PaymentInformationId is { } arrangementId && P.Route != DirectCreditRoute.PaidDirect)
            BuildRule(builder, arrangementId);
        // The pay fields come first, and the progress list always follows them.
        BuildPays(builder);
        BuildProgress(builder);
    }

    /// <summary>
    /// Builds the decision area: the outcome if one is set, else the buttons or the confirm step,
    /// then any error and the log footer.
    /// </summary>
    private void BuildDecision(RenderTreeBuilder b)
    {
        // The outcome view returns before the error and footer blocks, so a decided claim shows
        // only its title, glyph and line.
        if (_outcome is { } outcome)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "fp-sec fp-decision");
            b.AddAttribute(2, "data-first", "1");
            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "fp-sh");
            b.OpenElement(5, "span");
            b.AddAttribute(6, "class", "fp-st");
            b.AddContent(7, outcome.Title);
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "fp-foot fp-foot-first");
            b.OpenElement(11, "span");
            b.AddAttribute(12, "aria-hidden", "true");
            b.AddContent(13, outcome.Glyph);
            b.CloseElement();
            b.OpenElement(14, "span");
            b.AddContent(15, outcome.Line);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            return;
        }
        // By C# precedence this reads (CanDecide && PaymentQueueRules.CanDecide(...)) ||
        // ManagerCanClear. With neither, nothing renders at all, not even the footer.
        if (!(CanDecide && PaymentQueueRules.CanDecide(P.State, AwaitingFinance) || ManagerCanClear)) return;

        b.OpenElement(16, "div");
        b.AddAttribute(17, "class", "fp-sec fp-decision");
        b.AddAttribute(18, "data-first", "1");
        b.OpenElement(19, "div");
        b.AddAttribute(20, "class", "fp-sh");
        b.AddMarkupContent(21, "<span class=\"fp-st\">Decision</span>");
        // A sent-back claim is flagged in the header whatever buttons follow.
        if (SentBack)
        {
            b.OpenComponent<DsChip>(22);
            b.AddComponentParameter(23, "Label", "Sent back by payments");
            b.AddComponentParameter(24, "Tone", "warn");
            b.CloseComponent();
        }
        b.CloseElement();

        // First step: the button row. A confirm click only sets _confirming; the write happens in
        // the else branch below.
        if (!_confirming)
        {
            b.OpenElement(25, "div");
            b.AddAttribute(26, "class", "fp-decide");
            // Shown before the other buttons, so a user who can both clear and decide sees Clear
            // first.
            if (ManagerCanClear)
            {
                b.OpenElement(27, "button");
                b.AddAttribute(28, "type", "button");
                b.AddAttribute(29, "class", "fp-btn");
                b.AddAttribute(30, "data-primary", "1");
                b.AddAttribute(31, "disabled", _busy);
                b.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearReviewAsync));
                b.AddContent(33, "Clear the review");
                b.CloseElement();
            }
            // This branch is reached only through ManagerCanClear. It explains the clear action
            // and offers nothing else. The else-if chain below shows at most one of Release,
            // Confirm, or Take back, in that order of precedence.
            if (!CanDecide)
            {
                b.AddMarkupContent(34, "<span class=\"pgap\"></span>");
                b.AddMarkupContent(35, "<span class=\"fp-k\">Cleared, the hold is lifted and the claim is back in the payments queue as Reviewed.</span>");
            }
            else if (P.State == PaymentQueueState.Held)
            {
                b.OpenElement(36, "button");
                b.AddAttribute(37, "type", "button");
                b.AddAttribute(38, "class", "fp-btn");
                b.AddAttribute(39, "data-tone", "info");
                b.AddAttribute(40, "disabled", _busy);
                b.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReleaseAsync));
                b.AddContent(42, "Release into the queue");
                b.CloseElement();
            }
            else if (P.Confirmable)
            {
                b.OpenElement(43, "button");
                b.AddAttribute(44, "type", "button");
                b.AddAttribute(45, "class", "fp-btn");
                b.AddAttribute(46, "data-primary", "1");
                b.AddAttribute(47, "disabled", _busy);
                // No write here. Only the confirm step opens, with ConfirmAsk and the real Confirm
                // button.
                b.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirming = true; }));
                b.AddContent(49, "Confirm for payment");
                b.CloseElement();
            }
            else if (P.State == PaymentQueueState.Confirmed)
            {
                b.OpenElement(50, "button");
                b.AddAttribute(51, "type", "button");
                b.AddAttribute(52, "class", "fp-btn");
                b.AddAttribute(53, "data-tone", "warn");
                b.AddAttribute(54, "disabled", _busy);
                b.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UnconfirmAsync));
                b.AddContent(56, "Take the confirmation back");
                b.CloseElement();
            }
            // Each act is offered only if ClaimDecisionWorkflow.Offers accepts it for this claim.
            // The loop variable is fresh on each iteration, so every button raises OnOpenDecision
            // with its own scope. The loop reuses the same sequence numbers, which is the normal
            // render-tree pattern.
            if (CanDecide)
            {
                foreach (var (scope, label) in DecisionActs)
                {
                    if (!ClaimDecisionWorkflow.Offers(scope, Panel.Source)) continue;
                    b.OpenElement(57, "button");
                    b.AddAttribute(58, "type", "button");
                    b.AddAttribute(59, "class", "fp-btn");
                    b.AddAttribute(60, "disabled", _busy);
                    b.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenDecision.InvokeAsync(scope)));
                    b.AddContent(62, label);
                    b.CloseElement();
                }
                b.AddMarkupContent(63, "<span class=\"pgap\"></span>");
                b.OpenElement(64, "span");
                b.AddAttribute(65, "class", "fp-k");
                // The gate line's text comes from PaymentQueueRules for the current payment state.
                b.AddContent(66, PaymentQueueRules.GateLine(P.State));
                b.CloseElement();
            }
            b.CloseElement();
        }
        else
        {
            // Second step: the question, the real Confirm button that calls ConfirmAsync, and a
            // Cancel button that only clears _confirming.
            b.OpenElement(67, "div");
            b.AddAttribute(68, "class", "fp-foot fp-foot-first");
            b.AddAttribute(69, "data-tone", "info");
            b.AddMarkupContent(70, "<span aria-hidden=\"true\">?</span>");
            b.OpenElement(71, "span");
            b.AddContent(72, ConfirmAsk);
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(74, "div");
            b.AddAttribute(75, "class", "fp-decide fp-gap-top");
            b.OpenElement(76, "button");
            b.AddAttribute(77, "type", "button");
            b.AddAttribute(78, "class", "fp-btn");
            b.AddAttribute(79, "data-primary", "1");
            b.AddAttribute(80, "disabled", _busy);
            b.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
            b.AddContent(82, "Confirm for payment");
            b.CloseElement();
            b.OpenElement(84, "button");
            b.AddAttribute(85, "type", "button");
            b.AddAttribute(86, "class", "fp-btn");
            b.AddAttribute(87, "disabled", _busy);
            b.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirming = false; }));
            b.AddContent(89, "Cancel");
            b.CloseElement();
            b.AddMarkupContent(90, "<span class=\"pgap\"></span>");
            b.AddMarkupContent(91, "<span class=\"fp-k\">You can take the confirmation back until the direct credit runs.</span>");
            b.CloseElement();
        }

        // Printed below whichever step is showing. Run leaves it set until the next write starts
        // or the Panel changes.
        if (!string.IsNullOrEmpty(_error))
        {
            b.OpenElement(92, "div");
            b.AddAttribute(93, "class", "fp-foot");
            b.AddAttribute(94, "data-tone", "warn");
            b.AddMarkupContent(95, "<span aria-hidden=\"true\">▲</span>");
            b.OpenElement(96, "span");
            b.AddContent(97, _error);
            b.CloseElement();
            b.CloseElement();
        }
        // The log footer closes every non-outcome decision view.
        b.OpenElement(98, "div");
        b.AddAttribute(99, "class", "fp-foot");
        b.AddMarkupContent(100, "<span aria-hidden=\"true\">↗</span>");
        b.OpenElement(101, "span");
        b.AddContent(102, DecisionFoot);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// The deny note is printed only when it is non-empty.
    /// </summary>
    private void BuildDenied(RenderTreeBuilder b)
    {
        b.OpenElement(103, "div");
        b.AddAttribute(104, "class", "fp-sec");
        b.OpenElement(105, "div");
        b.AddAttribute(106, "class", "fp-sh");
        b.AddMarkupContent(107, "<span class=\"fp-st\">Denied</span>");
        b.OpenComponent<DsChip>(108);
        b.AddComponentParameter(109, "Label", "Final");
        b.AddComponentParameter(110, "Tone", "bad");
        b.CloseComponent();
        b.CloseElement();
        b.OpenComponent<FundingFieldList>(112);
        b.AddComponentParameter(113, "Fields", DenyFields);
        b.CloseComponent();
        if (P.DenyNote is { Length: > 0 } note)
        {
            b.AddMarkupContent(114, "<span class=\"fp-k fp-notehead\">What was decided — printed as written</span>");
            b.OpenElement(115, "span");
            b.AddAttribute(116, "class", "fp-verbatim");
            b.AddContent(117, note);
            b.CloseElement();
        }
        b.OpenElement(118, "div");
        b.AddAttribute(119, "class", "fp-foot");
        b.AddMarkupContent(120, "<span aria-hidden=\"true\">↗</span>");
        b.OpenElement(121, "span");
        b.AddContent(122, DenyFoot);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// LookAgainFlag turns the look-again date and today into the chip's label and tone. A migrated
    /// hold replaces both with a fixed label and Neutral. A null key from FundingTones falls back
    /// to "neutral".
    /// </summary>
    private void BuildHeld(RenderTreeBuilder b)
    {
        var (flag, tone) = PaymentsText.LookAgainFlag(P.HoldLookAgainOn, Today);
        b.OpenElement(123, "div");
        b.AddAttribute(124, "class", "fp-sec");
        b.OpenElement(125, "div");
        b.AddAttribute(126, "class", "fp-sh");
        b.AddMarkupContent(127, "<span class=\"fp-st\">On hold</span>");
        b.OpenComponent<DsChip>(128);
        b.AddComponentParameter(129, "Label", Migrated ? "Held in the old app" : flag);
        b.AddComponentParameter(130, "Tone", FundingTones.Key(Migrated ? FundingTone.Neutral : tone) ?? "neutral");
        b.CloseComponent();
        b.CloseElement();
        b.OpenComponent<FundingFieldList>(132);
        b.AddComponentParameter(133, "Fields", HoldFields);
        b.CloseComponent();
        if (P.HoldNote is { Length: > 0 } note)
        {
            b.AddMarkupContent(134, "<span class=\"fp-k fp-notehead\">What it is waiting on — printed as written</span>");
            b.OpenElement(135, "span");
            b.AddAttribute(136, "class", "fp-verbatim");
            b.AddContent(137, note);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// With CanSetRule, an editable rule with Save and Cancel. Without it, a read-only summary that
    /// also shows the record id. RuleFoot follows in both cases.
    /// </summary>
    private void BuildRule(RenderTreeBuilder b, int arrangementId)
    {
        b.OpenElement(138, "div");
        b.AddAttribute(139, "class", "fp-sec");
        b.OpenElement(140, "div");
        b.AddAttribute(141, "class", "fp-sh");
        b.AddMarkupContent(142, "<span class=\"fp-st\">When claims to this payee are reviewed</span>");
        b.OpenComponent<DsChip>(143);
        b.AddComponentParameter(144, "Label", "From " + Panel.Payee + "'s payment information");
        b.CloseComponent();
        b.CloseElement();
        if (CanSetRule)
        {
            b.OpenElement(145, "div");
            b.AddAttribute(146, "class", "fp-fgrid");
            b.OpenElement(147, "label");
            b.AddAttribute(148, "class", "fp-tile");
            b.OpenElement(149, "span");
            b.AddAttribute(150, "class", "fp-k");
            b.AddContent(151, "Claims to ");
            b.AddContent(152, Panel.Payee);
            b.AddContent(153, " are reviewed");
            b.CloseElement();
            b.OpenElement(155, "select");
            b.AddAttribute(156, "class", "fp-select");
            // The select shows _rule's enum name. The option values must stay spelled as the enum
            // names, or SetRule's TryParse falls back to EveryClaim.
            b.AddAttribute(157, "value", _rule.ToString());
            b.AddAttribute(158, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetRule));
            b.OpenElement(159, "option");
            b.AddAttribute(160, "value", "EveryClaim");
            b.AddContent(161, "Every claim");
            b.CloseElement();
            b.OpenElement(163, "option");
            b.AddAttribute(164, "value", "OverLimit");
            b.AddContent(165, "Only over a limit");
            b.CloseElement();
            b.OpenElement(167, "option");
            b.AddAttribute(168, "value", "NoFurtherReview");
            b.AddContent(169, "No further review");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            // Limit and period appear only under OverLimit. Switching rule keeps _limit and
            // _period, and RuleChanged ignores them unless the rule is OverLimit again.
            if (_rule == ClaimReviewRule.OverLimit)
            {
                b.OpenElement(170, "label");
                b.AddAttribute(171, "class", "fp-tile");
                b.AddMarkupContent(172, "<span class=\"fp-k\">Over</span>");
                b.OpenElement(173, "input");
                b.AddAttribute(174, "class", "fp-input");
                b.AddAttribute(175, "type", "number");
                b.AddAttribute(176, "min", "0");
                b.AddAttribute(177, "step", "50");
                b.AddAttribute(178, "value", _limit);
                b.AddAttribute(179, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    // Input that does not parse leaves _limit at its last value rather than
                    // zeroing it.
                    if (decimal.TryParse(e.Value?.ToString(), out var limit)) _limit = limit;
                }));
                b.CloseElement();
                b.CloseElement();
                b.OpenElement(181, "label");
                b.AddAttribute(182, "class", "fp-tile");
                b.AddMarkupContent(183, "<span class=\"fp-k\">In a</span>");
                b.OpenElement(184, "select");
                b.AddAttribute(185, "class", "fp-select");
                b.AddAttribute(186, "value", _period.ToString());
                b.AddAttribute(187, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetPeriod));
                b.OpenElement(188, "option");
                b.AddAttribute(189, "value", "Week");
                b.AddContent(190, "Week");
                b.CloseElement();
                b.OpenElement(192, "option");
                b.AddAttribute(193, "value", "Fortnight");
                b.AddContent(194, "Fortnight");
                b.CloseElement();
                b.OpenElement(196, "option");
                b.AddAttribute(197, "value", "Month");
                b.AddContent(198, "Month");
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            // After a successful save the editor equals the saved values, so this branch closes
            // and the Saved line shows. For example, saving OverLimit 500 Week prints "Saved."
            // followed by RuleWords for those three values. Editing again hides that line until
            // the editor matches once more.
            if (RuleChanged)
            {
                b.OpenElement(199, "div");
                b.AddAttribute(200, "class", "fp-decide fp-gap-top");
                b.OpenElement(201, "button");
                b.AddAttribute(202, "type", "button");
                b.AddAttribute(203, "class", "fp-btn");
                b.AddAttribute(204, "data-primary", "1");
                b.AddAttribute(205, "data-key", "save");
                b.AddAttribute(206, "disabled", _busy);
                // arrangementId is captured from the render, so the save targets the record shown
                // when the button was built.
                b.AddAttribute(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveRuleAsync(arrangementId)));
                b.AddContent(208, "Save this rule");
                b.CloseElement();
                b.OpenElement(210, "button");
                b.AddAttribute(211, "type", "button");
                b.AddAttribute(212, "class", "fp-btn");
                b.AddAttribute(213, "disabled", _busy);
                // Cancel discards edits by reloading the effective values through ResetRule.
                b.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetRule));
                b.AddContent(215, "Cancel");
                b.CloseElement();
                b.AddMarkupContent(216, "<span class=\"pgap\"></span>");
                b.AddMarkupContent(217, "<span class=\"fp-k\">It applies to their next claim, not to this one</span>");
                b.CloseElement();
            }
            else if (_ruleSaved)
            {
                b.OpenElement(218, "div");
                b.AddAttribute(219, "class", "fp-foot fp-gap-top");
                b.AddAttribute(220, "role", "status");
                b.AddAttribute(221, "data-tone", "good");
                b.AddMarkupContent(222, "<span aria-hidden=\"true\">✓</span>");
                b.OpenElement(223, "span");
                b.AddContent(224, "Saved. ");
                b.AddContent(225, PaymentsText.RuleWords(EffectiveRule, EffectiveLimit, EffectivePeriod));
                b.AddMarkupContent(226, " — from their next claim.");
                b.CloseElement();
                b.CloseElement();
            }
        }
        else
        {
            // Read-only view for users who may not set the rule.
            b.OpenElement(227, "div");
            b.AddAttribute(228, "class", "fp-drow");
            b.OpenElement(229, "span");
            b.AddAttribute(230, "class", "fp-drow-body");
            b.OpenElement(231, "span");
            b.AddAttribute(232, "class", "fp-v");
            b.AddContent(233, PaymentsText.RuleWords(EffectiveRule, EffectiveLimit, EffectivePeriod));
            b.CloseElement();
            b.OpenElement(235, "span");
            b.AddAttribute(236, "class", "fp-k");
            b.AddContent(237, "Record ");
            b.AddContent(238, arrangementId);
            b.AddMarkupContent(239, " · the first claim to a payee is always reviewed, whatever this says");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        b.OpenElement(240, "div");
        b.AddAttribute(241, "class", "fp-foot");
        b.AddMarkupContent(242, "<span aria-hidden=\"true\">↗</span>");
        b.OpenElement(243, "span");
        b.AddContent(244, RuleFoot);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// The route word from ClaimSplitFold heads the section. PayFields and PayFoot both branch on
    /// the same route.
    /// </summary>
    private void BuildPays(RenderTreeBuilder b)
    {
        b.OpenElement(245, "div");
        b.AddAttribute(246, "class", "fp-sec");
        b.OpenElement(247, "div");
        b.AddAttribute(248, "class", "fp-sh");
        b.AddMarkupContent(249, "<span class=\"fp-st\">What this pays</span>");
        b.OpenComponent<DsChip>(250);
        b.AddComponentParameter(251, "Label", ClaimSplitFold.RouteWord(Panel.Source));
        b.CloseComponent();
        b.CloseElement();
        b.OpenComponent<FundingFieldList>(253);
        b.AddComponentParameter(254, "Fields", PayFields);
        b.CloseComponent();
        b.OpenElement(256, "div");
        b.AddAttribute(257, "class", "fp-foot");
        b.AddMarkupContent(258, "<span aria-hidden=\"true\">↗</span>");
        b.OpenElement(259, "span");
        b.AddContent(260, PayFoot);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// The three steps in order: entered (always done), confirmed for a direct credit, and paid.
    /// </summary>
    private IReadOnlyList<Rung> Rungs
    {
        // The steps are derived in order. Paid means state Paid or a DatePaid. Confirmed means
        // paid, state Confirmed, or a ConfirmedOn stamp. So a paid claim with no confirmation
        // stamp still shows step 2 as done, with the meta "Confirmed".
        get
        {
            var s = Panel.Source;
            bool paid = P.State == PaymentQueueState.Paid || s.DatePaid is not null;
            bool confirmed = paid || P.State == PaymentQueueState.Confirmed || P.ConfirmedOn is not null;
            return
            [
                new("1", "Entered", FundingText.Stamp(s.CreatedOn) + " · " + FundingText.Or(s.CreatedByName), true),
                new("2", "Confirmed", P.ConfirmedOn is DateTime on
                    ? FundingText.Stamp(on) + " · " + FundingText.Or(P.ConfirmedByName)
                    : confirmed ? "Confirmed" : "Not confirmed yet", confirmed),
                new("3", "Paid", s.DatePaid is DateTime when
                    ? FundingText.Stamp(when) + (P.DirectCreditReference is { Length: > 0 } r ? " · " + r : string.Empty)
                    : "Nothing is paid until its direct credit is run", paid),
            ];
        }
    }

    /// <summary>
    /// Each step shows a check when done and its number otherwise. The loop reuses one set of
    /// sequence numbers for every step.
    /// </summary>
    private void BuildProgress(RenderTreeBuilder b)
    {
        b.OpenElement(261, "div");
        b.AddAttribute(262, "class", "fp-sec");
        b.AddMarkupContent(263, "<div class=\"fp-sh\"><span class=\"fp-st\">Where this claim is up to</span></div>");
        b.OpenElement(264, "div");
        b.AddAttribute(265, "class", "fp-checks");
        foreach (var rung in Rungs)
        {
            b.OpenElement(266, "div");
            b.AddAttribute(267, "class", "fp-drow");
            b.OpenElement(268, "span");
            b.AddAttribute(269, "class", "pr-step");
            b.AddAttribute(270, "data-done", rung.Done ? "1" : "0");
            b.AddAttribute(271, "aria-hidden", "true");
            b.AddContent(272, rung.Done ? "✓" : rung.Number);
            b.CloseElement();
            b.OpenElement(274, "span");
            b.AddAttribute(275, "class", "fp-drow-body");
            b.OpenElement(276, "span");
            b.AddAttribute(277, "class", "fp-v");
            b.AddContent(278, rung.Label);
            b.CloseElement();
            b.OpenElement(279, "span");
            b.AddAttribute(280, "class", "fp-k");
            b.AddContent(281, rung.Meta);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }
}
