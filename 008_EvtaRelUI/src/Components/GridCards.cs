using System;
using System.Collections.Generic;

namespace EvtaRel.UI.Components;

/// <summary>A grid's rows shown as cards: what each card reads from its row</summary>
/// <typeparam name="TRow">The row the grid shows</typeparam>
public sealed class GridCards<TRow>
{
    /// <summary>Names the card layout, on each card</summary>
    public string? Key { get; init; }

    /// <summary>The card's title</summary>
    public required Func<TRow, string> Title { get; init; }

    /// <summary>The line under the title</summary>
    public Func<TRow, string>? Sub { get; init; }

    /// <summary>The state chip and its tone, or null for none</summary>
    public Func<TRow, (string Label, string? Tone)?>? Status { get; init; }

    /// <summary>The labels the card carries</summary>
    public Func<TRow, IReadOnlyList<string>>? Labels { get; init; }

    /// <summary>The card's element id</summary>
    public Func<TRow, string>? Id { get; init; }
}

/// <summary>Which tools a grid's bar offers: Report gives the export and the pop-out</summary>
public enum GridToolbox
{
    None,
    Report,
}
