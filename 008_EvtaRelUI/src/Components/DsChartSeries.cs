namespace EvtaRel.UI.Components;

/// <summary>
/// One plotted series of a chart, and the key that reads it.
/// </summary>
public sealed record DsChartSeries(string Key, string Label, string Tone, IReadOnlyList<double?> Values)
{
    /// <summary>A dashed trace.</summary>
    public bool Dashed { get; init; }

    /// <summary>A muted contrast line behind the foreground ones.</summary>
    public bool Faint { get; init; }

    /// <summary>
    /// The series begins hidden.
    /// </summary>
    public bool StartsOff { get; init; }

    /// <summary>
    /// Holds a series Key.
    /// </summary>
    public string? OnTop { get; init; }
}
