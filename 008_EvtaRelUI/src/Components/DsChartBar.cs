namespace EvtaRel.UI.Components;

/// <summary>
/// One row of a horizontal chart: a label and stacked quantities.
/// </summary>
public sealed record DsChartBar(string Label, IReadOnlyList<DsChartPart> Parts)
{
    /// <summary>
    /// A secondary line beneath the label.
    /// </summary>
    public string? Sub { get; init; }

    /// <summary>The reading after the bar.</summary>
    public string? End { get; init; }

    /// <summary>Beneath <see cref="End"/>.</summary>
    public string? EndSub { get; init; }

    /// <summary>A reference value, counted in the axis ceiling.</summary>
    public double? Marker { get; init; }

    /// <summary>
    /// Text the row reads out.
    /// </summary>
    public string? Says { get; init; }

    public string? Opens { get; init; }

    public string? Part { get; init; }

    /// <summary>
    /// Flags the row for warning styling.
    /// </summary>
    public bool Warn { get; init; }
}
