/*
 * Renders a labelled group: the Lead fragment first, then one span per item with its value in bold
 * followed by its label, then the caption. Each item's Tone and Title go onto its span as
 * data-tone and title.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The strip at the top of an administration pane: what leads it (a view switch), its figures,
/// and the caption under them.
/// </summary>
public class AdminSummaryStrip : ComponentBase
{
    /// <summary>What a screen reader calls the strip.</summary>
    [Parameter] public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Items are drawn in list order; an item whose Tone or Title is null gets no attribute for it.
    /// </summary>
    [Parameter] public IReadOnlyList<StripStat> Items { get; set; } = Array.Empty<StripStat>();

    [Parameter] public string? Caption { get; set; }

    [Parameter] public RenderFragment? Lead { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-strip");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", Label);
        // A null Lead adds nothing before the figures.
        builder.AddContent(4, Lead);
        foreach (var item in Items)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "adm-stat");
            builder.AddAttribute(7, "data-tone", item.Tone);
            builder.AddAttribute(8, "title", item.Title);
            builder.OpenElement(9, "b");
            builder.AddContent(10, item.Value);
            builder.CloseElement();
            builder.AddContent(11, " " + item.Label);
            builder.CloseElement();
        }
        // A null or empty caption adds no span.
        if (Caption is { Length: > 0 } caption)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "adm-strip-cap");
            builder.AddContent(14, caption);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
