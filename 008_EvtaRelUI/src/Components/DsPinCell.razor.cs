using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// The pushpin a list row's pin column holds.
/// </summary>
/// <remarks>
/// Inside an anchored list (the side list, the lists tile), clicking the pin
/// must toggle the pin, not open the record, so the pin is marked
/// <c>dsg-press</c>, its clicks neither propagate to the row nor run the
/// default action, and its double-clicks do not reach the row either. The pin
/// reads in theme ink: filled while pinned, outlined otherwise.
/// </remarks>
public class DsPinCell : ComponentBase
{
    /// <summary>True when the row's record is pinned to Up next.</summary>
    [Parameter] public bool Pinned { get; set; }

    /// <summary>The row pins or un-pins its record; the parent flips and saves
    /// <see cref="Pinned"/>.</summary>
    [Parameter] public EventCallback OnToggle { get; set; }

    /// <summary>Whether the pin shows at all; off it renders nothing.</summary>
    [Parameter] public bool Shown { get; set; } = true;

    /// <summary>What the row labels itself as; the aria-label names it so a
    /// screen reader says which row "Pin" pins.</summary>
    [Parameter] public string Name { get; set; } = "this row";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any frame renders nothing at all, not even an empty span.
        if (!Shown)
            return;

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "dsg-press ds-pin");
        builder.AddAttribute(2, "role", "button");
        // tabindex 0 puts the span in the tab order, since a span is not focusable on its own.
        builder.AddAttribute(3, "tabindex", "0");
        // bool.ToString gives "True" or "False"; ARIA wants lower case.
        builder.AddAttribute(4, "aria-pressed", Pinned.ToString().ToLowerInvariant());
        builder.AddAttribute(5, "aria-label", Pinned ? "Unpin " + Name + " from Up next" : "Pin " + Name + " to Up next");
        builder.AddAttribute(6, "title", Pinned ? "Unpin from Up next" : "Pin to Up next");
        // Null removes data-on, so an unpinned pin carries no attribute rather than "false".
        builder.AddAttribute(7, "data-on", Pinned ? "true" : null);
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggle));
        // Stopping propagation keeps the row's own click handler from opening the record when the
        // pin is clicked.
        builder.AddEventStopPropagationAttribute(9, "onclick", true);
        builder.AddEventPreventDefaultAttribute(10, "onclick", true);
        // A double-click is two clicks plus dblclick; the click stops already cover the first two,
        // this covers the third.
        builder.AddEventStopPropagationAttribute(11, "ondblclick", true);
        builder.OpenElement(12, "svg");
        builder.AddAttribute(13, "width", "14");
        builder.AddAttribute(14, "height", "14");
        builder.AddAttribute(15, "viewBox", "0 0 16 16");
        // Fill follows the state; the stroke stays currentColor so the outline reads in theme ink
        // either way.
        builder.AddAttribute(16, "fill", Pinned ? "currentColor" : "none");
        builder.AddAttribute(17, "stroke", "currentColor");
        builder.AddAttribute(18, "stroke-width", "1.4");
        builder.AddAttribute(19, "stroke-linejoin", "round");
        builder.AddAttribute(20, "stroke-linecap", "round");
        builder.AddAttribute(21, "aria-hidden", "true");
        builder.AddAttribute(22, "focusable", "false");
        builder.AddMarkupContent(23, "<path d=\"M6 2.6h4l-.6 4 2.1 2.2H4.5L6.6 6.6z\"></path>\r\n            <path d=\"M8 8.8v4.6\"></path>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
