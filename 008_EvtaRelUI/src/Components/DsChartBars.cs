using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// Horizontal bars for a small fixed set, a row a category: capacity against use, a team's open
/// assignments on their cost centre. Each bar is a track whose parts share one scale, so they
/// read against each other and against the space; a row opens what it shows when
/// <see cref="DsChartBar.Opens"/> is set.
///
/// The track's empty space is itself a part, so the care runs both ways: always use, and the
/// reader tells headroom and exposure apart at a glance.
/// </summary>
public class DsChartBars : ComponentBase
{
    /// <summary>The rows, top to bottom.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<DsChartBar> Bars { get; set; } = Array.Empty<DsChartBar>();

    /// <summary>The meanings of the parts; each prints its own word, so colour is never the only key.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<DsChartKey> Keys { get; set; } = Array.Empty<DsChartKey>();

    /// <summary>What the bars are, for assistive tech.</summary>
    [Parameter]
    [EditorRequired]
    public string Label { get; set; } = "";

    /// <summary>
    /// Parts share one scale, and the bars share theirs unless each row brings a <see cref="DsChartBar.Marker"/>.
    /// Overlaid parts are independent amounts (people, hours), so fixed <see cref="DsChartBar.Marker"/>
    /// ticks are what say where the amounts measure against. Strip stacks leave off ticks and let
    /// the bars fill their scale, or grow it with <see cref="Max"/>.
    /// </summary>
    [Parameter]
    public bool Overlay { get; set; }

    /// <summary>A common scale for the series, for instance a company ceiling feeding each bar.</summary>
    [Parameter]
    public double? Max { get; set; }

    /// <summary>Beneath the bars: a legend of <see cref="Keys"/>, with counts from <see cref="LegendCounts"/>.</summary>
    [Parameter]
    public bool Legend { get; set; }

    /// <summary>The amount keyed by its tone, for the <see cref="Legend"/> keys.</summary>
    [Parameter]
    public IReadOnlyDictionary<string, string>? LegendCounts { get; set; }

    /// <summary>Raised with the row whose opener was clicked. Rows without <see cref="DsChartBar.Opens"/>/<see cref="DsChartBar.Part"/> never raise.</summary>
    [Parameter]
    public EventCallback<DsChartBar> OnOpen { get; set; }

    /// <summary>The resolved scale, to say a row's marker against: the largest value shown.</summary>
    private double Scale => Max is double m && m > 0 ? m : DsChart.Max(Bars, Overlay);

    /// <summary>
    /// Each row becomes a list item, so assistive tech can count the bars. The tracks are hidden
    /// from it, and each row's Says is read instead.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dsc-bars");
        __builder.AddAttribute(2, "role", "list");
        __builder.AddAttribute(3, "aria-label", Label);
        __builder.AddAttribute(4, "data-overlay", Overlay ? "1" : null);
        // data-bare is set only when every bar lacks a label, so one labelled row keeps the label
        // column for all rows. An empty Bars list also counts as bare.
        __builder.AddAttribute(5, "data-bare", Bars.All(bar => string.IsNullOrEmpty(bar.Label)) ? "1" : null);
        foreach (var bar in Bars)
        {
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "dsc-bar");
            __builder.AddAttribute(8, "role", "listitem");
            __builder.AddAttribute(9, "data-warn", bar.Warn ? "1" : null);
            // A row becomes a button only when it has something to open (Opens, or Part as the
            // fallback) and a handler is bound. Without a handler, the row stays a plain div, so
            // no dead button is left in the tab order.
            if ((bar.Opens ?? bar.Part) != null && OnOpen.HasDelegate)
            {
                __builder.OpenElement(10, "button");
                __builder.AddAttribute(11, "type", "button");
                __builder.AddAttribute(12, "class", "dsc-bar-b");
                __builder.AddAttribute(13, "title", bar.Says);
                // The lambda closes over this iteration's bar, and each foreach variable is new,
                // so every button raises its own row.
                __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(bar)));
                __builder.AddContent(15, Row(bar));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "dsc-bar-b");
                __builder.AddAttribute(18, "title", bar.Says);
                __builder.AddContent(19, Row(bar));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (Legend)
        {
            __builder.OpenComponent<ChartLegend>(20);
            __builder.AddComponentParameter(21, "Keys", Keys);
            __builder.AddComponentParameter(22, "Counts", LegendCounts);
            __builder.CloseComponent();
        }
    }

    /// <summary>One row's content: the label, the track with its parts and marker, the end figure.</summary>
    private RenderFragment Row(DsChartBar bar) => __builder =>
    {
        if (!string.IsNullOrEmpty(bar.Label))
        {
            __builder.OpenElement(23, "span");
            __builder.AddAttribute(24, "class", "dsc-bar-l");
            __builder.OpenElement(25, "b");
            __builder.AddContent(26, bar.Label);
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(bar.Sub))
            {
                __builder.OpenElement(27, "small");
                __builder.AddContent(28, bar.Sub);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.OpenElement(29, "span");
        __builder.AddAttribute(30, "class", "dsc-track");
        __builder.AddAttribute(31, "aria-hidden", "true");
        // Zero and negative parts are dropped, so they leave no zero-width segment and no orphaned
        // text in the track.
        foreach (var part in bar.Parts.Where(p => p.Value > 0))
        {
            // Scale is a property and is recomputed for every part and marker. A Max that is null,
            // zero or negative falls back to DsChart.Max over the bars.
            var share = DsChart.Share(part.Value, Scale);
            __builder.OpenElement(32, "span");
            __builder.AddAttribute(33, "class", "dsc-p");
            __builder.AddAttribute(34, "data-tone", DsChart.Tone(Keys, part.Key));
            // The thin flag lets a segment too narrow for its text be styled differently, decided
            // from the same share as its width.
            __builder.AddAttribute(35, "data-thin", DsChart.Thin(share) ? "1" : null);
            __builder.AddAttribute(36, "style", "width:" + DsChart.Css(share) + "%");
            __builder.AddContent(37, part.Text);
            __builder.CloseElement();
        }
        // The marker is positioned on the same scale as the parts. Worked example: with a Scale of
        // 200 and a marker of 150, the marker lands at the share DsChart gives for 150 of 200.
        if (bar.Marker is double marker && marker > 0)
        {
            __builder.OpenElement(38, "span");
            __builder.AddAttribute(39, "class", "dsc-mark");
            __builder.AddAttribute(40, "style", "left:" + DsChart.Css(DsChart.Share(marker, Scale)) + "%");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (!string.IsNullOrEmpty(bar.End))
        {
            __builder.OpenElement(41, "span");
            __builder.AddAttribute(42, "class", "dsc-bar-e");
            __builder.OpenElement(43, "b");
            __builder.AddContent(44, bar.End);
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(bar.EndSub))
            {
                __builder.OpenElement(45, "small");
                __builder.AddContent(46, bar.EndSub);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // The visible row is only the track and figures, so Says is repeated in a
        // screen-reader-only span as well as in the title attribute on the row.
        if (!string.IsNullOrEmpty(bar.Says))
        {
            __builder.OpenElement(47, "span");
            __builder.AddAttribute(48, "class", "ds-sr");
            __builder.AddContent(49, bar.Says);
            __builder.CloseElement();
        }
    };
}
