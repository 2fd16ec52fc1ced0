using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// The row-picking panel, change profile, help, about and the customiser share:
/// a small caps title and count that never scroll, a scrolling list of choices
/// under a faint band heading, and optional footer actions.
///
/// A choice is a <see cref="Item"/>, which reads itself: a label, an optional
/// mono trail for what it holds or costs, a tooltip, and a band the label's
/// ink hangs over. A <see cref="Group"/> is a heading over its choices; when
/// the group is <c>Pickable</c> the choice whose key matches
/// <see cref="Value"/> shows as chosen.
/// </summary>
/// <remarks>
/// Kept in step with <c>.sl-cap</c>, <c>.sl-list</c>, <c>.sl-dl</c>, <c>.sl-li</c>
/// and <c>.sl-foot</c> in shell.css, which size and colour these as the side
/// list shows in every theme.
/// </remarks>
public class DsPickList : ComponentBase
{
    /// <summary>
    /// The title is rendered as text and also lowered into the info tip's label, so "Columns" gives
    /// "About columns".
    /// </summary>
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;
    /// <summary>
    /// Null leaves the count span out; zero still shows as "0".
    /// </summary>
    [Parameter] public int? Count { get; set; }
    [Parameter] public string? About { get; set; }
    /// <summary>
    /// Groups render in list order; a group with no items is skipped whole, heading included.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<Group> Groups { get; set; } = [];

    /// <summary>
    /// The chosen choice's <see cref="Item.Key"/>; only meaningful when a group
    /// is pickable. Two-way bound with <see cref="ValueChanged"/>.
    /// </summary>
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }

    /// <summary>Footer actions, e.g. <c>Reset to classic</c> or <c>Done</c>.</summary>
    [Parameter] public RenderFragment? Foot { get; set; }

    /// <summary>Path actions, such as the up-next rail's <c>View all</c>.</summary>
    [Parameter] public RenderFragment? Actions { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per call site, not per loop pass, so every row reuses 17 to 34
    /// and the diff matches rows by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sl-cap");
        builder.OpenElement(2, "b");
        builder.AddContent(3, Title);
        builder.CloseElement();
        // The pattern match both tests for null and unwraps the value in one step.
        if (Count is int count)
        {
            builder.OpenElement(4, "span");
            builder.AddContent(5, count);
            builder.CloseElement();
        }
        // An empty string counts as no text, so the gap and the info tip are left out together.
        if (!string.IsNullOrEmpty(About))
        {
            builder.AddMarkupContent(6, "<span class=\"sl-gap\"></span>\r\n        ");
            builder.OpenComponent<DsInfoTip>(7);
            builder.AddComponentParameter(8, "Label", "About " + Title.ToLowerInvariant());
            builder.AddComponentParameter(9, "Text", About);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "sl-list");
        foreach (var group in Groups)
        {
            // Skipping here keeps a heading from standing over nothing.
            if (group.Items.Count == 0)
                continue;

            // A null or empty heading drops only the band row; the group's items still render.
            if (!string.IsNullOrEmpty(group.Heading))
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "sl-dl");
                builder.AddAttribute(15, "title", group.Title);
                builder.AddContent(16, group.Heading);
                builder.CloseElement();
            }

            foreach (var item in group.Items)
            {
                // Null Value never matches a key, so nothing shows as chosen until one is set;
                // duplicate keys in a pickable group all show as chosen together.
                bool chosen = group.Pickable && item.Key == Value;
                builder.OpenElement(17, "button");
                // type="button" stops the row from submitting an enclosing form.
                builder.AddAttribute(18, "type", "button");
                builder.AddAttribute(19, "class", "sl-li");
                // A null value makes Blazor leave the attribute off, so data-two appears only on
                // rows with a sub line.
                builder.AddAttribute(20, "data-two", item.Sub is null ? null : "1");
                builder.AddAttribute(21, "data-on", chosen ? "1" : "0");
                // aria-current is left off rather than set to "false" on rows that are not chosen.
                builder.AddAttribute(22, "aria-current", chosen ? "true" : null);
                builder.AddAttribute(23, "title", item.Title);
                builder.AddAttribute(24, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ValueChanged.InvokeAsync(item.Key)));
                builder.OpenElement(25, "span");
                builder.OpenElement(26, "b");
                // Class and data-band are both dropped when Band is null, so the band styling
                // hooks only on rows that name one.
                builder.AddAttribute(27, "class", item.Band is null ? null : "ds-band");
                builder.AddAttribute(28, "data-band", item.Band);
                builder.AddContent(29, item.Label);
                builder.CloseElement();
                if (item.Sub is not null)
                {
                    builder.OpenElement(30, "i");
                    builder.AddContent(31, item.Sub);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(32, "\r\n                ");
                builder.OpenElement(33, "em");
                // Note always gets an em, empty when null, so the trail column keeps its place
                // across rows.
                builder.AddContent(34, item.Note);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        // The footer renders inside the scrolling list, after the last group; Actions sits outside
        // it.
        builder.AddContent(35, Foot);
        builder.CloseElement();
        builder.AddMarkupContent(36, "\r\n");
        builder.AddContent(37, Actions);
    }

    /// <summary>One pickable row.</summary>
    /// <param name="Key">What <see cref="Value"/> is compared with.</param>
    /// <param name="Label">The row's text.</param>
    /// <param name="Note">
    /// A muted trail in the label's face, sized to what it holds or costs,
    /// <c>"16"</c> or <c>"3m"</c>.
    /// </param>
    /// <param name="Sub">A smaller face-stamp under the label, for joins.</param>
    /// <param name="Title">The row's tooltip, set on the whole row.</param>
    /// <param name="Band">
    /// Hangs the label's ink over a soft fixed hue from the <c>ds-band</c>
    /// vocabulary, <c>"yield"</c>, <c>"lead"</c> or <c>"gives-way"</c>.
    /// </param>
    public sealed record Item(
        string Key,
        string Label,
        string? Note = null,
        string? Sub = null,
        string? Title = null,
        string? Band = null);

    /// <summary>
    /// A heading over its choices. Set <c>Pickable</c> false for a group
    /// whose rows never show as chosen (the workspace, help page, about
    /// sections); <c>Title</c> is the heading's tooltip.
    /// </summary>
    public sealed record Group(
        string? Heading,
        IReadOnlyList<Item> Items,
        bool Pickable = true,
        string? Title = null);
}
