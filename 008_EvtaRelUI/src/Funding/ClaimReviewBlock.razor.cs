/*
 * Renders the finance review section of a claim popup and sends a clear or return decision to the
 * API. BuildRenderTree picks one view: a decision just made in this block, the in-review form, a
 * returned note or a reviewed note, chosen from the panel's status. While in review, the clear
 * button appears only after the reviewer ticks every check that ClaimReviewChecks lists. A return
 * opens a reason box, and its text must pass PaymentReviewRules.ReasonIsEnough before it can be
 * sent. Both actions go through Run, which keeps the outcome locally and then invokes OnDecided.
 * All local state resets when a different Panel instance arrives, and a background
 * duplicate-invoice lookup may add a note to the in-review view.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using PayeeRouteRules = Raldalio.Client.Funding.PayeeRouteRules;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The finance half of a claim in a popup. This block clears a claim, and the
/// text says what cleared means: the claim is Pending again, and it goes in the
/// next direct credit. The block can also return a claim with a reason.
/// </summary>
public class ClaimReviewBlock : ComponentBase, IDisposable
{
    /// <summary>
    /// State resets are keyed on the identity of this object, not its contents, so the host must
    /// pass a new instance to make the block start over.
    /// </summary>
    [Parameter, EditorRequired] public ClaimPanel Panel { get; set; } = null!;

    /// <summary>
    /// Whether this user may review at all, and so see the decision. What finance
    /// was done is shown regardless; the buttons are not.
    /// </summary>
    [Parameter] public bool CanReview { get; set; }

    [Parameter] public bool CanFinance { get; set; }

    /// <summary>
    /// After a verdict lands, so the popup re-reads the row.
    /// </summary>
    [Parameter] public EventCallback OnDecided { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Used only in OnInitialized, to register the probe whose handle _tracked holds.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;

    /// <summary>
    /// Handed down by the host, so the guard goes with the window rather than
    /// with the block.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    protected override void OnInitialized()
    {
        // The probe is evaluated on demand, so it sees the current fields: it yields a label only
        // while the return form is open with non-blank text, and null otherwise. Without a
        // cascaded Lifetime, the default value of Closed's type is passed.
        _tracked = Editors.Track(() => _returning && _reason.Trim().Length > 0 ? "Return a claim" : null, Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// The null-conditional call covers disposal before OnInitialized has set the handle.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    protected override void OnParametersSet()
    {
        // OnParametersSet runs on every parent render. This identity check keeps the reviewer's
        // ticks and text when the same panel comes back, and only a new instance clears them.
        if (ReferenceEquals(_for, Panel)) return;
        _for = Panel;

        // Everything typed, ticked or decided belongs to the previous claim, a shown outcome
        // included, so a new panel is drawn from its own status.
        _returning = false;
        _reason = string.Empty;
        _outcome = null;
        _error = null;
        _asserted.Clear();
        _matched = null;

        // The lookup is not awaited, so rendering is not held up. It checks _for itself before
        // writing and calls StateHasChanged, because nothing else rerenders when it finishes.
        _ = FindMatchedAsync(Panel);
    }

    /// <summary>
    /// Shown only while the claim is still in review, and only for a
    /// duplicate-reference hold, keyed on the reason's own words
    /// (<see cref="ClaimRoutingRules.IsDuplicateReason"/>).
    ///
    /// An unanswerable search is none: the match stays unset, and the note says
    /// what the hold always said (<see cref="PayeeRouteRules.HeldDuplicateLine"/>).
    /// </summary>
    private async Task FindMatchedAsync(ClaimPanel panel)
    {
        var row = panel.Source;
        // A claim that is no longer in review, or is held for a reason that is not a duplicate,
        // returns here and _matched stays null.
        if (!panel.InReview || !ClaimRoutingRules.IsDuplicateReason(panel.ReviewReason)) return;

        // A null or whitespace-only reference becomes empty and skips the search below.
        var reference = row.Reference?.Trim() ?? string.Empty;
        // The search needs both a payment information id, bound to placement, and a non-empty
        // reference.
        if (row.PaymentInformationId is not { } placement || reference.Length == 0) return;

        try
        {
            var matches = await Api.FindSameInvoiceAsync(
                row.ServiceClientId, placement, reference, row.Id);

            // A reply about a banking this block is no longer holding.
            if (!ReferenceEquals(_for, panel)) return;

            // The note text comes wholly from HeldDuplicateLine; RenderInReview shows it only when
            // it is non-null.
            _matched = PayeeRouteRules.HeldDuplicateLine(reference, matches);
            StateHasChanged();
        }
        catch
        {
            // Best-effort: the note falls back to what the hold always said,
            // and the claim is unaffected.
        }
    }

    /// <summary>
    /// Keys of the checks the reviewer has ticked, compared case-sensitively. It is cleared only
    /// when a new panel arrives.
    /// </summary>
    private readonly HashSet<string> _asserted = new(StringComparer.Ordinal);

    /// <summary>
    /// Switches the in-review view from the decide buttons to the reason form, and is also read by
    /// the editor probe.
    /// </summary>
    private bool _returning;
    private string _reason = string.Empty;
    /// <summary>
    /// Once set, this takes over the whole render until a new panel instance arrives.
    /// </summary>
    private Outcome? _outcome;
    private string? _error;
    /// <summary>
    /// Disables every action button while a write is in flight; only Run sets it.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Set by <see cref="FindMatchedAsync"/>; stays unset when the search does
    /// not answer.
    /// </summary>
    private string? _matched;

    private IDisposable? _tracked;

    /// <summary>
    /// The panel the state was last reset for. It is compared by reference in OnParametersSet and
    /// by FindMatchedAsync to drop late replies.
    /// </summary>
    private ClaimPanel? _for;

    private System.Collections.Generic.IReadOnlyList<ReviewCheck> Checks
    {
        get
        {
            var row = Panel.Source;
            // Example: with AmountExcludingGst 100 and Gst 10, an unsplit row checks 100 and a
            // split row checks 110.
            var amount = row.GstUnsplit
                ? row.AmountExcludingGst
                : row.AmountExcludingGst + row.Gst;

            // The list is rebuilt on each access, so it and AllAsserted always follow the current
            // Panel. The last argument is true only when PayDirect is explicitly false, so null
            // counts like true.
            return ClaimReviewChecks.For(
                row.Reference,
                amount,
                row.PurposeDisplay,
                row.ServiceCode,
                row.PayDirect == false);
        }
    }

    /// <summary>
    /// All over an empty list is true, so with no checks the clear button shows at once.
    /// </summary>
    private bool AllAsserted => Checks.All(c => _asserted.Contains(c.Key));

    /// <summary>
    /// The is-pattern binds before &amp;&amp;, so the Preparing test applies to both PendingReview
    /// and OnHold. A payment in Preparing hides the decision whatever the review status.
    /// </summary>
    private bool ManagerOwes =>
        Panel.ReviewStatus is ClaimReviewStatus.PendingReview or ClaimReviewStatus.OnHold
        && Panel.Source.Payment.State != PaymentQueueState.Preparing;

    private void Toggle(string key)
    {
        // Add returns false when the key is already there, so a second press removes it.
        if (!_asserted.Add(key)) _asserted.Remove(key);
    }

    /// <summary>
    /// Shared by clear and return: it writes, then records the outcome and tells the host, or keeps
    /// the form and shows the error.
    /// </summary>
    private async Task Run(Func<Task> write, Outcome outcome)
    {
        _busy = true;
        _error = null;

        try
        {
            // If the write throws, no outcome is set and _returning and _reason stay as they were,
            // so the reviewer can retry from the same form.
            await write();

            // The outcome is stored before OnDecided, so the block shows the decision itself. If
            // the host then passes a new Panel instance, OnParametersSet clears it and the view
            // follows the reloaded status.
            _outcome = outcome;
            _returning = false;
            await OnDecided.InvokeAsync();
        }
        catch (Exception ex)
        {
            // OnDecided runs inside the same try, so an exception from the host's callback is also
            // shown here as an error.
            _error = ex.ToUserMessage();
        }
        finally
        {
            // In finally, so the buttons re-enable after success or failure alike.
            _busy = false;
        }
    }

    /// <summary>
    /// Clearing sends Approve with no reason, and its outcome carries a null Reason, so
    /// RenderOutcome shows no reason block.
    /// </summary>
    private Task ClearAsync() => Run(
        () => Api.ReviewClaimAsync(Panel.Source.Id, new ClaimReviewRequest { Action = ClaimReviewAction.Approve }),
        new Outcome(
            "Reviewed",
            "✓",
            "Cleared today by you. The claim is Pending again and goes into the next direct credit.",
            null));

    /// <summary>
    /// _reason is read when the button is pressed, and trimmed the same way for the request and the
    /// outcome, so the shown reason matches what was sent.
    /// </summary>
    private Task ReturnAsync() => Run(
        () => Api.ReviewClaimAsync(Panel.Source.Id, new ClaimReviewRequest
        {
            Action = ClaimReviewAction.Return,
            Reason = _reason.Trim(),
        }),
        new Outcome(
            "Returned",
            "↩",
            "Returned today. The claim is unlocked for whoever entered it; it comes back here when they resubmit.",
            _reason.Trim()));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Order matters: a decision just made here wins over the panel's status, which may lag
        // until the host reloads. A Reviewed claim without ReviewedLine, or any other status,
        // renders nothing.
        if (_outcome is { } outcome)
        {
            RenderOutcome(builder, outcome);
            return;
        }

        if (Panel.InReview)
        {
            RenderInReview(builder);
            return;
        }

        if (Panel.ReviewStatus == ClaimReviewStatus.Returned)
        {
            RenderReturned(builder);
            return;
        }

        if (Panel.ReviewStatus == ClaimReviewStatus.Reviewed && Panel.ReviewedLine is { } reviewedLine)
        {
            RenderReviewed(builder, reviewedLine);
        }
    }

    private static void RenderOutcome(RenderTreeBuilder builder, Outcome outcome)
    {
        // Each render helper uses its own range of sequence numbers, so Blazor can diff frames by
        // call site across views.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fp-sec");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "fp-sh");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "fp-st");
        builder.AddContent(6, outcome.Title);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n        ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "fp-foot fp-foot-first");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "aria-hidden", "true");
        builder.AddContent(12, outcome.Glyph);
        builder.CloseElement();
        builder.OpenElement(13, "span");
        builder.AddContent(14, outcome.Line);
        builder.CloseElement();
        builder.CloseElement();

        // Only a return carries a reason, so a clear skips this block.
        if (!string.IsNullOrEmpty(outcome.Reason))
        {
            builder.AddMarkupContent(15, "<span class=\"fp-k fp-notehead\">Reason sent to whoever entered it</span>\r\n            ");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "fp-verbatim");
            builder.AddContent(18, outcome.Reason);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderInReview(RenderTreeBuilder builder)
    {
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "fp-sec");
        builder.AddMarkupContent(21, "<div class=\"fp-sh\"><span class=\"fp-st\">Why it is waiting</span></div>\r\n        ");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "fp-drow");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "fp-drow-body");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "fp-v");
        builder.AddContent(28, Panel.ReviewReason);
        builder.CloseElement();
        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "fp-k");
        // A null WaitingSince shows the generic held text.
        builder.AddContent(31, Panel.WaitingSince ?? "Held for review");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n            ");
        builder.OpenComponent<DsChip>(33);
        builder.AddComponentParameter(34, "Label", Panel.Status);
        builder.AddComponentParameter(35, "Tone", "warn");
        builder.CloseComponent();
        builder.CloseElement();

        if (_matched is { } matched)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "fp-foot");
            builder.AddContent(38, matched);
            builder.CloseElement();
        }

        // Only the decision is gated here. The reason, status chip and duplicate note above still
        // show to anyone.
        if (CanReview && ManagerOwes)
        {
            RenderChecks(builder);

            if (!_returning)
            {
                RenderDecide(builder);
            }
            else
            {
                RenderReason(builder);
            }
        }

        // The error is shown only in this view; after a failed write the panel is still in review,
        // so it appears under the form.
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "fp-foot");
            builder.AddAttribute(117, "data-tone", "warn");
            builder.AddMarkupContent(118, "<span aria-hidden=\"true\">▲</span>");
            builder.OpenElement(119, "span");
            builder.AddContent(120, _error);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderChecks(RenderTreeBuilder builder)
    {
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "fp-checks fp-gap-top");

        // Every iteration reuses sequence numbers 41 to 62, as Blazor requires for frames emitted
        // from the same call site in a loop.
        foreach (var check in Checks)
        {
            var key = check.Key;
            // Worked out on each render from _asserted, so a toggle redraws the box, data-done,
            // aria-pressed and chip tone together.
            var done = _asserted.Contains(key);

            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "fp-drow fp-check");
            builder.AddAttribute(44, "data-done", done ? "1" : "0");
            // key is a per-iteration local, so each button toggles its own check. The callback
            // targets this component, so it rerenders after the toggle.
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(key)));
            builder.AddAttribute(46, "aria-pressed", done ? "true" : "false");

            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "fp-check-box");
            builder.AddAttribute(49, "aria-hidden", "true");
            builder.AddContent(50, done ? "✓" : "");
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n                        ");

            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "fp-drow-body");
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "fp-v");
            builder.AddContent(56, check.Label);
            builder.CloseElement();
            builder.OpenElement(57, "span");
            builder.AddAttribute(58, "class", "fp-k");
            builder.AddContent(59, check.Meta);
            builder.CloseElement();
            builder.CloseElement();

            // Only checks with a document get a chip; it turns from warn to good once ticked.
            if (check.Document is { } document)
            {
                builder.OpenComponent<DsChip>(60);
                builder.AddComponentParameter(61, "Label", document);
                builder.AddComponentParameter(62, "Tone", done ? "good" : "warn");
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderDecide(RenderTreeBuilder builder)
    {
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "fp-decide fp-gap-top");

        // The clear button is left out entirely, not just disabled, until every current check is
        // ticked.
        if (AllAsserted)
        {
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "type", "button");
            builder.AddAttribute(67, "class", "fp-btn");
            builder.AddAttribute(68, "data-primary", "1");
            // Blazor omits a boolean attribute whose value is false, so the button is enabled when
            // not busy.
            builder.AddAttribute(69, "disabled", _busy);
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
            builder.AddContent(71, "Clear for payment");
            builder.CloseElement();
        }

        builder.OpenElement(72, "button");
        builder.AddAttribute(73, "type", "button");
        builder.AddAttribute(74, "class", "fp-btn");
        builder.AddAttribute(75, "disabled", _busy);
        // Opening the form always starts from empty text, even after an earlier cancel or failure.
        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            _returning = true;
            _reason = string.Empty;
        }));
        builder.AddContent(77, "Return with a reason");
        builder.CloseElement();

        builder.AddMarkupContent(78, "\r\n                    <span class=\"pgap\"></span>\r\n                    ");
        builder.OpenElement(79, "span");
        builder.AddAttribute(80, "class", "fp-k");
        builder.AddContent(81, ClaimReviewChecks.GateLine(_asserted.Count, Checks.Count));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderReason(RenderTreeBuilder builder)
    {
        // Worked out on each render from the current text. With oninput updating _reason on each
        // keystroke, the send button appears as soon as the text passes.
        var enough = PaymentReviewRules.ReasonIsEnough(_reason);

        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "fp-reason fp-gap-top");
        builder.AddMarkupContent(84, "<span class=\"fp-k\">What needs to change — whoever entered the claim reads this, so say it plainly</span>\r\n                    ");

        builder.OpenElement(85, "textarea");
        builder.AddAttribute(86, "class", "fp-textarea");
        builder.AddAttribute(87, "rows", "3");
        builder.AddAttribute(88, "placeholder", "e.g. The invoice total does not match the amount entered. Check it against the invoice and resubmit.");
        // A manual two-way binding: value comes from _reason and the oninput binder writes it
        // back. SetUpdatesAttributeName tells the renderer the event updates value, so it does not
        // overwrite the box while the user types.
        builder.AddAttribute(89, "value", BindConverter.FormatValue(_reason));
        builder.AddAttribute(90, "oninput", EventCallback.Factory.CreateBinder(this, value => _reason = value, _reason));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(91, "\r\n                    ");

        builder.OpenComponent<DsGrammar>(92);
        builder.AddComponentParameter(93, "Value", _reason);
        builder.AddComponentParameter(94, "Label", "What needs to change");
        builder.CloseComponent();
        builder.AddMarkupContent(95, "\r\n                    ");

        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "fp-decide");

        if (enough)
        {
            builder.OpenElement(98, "button");
            builder.AddAttribute(99, "type", "button");
            builder.AddAttribute(100, "class", "fp-btn");
            builder.AddAttribute(101, "data-primary", "1");
            builder.AddAttribute(102, "disabled", _busy);
            builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReturnAsync));
            builder.AddContent(104, "Return with this reason");
            builder.CloseElement();
        }

        builder.OpenElement(105, "button");
        builder.AddAttribute(106, "type", "button");
        builder.AddAttribute(107, "class", "fp-btn");
        builder.AddAttribute(108, "disabled", _busy);
        // Cancel discards the text as well, so the editor probe stops reporting this block.
        builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            _returning = false;
            _reason = string.Empty;
        }));
        builder.AddContent(110, "Cancel");
        builder.CloseElement();

        builder.AddMarkupContent(111, "\r\n                        <span class=\"pgap\"></span>\r\n                        ");
        builder.OpenElement(112, "span");
        builder.AddAttribute(113, "class", "fp-k");
        builder.AddContent(114, enough
            ? "Goes back to whoever entered it, unlocked for editing"
            : "A reason is required — it is what they fix.");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderReturned(RenderTreeBuilder builder)
    {
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "fp-sec");
        builder.AddMarkupContent(123, "<div class=\"fp-sh\"><span class=\"fp-st\">Returned</span></div>\r\n        ");

        builder.OpenElement(124, "div");
        builder.AddAttribute(125, "class", "fp-foot");
        builder.AddAttribute(126, "data-tone", "warn");
        builder.AddMarkupContent(127, "<span aria-hidden=\"true\">↩</span>");
        builder.OpenElement(128, "span");
        builder.AddContent(129, Panel.ReviewedLine);
        builder.AddMarkupContent(130, " — “");
        builder.AddContent(131, Panel.ReturnReason);
        builder.AddMarkupContent(132, "” It comes back for review when it is edited and resubmitted.");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderReviewed(RenderTreeBuilder builder, string reviewedLine)
    {
        builder.OpenElement(133, "div");
        builder.AddAttribute(134, "class", "fp-sec");
        builder.AddMarkupContent(135, "<div class=\"fp-sh\"><span class=\"fp-st\">Reviewed</span></div>\r\n        ");

        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "fp-drow");
        builder.OpenElement(138, "span");
        builder.AddAttribute(139, "class", "fp-drow-body");
        builder.OpenElement(140, "span");
        builder.AddAttribute(141, "class", "fp-v");
        builder.AddContent(142, reviewedLine);
        builder.CloseElement();
        builder.OpenElement(143, "span");
        builder.AddAttribute(144, "class", "fp-k");
        // Example: a ReviewReason of "X" shows "Was held: X", and an empty one shows "Cleared for
        // payment".
        builder.AddContent(145, Panel.ReviewReason.Length > 0 ? "Was held: " + Panel.ReviewReason : "Cleared for payment");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(146, "\r\n            ");
        builder.OpenComponent<DsChip>(147);
        builder.AddComponentParameter(148, "Label", "Reviewed");
        builder.AddComponentParameter(149, "Tone", "good");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The decision this block just wrote, kept on the block rather than read
    /// back from <see cref="Panel"/>.
    /// </summary>
    private sealed record Outcome(string Title, string Glyph, string Line, string? Reason);
}
