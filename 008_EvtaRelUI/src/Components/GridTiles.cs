using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>A ribbon panel's tiles over a grid's rows: the values of one column, counted, each a tile that picks it</summary>
/// <typeparam name="TRow">The row the grid shows</typeparam>
public sealed class GridTiles<TRow>
{
    /// <summary>The key of the column the tiles count</summary>
    public required string Column { get; init; }

    /// <summary>Reads a row's value for the column</summary>
    public Func<TRow, string>? Value { get; init; }

    /// <summary>The panel's label</summary>
    public string? Label { get; init; }

    /// <summary>Sub-labels by value, shown as a tile's hint</summary>
    public IReadOnlyDictionary<string, string>? Subs { get; init; }

    /// <summary>The order the tiles stand in</summary>
    public IReadOnlyList<string>? Order { get; init; }

    /// <summary>The labels by value</summary>
    public IReadOnlyDictionary<string, string>? Labels { get; init; }

    /// <summary>Gives a tile's label from its value and count</summary>
    public Func<string, int, string>? LabelFor { get; init; }

    /// <summary>The most tiles shown</summary>
    public int? Max { get; init; }

    /// <summary>Actions shown under a "more" tile</summary>
    public IReadOnlyList<GridTileAction>? MoreActions { get; init; }

    /// <summary>The counts by value, where given</summary>
    public IReadOnlyDictionary<string, int>? Counts { get; init; }

    /// <summary>The picked tile's value</summary>
    public string? Picked { get; init; }

    /// <summary>Receives the picked tile's value</summary>
    public Action<string>? OnChange { get; init; }

    /// <summary>How the tiles are ranked</summary>
    public GridTileRank Rank { get; init; }

    /// <summary>The label of the tile standing for every value</summary>
    public string AllLabel { get; init; } = "All";

    /// <summary>The panel's initial</summary>
    public string Initial { get; init; } = string.Empty;

    /// <summary>The noun the tiles' values are described with</summary>
    public string Noun { get; init; } = "a value";

    /// <summary>The values offered a tile even where no row holds them</summary>
    public IReadOnlyList<string>? Offered { get; init; }

    /// <summary>The values that always get a tile</summary>
    public IReadOnlyCollection<string>? Always { get; init; }

    /// <summary>The values whose count is shown as needing attention</summary>
    public IReadOnlyCollection<string>? Attention { get; init; }
}

/// <summary>One toggle in a grid's ribbon</summary>
/// <param name="Label">What the toggle names</param>
/// <param name="On">Whether it is on</param>
/// <param name="OnToggle">Toggles it</param>
/// <param name="Count">How many the toggle would show where known</param>
/// <param name="Title">The tooltip</param>
public sealed record GridToggle(string Label, bool On, EventCallback OnToggle, int? Count = null, string? Title = null);

/// <summary>One named action in a grid's ribbon</summary>
/// <param name="Label">What the action names</param>
/// <param name="OnClick">Performs it</param>
public sealed record GridTileAction(string Label, Action OnClick);

/// <summary>One tile: a value of the column and how many rows hold it</summary>
/// <param name="Value">The column's value the tile picks</param>
/// <param name="Label">What the tile shows</param>
/// <param name="Count">How many rows hold the value</param>
/// <param name="Sub">The value's sub-label where one is given</param>
/// <param name="Empty">Whether the tile stands for no value</param>
/// <param name="Attention">Whether the count is shown as needing attention</param>
public sealed record GridTile(string Value, string Label, int Count, string? Sub, bool Empty = false, bool Attention = false);

/// <summary>Whether a strip spans its ribbon, and the width of each seat</summary>
public sealed record StripFit(bool Spans, IReadOnlyList<int> Seats);
