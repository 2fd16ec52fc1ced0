/*
 * Renders the decision bar for a payment information review from a PaymentReviewState and draws
 * nothing when the state has no decision. In its normal mode it shows the gate text and the
 * buttons the state's flags allow. In its returning mode it shows a reason box, a grammar check,
 * Cancel and a submit button that appears only once the reason passes
 * PaymentReviewRules.ReasonIsEnough. Buttons that write run the state's async actions through Act,
 * which reports the outcome to the save status and raises Acted. Every button is disabled while
 * State.Busy is set.
 */
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>The actions that close payment information review, and the reason box a return or decline needs.</summary>
public class PaymentDecisionBar : ComponentBase
{
    /// <summary>What the screen shows, and the actions that change it.</summary>
    [Parameter, EditorRequired]
    public PaymentReviewState State { get; set; } = default!;

    /// <summary>Who the declaration goes back to, named on the return button.</summary>
    [Parameter, EditorRequired]
    public string SubmittedFirst { get; set; } = string.Empty;

    /// <summary>Raised with whether a write was made.</summary>
    [Parameter]
    public EventCallback<bool> Acted { get; set; }

    [Inject]
    private SaveStatusState SaveStatus { get; set; } = default!;

    /// <summary>
    /// Unique per instance, so the label's for attribute points at this bar's own textarea even
    /// when two bars are on one page; it takes the first 8 hex characters of a new GUID.
    /// </summary>
    private readonly string _reasonId = "fp-reason-" + Guid.NewGuid().ToString("N")[..8];

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a decision nothing is rendered, including any error in State.Error.
        if (!State.HasDecision)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fp-decisionbar");
        if (!State.Returning)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fp-decide");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "fp-k fp-gate");
            builder.AddAttribute(6, "role", "status");
            builder.AddAttribute(7, "aria-live", "polite");
            // Sits in a polite live region so screen readers announce the gate text when it
            // changes.
            builder.AddContent(8, State.DecisionGate);
            builder.CloseElement();

            // Both the manager's return and the finance decline call StartReturn, which switches
            // the bar into the reason box; only the button label and the grammar label differ.
            if (State.ManagerBlock)
            {
                AddButton(builder, 9, "Return to " + SubmittedFirst,
                    EventCallback.Factory.Create<MouseEventArgs>(this, StartReturn));
            }

            if (State.CanRequestGst)
            {
                AddButton(builder, 10, "Request GST claimed",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(State.RequestGstAsync)));
            }

            if (State.FinanceBlock)
            {
                AddButton(builder, 11, "Decline with a reason",
                    EventCallback.Factory.Create<MouseEventArgs>(this, StartReturn));
            }

            if (State.CanConfirmGst)
            {
                AddButton(builder, 12, "Confirm",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(State.ConfirmGstAsync)), primary: true);
            }

            if (State.CanApprove)
            {
                AddButton(builder, 13, "Approve",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(State.ApproveAsync)), primary: true);
            }

            builder.CloseElement();
        }
        else
        {
            // The sequence numbers start at 20 so the two modes never share a sequence number in
            // the same frame.
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "fp-reason");

            builder.OpenElement(22, "label");
            builder.AddAttribute(23, "class", "fp-k");
            builder.AddAttribute(24, "for", _reasonId);
            builder.AddContent(25, State.ReturnPrompt);
            builder.CloseElement();

            builder.OpenElement(26, "textarea");
            builder.AddAttribute(27, "id", _reasonId);
            builder.AddAttribute(28, "class", "fp-textarea");
            builder.AddAttribute(29, "rows", "2");
            builder.AddAttribute(30, "value", State.Reason);
            // Each keystroke writes to State.Reason, and the re-render after the event updates the
            // grammar check and whether the submit button appears.
            builder.AddAttribute(31, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                State.Reason = e.Value?.ToString() ?? string.Empty;
            }));
            builder.AddAttribute(32, "placeholder", "e.g. The bank proof shows a different account number from the one entered. Check the entry against the statement and resubmit.");
            builder.CloseElement();

            builder.OpenComponent<DsGrammar>(33);
            builder.AddComponentParameter(34, "Value", State.Reason);
            builder.AddComponentParameter(35, "Label", State.FinanceBlock ? "Why the GST cannot be claimed" : "What needs to be fixed");
            builder.CloseComponent();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "fp-decide");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "fp-k fp-gate");
            builder.AddContent(40, State.ReturnGate);
            builder.CloseElement();

            AddButton(builder, 41, "Cancel", EventCallback.Factory.Create<MouseEventArgs>(this, State.CancelReturn));

            // Until the reason is enough, only Cancel is offered.
            if (PaymentReviewRules.ReasonIsEnough(State.Reason))
            {
                AddButton(builder, 42, State.ReturnLabel,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(State.ReturnAsync)), primary: true);
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // Shown in either mode, under the buttons.
        if (State.Error is { Length: > 0 } error)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "fp-foot fp-foot-first");
            builder.AddAttribute(52, "data-tone", "warn");
            builder.AddAttribute(53, "role", "alert");
            builder.AddMarkupContent(54, "<span aria-hidden=\"true\">▲</span>");
            builder.OpenElement(55, "span");
            builder.AddContent(56, error);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Each button gets its own region, so its fixed sequence numbers 0 to 6 do not clash; callers
    /// pass a distinct outer sequence. data-primary is added only for primary buttons.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int sequence, string label, EventCallback<MouseEventArgs> onClick, bool primary = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "fp-btn");
        if (primary)
        {
            builder.AddAttribute(3, "data-primary", "1");
        }

        builder.AddAttribute(4, "disabled", State.Busy);
        builder.AddAttribute(5, "onclick", onClick);
        builder.AddContent(6, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void StartReturn()
    {
        State.StartReturn();
    }

    /// <summary>
    /// A write records success; no write with an error records a failure; no write and no error
    /// records neither, and the status is only disposed. Acted is raised with the result whenever
    /// the action returns, but not when it throws.
    /// </summary>
    private async Task Act(Func<Task<bool>> act)
    {
        using var status = SaveStatus.Begin("Payment information decision");
        var written = await act();
        if (written)
        {
            await status.SucceededAsync();
        }
        else if (!string.IsNullOrEmpty(State.Error))
        {
            await status.FailedAsync(State.Error);
        }

        await Acted.InvokeAsync(written);
    }
}
