/*
 * Passes its parameters on to a DsDataGrid and fills each gap from the cascading DsDeck. A value
 * set on this grid wins; otherwise the deck's value is used; otherwise a default applies, such as
 * no rows or not updating. The toolbox choice turns Excel and pop-out on or off together, and
 * saved views are always off. Filter sections are gathered from the columns only when HasFilters
 * is set. When cards exist from either source, the static Card method draws each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// A <see cref="DsDataGrid{TRow}"/> under plainer parameters: the rows, key, tools and cards come
/// from the surrounding <see cref="DsDeck{TRow}"/> where the grid names none, and cards
/// (<see cref="GridCards{TRow}"/>) show each row as a card.
/// </summary>
public class DsGrid<TRow> : ComponentBase
{
    [CascadingParameter] public DsDeck<TRow>? Deck { get; set; }

    [Parameter] public string? Key { get; set; }
    [Parameter, EditorRequired] public IReadOnlyList<GridColumn<TRow>> Columns { get; set; } = Array.Empty<GridColumn<TRow>>();
    [Parameter] public IReadOnlyList<TRow>? Rows { get; set; }
    [Parameter] public Func<object, object>? RowKey { get; set; }
    [Parameter] public GridToolbox? Toolbox { get; set; }
    [Parameter] public bool Busy { get; set; }

    /// <summary>Offers the columns' filter sections.</summary>
    [Parameter] public bool HasFilters { get; set; }

    [Parameter] public GridCards<TRow>? Tiles { get; set; }
    [Parameter] public EventCallback<TRow> OnRowClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Toolbox and cards are resolved once here, because two parameters below both read the
        // toolbox.
        var toolbox = Toolbox ?? Deck?.Toolbox;
        var cards = Tiles ?? Deck?.Tiles;
        __builder.OpenComponent<DsDataGrid<TRow>>(0);
        __builder.AddComponentParameter(1, "Columns", Columns);
        // Rows fall back to the deck's rows and then to an empty array, so the inner grid never
        // receives null rows.
        __builder.AddComponentParameter(2, "Rows", Rows ?? Deck?.Rows ?? Array.Empty<TRow>());
        __builder.AddComponentParameter(3, "StateKey", Key ?? Deck?.Key);
        // Busy on either this grid or the deck marks the grid as updating. A missing deck counts
        // as not busy.
        __builder.AddComponentParameter(4, "Updating", Busy || Deck?.Busy == true);
        __builder.AddComponentParameter(5, "Excel", toolbox == GridToolbox.Report);
        __builder.AddComponentParameter(6, "PopOut", toolbox == GridToolbox.Report);
        __builder.AddComponentParameter(7, "SavedViews", false);
        // Wraps the untyped RowKey in a function that takes a TRow. Each row is handed to key as
        // it is.
        if (RowKey is { } key)
            __builder.AddComponentParameter(8, "RowKey", (Func<TRow, object>)(r => key(r!)));
        if (HasFilters)
            __builder.AddComponentParameter(9, "FilterSections",
                Columns.Select(c => c.FilterSection).OfType<string>().Distinct().ToList());
        if (cards is not null)
            __builder.AddComponentParameter(10, "Card", (RenderFragment<TRow>)(row => b => Card(b, cards, row)));
        // OnRowClick is passed on only when something is listening, so otherwise the inner grid
        // gets no handler.
        if (OnRowClick.HasDelegate)
            __builder.AddComponentParameter(11, "OnRowClick", OnRowClick);
        __builder.CloseComponent();
    }

    /// <summary>One row as a card: title, the line under it, the state chip and the labels.</summary>
    private static void Card(RenderTreeBuilder b, GridCards<TRow> cards, TRow row)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "ds-card");
        // With no Id function the id is null, and the attribute is left off.
        b.AddAttribute(2, "id", cards.Id?.Invoke(row));
        b.AddAttribute(3, "data-cards", cards.Key);
        b.OpenElement(4, "span");
        b.AddAttribute(5, "class", "ds-card-title");
        b.AddContent(6, cards.Title(row));
        b.CloseElement();
        // The line under the title appears only for a non-empty string. A missing Sub function or
        // an empty result draws nothing.
        if (cards.Sub?.Invoke(row) is { Length: > 0 } sub)
        {
            b.OpenElement(7, "span");
            b.AddAttribute(8, "class", "ds-card-sub");
            b.AddContent(9, sub);
            b.CloseElement();
        }
        if (cards.Status?.Invoke(row) is { } status)
        {
            b.OpenComponent<DsChip>(10);
            b.AddComponentParameter(11, "Label", status.Label);
            // A status with no tone is shown as neutral.
            b.AddComponentParameter(12, "Tone", status.Tone ?? "neutral");
            b.CloseComponent();
        }
        // A missing Labels function or a null result gives no labels.
        foreach (var label in cards.Labels?.Invoke(row) ?? Array.Empty<string>())
        {
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "ds-card-label");
            b.AddContent(15, label);
            b.CloseElement();
        }
        b.CloseElement();
    }
}
