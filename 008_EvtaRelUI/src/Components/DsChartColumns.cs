/*
 * Draws a stacked column chart by writing the Blazor render tree by hand. The outer list holds a
 * plot area (tick labels, an optional divider, one stacked bar per column and an optional SVG
 * line), then a row of x-axis labels, then an optional legend. Every vertical position is computed
 * against the single Scale value, so ticks, bar heights and line points stay aligned. A column
 * becomes a button that raises OnOpen only when it has something to open and a handler is bound.
 * Otherwise it is a plain div, and both forms draw their content through Stack.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// Stacked bars in a shared baseline, with one shared y-scale and optional line overlay.
/// </summary>
public class DsChartColumns : ComponentBase
{
    /// <summary>
    /// Column order is the x order: a column's list index places its line point, and the divider
    /// index counts columns.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<DsChartColumn> Columns { get; set; } = Array.Empty<DsChartColumn>();

    [Parameter, EditorRequired]
    public IReadOnlyList<DsChartKey> Keys { get; set; } = Array.Empty<DsChartKey>();

    /// <summary>Gridline scale labels, e.g. 0, 10, 20... </summary>
    [Parameter]
    public IReadOnlyList<double> Ticks { get; set; } = Array.Empty<double>();

    /// <summary>Upper bound for the shared scale. Defaults to the largest column stack.</summary>
    [Parameter]
    public double? Max { get; set; }

    [Parameter, EditorRequired]
    public string Label { get; set; } = "";

    /// <summary>Draws a divider before this bucket index, e.g. estimated before actuals.</summary>
    [Parameter]
    public int? Divider { get; set; }

    [Parameter]
    public string? DividerLabel { get; set; }

    [Parameter]
    public string? LineLabel { get; set; }

    [Parameter]
    public bool Legend { get; set; }

    /// <summary>Optional count replacement for the legend, keyed by part key.</summary>
    [Parameter]
    public IReadOnlyDictionary<string, string>? LegendCounts { get; set; }

    [Parameter]
    public EventCallback<DsChartColumn> OnOpen { get; set; }

    /// <summary>
    /// Recomputed on every read; a Max of null, zero or a negative number falls back to
    /// DsChart.Max(Columns), so Max = 0 does not collapse the chart.
    /// </summary>
    private double Scale
    {
        get
        {
            if (Max is double n && n > 0)
                return n;

            return DsChart.Max(Columns);
        }
    }

    /// <summary>
    /// Each column gets 100 units of SVG width with its point at the centre, so the column at index
    /// 2 sits at x = 250. The y value is 100 minus the share because SVG y grows downward. Columns
    /// without a Line are skipped, so the polyline joins the remaining points straight across any
    /// gap.
    /// </summary>
    private string LinePoints => string.Join(
        " ",
        Columns
            .Select((c, i) => (c, i))
            .Where(x => x.c.Line is not null)
            .Select(x => $"{DsChart.Css((x.i * 100) + 50)},{DsChart.Css(100 - DsChart.Share(x.c.Line!.Value, Scale))}"));

    /// <summary>
    /// Sequence numbers are fixed per source position and repeat across loop iterations; Blazor's
    /// diffing relies on them staying constant, so they should not be computed per item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dsc-cols");
        __builder.AddAttribute(2, "role", "list");
        __builder.AddAttribute(3, "aria-label", Label);
        {
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "dsc-plot");
            // Ticks outside 0..Scale are dropped so no label sits below the baseline or above the
            // top; with Scale 25 and ticks 0, 10, 20, 30, the 30 is not drawn.
            foreach (var value in Ticks.Where(t => t >= 0 && t <= Scale))
            {
                __builder.OpenElement(6, "span");
                __builder.AddAttribute(7, "class", "dsc-tick");
                __builder.AddAttribute(8, "style", "bottom:" + DsChart.Css(DsChart.Share(value, Scale)) + "%");
                __builder.AddAttribute(9, "aria-hidden", "true");
                {
                    __builder.OpenElement(10, "small");
                    __builder.AddContent(11, value.ToString("N0"));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // The divider is drawn only strictly between columns, because 0 or Count would put it
            // on an edge. Its left offset skips the y-axis width and then takes d/Count of the
            // rest, so d = 3 with 12 columns gives 0.25.
            if (Divider is int d && d > 0 && d < Columns.Count)
            {
                __builder.OpenElement(12, "span");
                __builder.AddAttribute(13, "class", "dsc-div");
                __builder.AddAttribute(14, "style", "left:calc(var(--dsc-yw) + (100% - var(--dsc-yw)) * " + DsChart.Css((double)d / Columns.Count) + ")");
                __builder.AddAttribute(15, "aria-hidden", "true");
                {
                    __builder.OpenElement(16, "small");
                    __builder.AddContent(17, DividerLabel);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            {
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "dsc-cols-row");
                foreach (var c in Columns)
                {
                    // Negative part values count as zero here, matching the positive-only filter
                    // in Stack, so the caption total and the bar height agree with the drawn
                    // segments.
                    var total = c.Parts.Sum(p => Math.Max(0, p.Value));
                    __builder.OpenElement(20, "div");
                    __builder.AddAttribute(21, "class", "dsc-col");
                    __builder.AddAttribute(22, "role", "listitem");
                    // A column is clickable only when Opens or Part is set and OnOpen has a
                    // handler, so there is never a focusable button that does nothing.
                    if ((c.Opens ?? c.Part) != null && OnOpen.HasDelegate)
                    {
                        __builder.OpenElement(23, "button");
                        __builder.AddAttribute(24, "type", "button");
                        __builder.AddAttribute(25, "class", "dsc-col-b");
                        __builder.AddAttribute(26, "title", c.Says);
                        // The lambda captures the foreach variable c, which is fresh on each
                        // iteration, so each button passes its own column to OnOpen.
                        __builder.AddAttribute(27, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnOpen.InvokeAsync(c)));
                        __builder.AddContent(28, Stack(c, total));
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(29, "div");
                        __builder.AddAttribute(30, "class", "dsc-col-b");
                        __builder.AddAttribute(31, "title", c.Says);
                        __builder.AddContent(32, Stack(c, total));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // The SVG is emitted only when at least one column has a Line value.
                if (Columns.Any(c => c.Line is not null))
                {
                    __builder.OpenElement(33, "svg");
                    __builder.AddAttribute(34, "class", "dsc-line");
                    // The viewBox width of Count × 100 matches the x units in LinePoints. With
                    // preserveAspectRatio none the line stretches to the plot's width and height,
                    // and the non-scaling stroke keeps its thickness despite that stretch.
                    __builder.AddAttribute(35, "viewBox", $"0 0 {Columns.Count * 100} 100");
                    __builder.AddAttribute(36, "preserveAspectRatio", "none");
                    __builder.AddAttribute(37, "aria-hidden", "true");
                    {
                        __builder.OpenElement(38, "polyline");
                        __builder.AddAttribute(39, "vector-effect", "non-scaling-stroke");
                        __builder.AddAttribute(40, "points", LinePoints);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(41, "\r\n    ");
                {
                    __builder.OpenElement(42, "div");
                    __builder.AddAttribute(43, "class", "dsc-xs");
                    __builder.AddAttribute(44, "aria-hidden", "true");
                    // X labels follow Columns order and are hidden from assistive tech, which
                    // reads each column's Says text instead.
                    foreach (var c in Columns)
                    {
                        __builder.OpenElement(45, "span");
                        __builder.AddContent(46, c.Label);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                if (Legend)
                {
                    // The legend is rendered only when Legend is true; LegendCounts and LineLabel
                    // pass straight through to it.
                    __builder.OpenComponent<ChartLegend>(47);
                    __builder.AddComponentParameter(48, "Keys", Keys);
                    __builder.AddComponentParameter(49, "Counts", LegendCounts);
                    __builder.AddComponentParameter(50, "Line", LineLabel);
                    __builder.CloseComponent();
                }
            }
        }
    }

    /// <summary>
    /// Sets the bar's height through the --dsc-h custom property from the total's share of Scale.
    /// The caption shows Cap when it is set, otherwise the total.
    /// </summary>
    private RenderFragment Stack(DsChartColumn c, double total) => __builder =>
    {
        {
            __builder.OpenElement(51, "span");
            __builder.AddAttribute(52, "class", "dsc-col-in");
            __builder.AddAttribute(53, "style", "--dsc-h:" + DsChart.Css(DsChart.Share(total, Scale)) + "%");
            {
                __builder.OpenElement(54, "span");
                __builder.AddAttribute(55, "class", "dsc-col-cap");
                __builder.AddContent(56, c.Cap ?? total.ToString("N0"));
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(57, "\r\n        ");
            {
                __builder.OpenElement(58, "span");
                __builder.AddAttribute(59, "class", "dsc-col-s");
                __builder.AddAttribute(60, "aria-hidden", "true");
                // Only positive parts get a segment; flex-grow splits the bar's height by value,
                // so parts of 30 and 10 split it 3:1. The tone is looked up in Keys by the part's
                // key.
                foreach (var p in c.Parts.Where(p => p.Value > 0))
                {
                    __builder.OpenElement(61, "span");
                    __builder.AddAttribute(62, "class", "dsc-p");
                    __builder.AddAttribute(63, "data-tone", DsChart.Tone(Keys, p.Key));
                    __builder.AddAttribute(64, "style", "flex-grow:" + DsChart.Css(p.Value));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // A non-empty Says is also written into a ds-sr span, since the title attribute alone
            // is not reliably read out.
            if (!string.IsNullOrEmpty(c.Says))
            {
                __builder.OpenElement(65, "span");
                __builder.AddAttribute(66, "class", "ds-sr");
                __builder.AddContent(67, c.Says);
                __builder.CloseElement();
            }
        }
    };
}
