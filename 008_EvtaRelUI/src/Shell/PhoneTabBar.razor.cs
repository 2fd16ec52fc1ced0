/*
 * Renders a bottom navigation bar with one button per entry in Items, each showing an icon, a
 * label and, when positive, a waiting count. The button whose Key matches Current is marked as the
 * current page. Clicking a button only hands its Key to OnGo. The parent has to update Current for
 * the highlight to move.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Shell;

/// <summary>The bottom tab bar.</summary>
public class PhoneTabBar : ComponentBase
{
    [Parameter, EditorRequired] public IReadOnlyList<DsShellRail.RailItem> Items { get; set; } = Array.Empty<DsShellRail.RailItem>();

    [Parameter] public string? Current { get; set; }

    [Parameter] public EventCallback<string> OnGo { get; set; }

    /// <summary>
    /// Folds the count into the spoken label because the visible badge is aria-hidden. For example,
    /// label "Inbox" with Count 3 reads "Inbox, 3 waiting", while a null or non-positive count
    /// leaves just "Inbox".
    /// </summary>
    private static string Aria(DsShellRail.RailItem item) =>
        item.Count is > 0 ? $"{item.Label}, {item.Count} waiting" : item.Label;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "ph-tabs");
        builder.AddAttribute(2, "aria-label", "Main");
        foreach (var item in Items)
        {
            // A null Current matches no key, so no tab is marked.
            var current = item.Key == Current;
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "ph-tab");
            // A null attribute value makes Blazor omit the attribute, so only the matching tab
            // carries aria-current.
            builder.AddAttribute(6, "aria-current", current ? "page" : null);
            builder.AddAttribute(7, "aria-label", Aria(item));
            // The foreach variable is fresh on each iteration, so each button's closure sends its
            // own item's Key.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGo.InvokeAsync(item.Key)));

            builder.OpenComponent<DsStrokeIcon>(9);
            builder.AddComponentParameter(10, "Kind", item.Icon);
            builder.AddComponentParameter(11, "Size", "22px");
            builder.AddComponentParameter(12, "StrokeWidth", 1.6);
            builder.CloseComponent();
            builder.AddMarkupContent(13, " ");

            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "ph-tab-label");
            builder.AddContent(16, item.Label);
            builder.CloseElement();

            // Uses the same positive-only test as Aria, so the badge and the spoken count appear
            // together.
            if (item.Count is > 0)
            {
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "ph-tab-count");
                builder.AddAttribute(19, "aria-hidden", "true");
                builder.AddContent(20, item.Count);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
