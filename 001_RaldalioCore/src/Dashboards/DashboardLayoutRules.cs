namespace Raldalio.Core.Dashboards;

/// <summary>
/// A dashboard's layout rules, pure: kept to the cards, sizes, and
/// remembered presses the catalogue still holds, collisions settled by
/// moving the later card down below the one it hits, free-place clamped
/// into the grid, and the sizes a chosen box can hold.
/// </summary>
public static class DashboardLayoutRules
{
    /// <summary>The grid's width.</summary>
    public const int Columns = 24;

    /// <summary>The smallest square a card may keep.</summary>
    public const int MinSquare = 40;

    /// <summary>The largest square a card may keep.</summary>
    public const int MaxSquare = 96;

    /// <summary>The tallest any box may reach, and the lowest row it may
    /// end on.</summary>
    public const int MaxRows = 120;

    /// <summary>A content card's height when it is placed.</summary>
    public const int WholeRows = 12;

    /// <summary>The most cards one layout holds.</summary>
    public const int MaxCells = 24;

    /// <summary>The longest title, in characters.</summary>
    public const int MaxTitleLength = 60;

    /// <summary>The longest info line, in characters.</summary>
    public const int MaxLineLength = 120;

    /// <summary>The rows of a split's content band.</summary>
    public const int SplitRows = 12;

    /// <summary>The columns beside a split's content card.</summary>
    public const int SplitAside = 6;

    /// <summary>The dashboard's title until one is typed.</summary>
    public const string DefaultTitle = "Dashboard";

    /// <summary>The square kept inside its range; no square stays none.</summary>
    public static int? KeptSquare(int? square) => square is { } s
        ? Math.Clamp(s, MinSquare, MaxSquare)
        : null;

    /// <summary>
    /// Keeps every collision and stray the rules name out of <paramref
    /// name="layout"/>, and the layout's words out of their bounds.
    /// </summary>
    public static DashboardLayout Clean(DashboardLayout layout)
    {
        if (layout is null) return new DashboardLayout();

        var kept = new List<DashboardCell>();
        foreach (var cell in layout.Cells ?? [])
        {
            if (cell is null) continue;
            var def = DashboardCards.Find(cell.Card);
            // A card the catalogue no longer knows is dropped. A second cell for the same card id
            // is also dropped, so the first one wins.
            if (def is null || kept.Any(c => c.Card == def.Id)) continue;

            // A size the card no longer offers falls back to the card's first listed size.
            var size = def.Sizes.Contains(cell.Size)
                ? cell.Size
                : def.Sizes[0];
            // Only the first cell that asks for the content role and may hold content keeps it, so
            // at most one content card survives.
            var content = cell.ContentCard && DashboardCards.HoldsContent(def)
                && kept.All(c => !c.ContentCard);
            // Kinds and scope are cleared on cards the catalogue says take none.
            var kinds = DashboardCards.TakesKinds(def.Id)
                ? DashboardCards.KeptKinds(cell.Kinds) : null;
            var scope = DashboardCards.TakesScope(def.Id)
                ? DashboardScopeRules.Kept(cell.Scope) : null;
            kept.Add(cell with { Card = def.Id, Size = size,
                ContentCard = content, Kinds = kinds, Scope = scope });
            if (kept.Count == Columns) break;
        }

        var main = DashboardActions.Kept(layout.Main);
        var second = DashboardActions.Kept(layout.Second);
        return layout with
        {
            Cells = Placed(kept),
            Title = Words(layout.Title, MaxTitleLength),
            Line = Words(layout.Line, MaxLineLength),
            Main = main,
            Second = second == main ? null : second,
        };
    }

    /// <summary>
    /// The cells laid out: placed cells fitted and settled, then the
    /// rest of the catalogue's cards placed toward the top-left at their
    /// card's preferred size. Cells whose card is gone are dropped.
    /// </summary>
    public static List<DashboardCell> Placed(IReadOnlyList<DashboardCell> cells)
    {
        // Placed cells are fitted into the grid before settling, and earlier ones in the given
        // order keep their spots.
        var fixedCells = Settle(cells.Where(c => c.Placed).Select(Fitted));
        foreach (var cell in cells.Where(c => !c.Placed))
        {
            var def = DashboardCards.Find(cell.Card);
            if (def is null) continue;

            var size = def.Sizes.Contains(cell.Size)
                ? cell.Size : def.Sizes[0];
            // A content-sized card is placed full width at WholeRows high, while other sizes take
            // the catalogue's smallest shape.
            var (w, h) = size == DashboardSize.Content
                ? (Columns, WholeRows)
                : DashboardCards.MinShape(def, size);
            var (x, y) = Room(fixedCells, w, h);
            fixedCells.Add(Fitted(cell with { Size = size, X = x, Y = y, W = w, H = h }));
        }

        return Reading(fixedCells);
    }

    /// <summary>The layout with every cell settled into a position.</summary>
    public static DashboardLayout Placed(DashboardLayout layout) =>
        layout.Cells.All(c => c.Placed)
            ? layout
            : layout with { Cells = Placed(layout.Cells) };

    /// <summary>How tall the grid is to the lowest cell, in rows.</summary>
    public static int Rows(IEnumerable<DashboardCell> cells) =>
        Math.Max(1, cells.Select(c => c.Bottom).DefaultIfEmpty(0).Max());

    /// <summary>
    /// <paramref name="card"/> free-placed at the given position and size
    /// (clamped into the grid, its size kept to the catalogue's floor),
    /// the others settled around it — a card it lands on moves down
    /// below it, never overlapping.
    /// </summary>
    public static DashboardLayout Place(
        DashboardLayout layout, string card, int x, int y, int w, int h)
    {
        layout = Placed(layout);
        var cell = layout.Cells.FirstOrDefault(c => c.Card == card);
        if (cell is null) return layout;

        var placed = Fitted(cell with { X = x, Y = y, W = w, H = h });
        return layout with
        {
            Cells = Reading(Settle([placed, .. layout.Cells.Where(c => c.Card != card)])),
        };
    }

    /// <summary>
    /// <paramref name="card"/> made the full width, keeping its row and
    /// height.
    /// </summary>
    public static DashboardLayout FullWidth(DashboardLayout layout, string card)
    {
        layout = Placed(layout);
        var cell = layout.Cells.FirstOrDefault(c => c.Card == card);
        return cell is null ? layout : Place(layout, card, 0, cell.Y, 24, cell.H);
    }

    /// <summary>The display's content card, where one sits.</summary>
    public static DashboardCell? ContentCard(DashboardLayout layout) =>
        layout.Cells.FirstOrDefault(c => c.ContentCard);

    /// <summary>
    /// The pressable pages a card offers right now, as the catalogue
    /// gives them for whether a content card sits and whether the
    /// card's page is the viewer's own dashboard.
    /// </summary>
    public static IReadOnlyList<DashboardPress> Presses(
        DashboardLayout layout, string card, PersonalDashboard? viewer)
    {
        var def = DashboardCards.Find(card);
        return def is null ? [] : DashboardCards.Presses(
            def,
            contentCard: ContentCard(layout) is not null,
            ownPage: def.PageFigure?.Page == viewer);
    }

    /// <summary>
    /// The page a card's cells press to: the remembered one while still
    /// offered, else the first the catalogue offers, else nothing at 
    /// all.
    /// </summary>
    public static DashboardPress? Press(
        DashboardLayout layout, DashboardCell cell, PersonalDashboard? viewer)
    {
        var offered = Presses(layout, cell.Card, viewer);
        if (offered.Count == 0) return null;
        // A remembered press is used only while the catalogue still offers it; otherwise the first
        // offered page is used.
        return cell.Press is { } press && offered.Contains(press)
            ? press : offered[0];
    }

    /// <summary>
    /// Narrows the cells of the card that chose to a scope — ignored
    /// where the catalogue states none; layout primitive, no manager's
    /// validation.
    /// </summary>
    public static DashboardLayout SetScope(
        DashboardLayout layout, string card, DashboardScope scope) =>
        DashboardCards.TakesScope(card)
            ? layout with
            {
                Cells = layout.Cells
                    .Select(c => c.Card == card
                        ? c with { Scope = DashboardScopeRules.Kept(scope) }
                        : c)
                    .ToList(),
            }
            : layout;

    /// <summary>
    /// Narrows a card's cells to the record kinds the pickers offer —
    /// ignored where the catalogue states none; layout primitive, no
    /// manager's validation.
    /// </summary>
    public static DashboardLayout SetKinds(
        DashboardLayout layout, string card, IEnumerable<string> kinds) =>
        DashboardCards.TakesKinds(card)
            ? layout with
            {
                Cells = layout.Cells
                    .Select(c => c.Card == card
                        ? c with { Kinds = DashboardCards.KeptKinds(kinds) }
                        : c)
                    .ToList(),
            }
            : layout;

    /// <summary>
    /// Remembers which page a card's cells open.
    /// </summary>
    public static DashboardLayout SetPress(
        DashboardLayout layout, string card, DashboardPress press) =>
        layout with
        {
            Cells = layout.Cells
                .Select(c => c.Card == card ? c with { Press = press } : c)
                .ToList(),
        };

    /// <summary>
    /// Makes <paramref name="card"/> the content card, where the
    /// catalogue lets it hold content, or takes the role back.
    /// </summary>
    public static DashboardLayout SetContentCard(
        DashboardLayout layout, string card, bool on)
    {
        if (on)
        {
            var def = DashboardCards.Find(card);
            if (def is null || !DashboardCards.HoldsContent(def)) return layout;
        }
        return layout with
        {
            Cells = layout.Cells.Select(c => c with
            {
                ContentCard = on ? c.Card == card : c.ContentCard && c.Card != card,
            }).ToList(),
        };
    }

    /// <summary>
    /// The role area card opening <paramref name="figure"/>'s card, or
    /// <c>null</c> where none — figures without a page.
    /// </summary>
    public static DashboardCardDef? AreaCardFor(string figure) =>
        DashboardCards.Find(figure)?.PageFigure?.Opens is { } figureOpens
            ? DashboardCards.RoleAreas.FirstOrDefault(
                a => a.PageArea == new RoleArea(
                    DashboardCards.Find(figure)!.PageFigure!.Page, figureOpens))
            : null;

    /// <summary>
    /// <paramref name="figure"/>'s page shown in the content card. Where
    /// none sits, the figure's area card the viewer may see is put into
    /// the largest slot it fits, else added full width under the other
    /// cards while room remains, and made the content card; then the
    /// figure presses to the content card.
    /// </summary>
    public static DashboardLayout ShowInContentCard(
        DashboardLayout layout, string figure, DashboardViewer viewer)
    {
        if (ContentCard(layout) is null)
        {
            var area = AreaCardFor(figure);
            if (area is null || !area.Allowed(viewer)) return layout;

            layout = Placed(layout);
            var reserved = layout.Cells
                .Where(c => DashboardPresets.IsSlot(c.Card)
                    && DashboardPresets.Fits(area, c))
                .MaxBy(c => c.W * c.H);
            // When the area card is missing, filling the largest slot it fits is tried before
            // appending. A card already in the layout is simply given the content role.
            if (layout.Cells.All(c => c.Card != area.Id) && reserved is not null)
                layout = DashboardPresets.Fill(layout, reserved.Card, area.Id);
            else if (layout.Cells.All(c => c.Card != area.Id))
            {
                // Appending respects the MaxCells limit, and the layout is returned unchanged when
                // it is full.
                if (layout.Cells.Count >= MaxCells) return layout;
                var size = area.Sizes[0];
                var placed = Fitted(new DashboardCell(area.Id, size)
                {
                    X = 0, Y = layout.Cells.Select(c => c.Bottom).DefaultIfEmpty(0).Max(),
                    W = Columns, H = 8,
                });
                layout = layout with
                {
                    Cells = Reading([.. layout.Cells, placed]),
                };
            }
            layout = SetContentCard(layout, area.Id, true);
        }
        return SetPress(layout, figure, DashboardPress.Content);
    }

    /// <summary>The cells whose cards the viewer may see.</summary>
    public static IReadOnlyList<DashboardCell> Showing(
        DashboardLayout layout, DashboardViewer viewer) =>
        layout.Cells.Where(c =>
            DashboardCards.Find(c.Card) is { } def && def.Allowed(viewer)).ToList();

    /// <summary>The cards the viewer may see that the layout doesn't
    /// hold yet.</summary>
    public static IReadOnlyList<DashboardCardDef> Addable(
        DashboardLayout layout, DashboardViewer viewer) =>
        DashboardCards.All.Where(def =>
            def.Allowed(viewer) && layout.Cells.All(c => c.Card != def.Id)).ToList();

    /// <summary>
    /// The layout the display starts with: <paramref name="client"/>'s
    /// own dashboard for a client, else the signed-in role's page split
    /// into its cards, else one to-do figure and the general cards.
    /// </summary>
    public static DashboardLayout BuiltIn(
        PersonalDashboard? role, bool client = false) => client
        ? Placed(new DashboardLayout
        {
            Cells =
            [
                new DashboardCell("my-dashboard", DashboardSize.Content),
            ],
        })
        : role is { } page
            ? Split(page)
            : Placed(new DashboardLayout
            {
                Cells =
                [
                    new DashboardCell("to-do-list", DashboardSize.Figure),
                    new DashboardCell("your-shift", DashboardSize.Summary),
                    new DashboardCell("broadcasts", DashboardSize.List),
                    new DashboardCell("reminders", DashboardSize.Chart),
                ],
            });

    /// <summary>A role page's split parts: the figure cards across the
    /// top and the page's own card.</summary>
    public static (IReadOnlyList<string> Across, string Page) SplitCards(
        PersonalDashboard page) => page switch
        {
            PersonalDashboard.Administrator => (
                ["admin-fig-claims", "admin-fig-overspending", "admin-fig-expiring",
                    "admin-fig-credentials", "to-do-list"],
                "admin-runs"),
            PersonalDashboard.GeneralManager => (
                ["gm-fig-overdue", "gm-fig-waiting", "gm-fig-agreements",
                    "gm-fig-overspending", "gm-fig-reviews"],
                "gm-managers"),
            PersonalDashboard.ServiceManager => (
                ["sm-fig-team", "sm-fig-plans", "sm-fig-overspending",
                    "sm-fig-journals", "sm-fig-reviews", "sm-fig-feed"],
                "sm-team"),
            _ => (
                ["assistant-fig-send", "assistant-fig-expiring", "to-do-list"],
                "assistant-send"),
        };

    /// <summary>Splits a role page into its cards — the figures shared
    /// across the top, the page as the content card under them, and two
    /// list cards beside it.</summary>
    public static DashboardLayout Split(PersonalDashboard page)
    {
        var (across, pageCard) = SplitCards(page);
        var cells = new List<DashboardCell>();
        var x = 0;
        var shares = Shares(Columns, across.Count);
        for (var i = 0; i < across.Count; i++)
        {
            cells.Add(new DashboardCell(across[i], DashboardSize.Summary)
            {
                X = x, Y = 0, W = shares[i], H = 2,
            });
            x += shares[i];
        }
        // The content card takes 18 columns and the two list cards take the remaining 6, so the
        // rows add up to 24. The list cards cover rows 2–6 and 6–12, which together match the
        // content card's rows 2–12.
        const int content = 18;
        cells.Add(new DashboardCell(pageCard, DashboardSize.Content)
        {
            X = 0, Y = 2, W = content, H = 10, ContentCard = true,
        });
        var singular = page is PersonalDashboard.Administrator
            or PersonalDashboard.ServiceManager;
        cells.Add(new DashboardCell(
            singular ? "critical-incidents" : "broadcasts", DashboardSize.List)
        {
            X = content, Y = 2, W = 6, H = 4,
        });
        cells.Add(new DashboardCell("reminders", DashboardSize.List)
        {
            X = content, Y = 6, W = 6, H = 6,
        });
        return new DashboardLayout { Cells = Placed(cells) };
    }

    /// <summary>The layout's role page card replaced by the page's split
    /// cards at its row — cards the layout already holds kept, the
    /// content card kept where one already sits — the other cards
    /// settled and moved up as far as they clear, with the header shown.</summary>
    public static DashboardLayout SplitRolePage(
        DashboardLayout layout, PersonalDashboard page)
    {
        if (layout.Cells.All(c => c.Card != "role-page"))
            return layout;

        var cells = Placed(layout.Cells.ToList());
        // First cannot throw here because the check above proved a role-page cell exists.
        var at = cells.First(c => c.Card == "role-page").Y;
        var others = cells.Where(c => c.Card != "role-page").ToList();
        // A content card the layout already holds keeps the role, and the split's page card is
        // added as a plain card.
        var hasContent = others.Any(c => c.ContentCard);
        var split = Split(page).Cells
            .Where(c => others.All(o => o.Card != c.Card))
            .Select(c => c with { Y = c.Y + at, ContentCard = c.ContentCard && !hasContent })
            .ToList();
        // Split cards go ahead of the others so they keep their rows, and existing cards that
        // collide with them are pushed down.
        var settled = Settle([.. split, .. others]);
        var kept = settled.Where(c => split.Any(s => s.Card == c.Card)).ToList();
        foreach (var other in Reading(settled.Where(
            c => split.All(s => s.Card != c.Card))))
        {
            var moved = other;
            // A card is lifted one row at a time while it clears every card kept so far, but never
            // above the split's row, so nothing rises over the split. Cards are handled in reading
            // order, so higher cards claim space before lower ones.
            if (other.Y > at)
                while (moved.Y > at && kept.All(
                    o => !(moved with { Y = moved.Y - 1 }).Overlaps(o)))
                    moved = moved with { Y = moved.Y - 1 };
            kept.Add(moved);
        }
        return layout with { Cells = Reading(kept), ShowHeader = true };
    }

    /// <summary>
    /// Splits the columns as evenly as possible, giving the remainder to the leftmost parts. For
    /// example, 24 across 5 gives 5,5,5,5,4, and 24 across 6 gives 4 each. A count of zero is
    /// treated as one part.
    /// </summary>
    private static int[] Shares(int across, int count) =>
        Enumerable.Range(0, Math.Max(1, count))
            .Select(i => across / Math.Max(1, count)
                + (i < across % Math.Max(1, count) ? 1 : 0))
            .ToArray();

    /// <summary>
    /// The layout with <paramref name="card"/> taken off.
    /// </summary>
    public static DashboardLayout Remove(DashboardLayout layout, string card) =>
        layout with { Cells = layout.Cells.Where(c => c.Card != card).ToList() };

    /// <summary>
    /// The layout with <paramref name="card"/> added at its preferred
    /// size in the first opening toward the top-left, else below the
    /// other cards, while the layout has room.
    /// </summary>
    public static DashboardLayout Add(DashboardLayout layout, string card)
    {
        var def = DashboardCards.Find(card);
        if (def is null || layout.Cells.Any(c => c.Card == card)
            || layout.Cells.Count >= MaxCells) return layout;

        layout = Placed(layout);
        var preferred = def.Sizes[0];
        var (w, h) = DashboardCards.MinShape(def, preferred);
        var (x, y) = Room(layout.Cells, w, h);
        var added = new DashboardCell(def.Id, preferred) { X = x, Y = y, W = w, H = h };
        return layout with
        {
            Cells = Reading([.. layout.Cells, added]),
        };
    }

    /// <summary>A cell kept to its card's geometry: at least the
    /// catalogue's smallest shape, every position inside the grid, and
    /// the size the box holds.</summary>
    private static DashboardCell Fitted(DashboardCell cell)
    {
        var def = DashboardCards.Find(cell.Card);
        // A cell whose card is neither in the catalogue nor a preset slot comes back unchanged. A
        // slot is fitted to the figure-size minimum.
        if (def is null && !DashboardPresets.IsSlot(cell.Card)) return cell;
        var (minW, minH) = def is null
            ? DashboardCards.MinShape(DashboardSize.Figure)
            : DashboardCards.MinShape(def, def.Sizes[0]);
        var w = Math.Clamp(cell.W, minW, Columns);
        var h = Math.Clamp(cell.H, minH, MaxRows);
        // X is clamped after the width, so the box ends inside the grid. For example, a width of
        // 24 forces x to 0.
        var x = Math.Clamp(cell.X, 0, Columns - w);
        // Y is clamped so the box ends no lower than MaxRows. For example, h 12 allows y up to
        // 108.
        var y = Math.Clamp(cell.Y, 0, MaxRows - h);
        return def is null
            ? cell with { X = x, Y = y, W = w, H = h }
            : cell with { X = x, Y = y, W = w, H = h,
                Size = DashboardCards.Version(def, w, h) ?? def.Sizes[0] };
    }

    /// <summary>
    /// The cells, each dropped to just under any already settled, in
    /// given order — the first keeps its spot, the rest fall below.
    /// </summary>
    private static List<DashboardCell> Settle(IEnumerable<DashboardCell> cells)
    {
        var settled = new List<DashboardCell>();
        foreach (var cell in cells)
        {
            var at = cell;
            // Each cell is pushed down to the bottom of whichever settled cell it hits, and this
            // repeats until it overlaps none. The loop always ends because a hit's Bottom lies
            // below the cell's current Y. Order decides the outcome: earlier cells never move, so
            // callers put the card that must keep its spot first.
            while (settled.FirstOrDefault(s => s.Overlaps(at)) is { } hit)
                at = at with { Y = hit.Bottom };
            settled.Add(at);
        }
        return settled;
    }

    /// <summary>
    /// An opening for a <paramref name="w"/> by <paramref name="h"/> box:
    /// the first free spot row by row, left-most first, else under the
    /// lowest cell.
    /// </summary>
    private static (int X, int Y) Room(
        IReadOnlyList<DashboardCell> cells, int w, int h)
    {
        var bottom = cells.Select(c => c.Bottom).DefaultIfEmpty(0).Max();
        // Only rows above the current bottom are scanned, though a box found there may reach below
        // it. When the cells are empty, bottom is 0 and the box goes to (0,0).
        for (var y = 0; y < bottom; y++)
        {
            // A box wider than the grid finds no opening in this loop and falls through to the
            // spot under the lowest cell.
            for (var x = 0; x + w <= Columns; x++)
            {
                var probe = new DashboardCell("", DashboardSize.Figure)
                {
                    X = x, Y = y, W = w, H = h,
                };
                if (cells.All(c => !c.Overlaps(probe))) return (x, y);
            }
        }
        return (0, bottom);
    }

    /// <summary>
    /// The layout flowed to <paramref name="columns"/> across, in reading
    /// order: a card that fits the new width where it sits, not above
    /// the last card placed and touching none kept, keeps its place;
    /// else its box narrows to what the width holds and takes the first
    /// opening from the last card's row down, its size chosen anew
    /// where it narrowed. A full-width grid is returned as it is.
    /// </summary>
    public static List<DashboardCell> Flow(
        IReadOnlyList<DashboardCell> cells, int columns)
    {
        // At full width or wider, the cells come back as a copy with their positions untouched.
        if (columns >= Columns) return [.. cells];
        columns = Math.Max(1, columns);

        var placed = new List<DashboardCell>();
        var firstRow = 0;
        foreach (var cell in Reading(cells))
        {
            // Widths and heights are kept to at least 1, so a zero-sized box still takes space,
            // and a width never exceeds the new column count.
            var w = Math.Min(Math.Max(1, cell.W), columns);
            var h = Math.Max(1, cell.H);
            var kept = cell with { W = w, H = h };
            // A card keeps its place only if it fits the narrower width, sits no higher than the
            // last card placed, and touches nothing kept. Because firstRow never decreases, the
            // reading order survives the flow.
            if (cell.X + w <= columns && cell.Y >= firstRow
                && placed.All(c => !c.Overlaps(kept)))
            {
                firstRow = cell.Y;
                placed.Add(kept);
                continue;
            }

            var y = firstRow;
            var x = 0;
            // This search always ends, because w is at most columns and the rows below every
            // placed card are empty.
            for (; ; y++)
            {
                var openAt = false;
                for (x = 0; x + w <= columns; x++)
                {
                    var probe = new DashboardCell("", DashboardSize.Figure)
                    {
                        X = x, Y = y, W = w, H = h,
                    };
                    if (placed.All(c => !c.Overlaps(probe)))
                    {
                        openAt = true;
                        break;
                    }
                }
                if (openAt) break;
            }
            firstRow = y;
            var def = DashboardCards.Find(cell.Card);
            // The size is chosen anew only when the width changed. A card that keeps its width
            // keeps its size even if its height was raised to 1.
            var size = def is not null && w != cell.W
                ? DashboardCards.Version(def, w, h) ?? def.Sizes[0]
                : cell.Size;
            placed.Add(cell with { X = x, Y = y, W = w, H = h, Size = size });
        }
        return placed;
    }

    private static List<DashboardCell> Reading(IEnumerable<DashboardCell> cells) =>
        cells.OrderBy(c => c.Y).ThenBy(c => c.X).ToList();

    private static string? Words(string? text, int max)
    {
        var line = text?.Trim();
        // Null, empty or all-blank text becomes null.
        if (string.IsNullOrEmpty(line)) return null;
        // Text is cut to max characters and then trailing spaces are trimmed, so the result may be
        // shorter than max.
        return line.Length > max ? line[..max].TrimEnd() : line;
    }
}
