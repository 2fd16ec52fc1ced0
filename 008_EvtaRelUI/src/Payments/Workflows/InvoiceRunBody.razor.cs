/*
 * Renders the invoice-run form from an InvoiceRunWorkflow passed in as Flow. It reads every value
 * from that workflow and sends every edit back through its Pick, Set and SetNumber methods, so the
 * component keeps nothing between renders. The stream picker is drawn in every case. Below it, the
 * workflow's Loading flag and its Setup decide whether a loading note, the date and number fields,
 * or a refusal appears. Setup.UsesPaidTo chooses between one paid-up-to date and a From and To
 * pair, and every input is disabled while Flow.IsBusy is true.
 */
#nullable disable
using System;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Payments.Workflows;
/// <summary>
/// The body of an invoice run: the funder stream, the days it covers
/// and the funder's invoice number. It carries no state of its own;
/// the workflow holds it.
/// </summary>
public class InvoiceRunBody : ComponentBase
{
    /// <summary>
    /// Must be supplied by the parent, because every render reads from Flow and the component
    /// cannot draw without one.
    /// </summary>
    [Parameter, EditorRequired]
    public InvoiceRunWorkflow Flow { get; set; }

    /// <summary>
    /// Sequence numbers belong to a position in the source, not to an item. The option built in the
    /// loop reuses 8 to 11 on every pass, and Blazor's diff matches elements by these numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wf-sc");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "wf-f");
        builder.AddMarkupContent(4, "<span>Funder stream</span>\r\n        ");
        builder.OpenElement(5, "select");
        builder.AddAttribute(6, "disabled", Flow.IsBusy);
        // Each option's value is the InvoiceStream written as text, so Enum.Parse turns the chosen
        // text back into the same member before PickAsync receives it.
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Flow.PickAsync(Enum.Parse<InvoiceStream>(e.Value.ToString()))));
        foreach (var stream in InvoiceRunWorkflow.Streams)
        {
            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "value", (object)stream);
            // Blazor leaves out a boolean attribute whose value is false, so only the option that
            // matches Flow.Stream carries selected.
            builder.AddAttribute(10, "selected", stream == Flow.Stream);
            builder.AddContent(11, InvoiceRules.Label(stream));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n        ");
        builder.AddMarkupContent(13, "<span class=\"wf-hint\">One funder stream a run. The DSS residential sheets are on the DSS sheets tab, a month at a time.</span>");
        builder.CloseElement();

        // Loading is checked first, so while it is true the note shows even if a Setup is already
        // held.
        if (Flow.Loading)
        {
            builder.AddMarkupContent(14, "<span class=\"wf-hint\" role=\"status\">Reading what this stream is owed…</span>");
        }
        else if (Flow.Setup is { Refusal: null } setup)
        {
            // Reached only when Setup exists and has no refusal. UsesPaidTo decides the shape of
            // the period: a single cut-off date, or a From and To pair.
            if (setup.UsesPaidTo)
            {
                builder.OpenElement(15, "label");
                builder.AddAttribute(16, "class", "wf-f");
                builder.AddMarkupContent(17, "<span>Claims paid up to <span class=\"wf-req\">required</span></span>\r\n                ");
                builder.OpenComponent<DsDateField<string>>(18);
                builder.AddComponentParameter(19, "Required", true);
                // The date goes to the field as yyyy-MM-dd text; a null PaidTo passes a null value
                // and leaves the field empty.
                builder.AddComponentParameter(20, "Value", Flow.PaidTo?.ToString("yyyy-MM-dd"));
                builder.AddComponentParameter(21, "Disabled", Flow.IsBusy);
                builder.AddComponentParameter(22, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Flow.SetPaidTo(ParseDate(e.Value))));
                builder.CloseComponent();
                builder.AddMarkupContent(23, "\r\n                ");
                builder.AddMarkupContent(24, "<span class=\"wf-hint\">Every claim paid up to this day and not on a run yet goes on this one.</span>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "wf-two");

                builder.OpenElement(27, "label");
                builder.AddAttribute(28, "class", "wf-f");
                // The labels ask for a Monday and a Sunday, but nothing in this component checks
                // the weekday; whatever date is picked goes to the workflow.
                builder.AddMarkupContent(29, "<span>From (a Monday) <span class=\"wf-req\">required</span></span>\r\n                    ");
                builder.OpenComponent<DsDateField<string>>(30);
                builder.AddComponentParameter(31, "Required", true);
                builder.AddComponentParameter(32, "Value", Flow.PeriodStart?.ToString("yyyy-MM-dd"));
                builder.AddComponentParameter(33, "Disabled", Flow.IsBusy);
                builder.AddComponentParameter(34, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Flow.SetPeriodStart(ParseDate(e.Value))));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(35, "\r\n                ");

                builder.OpenElement(36, "label");
                builder.AddAttribute(37, "class", "wf-f");
                builder.AddMarkupContent(38, "<span>To (a Sunday) <span class=\"wf-req\">required</span></span>\r\n                    ");
                builder.OpenComponent<DsDateField<string>>(39);
                builder.AddComponentParameter(40, "Required", true);
                builder.AddComponentParameter(41, "Value", Flow.PeriodEnd?.ToString("yyyy-MM-dd"));
                builder.AddComponentParameter(42, "Disabled", Flow.IsBusy);
                builder.AddComponentParameter(43, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Flow.SetPeriodEnd(ParseDate(e.Value))));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "wf-f");
            builder.OpenElement(46, "span");
            builder.AddContent(47, "Funder invoice number ");
            // NumberRequired changes only the marker and the hint text below it; the input itself
            // is the same either way.
            if (setup.NumberRequired)
            {
                builder.AddMarkupContent(48, "<span class=\"wf-req\">required</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n            ");
            builder.OpenElement(50, "input");
            builder.AddAttribute(51, "type", "text");
            builder.AddAttribute(52, "value", Flow.Number);
            builder.AddAttribute(53, "disabled", Flow.IsBusy);
            builder.AddAttribute(54, "autocomplete", "off");
            // onchange fires when the field is committed rather than on each key, so
            // SetNumberAsync runs once per edit. A null value is turned into an empty string.
            builder.AddAttribute(55, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetNumberAsync(e.Value?.ToString() ?? string.Empty)));
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n            ");
            builder.OpenElement(57, "span");
            builder.AddAttribute(58, "class", "wf-hint");
            builder.AddContent(59, setup.NumberRequired
                ? "The number the funder issued for this invoice."
                : "The number the funder issued, if you have it. It can be added on the run before it is invoiced.");
            builder.CloseElement();
            builder.CloseElement();

            // Clash can be null, and the == true test treats a null Clash the same as no clash.
            if (Flow.Clash?.Clash == true)
            {
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "wf-warn");
                builder.AddAttribute(62, "role", "status");
                builder.AddContent(63, "Already used: ");
                builder.AddContent(64, Flow.Clash.Line);
                builder.CloseElement();
            }

            var warning = setup.ContractWarning;
            if (!string.IsNullOrEmpty(warning))
            {
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "wf-warn");
                builder.AddAttribute(67, "role", "status");
                builder.AddContent(68, warning);
                builder.CloseElement();
            }

            var draft = setup.OpenDraftReference;
            if (!string.IsNullOrEmpty(draft))
            {
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "wf-hint");
                builder.AddContent(71, draft);
                builder.AddContent(72, " is a draft on this stream already. Generating replaces it; nothing on it has been invoiced.");
                builder.CloseElement();
            }
        }
        else
        {
            // Reached when Setup is null or carries a refusal. With a null Setup and no loading,
            // only the stream picker is shown.
            var refusal = Flow.Setup?.Refusal;
            if (!string.IsNullOrEmpty(refusal))
            {
                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "wf-warn");
                builder.AddAttribute(75, "role", "alert");
                builder.AddContent(76, refusal);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Reads the date field's text and keeps only the date part. Null, empty or unparseable text
    /// gives null, which the Set methods receive as a cleared date.
    /// </summary>
    private static DateTime? ParseDate(object value) =>
        DateTime.TryParse(value?.ToString(), out var d) ? d.Date : null;
}
