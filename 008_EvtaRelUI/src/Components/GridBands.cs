namespace EvtaRel.UI.Components;

/// <summary>How the rows are set out in ranked bands.</summary>
public sealed class GridBands<TRow>
{
    /// <summary>Which rank a row is.</summary>
    public required Func<TRow, int> Rank { get; init; }

    /// <summary>The label of a rank.</summary>
    public required Func<int, string> Label { get; init; }

    /// <summary>
    /// When this is not set, the ranks are not told apart by whether they get a heading.
    /// </summary>
    public Func<int, bool>? Headed { get; init; }
}
