
namespace Raldalio.Client.Appointments;

/// <summary>
/// The Roster's geometry — the diagram the Razor renders, built with no UI.
///
/// A measured column through <see cref="RosterPacking"/>, then the measured column is laid
/// <i>about</i> once (<c>Grid</c>): the weekly/monthly toggle changes
/// only the range. Cards keep their own pixel height so dose and
/// tail/gap copy never compress into ambiguity.
/// </summary>
public static class RosterLayout
{
    /// <summary>
    /// Count-only cap per day cell in the month view; the rest are shown as "+N more".
    /// </summary>
    public const int MonthItems = 3;

    /// <summary>
    /// Measure columns, pack lanes, then lay columns about <c>NOW</c>.
    ///
    /// Shared columns may never be narrower than any visible row requires; columns are
    /// the measured union of their cards.
    /// </summary>
    public static GridLayout
        Grid (RosterView.Range range, DateTime anchor,
              IReadOnlyList<LayoutVisit> visits, RosterContext ctx, double scrollPx)
    {
        // Days come from the range, anchor and scroll offset, so scrolling changes which days are
        // measured as well as where they sit.
        var days = RosterWidth.Days(range, anchor, scrollPx);
        // A day's width follows its CONTENTS: measure each day unbounded (its natural span
        // ONLY) to pack its lanes, then give it the shared width its observed lane count earns
        // — two-column days stay two-up beside one-column days in the same column.
        var unbounded = RosterPacking.For(ctx.Side, ctx.QuarterPx, double.PositiveInfinity, ctx.Metrics, ctx.EveryCard);
        // Sized by the TRUE pack, with the EXTRA room every per-DAY card carries (110).
        var lanes = days.Select(d => RosterPacking.LanesNeeded(Items(d, visits, ctx), unbounded)).ToList();
        // Every-card mode reserves an extra 110 per day when columns are sized; with it off, no
        // extra room is added.
        var cols  = RosterWidth.Columns(range, days, visits, scrollPx, ctx.Now, lanes, ctx.EveryCard ? 110 : 0);
        // Slim columns get no cards at all, so only full columns are packed and placed.
        return new GridLayout(cols.Select(c => new GridColumn(c, c.Slim ? []
            : Column(c.Date, visits, ctx, c.WidthPx))).ToList(),
            RosterWidth.Template(cols), ctx.QuarterPx, RosterGeometry.IsFine(ctx.QuarterPx),
            RosterGeometry.Gutter(ctx.QuarterPx), RosterGeometry.Now(ctx.Now, days));
    }

    /// <summary>
    /// A column's cards, each with its MEASURED face — pack the column's items into
    /// lanes, then give every card a face from its own span × its own share.
    /// </summary>
    public static IReadOnlyList<PlacedCard>
        Column (DateTime day, IReadOnlyList<LayoutVisit> visits, RosterContext ctx, double columnPx)
    {
        // Grouping runs the same steps used for lane counting in Grid, so the packed lanes agree
        // with the width each day was given.
        var items = Items(day, visits, ctx);
        // The column is packed again at its given width rather than the unbounded one, so card
        // shares fit the width actually granted.
        var packed = RosterPacking.Pack(items, RosterPacking.For(ctx.Side, ctx.QuarterPx, columnPx, ctx.Metrics, ctx.EveryCard));
        return packed.SelectMany(p => Place(p, ctx, columnPx)).ToList();
    }

    /// <summary>
    /// One day's packable items — grouped into teams → idle gaps absorbed into the work
    /// they attend → unrelated work sharing the line made side by side.
    /// </summary>
    static IReadOnlyList<RosterPacking.Item> Items (DateTime day, IReadOnlyList<LayoutVisit> visits, RosterContext ctx)
        => RosterCrowds.Together(RosterGhosts.Absorb(RosterGroups.Fold(day, visits, ctx, false), ctx, day), ctx);

    static IEnumerable<PlacedCard> Place (RosterPacking.Placed p, RosterContext ctx, double columnPx)
    {
        // Run, Overlap and Stack items build their content from their members; any other kind
        // keeps the item's own content as is.
        var content = p.Item.Kind switch
        {
            RosterCardModel.CardKind.Run     => RosterCardModel.Run(p.Item.Members.Select(m => m.Content).ToList(), p.Item.Uncounted.Select(m => m.Content).ToList(), ctx),
            RosterCardModel.CardKind.Overlap => RosterCardModel.Overlap(p.Item.Members.Select(m => (m.Content, m.Start, m.End)).ToList(), p.DrawnStart, p.DrawnEnd, ctx), // the AS-DRAWN span
            RosterCardModel.CardKind.Stack   => RosterCrowds.Stack(p.Item.Members.Select(m => m.Content).ToList(), ctx), // ONE stacked chip, N faces
            _                                => p.Item.Content,
        };
        // A handover IN (the prior shift) or OUT (the next shift) gets its edge words,
        // and both are appended to the card's tip.
        var inc = p.HandoverIn?.Content;
        // The incoming and outgoing handovers are applied in turn, so the out words are built from
        // content that already carries the in words.
        if (inc is not null)
            content = content with { HandoverIn = RosterCrowds.HandoverWords(content, inc, true) };
        var outc = p.HandoverOut?.Content;
        if (outc is not null)
            content = content with { HandoverOut = RosterCrowds.HandoverWords(content, outc, false) };
        // The tip gains the handover words only when at least one exists; null parts are dropped
        // so the join never leaves a stray separator.
        if (content.HandoverIn is not null || content.HandoverOut is not null)
            content = content with { Tip = string.Join(" · ", new[] { content.Tip, content.HandoverIn, content.HandoverOut }.Where(x => x is not null)) };
        // Without tails the card takes its drawn span from the packer; with tails the main card
        // must stay on its own natural start so the tail cards stacked after it line up with the
        // real times.
        if (p.Item.Tails.Count is not 0)
        {
            // A card with tails keeps its NATURAL start; its end is the real end when a
            // tail opens at it, otherwise the drawn end.
            var start  = p.Item.Start;
            // A tail counts as opening at the card's end when it starts within half a unit of it,
            // so a small rounding gap still keeps the real end rather than the drawn one.
            var end    = p.Item.Tails.Any(t => Math.Abs(t.Start - p.Item.End) <= 0.5)
                      ? p.Item.End : p.DrawnEnd;
            yield return Card(content, start, end, p, ctx, columnPx);
        }
        else
        {
            var start = p.DrawnStart;
            var end = p.DrawnEnd;
            yield return Card(content, start, end, p, ctx, columnPx);
        }
        // Tail cards share the parent's lane and lane count, so they sit in the same column share
        // directly below the main card.
        foreach (var t in p.Item.Tails)
            yield return Card(t.Content, t.Start, t.End, p, ctx, columnPx);
    }

    /// <summary>
    /// The face is measured from this card's own duration and its lane's pixel share, so two cards
    /// in one column can get different faces.
    /// </summary>
    static PlacedCard Card (RosterCardModel.Content content, double start, double end, RosterPacking.Placed p, RosterContext ctx, double columnPx)
        => new()
        {
            Content = content, Face = RosterCardModel.FaceOf(content, end - start, p.Lanes, RosterCardModel.CardPx(columnPx, p.Lanes), ctx),
            DrawnStart = start, DrawnEnd = end, Lane = p.Lane, Lanes = p.Lanes,
            TopPx = RosterGeometry.TopPx(start, ctx.QuarterPx), HeightPx = RosterGeometry.HeightPx(end - start, ctx.QuarterPx),
        };

    /// <summary>
    /// The month's cells: each day's folded cards, capped at <see cref="MonthItems"/>.
    /// </summary>
    public static IReadOnlyList<MonthDay>
        Month (DateTime anchor, IReadOnlyList<LayoutVisit> visits,
               IReadOnlyList<LayoutZone> zones, int personId, RosterContext ctx)
        => RosterView.MonthCells(anchor)
            .Select(d =>
            {
                // Count-only cap: 3 cards legible per day cell, +N for the rest.
                var items = RosterGroups.Fold(d, visits, ctx, startingHere: true).Select(i => i.Content).ToList();
                // A cell is outside the month when its month differs from the anchor's, and today
                // only when it matches the date of now; zones are read for the client side only
                // when the context is on that side.
                return new MonthDay(d, d.Month != anchor.Month, d == ctx.Now.Date, RosterZones.On(d, personId, ctx.Side == RosterSide.Client, zones),
                    items.Take(MonthItems).ToList(), Math.Max(0, items.Count - MonthItems));
            }).ToList();

    // ── The wire shape ──────────────────────────────────────────

    /// <summary>
    /// One card, placed and BUILT: its face (<see cref="Face"/>, from its own
    /// measured footprint), plus the numbers the renderer positions with
    /// (<see cref="RosterGeometry"/>): where its time span starts and how deep it is.
    /// The face travels WITH the placement: Blazor can only template one element per item.
    /// </summary>
    public sealed record PlacedCard
    {
        /// <summary>
        /// Every property is required, so a card cannot be built without both its face and its
        /// pixel position.
        /// </summary>
        public required RosterCardModel.Content Content { get; init; }
        public required RosterCardModel.Face    Face { get; init; }
        /// <summary>
        /// Drawn start and end are kept in the same units the packer uses, and the pixel top and
        /// height are derived from them through the quarter-hour scale.
        /// </summary>
        public required double DrawnStart { get; init; }
        public required double DrawnEnd { get; init; }
        public required int Lane { get; init; }
        public required int Lanes { get; init; }
        public required double TopPx { get; init; }
        public required double HeightPx { get; init; }

        /// <summary>
        /// Inline positioning: top, height and the lane's share of the column width.
        /// </summary>
        public string Style =>
            $"top:{RosterGeometry.Css(TopPx)};height:{RosterGeometry.Css(HeightPx)};{RosterPacking.LaneStyle(Lane, Lanes)}";
    }

    /// <summary>One day column's cards, in physical order (raw, unscaled geometry).</summary>
    public sealed record GridColumn (RosterWidth.DayColumn Day, IReadOnlyList<PlacedCard> Cards);

    /// <summary>
    /// The about-NOW grid: a virtual rail over measured COLUMNS.
    /// </summary>
    /// <param name="Columns">Every column, in physical order — each already carrying its measured <c>WidthPx</c>.</param>
    /// <param name="Template">The shared <c>grid-template-columns</c> value, from <see cref="RosterWidth.Template"/>.</param>
    /// <param name="QuarterPx">Pixels per quarter hour.</param>
    /// <param name="Fine">Whether the scale is fine.</param>
    /// <param name="Gutter">The gutter's labels, from <see cref="RosterGeometry.Gutter"/>.</param>
    /// <param name="Now">Once per grid — the real now line (<see cref="RosterGeometry.NowMark"/>).</param>
    public sealed record GridLayout (IReadOnlyList<GridColumn> Columns, string Template, double QuarterPx, bool Fine,
                                     IReadOnlyList<RosterGeometry.GutterLabel> Gutter, RosterGeometry.NowMark Now)
    {
        /// <summary>The grid's full height, from <see cref="RosterGeometry.GridPx"/>.</summary>
        public double HeightPx => RosterGeometry.GridPx(QuarterPx);
    }

    /// <summary>One month cell: its styling channels, its zone chips, its capped cards.</summary>
    public sealed record MonthDay (DateTime Date, bool OutsideMonth, bool Today,
                                   IReadOnlyList<RosterZones.Band> Chips,
                                   IReadOnlyList<RosterCardModel.Content> Items,
                                   int More)
    {
        /// <summary>The count-only cap's label — computed, never stored.</summary>
        public string? MoreLabel => More > 0 ? $"+{More} more" : null;
    }
}
