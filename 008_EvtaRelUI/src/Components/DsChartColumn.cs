namespace EvtaRel.UI.Components;

/// <summary>A column of a bar chart: its value splits into parts against a
/// shared, scaled ceiling, and a column may carry a value on its own.</summary>
public sealed record DsChartColumn(string Label, IReadOnlyList<DsChartPart> Parts)
{
    /// <summary>A value of its own, counted in the ceiling.</summary>
    public double? Line { get; init; }

    /// <summary>
    /// A caption for the column.
    /// </summary>
    public string? Cap { get; init; }

    /// <summary>
    /// Text the column reads out.
    /// </summary>
    public string? Says { get; init; }

    public string? Opens { get; init; }

    public string? Part { get; init; }
}
