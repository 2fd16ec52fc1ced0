namespace EvtaRel.UI.Manager;

using EvtaRel.UI.Components;

/// <summary>One column of a level page's table.</summary>
public sealed record AreaLevelColumn(string Key, string Label)
{
    /// <summary>The header width, as the page's grid column takes it.</summary>
    public string? Width { get; init; }

    /// <summary>Whether the column serves the page's filter.</summary>
    public bool Filter { get; init; }

    /// <summary>The word the search box names this column by.
    /// Null leaves the box to the column's <see cref="Label"/>.</summary>
    public string? Noun { get; init; }
}

/// <summary>One page row as a level page draws it.</summary>
public sealed record AreaLevelRow(string Key, IReadOnlyDictionary<string, string> Cells)
{
    /// <summary>Secondary text shown under a column's cell.</summary>
    public IReadOnlyDictionary<string, string>? Subs { get; init; }

    /// <summary>The value to sort a column by, when it differs from the cell shown.</summary>
    public IReadOnlyDictionary<string, IComparable>? Sorts { get; init; }

    /// <summary>What a tile on the row says.</summary>
    public string? Tile { get; init; }

    /// <summary>What a hierarchy-tile click moves the level by: positive opens a row's own rows,
    /// negative climbs back up.</summary>
    public int? Shift { get; init; }

    /// <summary>Where the row opens: the name is a link to this.</summary>
    public string? Opens { get; init; }

    /// <summary>A loud row: the name is drawn as a warning.</summary>
    public bool Warn { get; init; }
}

/// <summary>What a level page's tiles say about the center on screen.</summary>
public sealed record AreaLevelTile(string Value, string Label, string? Tone);
