using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

public partial class DsChartRing
{
    /// <summary>
    /// Radius 19 in the 44-unit viewBox leaves room for the stroke; arcs use pathLength 100, so
    /// dash lengths are percentages whatever the radius.
    /// </summary>
    private const double R = 19;

    /// <summary>What the measurement already is, in percent. Not scaled -- a
    /// row that is 120% full stays 120% full.</summary>
    [Parameter] public double Value { get; set; }

    [Parameter] public double? Done { get; set; }

    /// <summary>Past this the ring is drawn in alarm. null for a gauge that
    /// has no ceiling.</summary>
    [Parameter] public double? OverAt { get; set; } = 100;

    [Parameter] public string Tone { get; set; } = "brand";

    [Parameter] public string? Size { get; set; }

    [Parameter, EditorRequired] public string Says { get; set; } = "";

    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Strictly greater: a value exactly at OverAt is drawn normally, not in alarm.
    /// </summary>
    private bool Over => OverAt is { } at && Value > at;

    /// <summary>
    /// Only the arc is clamped; Value itself stays unscaled, so 120 draws a full ring.
    /// </summary>
    private static double Share(double percent) => Math.Clamp(percent, 0, 100);

    /// <summary>dasharray for one arc.</summary>
    private static string Dash(double percent) => DsChart.Css(Share(percent)) + " 100";
}
