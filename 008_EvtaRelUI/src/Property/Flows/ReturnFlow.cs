/*
 * Records the return of one item, taken from Item, with an outcome, a date and a free-text reason.
 * The four outcome cards set _outcome, which drives the reason field's label and placeholder and
 * whether Return is enabled. Any outcome other than Returned needs a non-blank reason. The
 * textarea updates _reason on every input, so the button state and the DsGrammar check follow
 * typing live. On done, ReturnAsync sends the item id, outcome, date and trimmed reason through
 * RunAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Property;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Flows;

/// <summary>
/// Returns a single item with one of four outcomes: returned, damaged, lost or not returned.
/// </summary>
public class ReturnFlow : PropFlowBase
{
    /// <summary>
    /// Preselected, so a clean return needs no card click.
    /// </summary>
    private PropertyReturnOutcome _outcome = PropertyReturnOutcome.Returned;
    /// <summary>
    /// Set to Ctx.Today in OnInitialized and replaced whenever the date field changes.
    /// </summary>
    private DateTime _date;
    /// <summary>
    /// Starts as an empty string, so the Trim calls in CanReturn and ReturnAsync work before any
    /// typing.
    /// </summary>
    private string _reason = "";

    /// <summary>The outcomes offered, each with a line saying what it does to the item.</summary>
    private IEnumerable<(PropertyReturnOutcome Code, string Label, string Does)> Outcomes(PropertyItemRowDto item) => new[]
    {
        (PropertyReturnOutcome.Returned, "Returned", $"Back into store{Index.AtOffice(item.OfficeId, "at")}"),
        (PropertyReturnOutcome.Damaged, "Returned damaged", "Goes to Repairing"),
        (PropertyReturnOutcome.Lost, "Returned lost", "Marked Lost"),
        (PropertyReturnOutcome.NotReturned, "Not returned", "Marked Lost"),
    };

    /// <summary>The field is required on the loss paths and optional on a clean return.</summary>
    private string Placeholder => _outcome switch
    {
        PropertyReturnOutcome.Returned => "Optional",
        PropertyReturnOutcome.Damaged => "Cracked screen",
        _ => "Left at a client’s house, not recovered",
    };

    /// <summary>
    /// Returned may be sent with no reason, while every other outcome needs at least one
    /// non-whitespace character. Example: Damaged with "   " trims to length 0, so the button stays
    /// disabled.
    /// </summary>
    private bool CanReturn => _outcome == PropertyReturnOutcome.Returned || _reason.Trim().Length > 0;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Item comes from the base class. When it is null nothing is rendered, including the
        // footer.
        var item = Item;
        if (item is not null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pf-body");
            __builder.OpenComponent<PropSubject>(2);
            __builder.AddComponentParameter(3, "Item", RuntimeHelpers.TypeCheck<PropertyItemRowDto>(item));
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n        ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "pf-fld");
            __builder.AddMarkupContent(7, "<span class=\"pf-lbl\">How it came back</span>\r\n            ");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "pf-cards");
            __builder.AddAttribute(10, "role", "group");
            __builder.AddAttribute(11, "aria-label", "How it came back");
            // Each card shows the outcome label and a line describing its effect on the item. For
            // Returned, that line includes the office text from Index.AtOffice.
            foreach (var (Code, Label, Does) in Outcomes(item))
            {
                {
                    // Local copy captured by the click handler, so each card selects its own
                    // outcome.
                    var o = Code;
                    __builder.OpenElement(12, "button");
                    __builder.AddAttribute(13, "type", "button");
                    __builder.AddAttribute(14, "class", "pf-card");
                    // data-on and aria-pressed both mirror whether this card is the current
                    // outcome.
                    __builder.AddAttribute(15, "data-on", _outcome == o ? "1" : "0");
                    __builder.AddAttribute(16, "aria-pressed", _outcome == o ? "true" : "false");
                    __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _outcome = o));
                }
                __builder.OpenElement(18, "b");
                __builder.AddContent(19, Label);
                __builder.CloseElement();
                __builder.OpenElement(20, "span");
                __builder.AddAttribute(21, "class", "pf-k");
                __builder.AddContent(22, Does);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n        ");
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "pf-g2");
            __builder.OpenElement(26, "label");
            __builder.AddAttribute(27, "class", "pf-fld");
            __builder.AddMarkupContent(28, "<span class=\"pf-lbl\">Date</span>\r\n                ");
            __builder.OpenComponent<DsDateField<string>>(29);
            __builder.AddComponentParameter(30, "class", "pf-inp");
            __builder.AddComponentParameter(31, "Value", DateValue(_date));
            __builder.AddComponentParameter(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _date = ParseDate(e.Value, _date)));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\r\n        ");
            __builder.OpenElement(34, "label");
            __builder.AddAttribute(35, "class", "pf-fld");
            __builder.OpenElement(36, "span");
            __builder.AddAttribute(37, "class", "pf-lbl");
            // Switches to "What happened" for any outcome other than Returned, matching the rule
            // in CanReturn that those outcomes need a reason.
            __builder.AddContent(38, _outcome == PropertyReturnOutcome.Returned ? "Note" : "What happened");
            __builder.CloseElement();
            __builder.AddMarkupContent(39, "\r\n            ");
            __builder.OpenElement(40, "textarea");
            __builder.AddAttribute(41, "class", "pf-inp");
            __builder.AddAttribute(42, "rows", "3");
            __builder.AddAttribute(43, "placeholder", Placeholder);
            __builder.AddAttribute(44, "value", BindConverter.FormatValue(_reason));
            // Binding on oninput rather than onchange updates _reason on each keystroke, so the
            // footer's CanDone and DsGrammar re-evaluate while the user types.
            __builder.AddAttribute(45, "oninput", EventCallback.Factory.CreateBinder<string?>(this, __value => _reason = __value, _reason));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\r\n        ");
            __builder.OpenComponent<DsGrammar>(47);
            __builder.AddComponentParameter(48, "Value", RuntimeHelpers.TypeCheck<string>(_reason));
            // DsGrammar gets the same label as the field above, so both change together with the
            // outcome.
            __builder.AddComponentParameter(49, "Label", RuntimeHelpers.TypeCheck<string>(_outcome == PropertyReturnOutcome.Returned ? "Note" : "What happened"));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\r\n    ");
            __builder.OpenComponent<PropFlowFoot>(51);
            __builder.AddComponentParameter(52, "Label", RuntimeHelpers.TypeCheck<string>("Return"));
            // Enabled only when CanReturn holds.
            __builder.AddComponentParameter(53, "CanDone", RuntimeHelpers.TypeCheck<bool>(CanReturn));
            __builder.AddComponentParameter(54, "Busy", RuntimeHelpers.TypeCheck<bool>(Busy));
            __builder.AddComponentParameter(55, "Problem", RuntimeHelpers.TypeCheck<string?>(Problem));
            // The lambda passes the item captured at render time to ReturnAsync.
            __builder.AddComponentParameter(56, "OnDone", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, () => ReturnAsync(item))));
            __builder.AddComponentParameter(57, "OnCancel", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, Ctx.Cancel)));
            __builder.CloseComponent();
        }
    }

    /// <summary>
    /// Snapshot of the three entered values for the base class.
    /// </summary>
    protected override object Typing() => new { _outcome, _date, _reason };

    protected override void OnInitialized()
    {
        // The date starts as today before the first render.
        _date = Ctx.Today;
    }

    /// <summary>
    /// The reason is trimmed before sending, and blank or whitespace-only text goes out as null.
    /// Example: "  cracked screen " is sent as "cracked screen".
    /// </summary>
    private Task ReturnAsync(PropertyItemRowDto item) => RunAsync(() => Api.ReturnPropertyAsync(new ReturnPropertyRequest
    {
        ItemId = item.Id,
        Outcome = _outcome,
        Date = _date,
        Reason = _reason.Trim().Length > 0 ? _reason.Trim() : null,
    }));
}
