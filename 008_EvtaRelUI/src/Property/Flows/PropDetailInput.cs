/*
 * Renders one labelled field for a detail value and picks the control from Type: a date field, a
 * number box, a yes/no select, or a text box for any other kind. It keeps no copy of the value.
 * What it shows comes from Value on each render, and every change is handed to Changed as text, so
 * the parent must store it and pass it back. Each control reports on its change event, not on
 * every keystroke.
 */
using Raldalio.Application.DTOs.Property;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Property.Flows;

/// <summary>One detail to enter — one input, chosen by kind so a date,
/// a number and a yes/no are not all given a line to write on. Each change
/// is passed on as text.</summary>
public class PropDetailInput : ComponentBase
{
    [Parameter, EditorRequired] public string Name { get; set; } = "";

    [Parameter]
    public PropertyDetailType Type { get; set; }

    /// <summary>The value as it stands.</summary>
    [Parameter]
    public string Value { get; set; }

    /// <summary>A hint for the detail, shown small beside its name.</summary>
    [Parameter]
    public string Hint { get; set; }

    /// <summary>Shows a text value in a monospaced face, as for an ident.</summary>
    [Parameter]
    public bool Mono { get; set; }

    /// <summary>
    /// Raised once for each committed change from whichever control is shown.
    /// </summary>
    [Parameter]
    public EventCallback<string> Changed { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "pf-fld");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "pf-lbl");
        builder.AddContent(4, Name);
        builder.AddContent(5, " ");
        builder.OpenElement(6, "i");
        // Hint goes into the italic element even when it is null, which leaves that element empty.
        builder.AddContent(7, Hint);
        builder.CloseElement();
        builder.CloseElement();

        switch (Type)
        {
            case PropertyDetailType.Date:
                builder.OpenComponent<DsDateField<string>>(8);
                builder.AddComponentParameter(9, "class", "pf-inp");
                // The date field gets the value cut to year-month-day form; text that does not
                // parse, including null or empty, shows as empty.
                builder.AddComponentParameter(10, "Value", DateOnly(Value));
                builder.AddComponentParameter(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangedAsync));
                builder.CloseComponent();
                break;
            case PropertyDetailType.Number:
                builder.OpenElement(12, "input");
                builder.AddAttribute(13, "class", "pf-inp");
                builder.AddAttribute(14, "type", "number");
                builder.AddAttribute(15, "inputmode", "decimal");
                builder.AddAttribute(16, "value", Value);
                builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangedAsync));
                builder.CloseElement();
                break;
            case PropertyDetailType.YesNo:
                builder.OpenElement(18, "select");
                builder.AddAttribute(19, "class", "pf-inp");
                builder.AddAttribute(20, "value", Value);
                builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangedAsync));
                builder.OpenElement(22, "option");
                // A bare value attribute gives this option an empty value, so choosing it sends an
                // empty string rather than the label text.
                builder.AddAttribute(23, "value");
                builder.AddContent(24, "Not recorded");
                builder.CloseElement();
                builder.AddMarkupContent(25, "\r\n                ");
                builder.OpenElement(26, "option");
                builder.AddAttribute(27, "value", "Yes");
                builder.AddContent(28, "Yes");
                builder.CloseElement();
                builder.AddMarkupContent(29, "\r\n                ");
                builder.OpenElement(30, "option");
                builder.AddAttribute(31, "value", "No");
                builder.AddContent(32, "No");
                builder.CloseElement();
                builder.CloseElement();
                break;
            // Text and any kind not named above fall through to a plain text box.
            default:
                builder.OpenElement(33, "input");
                // Mono only affects this branch; the other controls never get the monospaced
                // class.
                builder.AddAttribute(34, "class", "pf-inp " + (Mono ? "pf-mono" : null));
                builder.AddAttribute(35, "type", "text");
                builder.AddAttribute(36, "value", Value);
                builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangedAsync));
                builder.CloseElement();
                break;
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A null event value is passed on as an empty string, so Changed never receives null.
    /// </summary>
    private Task OnChangedAsync(ChangeEventArgs e) =>
        Changed.InvokeAsync(e.Value?.ToString() ?? string.Empty);

    /// <summary>
    /// Parses with DateTime.TryParse in the current culture and drops any time part; a parse
    /// failure yields an empty string rather than an error.
    /// </summary>
    private static string DateOnly(string v) =>
        DateTime.TryParse(v, out var d) ? d.ToString("yyyy-MM-dd") : "";
}
