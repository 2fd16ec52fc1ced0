using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Manager;

/// <summary>
/// What a dashboard page hands the board: which cards are on it, and the
/// actions the board calls back into.
/// </summary>
public sealed class DashboardBoardHost
{
    /// <summary>
    /// Cards whose key is in this set are the ones on the board.
    /// </summary>
    public required IReadOnlySet<string> OnBoard { get; init; }
    /// <summary>
    /// The board calls this to arrange its cards. Every host must give it.
    /// </summary>
    public required Action Arrange { get; init; }
    public bool HeaderShown { get; init; }
    public RenderFragment? Buttons { get; init; }
    public Action? Defaults { get; init; }
    public Action? RequestCard { get; init; }
}

/// <summary>
/// One dashboard card.
/// </summary>
public sealed class DashCard
{
    public required string Key { get; init; }
    public required string Number { get; init; }
    public required string Label { get; init; }
    public string? Sub { get; init; }

    /// <summary>Something that wants action.</summary>
    public bool Warn { get; init; }

    public bool Selected { get; init; }
    public string? Title { get; init; }
    public string? Href { get; init; }
    public Action? Open { get; init; }

    /// <summary>A small link at the foot of the card.</summary>
    public string? Go { get; init; }

    public bool HeadSelected { get; init; }

    /// <summary>
    /// When set, the head becomes a filter field and this is the menu it opens.
    /// Null keeps the head a static label.
    /// </summary>
    public IReadOnlyList<DashCardFilter>? Rows { get; init; }

    /// <summary>
    /// An empty list still makes the head a filter field, just one with no menu to open.
    /// </summary>
    public bool HasRows => Rows is not null;
    /// <summary>
    /// The menu only opens when there is at least one row to show.
    /// </summary>
    public bool HasMenu => Rows is { Count: > 0 };

    /// <summary>
    /// How many columns of the grid the card spans.
    /// </summary>
    public int Columns { get; init; } = 1;
}
