using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Shell;

/// <summary>
/// One bottom bar's tooltip: the control's name, with its measurement and
/// keyboard shortcut where it has them.
/// </summary>
public partial class CaptionTip : ComponentBase
{
    /// <summary>The control's name, the tooltip's heading.</summary>
    [Parameter, EditorRequired] public string Name { get; set; } = "";

    /// <summary>Measurement, when the caption has one.</summary>
    [Parameter] public string? Line { get; set; }

    /// <summary>Keyboard shortcut, when the control has one.</summary>
    [Parameter] public string? Key { get; set; }

    /// <summary>Arrow at the right edge, for the control at the bar's end.</summary>
    [Parameter] public bool End { get; set; }

    /// <summary>
    /// The <c>data-button</c> value of the control above, the address a live
    /// rename looks it up by. A label nothing moves is written without one.
    /// </summary>
    [Parameter] public string? Button { get; set; }

    /// <summary>The shell's naming source, where it has one to speak of.</summary>
    [CascadingParameter] public CaptionNames? Names { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The visible label is written only when a button key is given and the naming source shows
        // it; otherwise only the hidden tip renders.
        if (Button is { } button && Names?.Shows(button) == true)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "ds-caption-popout-label ds-caption-name");
            // Hidden from screen readers because the control itself carries the accessible name;
            // this copy is visual only.
            builder.AddAttribute(2, "aria-hidden", "true");
            builder.OpenComponent<CentreName>(3);
            builder.AddComponentParameter(4, nameof(CentreName.Text), Name);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "ds-caption-tip");
        // A null value leaves the attribute off entirely, so only the end control gets data-side.
        builder.AddAttribute(7, "data-side", End ? "end" : null);
        builder.AddAttribute(8, "aria-hidden", "true");
        builder.OpenElement(9, "b");
        builder.AddContent(10, Name);
        builder.CloseElement();
        // Empty and null both skip the measurement line, so an empty string never renders a blank
        // span.
        if (!string.IsNullOrEmpty(Line))
        {
            builder.OpenElement(11, "span");
            builder.AddContent(12, Line); builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(Key))
        {
            builder.OpenElement(13, "kbd");
            builder.AddContent(14, Key); builder.CloseElement();
        }
        builder.CloseElement();
    }
}
