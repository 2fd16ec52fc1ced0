/*
 * Renders one worker's day as a vertical timeline from a precomputed route. It paints a header
 * (date, row count, kilometre line and an optional travel line), then either an empty-day notice
 * or a list with one painter method per row kind. Each row is drawn as a rail marker plus content,
 * positioned by the route's start and end percentages. Selection comes in through SelectedKey.
 * Visit and travel clicks raise OnPick, ghost clicks raise OnOpenGhost, and shift rows hand OnPick
 * and OnPickClient down to RouteShiftCard. The kind lookup built in OnParametersSet must be
 * current before rendering, because titles and kind names are read from it.
 */
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Timeline;

/// <summary>
/// One day of the timeline ("route"), painted from a ready-built
/// <see cref="TimelineRoute.Day"/>. The view owns the route; this paints it
/// and raises the pick events the view acts on.
/// </summary>
public class ChartRouteDay : ComponentBase
{
    /// <summary>
    /// Supplies Kinds for the lookup and Now, the clock that every live flag, tag and fact in the
    /// visit card is measured against.
    /// </summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
    [Parameter, EditorRequired] public ApptReviewDayDto Day { get; set; } = null!;
    /// <summary>
    /// Holds the prepared rows and header texts; this component only reads it and never reorders or
    /// edits rows.
    /// </summary>
    [Parameter, EditorRequired] public TimelineRoute.Day Route { get; set; } = null!;
    /// <summary>
    /// Compared with row keys to decide which rows are drawn as selected; null means no row is
    /// selected.
    /// </summary>
    [Parameter] public string? SelectedKey { get; set; }
    /// <summary>
    /// Not used here; passed through unchanged to RouteShiftCard.
    /// </summary>
    [Parameter] public int? FocusClientId { get; set; }
    /// <summary>
    /// Also only passed through to RouteShiftCard.
    /// </summary>
    [Parameter] public bool Continuous { get; set; }
    /// <summary>
    /// Sets data-fill on both the section and the list, and together with an empty route switches
    /// to the "Nothing on this day" notice.
    /// </summary>
    [Parameter] public bool Fill { get; set; }
    /// <summary>
    /// Raised with a visit key or travel row key; shift cards get the same callback, so every pick
    /// reaches the view through one handler.
    /// </summary>
    [Parameter] public EventCallback<string> OnPick { get; set; }
    [Parameter] public EventCallback<(string Key, int ClientId)> OnPickClient { get; set; }
    /// <summary>
    /// Raised only from ghost cards, with the ghost's key, so the view can tell opening a ghost
    /// apart from picking a row.
    /// </summary>
    [Parameter] public EventCallback<string> OnOpenGhost { get; set; }

    /// <summary>
    /// Kind id to kind, read by Kind and TitleOf; empty until the first OnParametersSet.
    /// </summary>
    private Dictionary<int, ApptKindDto> _kinds = [];

    /// <summary>
    /// Rebuilt on every parameter update so a new Centre's kinds take effect before the next
    /// render; ToDictionary throws if two kinds share an Id.
    /// </summary>
    protected override void OnParametersSet()
        => _kinds = Centre.Kinds.ToDictionary(k => k.Id);

    /// <summary>
    /// Sequence numbers are grouped in blocks per branch (header below 20, empty notice 20s, list
    /// 30s, rows 100s to 700s) so Blazor's diff can line up the same element across renders
    /// whichever branch is taken.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "arv-day");
        // Machine-readable date for scripts and CSS; the visible heading instead uses the
        // RosterView.En culture.
        builder.AddAttribute(2, "data-day", Day.Date.ToString("yyyy-MM-dd"));
        builder.AddAttribute(3, "data-fill", Fill ? "1" : "0");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tln-day");
        builder.OpenElement(6, "b");
        builder.AddContent(7, Day.Date.ToString("dddd d MMMM", RosterView.En));
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "k");
        builder.AddContent(10, Route.Count);
        builder.CloseElement();
        // Flexible spacer that pushes the kilometre and travel texts to the far end of the header.
        builder.AddMarkupContent(11, "<span style=\"flex:1\"></span>");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "tln-km");
        // Marks the kilometre figure as still pending so CSS can style it differently.
        builder.AddAttribute(14, "data-pend", Route.KmPending ? "1" : "0");
        builder.AddContent(15, Route.KmLine);
        builder.CloseElement();
        // The travel summary appears only when the route provides one; data-t carries the warning
        // flag for styling.
        if (Route.TravelLine is { } t)
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "tln-km");
            builder.AddAttribute(18, "data-t", Route.TravelWarn ? "warn" : "");
            builder.AddContent(19, t);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The notice needs both Fill and an empty route; without Fill an empty route still gets
        // the list element, just with no rows.
        if (Fill && Route.Empty)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "arv-empty");
            builder.AddMarkupContent(22, "<b>Nothing on this day</b>");
            builder.OpenElement(23, "span");
            builder.AddContent(24, $"No shifts for {Day.WorkerName} on {Day.Date.ToString("dddd d MMMM", RosterView.En)}.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tln");
            builder.AddAttribute(32, "data-fill", Fill ? "1" : "0");
            builder.AddAttribute(33, "role", "list");
            // Gives the list an accessible name built from the worker and the long date, matching
            // the visible heading.
            builder.AddAttribute(34, "aria-label", "The day for " + Day.WorkerName + ", " + Day.Date.ToString("dddd d MMMM", RosterView.En));

            foreach (var r in Route.Rows)
            {
                // Leg rows match on their single Key, other rows on membership in Keys. For
                // example, SelectedKey "b" against a shift row with Keys {"a","b"} gives on =
                // true. Home, ghost, leave and gap rows ignore the result.
                var on = SelectedKey != null &&
                         (r.Kind == TimelineRoute.RowKind.Leg ? r.Key == SelectedKey : r.Keys.Contains(SelectedKey));

                // Cases guarded by "when" need their payload to be present; a Leg, Event, Shift,
                // Ghost or LeaveRow row whose payload is null matches no case and draws nothing.
                switch (r.Kind)
                {
                    case TimelineRoute.RowKind.Home:
                        PaintHome(builder, r);
                        break;

                    case TimelineRoute.RowKind.Leg when r.Leg is { } leg:
                        PaintLeg(builder, r, leg, on);
                        break;

                    case TimelineRoute.RowKind.Event when r.Visit is { } sd:
                        PaintVisit(builder, r, sd, on);
                        break;

                    case TimelineRoute.RowKind.Shift when r.Shift is { } c:
                        PaintShift(builder, r, c, on);
                        break;

                    case TimelineRoute.RowKind.Travel:
                        PaintTravel(builder, r, on);
                        break;

                    case TimelineRoute.RowKind.Ghost when r.Ghost is { } g:
                        PaintGhost(builder, r, g);
                        break;

                    case TimelineRoute.RowKind.LeaveRow when r.Away is { } l:
                        PaintLeave(builder, r, l);
                        break;

                    case TimelineRoute.RowKind.Gap:
                        // A filler row with data-grow so it can take up spare height; hidden from
                        // screen readers because it carries no content.
                        builder.AddMarkupContent(40, "<div class=\"tln-row\" data-grow=\"1\" aria-hidden=\"true\"><span class=\"tln-rail\"></span><span></span></div>");
                        break;
                }
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    // ---- rows ---------------------------------------------------------------

    private void PaintHome(RenderTreeBuilder builder, TimelineRoute.Row r)
    {
        // Home row: position and percentage span attributes, the rail, "Home", the address or a
        // fallback text, and the time when the row has one.
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "tln-row");
        builder.AddAttribute(102, "role", "listitem");
        builder.AddAttribute(103, "data-pos", Pos(r));
        builder.AddAttribute(104, "data-a", Css(r.From));
        builder.AddAttribute(105, "data-z", Css(r.Until));
        builder.OpenElement(106, "span");
        builder.AddAttribute(107, "class", "tln-rail");
        builder.AddContent(108, Rail(r));
        builder.CloseElement();
        builder.OpenElement(109, "span");
        builder.AddAttribute(110, "class", "tln-home");
        builder.AddMarkupContent(111, "<b>Home</b>");
        builder.OpenElement(112, "span");
        builder.AddAttribute(113, "class", "k");
        // A missing home address shows a plain fallback instead of an empty span.
        builder.AddContent(114, Day.HomeAddress ?? "No home address recorded");
        builder.CloseElement();
        if (r.Time is { } at)
        {
            builder.AddMarkupContent(115, "<span style=\"flex:1\"></span>");
            builder.OpenElement(116, "span");
            builder.AddAttribute(117, "class", "k");
            builder.AddContent(118, at);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void PaintLeg(RenderTreeBuilder builder, TimelineRoute.Row r, ApptLegDto leg, bool on)
    {
        // LegWords turns the leg into display texts using the destination, whether a home exists
        // and the travel cap; each optional text below becomes a chip only when it is not null.
        var L = TimelineRoute.LegWords(leg, r.To, Day.HasHome, Day.TravelCapMinutes);

        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "tln-row");
        builder.AddAttribute(202, "role", "listitem");
        builder.AddAttribute(203, "data-leg", "1");
        builder.AddAttribute(204, "data-on", On(on));
        builder.AddAttribute(205, "data-grow", On(r.Grow));
        builder.OpenElement(206, "span");
        builder.AddAttribute(207, "class", "tln-rail");
        builder.AddContent(208, Rail(r));
        builder.CloseElement();

        builder.OpenElement(209, "span");
        builder.AddAttribute(210, "class", "tln-leg");
        // Chip uses four sequence numbers, so each later call starts four higher (211, 215, 219,
        // ...) to keep numbers unique within this element.
        if (L.Km is { } km) { Chip(builder, 211, "lkm", km); }
        if (L.Drive is { } dr) { Chip(builder, 215, "k", dr); }
        if (L.Less is { } less) { Chip(builder, 219, "lded", less); }
        if (L.Net is { } net) { Chip(builder, 223, "lnet", net); }
        // The "For" text is the one chip drawn on every leg row.
        Chip(builder, 227, "k", L.For);
        if (L.Travel is { } tr)
        {
            builder.OpenElement(231, "span");
            builder.AddAttribute(232, "class", "tln-trv");
            builder.AddAttribute(233, "data-t", L.TravelOff ? "off" : "");
            // The tooltip explains how the travel is treated: off for the shift, or paid as travel
            // on the shift travelled to.
            builder.AddAttribute(234, "title", L.TravelOff ? "Travel time is off for this shift" : "Paid as travel on the shift travelled to");
            builder.AddContent(235, tr);
            builder.CloseElement();
        }
        if (L.Over is { } ov)
        {
            builder.OpenElement(236, "span");
            builder.AddAttribute(237, "class", "tln-trv");
            // "warn" or "ok" lets CSS colour exception travel by whether it exceeds what the shift
            // can absorb.
            builder.AddAttribute(238, "data-t", L.OverWarn ? "warn" : "ok");
            builder.AddAttribute(239, "title", "Exception travel: absorbed inside the shift travelled to");
            builder.AddContent(240, ov);
            builder.CloseElement();
        }
        if (L.Gap is { } gap)
        {
            builder.OpenElement(241, "span");
            builder.AddAttribute(242, "class", "tln-gap");
            builder.AddAttribute(243, "data-t", L.GapWarn ? "warn" : "");
            builder.AddContent(244, gap);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Visit row: the rail plus the clickable card built by VisitCard; data-vkey uses the card's
    /// key, so scripts can find the row by visit.
    /// </summary>
    private void PaintVisit(RenderTreeBuilder builder, TimelineRoute.Row r, ApptShiftDetailDto sd, bool on)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "tln-row");
        builder.AddAttribute(302, "role", "listitem");
        builder.AddAttribute(303, "data-on", On(on));
        builder.AddAttribute(304, "data-a", Css(r.From));
        builder.AddAttribute(305, "data-z", Css(r.Until));
        builder.AddAttribute(306, "data-vkey", sd.Card.Key);
        builder.OpenElement(307, "span");
        builder.AddAttribute(308, "class", "tln-rail");
        builder.AddContent(309, Rail(r));
        builder.CloseElement();
        builder.AddContent(310, VisitCard(sd, r, on));
        builder.CloseElement();
    }

    /// <summary>
    /// Shift row: the card itself is the RouteShiftCard child component. Selection, focus and both
    /// pick callbacks are forwarded so clicks inside it reach the view directly.
    /// </summary>
    private void PaintShift(RenderTreeBuilder builder, TimelineRoute.Row r, ApptShiftCardDto c, bool on)
    {
        builder.OpenElement(400, "div");
        builder.AddAttribute(401, "class", "tln-row");
        builder.AddAttribute(402, "role", "listitem");
        builder.AddAttribute(403, "data-on", On(on));
        builder.AddAttribute(404, "data-a", Css(r.From));
        builder.AddAttribute(405, "data-z", Css(r.Until));
        // Unlike visit rows, data-vkey here comes from the row key, not from the card.
        builder.AddAttribute(406, "data-vkey", r.Key);
        builder.OpenElement(407, "span");
        builder.AddAttribute(408, "class", "tln-rail");
        builder.AddContent(409, Rail(r));
        builder.CloseElement();
        builder.OpenComponent<RouteShiftCard>(410);
        builder.AddComponentParameter(411, "Day", Day);
        builder.AddComponentParameter(412, "Shift", c);
        builder.AddComponentParameter(413, "Centre", Centre);
        builder.AddComponentParameter(414, "SelectedKey", SelectedKey);
        builder.AddComponentParameter(415, "FocusClientId", FocusClientId);
        builder.AddComponentParameter(416, "Continuous", Continuous);
        builder.AddComponentParameter(417, "OnPick", OnPick);
        builder.AddComponentParameter(418, "OnPickClient", OnPickClient);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Travel row: a button on an empty rail that picks the row's own key, so a travel run can be
    /// selected like a visit.
    /// </summary>
    private void PaintTravel(RenderTreeBuilder builder, TimelineRoute.Row r, bool on)
    {
        builder.OpenElement(500, "div");
        builder.AddAttribute(501, "class", "tln-row");
        builder.AddAttribute(502, "role", "listitem");
        builder.AddAttribute(503, "data-on", On(on));
        builder.AddMarkupContent(504, "<span class=\"tln-rail\"></span>");
        builder.OpenElement(505, "button");
        builder.AddAttribute(506, "type", "button");
        builder.AddAttribute(507, "class", "tln-jrun");
        builder.AddAttribute(508, "data-vkey", r.Key);
        builder.AddAttribute(509, "aria-pressed", Ar(on));
        // The lambda captures this row, so each button raises its own key.
        builder.AddAttribute(510, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPick.InvokeAsync(r.Key)));
        Chip(builder, 511, "lkm", r.Title);
        Chip(builder, 515, "k", r.Line);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Ghost row: a struck-through card with a fixed ghost dot; it shows no selection state and
    /// opens through OnOpenGhost instead of picking.
    /// </summary>
    private void PaintGhost(RenderTreeBuilder builder, TimelineRoute.Row r, ApptShiftCardDto g)
    {
        var (tag, fact) = DayChain.GhostWords(g);

        builder.OpenElement(600, "div");
        builder.AddAttribute(601, "class", "tln-row");
        builder.AddAttribute(602, "role", "listitem");
        builder.AddAttribute(603, "data-a", Css(r.From));
        builder.AddAttribute(604, "data-z", Css(r.Until));
        builder.AddAttribute(605, "data-vkey", g.Key);
        builder.AddMarkupContent(606, "<span class=\"tln-rail\"><i class=\"tln-nd\" data-k=\"ghost\" aria-hidden=\"true\"></i></span>");
        builder.OpenElement(607, "button");
        builder.AddAttribute(608, "type", "button");
        builder.AddAttribute(609, "class", "tln-card");
        builder.AddAttribute(610, "data-k", "ghost");
        builder.AddAttribute(611, "data-strike", "1");
        builder.AddAttribute(612, "data-key", g.Key);
        // The accessible name repeats title, time span and fact because the visible chips are
        // styled spans a screen reader would read piecemeal.
        builder.AddAttribute(613, "aria-label", TitleOf(g) + ", " + RosterView.Span(g.Start, g.End) + ", " + fact);
        builder.AddAttribute(614, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenGhost.InvokeAsync(g.Key)));
        builder.OpenElement(615, "span");
        builder.AddAttribute(616, "class", "tln-ch");
        Chip(builder, 617, "tm", RosterView.Span(g.Start, g.End));
        Chip(builder, 621, "tt", TitleOf(g));
        // When the kind id is not in the lookup, the chip is drawn with no text.
        Chip(builder, 625, "k", Kind(g)?.Name);
        builder.AddMarkupContent(629, "<span style=\"flex:1\"></span>");
        Chip(builder, 630, "tag", tag);
        builder.CloseElement();
        Chip(builder, 634, "tln-fact", fact);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Leave row: a plain, non-clickable card with time and label; a pending absence gets an extra
    /// chip.
    /// </summary>
    private void PaintLeave(RenderTreeBuilder builder, TimelineRoute.Row r, ApptAbsenceDto l)
    {
        builder.OpenElement(700, "div");
        builder.AddAttribute(701, "class", "tln-row");
        builder.AddAttribute(702, "role", "listitem");
        builder.AddAttribute(703, "data-pos", Pos(r));
        builder.AddAttribute(704, "data-a", Css(r.From));
        builder.AddAttribute(705, "data-z", Css(r.Until));
        builder.AddMarkupContent(706, "<span class=\"tln-rail\"><i class=\"tln-nd\" data-k=\"leave\" aria-hidden=\"true\"></i></span>");
        builder.OpenElement(707, "div");
        builder.AddAttribute(708, "class", "tln-card");
        builder.AddAttribute(709, "data-k", "leave");
        builder.OpenElement(710, "span");
        builder.AddAttribute(711, "class", "tln-ch");
        Chip(builder, 712, "tm", r.Time);
        Chip(builder, 716, "tt", l.Label);
        if (l.State == AbsenceState.Pending)
        {
            // Masked leave shows only "requested"; otherwise the full "Leave requested" text
            // appears.
            Chip(builder, 720, "k", GridVisits.Masked(l) ? "requested" : "Leave requested");
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // ---- markup helpers -----------------------------------------------------

    private static string On(bool on) => on ? "1" : "0";
    /// <summary>
    /// aria-pressed wants the literal strings "true" and "false", not "1" and "0".
    /// </summary>
    private static string Ar(bool on) => on ? "true" : "false";
    /// <summary>
    /// Maps a percentage through TimelineRoute.Css; a row with no percentage yields null instead of
    /// a formatted value.
    /// </summary>
    private static string? Css(double? pct) => pct is { } v ? TimelineRoute.Css(v) : null;

    /// <summary>Which end of a run a row sits at: "only", "first" or "last";
    /// null in the middle.</summary>
    private static string? Pos(TimelineRoute.Row r)
        => r.First && r.Last ? "only" : r.First ? "first" : r.Last ? "last" : null;

    /// <summary>
    /// Returns null when the card's kind id is not in the lookup, so callers fall back (for example
    /// to "Shift").
    /// </summary>
    private ApptKindDto? Kind(ApptShiftCardDto c) => _kinds.GetValueOrDefault(c.KindId);
    /// <summary>
    /// The title is computed by ReviewList.Title from the card and its kind name, which may be
    /// null.
    /// </summary>
    private string TitleOf(ApptShiftCardDto c) => ReviewList.Title(c, Kind(c)?.Name);

    /// <summary>A span with a class and text, uses four sequence numbers.</summary>
    private static void Chip(RenderTreeBuilder builder, int seq, string css, string? text)
    {
        // Uses seq to seq+2 but callers leave a gap of four; null text still produces an empty
        // span with the class.
        builder.OpenElement(seq, "span");
        builder.AddAttribute(seq + 1, "class", css);
        builder.AddContent(seq + 2, text);
        builder.CloseElement();
    }

    // ---- built markup -------------------------------------------------------

    /// <summary>The visit card: time, title, kind, distance chip and tag, then
    /// the address and the two day-flow cells, the progress track while the
    /// visit is live, and the fact line. Clicking it picks the visit.</summary>
    private RenderFragment VisitCard(ApptShiftDetailDto s, TimelineRoute.Row r, bool on) => builder =>
    {
        // All the values below are computed from Centre.Now during this render, so the card
        // reflects the clock only as of the last render.
        var c = s.Card;
        var card = RosterView.CardOf(c, _kinds, Centre.Now, null);
        var kind = Kind(c)?.Name ?? "Shift";
        var (at, through) = TimelineRoute.Cells(s, kind, Centre.Now);

        var fact = TimelineRoute.Fact(s, Day.WorkerId, Centre.Now);
        var (tag, tagTone) = TimelineRoute.Tag(s, Centre.Now);
        var got = DayChain.Attended(s, Centre.Now);
        var rest = DayChain.Remainder(s);
        // The distance chip is looked up only for visits that are stops; other visits get no chip.
        var km = s.IsStop ? TimelineRoute.KmChip(Day, c.Key) : null;
        // Live needs a check-in requirement, a visit not marked as absent, and a start at or
        // before now. For example, a 09:00 start with Now at 09:30 is live, while at 08:45 it is
        // not.
        var live = s.NeedsCheckIn && !DayChain.NotThere(c) && c.Start <= Centre.Now;
        // Address gives the main line and an optional sub line; the sub line is drawn only when
        // non-empty.
        var (plot, sub) = ChartRoutePlace.Address(c);

        // A fragment added with AddContent gets its own sequence region, so its numbers can
        // restart at 0 without clashing with the row's numbers.
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "tln-card");
        builder.AddAttribute(3, "data-sel", On(on));
        // The node key both sets the card's colour and matches the rail dot.
        builder.AddAttribute(4, "data-k", NodeKey(r.Node));
        // Absent visits are struck through using the same test that blocks the live track.
        builder.AddAttribute(5, "data-strike", On(DayChain.NotThere(c)));
        builder.AddAttribute(6, "data-key", c.Key);
        builder.AddAttribute(7, "aria-label", card.Tip);
        builder.AddAttribute(8, "aria-pressed", Ar(on));
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPick.InvokeAsync(c.Key)));

        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "tln-ch");
        Chip(builder, 12, "tm", card.Time);
        Chip(builder, 16, "tt", TitleOf(c));
        Chip(builder, 20, "k", kind);
        builder.AddMarkupContent(24, "<span style=\"flex:1\"></span>");
        if (km is not null) { Chip(builder, 25, "vkm", km); }
        if (tag is not null)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "tag");
            builder.AddAttribute(31, "data-t", tagTone);
            builder.AddContent(32, tag);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(33, "span");
        builder.AddAttribute(34, "class", "tln-fx");
        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "tln-fc");
        builder.AddMarkupContent(37, "<span>Address</span>");
        builder.OpenElement(38, "b");
        builder.AddContent(39, plot);
        builder.CloseElement();
        if (sub is { Length: > 0 }) { Chip(builder, 40, "g", sub); }
        builder.CloseElement();
        // The two day-flow cells from TimelineRoute.Cells follow the address inside the same row.
        builder.AddContent(44, Cell(at));
        builder.AddContent(45, Cell(through));
        builder.CloseElement();

        if (live)
        {
            // The shift as a track, under the address: the time attended,
            // then what is left of it.
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "tln-trk");
            builder.AddAttribute(48, "aria-hidden", "true");
            // Attended returns left, width and whether the segment is still open, or nothing; the
            // segment is drawn only when a value is returned, with the percentages used as CSS
            // left and width.
            if (got is (var ga, var gw, var gStarted))
            {
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "tln-seg");
                builder.AddAttribute(51, "data-k", "a");
                builder.AddAttribute(52, "data-open", On(gStarted));
                builder.AddAttribute(53, "style", $"left:{ga}%;width:{gw}%");
                builder.CloseElement();
            }
            // The remainder segment is drawn on the same track only when Remainder returns a left
            // and width.
            if (rest is (var ra, var rw))
            {
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "tln-seg");
                builder.AddAttribute(56, "data-k", "rem");
                builder.AddAttribute(57, "style", $"left:{ra}%;width:{rw}%");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The fact line is optional; its warning flag becomes data-t so CSS can highlight it.
        if (fact is (var ft, var ftWarn))
        {
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "tln-fact");
            builder.AddAttribute(60, "data-t", ftWarn ? "warn" : "");
            builder.AddContent(61, ft);
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    /// <summary>
    /// Rail marker: the "here" badge with the worker's initials takes priority over the node dot,
    /// and a row with Node None gets an empty rail.
    /// </summary>
    private RenderFragment Rail(TimelineRoute.Row r) => builder =>
    {
        if (r.Here)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "tln-me");
            builder.AddAttribute(2, "role", "img");
            // HereTip is shared by the tooltip and the accessible label, so both describe the same
            // moment.
            builder.AddAttribute(3, "title", Route.HereTip);
            builder.AddAttribute(4, "aria-label", "Now: " + Route.HereTip);
            builder.AddContent(5, DayChain.Initials(Day.WorkerName));
            builder.CloseElement();
        }
        else if (r.Node != DayChain.Node.None)
        {
            builder.OpenElement(6, "i");
            builder.AddAttribute(7, "class", "tln-nd");
            builder.AddAttribute(8, "data-k", NodeKey(r.Node));
            builder.AddAttribute(9, "aria-hidden", "true");
            builder.CloseElement();
        }
    };

    /// <summary>A day-flow cell: a label, a value, and an optional line under
    /// it. The tone marks a warning or an empty cell.</summary>
    private RenderFragment Cell(DayChain.Cell c) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "tln-fc");
        // Warn maps to "warn" and Empty to "none"; any other tone leaves data-t empty.
        builder.AddAttribute(2, "data-t", c.Tone == DayChain.CellTone.Warn ? "warn" : c.Tone == DayChain.CellTone.Empty ? "none" : "");
        builder.OpenElement(3, "span");
        builder.AddContent(4, c.Label);
        builder.CloseElement();
        builder.OpenElement(5, "b");
        builder.AddContent(6, c.Value);
        builder.CloseElement();
        // The line under the value is drawn only when Sub has text.
        if (!string.IsNullOrEmpty(c.Sub)) { Chip(builder, 7, "g", c.Sub); }
        builder.CloseElement();
    };

    /// <summary>The dot's colour name, read by CSS. Empty for a node that has
    /// no name of its own.</summary>
    private static string NodeKey(DayChain.Node n) => n switch
    {
        DayChain.Node.Home => "home",
        DayChain.Node.Stop => "stop",
        DayChain.Node.Rev => "rev",
        DayChain.Node.Ghost => "ghost",
        DayChain.Node.Leave => "leave",
        _ => "",
    };
}
