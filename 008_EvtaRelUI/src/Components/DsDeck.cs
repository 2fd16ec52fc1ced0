using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// A deck of rows: holds the rows, key, tools and cards that the <see cref="DsGrid{TRow}"/> inside it
/// shows where that grid names none of its own; the content (a switch, the grid) stands inside
/// (styles in `.ds-deck`).
/// </summary>
public class DsDeck<TRow> : ComponentBase
{
    [Parameter] public string? Key { get; set; }
    [Parameter] public IReadOnlyList<GridColumn<TRow>>? Columns { get; set; }
    [Parameter] public GridToolbox? Toolbox { get; set; }
    [Parameter] public GridCards<TRow>? Tiles { get; set; }
    [Parameter] public bool Busy { get; set; }
    [Parameter] public IReadOnlyList<TRow>? Rows { get; set; }

    /// <summary>The day the rows are read against.</summary>
    [Parameter] public DateTime Today { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ds-deck");
        __builder.AddAttribute(2, "data-key", Key);
        __builder.OpenComponent<CascadingValue<DsDeck<TRow>>>(3);
        __builder.AddComponentParameter(4, "Value", this);
        __builder.AddComponentParameter(5, "ChildContent", ChildContent);
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
