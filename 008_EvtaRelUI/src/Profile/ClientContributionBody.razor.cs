/*
 * Renders the form and history for a client's daily contribution, with all state held by the
 * ClientContributionWorkflow passed in. The date, amount and note fields push every change into
 * Flow through its setters. The form reads back what Flow derives: the parsed Amount, the SameDay
 * entry that would be replaced, the History and the IsBusy flag. The component keeps no fields of
 * its own. Each callback is bound to this component, so the form re-renders from Flow after every
 * change.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The client's daily contribution: its start date, amount and note, with what is recorded so far.
/// </summary>
public class ClientContributionBody : ComponentBase
{
    /// <summary>The contribution on foot.</summary>
    [Parameter, EditorRequired] public ClientContributionWorkflow Flow { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wf-sc");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "wf-f");
        builder.AddMarkupContent(4, "<span>Applies from <span class=\"wf-req\">Required</span></span>\r\n        ");
        builder.OpenComponent<DsDateField<string>>(5);
        builder.AddComponentParameter(6, "required", true);
        // The field gets the start date as a year-month-day string, not as a DateTime.
        builder.AddComponentParameter(7, "Value", Flow.FromDate.ToString("yyyy-MM-dd"));
        builder.AddComponentParameter(8, "style", "width:180px");
        builder.AddComponentParameter(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // A value that does not parse as a date, including a cleared field, leaves Flow's
            // start date unchanged.
            if (DateTime.TryParse(e.Value?.ToString(), out var day)) Flow.SetFromDate(day);
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n    ");

        builder.OpenElement(11, "label");
        builder.AddAttribute(12, "class", "wf-f");
        // Marked bad only when something other than spaces was typed and Flow could not turn it
        // into an Amount. For example, "abc" gives "1", while an empty or blank field gives "0".
        builder.AddAttribute(13, "data-bad",
            Flow.AmountText.Trim().Length > 0 && !Flow.Amount.HasValue ? "1" : "0");
        builder.AddMarkupContent(14, "<span>Amount a day <span class=\"wf-req\">Required</span></span>\r\n        ");
        builder.OpenElement(15, "input");
        builder.AddAttribute(16, "type", "text");
        builder.AddAttribute(17, "inputmode", "decimal");
        builder.AddAttribute(18, "placeholder", "48.51");
        // The input is bound to the raw text rather than the parsed amount, so text Flow cannot
        // parse still survives a re-render.
        builder.AddAttribute(19, "value", Flow.AmountText);
        builder.AddAttribute(20, "style", "width:180px");
        // oninput fires on each keystroke, so the data-bad flag follows the typing rather than
        // waiting for the field to lose focus.
        builder.AddAttribute(21, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Flow.SetAmount(e.Value?.ToString() ?? string.Empty)));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n    ");
        builder.AddMarkupContent(23, "<span class=\"wf-hint\">What the client pays towards their residential care each day, as DSS's payment notification shows it under Total Client Contrib.</span>\r\n    ");

        builder.OpenElement(24, "label");
        builder.AddAttribute(25, "class", "wf-f");
        builder.AddMarkupContent(26, "<span>Note</span>\r\n        ");
        builder.OpenElement(27, "textarea");
        // Caps the note at 500 characters in the browser only; Flow receives whatever the event
        // carries.
        builder.AddAttribute(28, "maxlength", "500");
        builder.AddAttribute(29, "placeholder", "For example: the benefit rates from 1 April");
        builder.AddAttribute(30, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Flow.SetNote(e.Value?.ToString() ?? string.Empty)));
        builder.AddContent(31, Flow.Note);
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n        ");
        builder.OpenComponent<DsGrammar>(33);
        builder.AddComponentParameter(34, "Value", Flow.Note);
        builder.AddComponentParameter(35, "Label", "Note on the contribution");
        builder.CloseComponent();
        builder.CloseElement();

        // The notice shows only when Flow reports an existing entry for the same start date,
        // naming its amount and day.
        if (Flow.SameDay is { } same)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "wf-notice");
            builder.AddContent(38, $"The {FundingText.Cents(same.DailyAmount)} a day from {ClientContributionWorkflow.Day(same.FromDate)} is replaced.");
            builder.CloseElement();
        }

        builder.AddMarkupContent(39, "<span class=\"wf-glab\">History</span>");
        // With no history recorded, a hint is shown instead of the list.
        if (Flow.History.Count == 0)
        {
            builder.AddMarkupContent(40, "<span class=\"wf-hint\">No contribution is recorded yet.</span>");
        }
        else
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "wf-list");
            builder.AddAttribute(43, "data-cards", "1");
            // The row sequence numbers are the same on every pass, so rows are matched by position
            // when the list changes.
            foreach (ClientContributionDto step in Flow.History)
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "wf-prow");
                builder.AddAttribute(46, "data-static", "1");

                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "wf-pn");
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "wf-pnm");
                builder.AddContent(51, FundingText.Cents(step.DailyAmount));
                builder.AddContent(52, " a day");
                builder.CloseElement();
                builder.AddMarkupContent(53, "\r\n                        ");
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "wf-pmeta");
                builder.AddContent(56, ClientContributionWorkflow.Span(step));
                // Only entries whose source is DSS get the tag; other sources add nothing.
                builder.AddContent(57, step.Source == ClientContributionSource.Dss ? " · from DSS" : "");
                // The author is appended only when the entry carries a name.
                builder.AddContent(58, step.CreatedByName is { } by ? " · " + by : "");
                builder.CloseElement();
                if (step.Note is { Length: > 0 } note)
                {
                    builder.OpenElement(59, "span");
                    builder.AddAttribute(60, "class", "wf-pmeta");
                    builder.AddContent(61, note);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(62, "\r\n                    ");

                builder.OpenElement(63, "button");
                builder.AddAttribute(64, "type", "button");
                builder.AddAttribute(65, "class", "ds-btn-control");
                // While Flow is busy, every Remove button is disabled, so only one removal can run
                // at a time.
                builder.AddAttribute(66, "disabled", Flow.IsBusy);
                builder.AddAttribute(67, "aria-label", "Remove the " + FundingText.Cents(step.DailyAmount) + " a day from " + ClientContributionWorkflow.Day(step.FromDate));
                // The lambda captures this iteration's step, so each button removes its own entry.
                // The returned task is awaited by the event callback, and the list re-renders when
                // it finishes.
                builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.RemoveAsync(step)));
                builder.AddContent(69, "Remove");
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
