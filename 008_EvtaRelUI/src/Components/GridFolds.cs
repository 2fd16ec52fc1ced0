namespace EvtaRel.UI.Components;

/// <summary>How rows are folded into a one-line summary under their parent.</summary>
public sealed class GridFolds<TRow>
{
    public required Func<TRow, string?> Of { get; init; }

    /// <summary>Builds the summary line from a key and the rows folded under it.</summary>
    public required Func<string, IReadOnlyList<TRow>, TRow> Line { get; init; }

    public string? Next { get; init; }

    public Func<TRow, string>? NextName { get; init; }

    /// <summary>How many to show before the rest are only counted.</summary>
    public int Shown { get; init; } = 5;
}
