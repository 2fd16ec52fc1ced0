namespace Raldalio.Core.Dashboards;

/// <summary>
/// The ready-made layouts a dashboard can start from, each drawn as empty boxes on a grid 24 columns
/// wide, and the rules for putting cards into those empty boxes.
/// </summary>
public static class DashboardPresets
{
    /// <summary>An empty box's card is "slot-" and then where it sits in the shape, starting at 1.</summary>
    public const string SlotPrefix = "slot-";

    /// <summary>How many rows a shape is drawn in, when nothing else is asked for.</summary>
    public const int DrawnRows = 11;

    /// <summary>The fewest rows a shape is drawn in.</summary>
    public const int FewestRows = 8;

    /// <summary>The most rows a shape is drawn in.</summary>
    public const int MostRows = 40;

    private const int FigureRow = 2;

    /// <summary>How many rows a shape is drawn in: the rows asked for, kept between the fewest and the
    /// most, or the default when none are asked for.</summary>
    public static int RowsFor(int rows) => rows > 0 ? Math.Clamp(rows, FewestRows, MostRows) : DrawnRows;

    /// <summary>The preset with this id, or null if there is none.</summary>
    public static DashboardPreset Find(string id) =>
        All.FirstOrDefault(p => p.Id == id);

    /// <summary>
    /// A null card counts as filled, not as a slot.
    /// </summary>
    public static bool IsSlot(string card) => card?.StartsWith(SlotPrefix, StringComparison.Ordinal) ?? false;

    /// <summary>A shape's boxes, asked at the height it is drawn in, each with an empty slot in it for
    /// whatever is asked for next.</summary>
    public static DashboardLayout Layout(DashboardPreset preset, int rows = 0) => new()
    {
        Cells = preset.Boxes(rows)
            .Select((b, i) => new DashboardCell($"{SlotPrefix}{i + 1}", DashboardSize.Figure) { X = b.X, Y = b.Y, W = b.W, H = b.H })
            .ToList()
    };

    /// <summary>A row of `count` empty boxes, each `w` wide and `h` high, starting at row `y`.</summary>
    private static IEnumerable<DashboardBox> Across(int count, int w, int y, int h) =>
        Enumerable.Range(0, count).Select(i => B(i * w, y, w, h));

    /// <summary>A column of a shape's empty boxes, its `rows` of height shared among them.</summary>
    private static IEnumerable<DashboardBox> Down(int count, int x, int w, int rows)
    {
        // Boxes stack from the top with no gaps, so the last one ends exactly at `rows`.
        int y = 0;
        foreach (int h in Shares(rows, count)) { yield return B(x, y, w, h); y += h; }
    }

    /// <summary>An empty grid of boxes: `across` across and `down` down, the height shared among them.</summary>
    private static IEnumerable<DashboardBox> Grid(int across, int down, int rows)
    {
        // Integer width, so an `across` that does not divide 24 leaves the right edge bare. For
        // example, 5 across gives 4 wide, covering 20 columns.
        int w = 24 / across;
        int y = 0;
        foreach (int h in Shares(rows, down))
        {
            foreach (var c in Across(across, w, y, h)) { yield return c; }
            y += h;
        }
    }

    /// <summary>
    /// Splits `rows` into `count` heights that add back up to `rows`, with the larger ones first.
    /// For example, 11 rows in 3 gives 4, 4, 3. A count of zero or less is treated as one share.
    /// </summary>
    private static IEnumerable<int> Shares(int rows, int count) =>
        Enumerable.Range(0, Math.Max(1, count)).Select(i => rows / Math.Max(1, count) + (i < rows % Math.Max(1, count) ? 1 : 0));

    /// <summary>How many boxes in a shape nothing is in yet.</summary>
    public static int Empty(DashboardLayout layout) => layout.Cells.Count(c => IsSlot(c.Card));

    /// <summary>
    /// The layout with the empty box `slot` given to `card`, at the card's first size. The layout is
    /// left as it was when there is no card with that id, when the card is already on it, or when the
    /// box named is not in it.
    /// </summary>
    public static DashboardLayout Fill(DashboardLayout layout, string slot, string card)
    {
        var def = DashboardCards.Find(card);
        // A missing card, a card already placed, or a slot name not in the layout all leave the
        // layout unchanged. `s` keeps the slot's own position and size for the placing below.
        if (def == null || layout.Cells.Any(c => c.Card == card) || layout.Cells.FirstOrDefault(c => c.Card == slot) is not {} s)
        {
            return layout;
        }
        // The slot's cell is swapped in place, so every other cell keeps its order and position.
        var fitted = layout with
        {
            Cells = layout.Cells.Select(c => c.Card == slot ? new DashboardCell(def.Id, def.Sizes[0]) { X = c.X, Y = c.Y, W = c.W, H = c.H } : c).ToList()
        };
        // The card is placed at the box it took over, with that box's position and size.
        return DashboardLayoutRules.Place(fitted, def.Id, s.X, s.Y, s.W, s.H);
    }

    private static DashboardBox B(int x, int y, int w, int h) => new(x, y, w, h);

    /// <summary>Whether a card fits an empty box: the box is at least as large as the card's first size needs.</summary>
    public static bool Fits(DashboardCardDef card, DashboardCell box)
    {
        var (minW, minH) = DashboardCards.MinShape(card.Sizes[0]);
        return box.W >= minW && box.H >= minH;
    }

    /// <summary>Every ready-made layout, in the order they are offered.</summary>
    public static IReadOnlyList<DashboardPreset> All { get; } =
    [
        new DashboardPreset(
            "row-and-big",
            "A row of figures over one big card",
            "Four summaries across the top, a large card under them and a list beside it.",
            rows => [.. Across(4, 6, 0, 2), B(0, 2, 16, rows - 2), B(16, 2, 8, rows - 2)]),
        new DashboardPreset(
            "figures-and-lists",
            "Figures over three lists",
            "Six figures across the top and three lists under them, side by side.",
            rows => [.. Across(6, 4, 0, 2), .. Across(3, 8, 2, rows - 2)]),
        new DashboardPreset(
            "big-and-side",
            "One big card, figures down the side",
            "A large card for the work, and summaries beside it to keep an eye on, as many as the height holds up to five.",
            rows => [B(0, 0, 18, rows), .. Down(Math.Min(5, rows / 2), 18, 6, rows)]),
        new DashboardPreset(
            "two-halves",
            "Two halves",
            "Two large cards side by side, with a figure over each.",
            rows => [.. Across(2, 12, 0, 2), .. Across(2, 12, 2, rows - 2)]),
        new DashboardPreset(
            "six-boxes",
            "Six even boxes",
            "Two rows of three, each big enough for a list.",
            rows => [.. Grid(3, 2, rows)]),
        new DashboardPreset(
            "quick-glance",
            "Quick glance",
            "Twelve figures in three rows of four, the whole window: numbers to check at the start of the day.",
            rows => [.. Grid(4, 3, rows)]),
    ];
}
