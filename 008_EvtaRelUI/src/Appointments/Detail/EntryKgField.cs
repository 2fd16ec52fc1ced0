using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// One labelled entry of the kilometres section: free text, or a number with Decimals places when Numeric
/// (Digits, "5,1", is the figure's width and places, carried for the input's pattern).
/// </summary>
public class EntryKgField : ComponentBase
{
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Numeric { get; set; }
    [Parameter] public int Decimals { get; set; }
    [Parameter] public string? Digits { get; set; }
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "label");
        __builder.AddAttribute(1, "class", "avd-f");
        __builder.OpenElement(2, "span");
        __builder.AddContent(3, Label);
        __builder.CloseElement();
        __builder.OpenElement(4, "input");
        __builder.AddAttribute(5, "type", Numeric ? "number" : "text");
        __builder.AddAttribute(6, "inputmode", Numeric ? "decimal" : null);
        __builder.AddAttribute(7, "step", Numeric ? (Decimals > 0 ? Math.Pow(10, -Decimals).ToString(System.Globalization.CultureInfo.InvariantCulture) : "1") : null);
        __builder.AddAttribute(8, "data-digits", Digits);
        __builder.AddAttribute(9, "value", Value);
        __builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ValueChanged.InvokeAsync(e.Value?.ToString())));
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
