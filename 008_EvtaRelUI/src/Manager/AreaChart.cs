namespace EvtaRel.UI.Manager;

using EvtaRel.UI.Components;

/// <summary>One horizontal stack as the operator's chart draws it.</summary>
/// <param name="Says">What the chart says; <see cref="Heading"/> takes precedence when set.</param>
public sealed record AreaChart(string Says)
{
    /// <summary>The big numeral the chart leads with.</summary>
    public string? Big { get; init; }

    /// <summary>The word the big numeral carries.</summary>
    public string? BigWord { get; init; }

    /// <summary>What the whole gets split out by, the chart's left side.</summary>
    public DsChartBar? Whole { get; init; }

    /// <summary>The legend rows naming what each whole is.</summary>
    public IReadOnlyList<DsChartKey> WholeKeys { get; init; } = [];

    /// <summary>The counts shown for the whole, by key.</summary>
    public IReadOnlyDictionary<string, string>? WholeCounts { get; init; }

    /// <summary>The words opening the chart, else <see cref="Says"/>.</summary>
    public string? Heading { get; init; }

    /// <summary>The legend rows naming what each segment is.</summary>
    public IReadOnlyList<DsChartKey> Keys { get; init; } = [];

    /// <summary>The segments laid end to end along the bar.</summary>
    public IReadOnlyList<DsChartBar> Bars { get; init; } = [];

    /// <summary>When true, <see cref="Bars"/> are layered over one another instead of laid end to end.</summary>
    public bool Overlay { get; init; }

    /// <summary>When set, each row is its own bar reading left to right along a shared scale.</summary>
    public IReadOnlyList<DsChartColumn> Columns { get; init; } = [];

    /// <summary>The shared scale's tick values.</summary>
    public IReadOnlyList<double> Ticks { get; init; } = [];

    /// <summary>Where a divider line stands, as a percentage along the bar.</summary>
    public int? Divider { get; init; }

    /// <summary>What the divider line reads.</summary>
    public string? DividerLabel { get; init; }

    /// <summary>The label of a line drawn across the chart.</summary>
    public string? LineLabel { get; init; }

    /// <summary>A note set under the chart.</summary>
    public string? Note { get; init; }
}
