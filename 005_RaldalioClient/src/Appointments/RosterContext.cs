namespace Raldalio.Client.Appointments;

/// <summary>
/// Everything a roster <em>row</em> needs to know about its parent series.
/// One record per render, threaded into every row.
/// </summary>
public sealed record RosterContext
{
    /// <summary>
    /// Required, so every render must supply the moment it treats as current; rows share this
    /// single value.
    /// </summary>
    public required System.DateTime Now { get; init; }
    public RosterSide Side { get; init; }
    /// <summary>
    /// Null when the roster belongs to no single client.
    /// </summary>
    public int? ClientId { get; init; }

    /// <remarks>
    /// Whether the reader of the roster is the client.
    /// </remarks>
    public bool ReaderIsClient { get; init; }

    /// <remarks>
    /// Height of a quarter hour in pixels; 18 px at full zoom.
    /// </remarks>
    public double QuarterPx { get; init; } = 18.0;

    /// <remarks>
    /// Key of the record whose window is open on this page, if any.
    /// </remarks>
    public string? OpenKey { get; init; }

    /// <summary>
    /// Left unset, this takes the enum's zero value.
    /// </summary>
    public SeriesShape SeriesShape { get; init; }

    /// <remarks>
    /// Per region, from <see cref="CardMetrics.ForScale"/>. Defaults to <see cref="CardMetrics.Mock"/>.
    /// </remarks>
    public CardMetrics Metrics { get; init; } = CardMetrics.Mock;

    /// <summary>
    /// Whether every card must be surveyed rather than only this series' open instance.
    /// </summary>
    public bool EveryCard { get; init; }
}
