namespace Raldalio.Client.Appointments;

/// <summary>
/// The two-line rows from which <c>RosterCard</c>'s hover and pinned popups are
/// built, and the positioning the two share. A card may carry more than one visit
/// (a crossing-midnight run or a continued activity holds one per day), so the rows
/// come from the whole group, never from a single key.
/// </summary>
public static class RosterPopupRows
{
    /// <summary>The popup's fixed width in pixels, after roster.css.</summary>
    public const double WidthPx = 300;

    /// <summary>
    /// What a card's popup says, or null where the card offers none: a cancelled
    /// shift names itself on the card and links to its appointment, and a lone
    /// visit needs no list. Joined shifts list every shift in the run; stacked
    /// activities and multi-client rows list every visit behind the card; a
    /// staff-wide story lists its reads in the place of its concerns and its ghosts
    /// in the place of nothing. Click pins the popup open and switches the rows'
    /// clicks to appointment links.
    /// </summary>
    public static Popup? For(RosterCardModel.Content card, RosterContext ctx)
    {
        if (!card.OpensPopup)
        {
            return null;
        }

        if (card.Kind == RosterCardModel.CardKind.Story)
        {
            return StoryOf(card, ctx);
        }

        if (card.Kind == RosterCardModel.CardKind.Tail)
        {
            // Clicking a strip opens its story.
            return StoryOf(RosterGhosts.Story(card), ctx);
        }

        var byKind = card.Kind == RosterCardModel.CardKind.JoinedShift;
        // A run's members keep the order they arrive in; every other card is sorted by start and
        // then by ordinal key, so equal starts always list in the same order.
        var joinedOrdered = card.Kind == RosterCardModel.CardKind.Run
            ? (IReadOnlyList<LayoutVisit>)card.Members
            : card.Members.OrderBy(v => v.Start).ThenBy(v => v.Key, StringComparer.Ordinal).ToList();
        var members = joinedOrdered;
        // Rows are built in the same order as members, so rows[i] belongs to members[i]; the
        // overlap count and JoinedRows index on that.
        var rows = members.Select(v => RowOf(v, ctx, byKind)).ToList();
        var openAsClient = ctx.Side == RosterSide.Client;

        if (byKind)
        {
            // A joined shift takes the first group any member carries; null is passed on when none
            // has one.
            var group = members.Select(v => v.Group).FirstOrDefault(g => g != null);
            return new Popup(
                $"Joined shift · {card.Title}",
                RosterGroups.JoinedSpan(members, group),
                JoinedRows(members, rows, group),
                "One check-in at the start and one check-out at the end. Each shift keeps its own type and pay rate; a late start comes off the first, an early finish off the last.",
                openAsClient);
        }

        var head = card.Start.ToString("ddd d MMM", RosterView.En) + " · " + card.Time;
        var cancelled = rows.Count(r => r.Struck);
        var live = rows.Count - cancelled;
        // Struck rows stay in the list but drop out of the headline count, e.g. four rows with one
        // struck read "3 shifts · 1 cancelled, not counted".
        var spoiled = cancelled > 0 ? " · " + cancelled + " cancelled, not counted" : "";

        if (card.Kind == RosterCardModel.CardKind.Together)
        {
            return new Popup(head, live + " staff together" + spoiled, rows, null, openAsClient);
        }

        if (card.Kind is RosterCardModel.CardKind.Overlap or RosterCardModel.CardKind.Stack)
        {
            // Cancelled rows are left out before testing for overlap, so two visits count as at
            // once only if both are still worked. With one live visit the test is skipped.
            var simultaneous = live >= 2
                && RosterCardModel.AnyAtOnce(members.Where((_, i) => !rows[i].Struck).Select(v => (v.Start, v.End)));
            var sub = (simultaneous ? live + " at once" : live + (live == 1 ? " shift" : " shifts")) + spoiled;
            return new Popup(head, sub, rows, null, openAsClient);
        }

        return new Popup(head, live + (live == 1 ? " shift" : " shifts") + spoiled, rows, null, openAsClient);
    }

    /// <summary>
    /// <c>RosterStory.jsx</c>'s <c>StoryTable</c>: the story's reads struck in the
    /// table's rows, its concerns after them, and a tick of <c>0.18</c> of the span
    /// from any other mark.
    /// </summary>
    private static Popup StoryOf(RosterCardModel.Content story, RosterContext ctx)
    {
        // Only a story whose every ghost is a handover takes the handover table; a single other
        // ghost sends the whole story down the cancellation path.
        if (story.Ghosts.Count > 0 && story.Ghosts.All(g => g.Handover))
        {
            return HandoverOf(story, ctx);
        }

        // Several ghosts can read the same visit or share a concern, so both lists are reduced to
        // one entry per key before counting, so the summary's numbers count visits, not ghosts.
        var reads = story.Ghosts.Select(g => g.Visit).DistinctBy(v => v.Key).OrderBy(v => v.Start).ToList();
        var concerns = story.Ghosts.SelectMany(g => g.InPlace).DistinctBy(v => v.Key).OrderBy(v => v.Start).ToList();
        var kind = RosterGhosts.KindOf(reads, concerns, ctx);

        var s0 = story.Start;
        // Floored at one minute so a story whose end equals its start divides by one rather than
        // zero; X then clamps every time into 0..1, so a visit outside the story's span pins to an
        // edge.
        var span = Math.Max(1, (story.End - s0).TotalMinutes);
        double X(DateTime t) => Math.Clamp((t - s0).TotalMinutes / span, 0, 1);
        StoryBar Bar(LayoutVisit v, bool struck) =>
            new(RosterCardModel.ShortName(v, ctx), X(v.Start), X(v.End), v.KindColour, struck);

        var ticks = new List<StoryTick> { new(0, RosterView.Clock(s0)), new(1, RosterView.Clock(story.End)) };
        // The first concern's start is skipped, and with it any repeated time, so only later
        // starts and the reads' own starts and ends compete for a tick.
        foreach (var t in concerns.Skip(1).Select(v => v.Start)
                     .Concat(reads.Select(v => v.Start))
                     .Concat(reads.Select(v => v.End))
                     .Distinct()
                     .OrderBy(t => t))
        {
            // A time is ticked only if it lies at least 0.18 of the span from every tick already
            // placed, ends included; times are taken in order, so the earliest of a close pair
            // wins. On a 600-minute span, marks at 100 and 150 minutes give 0.17 and 0.25, so only
            // 0.25 gets a tick.
            if (ticks.All(k => Math.Abs(k.At - X(t)) >= 0.18))
            {
                ticks.Add(new StoryTick(X(t), RosterView.Clock(t)));
            }
        }

        // Reads come first and are always struck, whatever their own state says, then the concerns
        // unstruck, matching the bars' order.
        var rows = reads.Select(v => RowOf(v, ctx, false) with { Struck = true })
            .Concat(concerns.Select(v => RowOf(v, ctx, false)))
            .ToList();
        var what = RosterGhosts.WhatWord(reads, ctx);
        return new Popup(
            s0.ToString("ddd d MMM", RosterView.En) + " · " + story.Time,
            reads.Count + " " + what.ToLowerInvariant() + " · " + concerns.Count + " in its place",
            rows,
            null,
            ctx.Side == RosterSide.Client)
        {
            Story = new StoryPart(
                what,
                RosterGhosts.Heading(what, kind, concerns.Count),
                RosterGhosts.Line(what, kind, reads, concerns, ctx),
                reads.Select(v => Bar(v, true)).ToList(),
                concerns.Select(v => Bar(v, false)).ToList(),
                ticks.OrderBy(k => k.At).ToList(),
                RosterGhosts.Arrow(kind, reads, concerns),
                reads.Count),
        };
    }

    /// <summary>
    /// <c>RosterHandover.jsx</c>'s <c>StoryTable</c>: a strip that covers many days
    /// names every one of them, and so does the popup.
    /// </summary>
    private static Popup HandoverOf(RosterCardModel.Content story, RosterContext ctx)
    {
        var ghost = story.Ghosts[0];
        var cover = story.Ghosts.SelectMany(x => x.InPlace).DistinctBy(v => v.Key).OrderBy(v => v.Start).ToList();
        var s0 = story.Start;
        var span = Math.Max(1, (story.End - s0).TotalMinutes);
        double X(DateTime t) => Math.Clamp((t - s0).TotalMinutes / span, 0, 1);
        var rows = story.Ghosts.Select(x =>
                new Row(x.Visit.Key, x.Visit.KindColour, x.Time, x.Name, x.Visit.KindName,
                    true, x.Word, RosterCardModel.WordTone.None, $"{x.Name} · {x.Word} · {x.Time}"))
            .ToList();
        rows.AddRange(cover.Select(v => RowOf(v, ctx, false)));
        // A handover's ticks are only the span's two ends.
        var ticks = new List<StoryTick> { new(0, RosterView.Clock(s0)), new(1, RosterView.Clock(story.End)) };
        return new Popup(
            s0.ToString("ddd d MMM", RosterView.En) + " · " + story.Time,
            "Covered · " + ghost.Word,
            rows,
            null,
            ctx.Side == RosterSide.Client)
        {
            Story = new StoryPart(
                ghost.Word,
                RosterGhosts.HandoverHeading(ghost.Word),
                RosterGhosts.HandoverLine(ghost.Name, ghost.Word, cover),
                story.Ghosts.Select(x => new StoryBar(x.FirstName, X(x.Visit.Start), X(x.Visit.End), x.Visit.KindColour, true)).ToList(),
                cover.Select(v => new StoryBar(RosterCardModel.First(RosterCardModel.Who(v)), X(v.Start), X(v.End), v.KindColour, false)).ToList(),
                ticks,
                And(cover.Select(v => RosterCardModel.First(RosterCardModel.Who(v))).Distinct().ToList()) + " covering",
                story.Ghosts.Count),
        };
    }

    /// <summary>
    /// Joins as "A, B and C"; one name stands alone, and no names give an empty string.
    /// </summary>
    private static string And(IReadOnlyList<string> names) =>
        names.Count > 1 ? string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1] : names.FirstOrDefault() ?? "";

    /// <summary>
    /// Every shift of the run, each naming its own kind and pay rate. A late start
    /// or an early finish changes only one member, so the rows differ and say which.
    /// </summary>
    private static IReadOnlyList<Row> JoinedRows(IReadOnlyList<LayoutVisit> members, IReadOnlyList<Row> rows, LayoutGroup? group)
    {
        // Members are matched to the group by the key they read from, a leave or cannot-come visit
        // by its source, so the source is not listed again as missing.
        var read = members.Select(v => v.LeaveOf ?? v.CannotComeOf ?? v.Key).ToHashSet(StringComparer.Ordinal);
        var cancelled = (group?.Members ?? [])
            .Where(m => !read.Contains(m.Key))
            .ToList();
        if (cancelled.Count == 0)
        {
            return rows;
        }

        // The group's unmatched members are slotted between the live rows by start and then key;
        // these rows are not struck and carry no word.
        var all = members.Select((v, i) => (v.Start, Row: rows[i]))
            .Concat(cancelled.Select(m =>
            {
                var span = RosterView.Span(m.Start, m.End);
                return (m.Start, Row: new Row(m.Key, m.KindColour, span, m.KindName,
                    m.Start.ToString("ddd d MMM", RosterView.En), false, null, RosterCardModel.WordTone.None,
                    m.KindName + " · " + span));
            }))
            .OrderBy(x => x.Start)
            .ThenBy(x => x.Row.Key, StringComparer.Ordinal)
            .ToList();
        return all.Select(x => x.Row).ToList();
    }

    /// <summary>One member of the popup: the span, the name and the place.</summary>
    private static Row RowOf(LayoutVisit v, RosterContext ctx, bool byKind)
    {
        var (word, tone) = RosterCardModel.StateWord(v, ctx);
        // A leave's own word replaces the state word and drops any tone.
        if (v.Leave is { } left)
        {
            (word, tone) = (left, RosterCardModel.WordTone.None);
        }

        var name = byKind ? v.KindName : RosterCardModel.OtherParty(v, ctx);
        var sub = byKind
            ? v.Start.ToString("ddd d MMM", RosterView.En) + (RosterView.PlaceLine(v.Place, v.Suburb) is { } place ? " · " + place : "")
            : string.Join(" · ", new[] { v.KindName, RosterView.PlaceLine(v.Place, v.Suburb) }.Where(x => !string.IsNullOrEmpty(x)));
        // Moved and cannot-come visits strike the row as a cancellation does.
        var struck = LayoutVisit.IsCancellation(RosterCardModel.OutcomeOf(v, ctx)) || v.Moved || v.IsCannotCome;
        var span = RosterView.Span(v.Start, v.End);
        // The row's key is the appointment read from, so clicks on a leave or cannot-come row open
        // the source appointment.
        return new Row(v.LeaveOf ?? v.CannotComeOf ?? v.Key, v.KindColour, span, name, sub, struck, word, tone,
            RosterCardModel.OtherParty(v, ctx) + " · " + span);
    }

    /// <summary>
    /// <c>RosterPopup.jsx</c>'s anchoring: to the card's left when it sits within
    /// roughly <c>popupWidth + 8</c> pixels of the window's right edge, vertically
    /// adjusted into the window. The pinned popup keeps these anchors, so switching
    /// between hover and click reads as the same panel changing how it is used.
    /// </summary>
    public static (double X, double Y) Place(double cardLeft, double cardRight, double cardTop,
        double popupWidth, double popupHeight, double windowWidth, double windowHeight)
    {
        const double Gap = 6;
        // The popup flips to the card's left when placing it right, plus an 8-pixel margin, would
        // pass the window edge. With a 300-wide popup, a card ending at 900 in a 1200 window needs
        // 900 + 6 + 300 + 8 = 1214, so it flips.
        var x = cardRight + Gap + popupWidth + 8 > windowWidth ? cardLeft - popupWidth - Gap : cardRight + Gap;
        // Both coordinates keep at least 8 pixels from the top and left; the top is also raised to
        // end 8 pixels above the window's bottom, but where the popup is taller than the window
        // the 8-pixel top floor wins.
        return (Math.Max(8, x), Math.Max(8, Math.Min(cardTop, windowHeight - popupHeight - 8)));
    }

    /// <summary>
    /// One member of a card's popup. Struck marks a cancelled reading and the
    /// appointment it reads from: still there, and no longer worked.
    /// </summary>
    public sealed record Row(string Key, string KindColour, string Time, string Name, string Sub,
        bool Struck, string? Word, RosterCardModel.WordTone Tone, string Tip)
    {
        /// <summary><c>RosterGeo.jsx</c>'s word-colour key for the template.</summary>
        public string WordKey =>
            Tone switch
            {
                RosterCardModel.WordTone.Warn => "warn",
                RosterCardModel.WordTone.Error => "err",
                RosterCardModel.WordTone.Link => "lk",
                _ => "",
            };
    }

    /// <summary>What a card's popup shows: a heading, a summary of it, and one row per visit.</summary>
    public sealed record Popup(string Head, string Sub, IReadOnlyList<Row> Rows, string? Foot, bool OpenAsClient)
    {
        /// <summary><c>RosterStory.jsx</c> StoryTable, present when the popup tells a story.</summary>
        public StoryPart? Story { get; init; }
    }

    /// <inheritdoc cref="Popup.Story"/>
    /// <param name="InPlace">The day's other visits, the concerns on show.</param>
    public sealed record StoryPart(string What, string Heading, string Line,
        IReadOnlyList<StoryBar> Cancelled, IReadOnlyList<StoryBar> InPlace,
        IReadOnlyList<StoryTick> Ticks, string Arrow, int CancelledRows);

    /// <summary>One of the table's bars: a read being covered, or a concern on show.</summary>
    /// <param name="Name">The short name shown on the bar.</param>
    /// <param name="From">Where along the span, between 0 and 1.</param>
    public sealed record StoryBar(string Name, double From, double To, string KindColour, bool Struck);

    /// <summary>A clock mark along the story's span, between 0 and 1.</summary>
    public sealed record StoryTick(double At, string Label);
}
