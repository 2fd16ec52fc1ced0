using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Raldalio.Core.Dashboards;

/// <summary>
/// One cell of a <see cref="DashboardLayout"/>: <see cref="Card"/> (a <c>ComponentName</c>), its <see cref="Size"/> scale,
/// its geometry (<see cref="X"/> <see cref="Y"/> <see cref="W"/> <see cref="H"/> — grid origin/span units; <c>W = H = 0</c>
/// → not yet placed), an optional <see cref="Press"/>, optional <see cref="Kinds"/> and an optional <see cref="Scope"/>.
/// </summary>
public sealed record DashboardCell(string Card, DashboardSize Size)
{
    /// <summary>The card, by translation-safe <c>ComponentName</c>.</summary>
    public string Card { get; init; } = Card;

    /// <summary>The card's scale.</summary>
    public DashboardSize Size { get; init; } = Size;

    /// <summary>Grid origin column — 0-based.</summary>
    public int X { get; init; }

    /// <summary>Grid origin row — 0-based, any Y (unbounded).</summary>
    public int Y { get; init; }

    /// <summary>Span width, columns.</summary>
    public int W { get; init; }

    /// <summary>Span height, rows.</summary>
    public int H { get; init; }

    /// <summary>The press the card acts as; <c>null</c> → none.</summary>
    public DashboardPress? Press { get; init; }

    /// <summary>True → the cell shows as a card surface wrapped around its component.</summary>
    public bool ContentCard { get; init; }

    /// <summary>The Kinds this cell surfaces; <c>null</c> → every Kind it surfaces.</summary>
    public List<string?>? Kinds { get; init; }

    /// <summary>The Content the cell is gathered around; <c>null</c> → not Content-scoped.</summary>
    public DashboardScope? Scope { get; init; }

    /// <summary><c>true</c> once the cell has geometry (<c>W/H &gt; 0</c>).</summary>
    [JsonIgnore]
    public bool Placed => W > 0 && H > 0;

    /// <summary>The cell's bottom row, <c>Y + H</c>.</summary>
    [JsonIgnore]
    public int Bottom => Y + H;

    /// <summary>True when this cell's area intersects <paramref name="other"/>'s — touching edges
    /// (<c>a.X + a.W == b.X</c>) don't count.</summary>
    public bool Overlaps(DashboardCell other) =>
        X < other.X + other.W && other.X < X + W && Y < other.Y + other.H && other.Y < Y + H;

    /// <summary>
    /// Deconstructs as (<see cref="Card"/>, <see cref="Size"/>).
    /// </summary>
    public void Deconstruct(out string Card, out DashboardSize Size)
    {
        // The out parameters share the property names, so the `this.` qualifier is what reads the
        // property. Without it, `Card = Card` would read the unassigned out parameter and fail to
        // build.
        Card = this.Card;
        // Only Card and Size are yielded, so `var (card, size) = cell` drops the geometry, Press,
        // Kinds and Scope. Callers needing placement must read X, Y, W and H directly.
        Size = this.Size;
    }
}
