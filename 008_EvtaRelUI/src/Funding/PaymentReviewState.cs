/*
 * Holds one payment record's decision while it is being made. The constructor copies the panel's
 * proposed addressee, rule, limit, period and asserted checks into editable properties. Computed
 * properties then use PaymentReviewRules to decide which block shows, which actions are allowed
 * and what the gate text says. Every send goes through RunAsync, which lets only one send run at a
 * time through Busy, records Error on failure, and on success sets Outcome, which turns
 * HasDecision off. The manager path sends a PaymentReviewRequest; the Finance path sends a
 * FinanceDecisionRequest.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Funding;

/// <summary>How a decision on a payment information record came out, shown in place of the form.</summary>
public sealed record PaymentReviewOutcome(string Title, string Glyph, string Line, string? Reason = null);

/// <summary>
/// The review of one payment information record as it is being made: the manager's checks and
/// settings, or Finance's answer on the GST, and the decision sent from them. Built when the
/// record opens; the review block and the decision bar read and change it, and neither stores
/// anything of its own.
/// </summary>
public sealed class PaymentReviewState
{
    private readonly PaymentPanel _panel;
    private readonly IRaldalioApiClient _api;
    private readonly bool _reviewsHere;
    private readonly bool _canFinance;

    public PaymentReviewState(PaymentPanel panel, IRaldalioApiClient api, bool reviewsHere, bool canFinance)
    {
        _panel = panel;
        _api = api;
        _reviewsHere = reviewsHere;
        _canFinance = canFinance;
        Addressee = panel.ProposedAddressee;
        Rule = panel.ProposedRule;
        // The limit is shown as text with up to two places: 1500.50 becomes "1500.5", 200 becomes
        // "200", and no limit becomes an empty string.
        Limit = panel.ProposedLimit?.ToString("0.##", CultureInfo.InvariantCulture) ?? string.Empty;
        Period = panel.ProposedPeriod;
        // Checked is a separate copy, so ticking does not change the panel's AssertedChecks, which
        // the read-back for Finance keeps using.
        Checked = new HashSet<string>(panel.AssertedChecks, StringComparer.Ordinal);
    }

    public InvoiceAddressee Addressee { get; set; }
    public ClaimReviewRule Rule { get; set; }
    /// <summary>The review threshold as typed.</summary>
    public string Limit { get; set; }
    public ClaimReviewPeriod Period { get; set; }
    /// <summary>Finance's answer: can the provider claim the GST. Null until answered.</summary>
    public bool? ProviderClaims { get; set; }
    public DateTime EffectiveFrom { get; set; } = NzClock.Today;
    public string Reason { get; set; } = string.Empty;
    /// <summary>The keys of the checks the manager has ticked.</summary>
    public HashSet<string> Checked { get; }

    public bool Returning { get; private set; }
    public bool Busy { get; private set; }
    public string? Error { get; private set; }
    public PaymentReviewOutcome? Outcome { get; private set; }

    private PaymentReviewSubject Subject => _panel.Subject;
    /// <summary>
    /// NumberStyles.Number accepts thousands separators and a sign, so "1,500" gives 1500. Empty or
    /// unreadable text gives null.
    /// </summary>
    private decimal? LimitValue =>
        decimal.TryParse(Limit, NumberStyles.Number, CultureInfo.InvariantCulture, out var limit) ? limit : null;

    public IReadOnlyList<ReviewCheck> Checks => PaymentReviewRules.Checks(Subject);
    public bool ManagerBlock => _reviewsHere && PaymentReviewRules.ManagerDecides(_panel.ReviewStatus);
    public bool FinanceBlock => _canFinance && _panel.ReviewStatus == PaymentReviewStatus.AwaitingFinance;
    /// <summary>
    /// Once any outcome is recorded, the decision bar goes away even if a block still applies.
    /// </summary>
    public bool HasDecision => Outcome is null && (ManagerBlock || FinanceBlock);
    public bool HasSettings => PaymentReviewRules.HasSettings(_panel.ReviewStatus);

    public void Toggle(string key)
    {
        // Remove returns false when the key is absent, and the key is then added, so each call
        // flips one check.
        if (!Checked.Remove(key)) Checked.Add(key);
    }

    public bool ToProvider => Addressee == InvoiceAddressee.Provider;
    public bool ProviderRefused => PaymentReviewRules.ProviderAddresseeRefused(Subject, Addressee);
    public string ProviderFoot => PaymentReviewRules.ProviderFoot(Subject, Addressee);
    public string ProtocolChip => PaymentReviewRules.ProtocolChip(Rule);
    public string ProtocolSentence => PaymentReviewRules.ProtocolSentence(Rule, LimitValue, Period,
        _panel.PayeeOwnName, Subject.ClientName ?? "the client");

    /// <summary>The manager's checks as Finance reads them: each label, whether it was ticked, and what it asks.</summary>
    public IEnumerable<(string Label, bool Done, string Detail)> ReadBack =>
        Checks.Select(c => (c.Label, _panel.AssertedChecks.Contains(c.Key), c.Meta));
    /// <summary>
    /// Counts against the panel's asserted checks, not the local Checked, so Finance sees what was
    /// submitted.
    /// </summary>
    public int ReadBackDone => Checks.Count(c => _panel.AssertedChecks.Contains(c.Key));
    public string ReadBackFoot => "Checked by " + _panel.CheckedBy + (_panel.CheckedOn is { } on ? " · " + on : string.Empty)
        + ". " + _panel.FinanceQuestion;

    public bool CanApprove => ManagerBlock && PaymentReviewRules.CanApprove(Subject, Checked, Addressee);
    /// <summary>
    /// Sending to Finance needs every check ticked, a pending provider request, and the GST rule to
    /// allow it, all inside the manager block.
    /// </summary>
    public bool CanRequestGst => ManagerBlock && PaymentReviewRules.AllChecked(Subject, Checked)
        && PaymentReviewRules.ProviderRequestPending(Subject, Addressee) && PaymentReviewRules.CanRequestGst(Subject, Addressee);
    /// <summary>
    /// Finance can confirm once a yes or no is chosen, in either direction.
    /// </summary>
    public bool CanConfirmGst => FinanceBlock && ProviderClaims is not null;

    /// <summary>What still stands between the person and their decision.</summary>
    public string DecisionGate => FinanceBlock
        ? ProviderClaims is null ? "Answer whether the provider can claim the GST to confirm" : "Confirm hands the record back to the reviewing manager"
        : PaymentReviewRules.GateLine(Subject, Checked, Addressee);

    public string ReturnPrompt => FinanceBlock
        ? "Say why the GST cannot be claimed. " + _panel.SubmittedFirst + " reads it as written."
        : "Say what " + _panel.SubmittedFirst + " needs to fix. They read it as written.";
    public string ReturnGate => PaymentReviewRules.ReasonIsEnough(Reason) ? string.Empty : PaymentReviewRules.ReasonRequired;
    public string ReturnLabel => FinanceBlock ? "Decline" : "Return to " + _panel.SubmittedFirst;

    public void StartReturn()
    {
        // Error is cleared but a Reason already typed is kept.
        Returning = true;
        Error = null;
    }

    public void CancelReturn()
    {
        Returning = false;
        // Cancelling also clears the reason, so the next return starts empty.
        Reason = string.Empty;
    }

    public Task<bool> ApproveAsync() => SendAsync(PaymentReviewAction.Approve,
        new("Approved", "✓", "Approved. Claims to " + _panel.PayeeOwnName + " can be paid."));

    public Task<bool> RequestGstAsync() => SendAsync(PaymentReviewAction.SendToFinance,
        new("Sent to Finance", "→", "Finance has the GST question. Approval waits for their answer."));

    public Task<bool> ReturnAsync()
    {
        // The reason is checked before any send and before Busy, so a short reason only sets
        // Error.
        if (!PaymentReviewRules.ReasonIsEnough(Reason))
        {
            Error = PaymentReviewRules.ReasonRequired;
            return Task.FromResult(false);
        }
        // The trimmed reason is what is sent and what the outcome shows.
        var reason = Reason.Trim();
        // Finance declines through the finance endpoint with Confirm false. The manager returns
        // through the review endpoint with the Return action.
        return FinanceBlock
            ? RunAsync(() => _api.DecidePaymentFinanceAsync(_panel.Id,
                    new FinanceDecisionRequest { Confirm = false, EffectiveFrom = EffectiveFrom, Reason = reason }),
                new("Declined", "↩", "Returned to " + _panel.SubmittedFirst + ".", reason))
            : SendAsync(PaymentReviewAction.Return,
                new("Returned", "↩", "Returned to " + _panel.SubmittedFirst + ".", reason), reason);
    }

    /// <summary>
    /// A true ProviderClaims is sent as Charged and anything else as NotCharged. CanConfirmGst
    /// keeps this from being offered while the answer is null.
    /// </summary>
    public Task<bool> ConfirmGstAsync() => RunAsync(() => _api.DecidePaymentFinanceAsync(_panel.Id,
            new FinanceDecisionRequest
            {
                Confirm = true,
                Treatment = ProviderClaims == true ? GstTreatment.Charged : GstTreatment.NotCharged,
                EffectiveFrom = EffectiveFrom,
            }),
        new("GST answered", "✓", "Handed back to the reviewing manager."));

    /// <summary>
    /// The limit and period are sent only under the OverLimit rule. Under any other rule they are
    /// sent as null, whatever is still typed.
    /// </summary>
    private Task<bool> SendAsync(PaymentReviewAction action, PaymentReviewOutcome outcome, string? reason = null) =>
        RunAsync(() => _api.ReviewPaymentArrangementAsync(_panel.Id, new PaymentReviewRequest
        {
            Action = action,
            InvoiceAddressee = Addressee,
            ReviewRule = Rule,
            ReviewLimit = Rule == ClaimReviewRule.OverLimit ? LimitValue : null,
            ReviewPeriod = Rule == ClaimReviewRule.OverLimit ? Period : null,
            Reason = reason,
            ChecksAsserted = Checked.ToList(),
        }), outcome);

    private async Task<bool> RunAsync(Func<Task> write, PaymentReviewOutcome outcome)
    {
        // A second call while a send is running returns false without sending.
        if (Busy) return false;
        Busy = true;
        Error = null;
        try
        {
            // Outcome and Returning change only after the write succeeds. On failure both are left
            // as they were, and Error holds the exception's message.
            await write();
            Outcome = outcome;
            Returning = false;
            return true;
        }
        catch (Exception ex)
        {
            Error = ex.Message;
            return false;
        }
        finally
        {
            // Busy is cleared after success and failure alike, so the actions can be used again.
            Busy = false;
        }
    }
}
