/*
 * Renders one panel of the provider edit workflow, picked by its Scope and Step: the legal
 * identity panel, the bank account entry (step 1), the bank review (any other step) or, for any
 * other scope, the payment advice panel. The branches are tested in that order and each returns,
 * so only one panel is built per render. Every text box passes its text to a setter on the flow on
 * each keystroke, and values the flow works out, such as IrdError, BankLine, Gate and
 * BankChangeLines, are read back on the next render. Only the proof-size error is held here.
 */
#nullable enable
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding.Workflows;

/// <summary>
/// Renders the panel of a <see cref="ProviderEditWorkflow"/> that its scope and step select:
/// the provider's identity, its bank account (entry, then review), or its payment advice.
/// </summary>
/// <remarks>
/// The workflow owns the state and the validation; this component only shows it and feeds
/// every edit straight back to it.
/// </remarks>
public class ProviderEditBody : ComponentBase
{
    /// <summary>Largest proof file read from the browser: 20 MB.</summary>
    private const long MaxProofBytes = 20L * 1024 * 1024;

    /// <summary>
    /// The only state the component keeps. It is set when a picked file is over the limit and
    /// cleared when a file within it is picked. While it is set, it replaces the file name in the
    /// proof label.
    /// </summary>
    private string? _proofError;

    /// <summary>
    /// BuildRenderTree reads Flow without a null check, so rendering without this parameter throws
    /// on the first line.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public ProviderEditWorkflow Flow { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Legal is tested before Step is looked at, so the legal panel shows whatever the step is.
        if (Flow.Scope == ProviderScope.Legal)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wf-sc");
            // The numbers 2 to 5 and 19 become region numbers in TextField, so the inner numbers 0
            // to 14 of each field never clash with this method's own.
            TextField(builder, 2, "Legal name", true, Flow.LegalName, v => Flow.SetLegalName(v));
            TextField(builder, 3, "Trading as", false, Flow.TradingName, v => Flow.SetTradingName(v));
            TextField(builder, 4, "NZBN", false, Flow.Nzbn, v => Flow.SetNzbn(v), mono: true);
            // Passing a bool always sets data-bad: "1" with the flow's error as the hint, or "0"
            // with the standing text.
            TextField(builder, 5, "IRD number", true, Flow.IrdNumber, v => Flow.SetIrdNumber(v),
                mono: true, width: "160px",
                hint: Flow.IrdError ?? "Checked with IR's check digit as you type. A number that fails is refused here, on the number.",
                bad: Flow.IrdError != null);

            // A button rather than a checkbox. data-on and aria-pressed both mirror GstRegistered,
            // and a click calls ToggleGst with nothing read from the event.
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "wf-tog");
            builder.AddAttribute(9, "data-on", Flow.GstRegistered ? "1" : "0");
            builder.AddAttribute(10, "aria-pressed", Flow.GstRegistered ? "true" : "false");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Flow.ToggleGst));
            builder.AddMarkupContent(12, "<span class=\"wf-chk\"></span> ");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "wf-pn");
            builder.AddMarkupContent(15, "<span class=\"wf-ot\">GST registered</span>");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "wf-od");
            // For example, a claim of 230 holds 230 × 3 / 23 = 30 of GST.
            builder.AddContent(18, "On means three twenty-thirds of every claim paid to the provider is GST, shown separately on the statement. Off means no GST on any of them.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            TextField(builder, 19, "Registered address", false, Flow.RegisteredAddress, v => Flow.SetRegisteredAddress(v));
            builder.CloseElement();
            return;
        }

        // This must come before the plain Bank test below, which takes every other bank step as
        // the review.
        if (Flow.Scope == ProviderScope.Bank && Flow.Step == 1)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "wf-sc");
            TextField(builder, 22, "Account name", true, Flow.AccountName, v => Flow.SetAccountName(v));
            // A missing BankLine becomes an empty string, which is not null, so TextField still
            // adds the hint span, just empty.
            TextField(builder, 23, "Account number", true, Flow.AccountNumber, v => Flow.SetAccountNumber(v),
                mono: true, width: "220px", hint: Flow.BankLine ?? "");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "wf-f");
            builder.AddMarkupContent(26, "<span>Proof of the account <span class=\"wf-req\">Required</span></span> ");
            builder.OpenElement(27, "label");
            builder.AddAttribute(28, "class", "wf-hint");
            builder.AddAttribute(29, "style", "display:grid;gap:4px");
            // The label shows the size error first, then the attached file's name, then the
            // guidance. A later good pick clears the error, so the name shows again.
            builder.AddContent(30, _proofError ?? Flow.ProofFileName ?? "The bank's confirmation — a statement header or a letter naming the account.");
            builder.AddMarkupContent(31, " ");
            // The picker sits inside the label, so clicking the label text also opens it.
            builder.OpenComponent<InputFile>(32);
            builder.AddComponentParameter(33, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnProofPicked));
            builder.AddComponentParameter(34, "aria-label", "Attach proof of the account");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Gate is read once into a local. When it is not null, its text appears under a
            // "Needed" tag.
            var gate = Flow.Gate;
            if (gate != null)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "wf-warn");
                builder.AddAttribute(37, "data-plain", "1");
                builder.AddMarkupContent(38, "<span class=\"wf-tag\">Needed</span>");
                builder.OpenElement(39, "span");
                builder.AddContent(40, gate);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        if (Flow.Scope == ProviderScope.Bank)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "wf-sc");
            builder.AddMarkupContent(43, "<span class=\"wf-hint\">On save</span> ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "wf-dchg");
            // Each change line gets the same sequence numbers on every pass, which the render tree
            // allows inside a loop.
            foreach (var line in Flow.BankChangeLines)
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "wf-dline");
                builder.AddMarkupContent(48, "<span class=\"wf-eq\">›</span>");
                builder.OpenElement(49, "span");
                builder.AddContent(50, line);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(51, "<div class=\"wf-warn\"><span class=\"wf-tag\">Check</span><span>Compare the account name and number with the bank's confirmation attached, character by character. This is the one account every client's provider money goes to.</span></div>");
            builder.CloseElement();
            return;
        }

        // Any scope other than Legal or Bank ends up here.
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "wf-sc");
        TextField(builder, 54, "Payment advice to", true, Flow.RemittanceEmail, v => Flow.SetRemittanceEmail(v));
        TextField(builder, 55, "Accounts phone", false, Flow.AccountsPhone, v => Flow.SetAccountsPhone(v),
            mono: true, width: "160px");
        TextField(builder, 56, "Invoice reference", false, Flow.InvoiceReference, v => Flow.SetInvoiceReference(v),
            mono: true, hint: "The reference printed on a claim paid to the provider. {client code} is replaced with the client's code.");
        builder.CloseElement();
    }

    /// <summary>
    /// One labelled text box whose caption is also its accessible name, with an optional hint
    /// beneath it and an optional bad/good marker on the field.
    /// </summary>
    private void TextField(RenderTreeBuilder builder, int sequence, string caption, bool required, string? value,
        Action<string> set, bool mono = false, string? width = null, string? hint = null, bool? bad = null)
    {
        // The region gives each call its own sequence space, which is why every field can reuse 0
        // to 14.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wf-f");
        // With bad null, no data-bad attribute is written at all. This differs from false, which
        // writes "0".
        if (bad is bool isBad)
            builder.AddAttribute(2, "data-bad", isBad ? "1" : "0");
        builder.AddMarkupContent(3, required
            ? $"<span>{caption} <span class=\"wf-req\">Required</span></span> "
            : $"<span>{caption}</span> ");
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "type", "text");
        if (mono)
            builder.AddAttribute(6, "data-mono", "1");
        // The box shows whatever the flow holds at each render, so a setter that changes or
        // refuses the text decides what stays on screen.
        builder.AddAttribute(7, "value", value);
        // oninput fires on every keystroke, not on leaving the box. A null event value becomes an
        // empty string, so the setter is never handed null.
        builder.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value?.ToString() ?? string.Empty)));
        builder.AddAttribute(9, "aria-label", caption);
        if (width != null)
            builder.AddAttribute(10, "style", $"width:{width}");
        builder.CloseElement();
        if (hint != null)
        {
            builder.AddMarkupContent(11, " ");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "wf-hint");
            builder.AddContent(14, hint);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Created with this as the receiver, the callback re-renders after the task ends, so a size
    /// error set here appears without further calls.
    /// </summary>
    private async Task OnProofPicked(InputFileChangeEventArgs e)
    {
        var file = e.File;
        // OpenReadStream refuses a file larger than MaxProofBytes by throwing while it is read, so
        // nothing past 20 MB is ever attached to the flow. Such a file is not read but told of.
        if (file.Size > MaxProofBytes)
        {
            _proofError = "That file is larger than 20 MB and was not attached. Choose a smaller file.";
            return;
        }
        _proofError = null;
        using var stream = file.OpenReadStream(MaxProofBytes);
        // The whole file, up to 20 MB, is copied into memory and handed over as one array.
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer);
        Flow.AttachProof(file.Name, buffer.ToArray());
    }
}
