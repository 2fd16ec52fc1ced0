using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// DsSplit — fixed side column and a flexible main column
/// (styles in `.ds-split` / `.ds-split-side` / `.ds-split-main`; this
/// component only adds the side/main slot structure).
/// Slot container only — no state of its own; Side/Main are
/// RenderFragments projected into the two columns.
/// </summary>
public class DsSplit : ComponentBase
{
    /// <summary>The fixed side column (e.g. a DsSegmentScope or filter stack).</summary>
    [Parameter, EditorRequired] public RenderFragment? Side { get; set; }

    /// <summary>The flexible main column.</summary>
    [Parameter, EditorRequired] public RenderFragment? Main { get; set; }

    /// <summary>Accessible name for the side column (e.g. "Filters") when the column
    /// is a filter set.</summary>
    [Parameter] public string? SideLabel { get; set; }

    /// <summary>Extra class on the split container.</summary>
    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div"); // ds-split
        // A null Class leaves a trailing space ("ds-split "), which is harmless in a class list.
        __builder.AddAttribute(1, "class", "ds-split " + Class);

        __builder.OpenElement(2, "aside"); // ds-split-side
        __builder.AddAttribute(3, "class", "ds-split-side");
        // A null SideLabel makes Blazor omit aria-label, so the aside gets no accessible name.
        __builder.AddAttribute(4, "aria-label", SideLabel);
        __builder.AddContent(5, Side);
        __builder.CloseElement();

        __builder.AddMarkupContent(6, "\r\n    ");
        __builder.OpenElement(7, "div"); // ds-split-main
        __builder.AddAttribute(8, "class", "ds-split-main");
        __builder.AddContent(9, Main);
        __builder.CloseElement();

        __builder.CloseElement(); // ds-split
    }
}
