/*
 * Renders the form for one claim decision as a hand-built Blazor render tree, reading every value
 * from the Flow parameter and sending every edit back through Flow's Set methods. The layout
 * branches on Flow.Scope: Correct gets purpose and service-period fields, while every other scope
 * gets a required reason plus extras chosen per scope, a note with a DsGrammar component beside
 * it, and a pair hint when Flow.IsPair is true. An invoice link is added when
 * InvoiceWindows.HasInvoice reports one, and a list of checks is added when Flow.Checks is not
 * empty. The only state kept here is the last invoice-open failure message, which OpenInvoiceAsync
 * sets and RenderInvoice shows beside the link.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding.Workflows;

/// <summary>
/// The body of a claim decision. The form changes with the scope of the
/// decision, so each one is taken for what it is.
/// </summary>
public class ClaimDecisionBody : ComponentBase
{
    /// <summary>
    /// Holds the message from the last failed invoice open, and null hides the hint, so a later
    /// attempt that succeeds removes an old message.
    /// </summary>
    string? _invoiceFailure;

    /// <summary>
    /// Edits live in the workflow, not in this component: each change handler below calls a Flow
    /// setter and the next render reads the value back from Flow.
    /// </summary>
    [Parameter, EditorRequired] public ClaimDecisionWorkflow Flow { get; set; } = null!;

    /// <summary>
    /// These three services are not used here directly and are only handed on to
    /// InvoiceWindows.OpenAsync.
    /// </summary>
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] IRecordPopout Popout { get; set; } = null!;
    [Inject] IFileOpener Files { get; set; } = null!;

    /// <summary>
    /// Only Deny and Advance get their own wording, so Hold and any other scope fall to the
    /// default. The same text is also the select's aria-label, so the visible and spoken labels
    /// agree.
    /// </summary>
    string ReasonLabel => Flow.Scope switch
    {
        ClaimDecisionScope.Deny => "Why it is denied",
        ClaimDecisionScope.Advance => "Why it should be paid before its date",
        _ => "Why it is held",
    };

    string NoteLabel => Flow.Scope switch
    {
        ClaimDecisionScope.Deny => "What was decided — this is the record of it, and it is read years later",
        ClaimDecisionScope.Advance => "What was agreed (optional) — who asked and when",
        _ => "What it is waiting on — whoever picks this up next reads this, so name the thing and the person",
    };

    /// <summary>
    /// Shorter form of NoteLabel, used as the textarea's aria-label and as the DsGrammar Label.
    /// </summary>
    string NoteAria => Flow.Scope switch
    {
        ClaimDecisionScope.Deny => "What was decided",
        ClaimDecisionScope.Advance => "What was agreed",
        _ => "What it is waiting on",
    };

    string NotePlaceholder => Flow.Scope switch
    {
        ClaimDecisionScope.Deny => "e.g. The same $145 of consumables was paid on DP-1098 on 21 Aug. Bay Support have withdrawn this invoice.",
        ClaimDecisionScope.Advance => "e.g. Te Awa rang on the 4th — they carry the whole week's staff cost up front and cannot wait until 9 Oct. Lena has agreed it.",
        _ => "e.g. Invoice HM-3312 bills two slings and the quote is for one. Sarah at Southside is checking and will reissue.",
    };

    /// <summary>
    /// Each render method keeps its own fixed range of sequence numbers (5–14, 15–49, 50–104,
    /// 105–117), so Blazor's diff can match frames between renders whichever branches appear.
    /// Blocks are added in this order: id, invoice, then correction or decision, then checks.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wf-sc");

        builder.OpenComponent<DsRecordId>(2);
        builder.AddComponentParameter(3, "Kind", "Claim");
        builder.AddComponentParameter(4, "Id", (object)Flow.Claim.Id);
        builder.CloseComponent();

        if (InvoiceWindows.HasInvoice(Flow.Claim))
            RenderInvoice(builder);

        // Correct is the only scope that shows the correction fields; every other scope goes
        // through RenderDecision.
        if (Flow.Scope == ClaimDecisionScope.Correct)
            RenderCorrection(builder);
        else
            RenderDecision(builder);

        // The whole checks block is left out when there are none, so no "0 checks" line is ever
        // shown.
        if (Flow.Checks.Count > 0)
            RenderChecks(builder);

        builder.CloseElement();
    }

    void RenderInvoice(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "cdd-invoice");
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "fp-slink");
        // The callback is created with this as its receiver, so the component re-renders after
        // OpenInvoiceAsync runs, which is how a new or cleared _invoiceFailure reaches the screen.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenInvoiceAsync));
        builder.AddContent(11, "Open the invoice");
        builder.CloseElement();
        var failure = _invoiceFailure;
        if (failure != null)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "wf-hint");
            builder.AddContent(14, failure);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    void RenderCorrection(RenderTreeBuilder builder)
    {
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "wf-f");
        builder.AddMarkupContent(17, "<span>Purpose</span>\r\n            ");
        builder.OpenElement(18, "select");
        // The select value and each option value are both the enum's ToString name, so the current
        // purpose selects its option by name, and OnPurpose parses that name back.
        builder.AddAttribute(19, "value", Flow.Purpose.ToString());
        builder.AddAttribute(20, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPurpose));
        builder.AddAttribute(21, "aria-label", "Purpose");
        foreach (var purpose in ClaimDecisionWorkflow.Purposes)
        {
            builder.OpenElement(22, "option");
            builder.AddAttribute(23, "value", purpose.ToString());
            builder.AddContent(24, FundingPurposeText.Label(purpose));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(25, "\r\n        ");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "cdd-dates");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "wf-f");
        builder.AddMarkupContent(30, "<span>Service period starts</span>\r\n                ");
        builder.OpenComponent<DsDateField<string>>(31);
        // Dates go out as yyyy-MM-dd text and come back through DateTime.TryParse. Text that does
        // not parse, such as a cleared field, is ignored and Flow keeps its previous start.
        builder.AddComponentParameter(32, "Value", Flow.Start.ToString("yyyy-MM-dd"));
        builder.AddComponentParameter(33, "aria-label", "Service period starts");
        builder.AddComponentParameter(34, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            if (DateTime.TryParse(e.Value?.ToString(), out var start)) Flow.SetStart(start);
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(35, "\r\n            ");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "wf-f");
        builder.AddMarkupContent(38, "<span>and ends</span>\r\n                ");
        builder.OpenComponent<DsDateField<string>>(39);
        builder.AddComponentParameter(40, "Value", Flow.End.ToString("yyyy-MM-dd"));
        builder.AddComponentParameter(41, "aria-label", "Service period ends");
        builder.AddComponentParameter(42, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // Start and end are set one at a time through separate setters, so any rule that
            // relates the two has to be kept by Flow.
            if (DateTime.TryParse(e.Value?.ToString(), out var end)) Flow.SetEnd(end);
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(43, "\r\n        ");
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "wf-warn");
        builder.AddAttribute(46, "data-plain", "1");
        // The tag and Flow.CorrectionFoot stand under the correction fields as a fixed notice,
        // with no input of their own.
        builder.AddMarkupContent(47, "<span class=\"wf-tag\">Not here</span>");
        builder.OpenElement(48, "span");
        builder.AddContent(49, Flow.CorrectionFoot);
        builder.CloseElement();
        builder.CloseElement();
    }

    void RenderDecision(RenderTreeBuilder builder)
    {
        // Only Advance shows this notice, placed above the reason with the text of
        // Flow.AdvanceWhen.
        if (Flow.Scope == ClaimDecisionScope.Advance)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "wf-warn");
            builder.AddAttribute(52, "data-plain", "1");
            builder.AddMarkupContent(53, "<span aria-hidden=\"true\">↗</span>");
            builder.OpenElement(54, "span");
            builder.AddContent(55, Flow.AdvanceWhen);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "wf-f");
        builder.OpenElement(58, "span");
        builder.AddContent(59, ReasonLabel);
        builder.AddContent(60, " ");
        builder.AddMarkupContent(61, "<span class=\"wf-req\">Required</span>");
        builder.CloseElement();
        builder.AddMarkupContent(62, "\r\n            ");
        builder.OpenElement(63, "select");
        // The prompt option has a bare value attribute, which HTML reads as an empty value, so
        // while Flow.Reason is empty the select shows "Choose a reason".
        builder.AddAttribute(64, "value", Flow.Reason);
        builder.AddAttribute(65, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Flow.SetReason(e.Value?.ToString() ?? string.Empty)));
        builder.AddAttribute(66, "aria-label", ReasonLabel);
        builder.OpenElement(67, "option");
        builder.AddAttribute(68, "value");
        builder.AddContent(69, "Choose a reason");
        builder.CloseElement();
        foreach (var reason in Flow.Reasons)
        {
            builder.OpenElement(70, "option");
            builder.AddAttribute(71, "value", reason);
            builder.AddContent(72, reason);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Only Hold gets the look-again date field, marked Required, and an unparseable entry is
        // ignored just like the period dates.
        if (Flow.Scope == ClaimDecisionScope.Hold)
        {
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "wf-f");
            builder.AddMarkupContent(75, "<span>Look at it again on <span class=\"wf-req\">Required</span></span>\r\n                ");
            builder.OpenComponent<DsDateField<string>>(76);
            builder.AddComponentParameter(77, "Required", true);
            builder.AddComponentParameter(78, "Value", Flow.LookAgain.ToString("yyyy-MM-dd"));
            builder.AddComponentParameter(79, "aria-label", "Look at it again on");
            builder.AddComponentParameter(80, "style", "width:180px");
            builder.AddComponentParameter(81, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                if (DateTime.TryParse(e.Value?.ToString(), out var lookAgain)) Flow.SetLookAgain(lookAgain);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "wf-f");
        builder.OpenElement(84, "span");
        builder.AddContent(85, NoteLabel);
        builder.CloseElement();
        builder.AddMarkupContent(86, "\r\n            ");
        builder.OpenElement(87, "textarea");
        builder.AddAttribute(88, "rows", "5");
        builder.AddAttribute(89, "value", Flow.Note);
        // oninput is used instead of onchange, so Flow.Note and the DsGrammar below it update on
        // every keystroke rather than only when focus leaves the box.
        builder.AddAttribute(90, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Flow.SetNote(e.Value?.ToString() ?? string.Empty)));
        builder.AddAttribute(91, "aria-label", NoteAria);
        builder.AddAttribute(92, "placeholder", NotePlaceholder);
        builder.CloseElement();
        builder.AddMarkupContent(93, "\r\n            ");
        builder.OpenComponent<DsGrammar>(94);
        builder.AddComponentParameter(95, "Value", Flow.Note);
        builder.AddComponentParameter(96, "Label", NoteAria);
        builder.CloseComponent();
        builder.CloseElement();

        // Only Deny shows the "Final" tag with the text of Flow.DenyWarning, under the note.
        if (Flow.Scope == ClaimDecisionScope.Deny)
        {
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "wf-warn");
            builder.AddMarkupContent(99, "<span class=\"wf-tag\">Final</span>");
            builder.OpenElement(100, "span");
            builder.AddContent(101, Flow.DenyWarning);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Flow.IsPair)
        {
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "class", "wf-hint");
            // Flow.Claim.IrdClaim decides which side of the pair this claim is: true means this
            // claim is the part split from another claim, false means the other claim is that
            // part.
            builder.AddContent(104, Flow.Claim.IrdClaim
                ? "This is the part of another claim on the same invoice that the payee asked us to send to IRD, and that claim moves with it."
                : "The part of this invoice the payee asked us to send to IRD is a second claim, and it moves with this one.");
            builder.CloseElement();
        }
    }

    void RenderChecks(RenderTreeBuilder builder)
    {
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "cdd-checks");
        builder.OpenElement(107, "span");
        builder.AddAttribute(108, "class", "wf-hint");
        // The count picks singular or plural, so 1 gives "1 check on this claim" and 3 gives "3
        // checks on this claim".
        builder.AddContent(109, Flow.Checks.Count == 1 ? "1 check on this claim" : $"{Flow.Checks.Count} checks on this claim");
        builder.CloseElement();
        // Every check reuses the same sequence numbers and has no key, so across renders Blazor
        // matches check rows by their position in Flow.Checks.
        foreach (QueueCheck check in Flow.Checks)
        {
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "cdd-check");
            builder.AddMarkupContent(112, "<span aria-hidden=\"true\">▲</span>\r\n                    ");
            builder.OpenElement(113, "span");
            builder.OpenElement(114, "b");
            builder.AddContent(115, check.What);
            builder.CloseElement();
            builder.OpenElement(116, "span");
            builder.AddContent(117, check.Why);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    async Task OpenInvoiceAsync()
    {
        // The old message is cleared before the await, so the render Blazor runs while the open is
        // still pending already hides it.
        _invoiceFailure = null;
        try
        {
            await InvoiceWindows.OpenAsync(Popout, Files, Api, Flow.Claim, null);
        }
        catch (Exception ex)
        {
            // Any exception from the open is caught and kept as a message instead of escaping the
            // click handler, and it stays shown until the next attempt.
            _invoiceFailure = ex.ToUserMessage();
        }
    }

    void OnPurpose(ChangeEventArgs e)
    {
        // An unparseable value leaves the purpose as it is, so Flow.SetPurpose is only called with
        // a parsed FundingPurpose.
        if (Enum.TryParse(e.Value?.ToString(), out FundingPurpose p)) Flow.SetPurpose(p);
    }
}
