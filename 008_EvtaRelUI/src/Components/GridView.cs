/*
 * Immutable records that describe grid state: a saved layout with its picks, ranges, query,
 * grouping, sorting and hidden entries, plus field, summary, option, sort and tile-export
 * descriptors.
 */
namespace EvtaRel.UI.Components;

public sealed record GridTileExport(string Tile, string FileName, string SheetName);

/// <summary>Immutable description of one grid layout.</summary>
public sealed record GridView(string Id, string Name)
{
    public IReadOnlyDictionary<string, IReadOnlyList<string>> Picks { get; init; }
    public IReadOnlyCollection<string> LeftOut { get; init; }
    /// <summary>
    /// Each key maps to a pair of string bounds named Lo and Hi.
    /// </summary>
    public IReadOnlyDictionary<string, (string Lo, string Hi)> Ranges { get; init; }
    public string Query { get; init; }
    public string Group { get; init; }
    public string Group2 { get; init; }
    public GridSort Sort { get; init; }
    public GridSort Then { get; init; }
    public IReadOnlyCollection<string> Hidden { get; init; }
}

/// <summary>
/// Groupable is nullable, so null stays distinct from false; Sortable defaults to true.
/// </summary>
public sealed record GridSubField(string Key, string Label, string Noun = null, string AllLabel = null,
    bool Filter = false, bool? Groupable = null, bool Sortable = true);

public sealed record GridSumPart<TRow>(string Label, Func<TRow, decimal> Value);
public sealed record GridOption(string Value, int Count);
/// <summary>
/// Descending defaults to false, so a sort built from a key alone is ascending.
/// </summary>
public sealed record GridSort(string Key, bool Descending = false);
