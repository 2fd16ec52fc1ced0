/*
 * Draws one worker's day as a vertical timeline column running from 06:00 to midnight: hour
 * gutter, zone blocks, a "now" marker, bands, spare gaps, lane-placed shift and ghost cards, and
 * attendance bars. OnParametersSet rebuilds the card list and lane table from Day on every
 * parameter pass. OnParametersSetAsync separately loads which spare gaps are explained and caches
 * that per worker and date. After a render, a script module is attached to the scroll element when
 * dragging or a context menu is enabled. The script calls back into the JSInvokable methods with a
 * day string and minute offsets, and those methods compute moves and menu slots and pass them up
 * through OnMove and OnContext.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using static Raldalio.Client.Appointments.RosterView;

namespace EvtaRel.UI.Appointments.Timeline;

/// <summary>The roster column of the timeline: the day's 06:00-24:00 span with its zones, bands,
///     spare gaps, shift cards and a "now" line.</summary>
public class ChartRosterStrip : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Used only to load the explained spare gaps in OnParametersSetAsync.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
    [Parameter] public ApptReviewDayDto? Day { get; set; }

    /// <summary>
    /// Larger values shrink QuarterPx by 18/Zoom, and from 18 upward the band and gap "tiny"
    /// threshold rises from 12 to 25 minutes.
    /// </summary>
    [Parameter] public int Zoom { get; set; } = 18;
    [Parameter] public string? SelectedKey { get; set; }
    [Parameter] public bool ShowSpare { get; set; }
    [Parameter] public EventCallback<int> ZoomChanged { get; set; }
    [Parameter] public EventCallback<string> OnPick { get; set; }
    [Parameter] public EventCallback<string> OnOpenGhost { get; set; }

    /// <summary>The cards that may be dragged on this strip.</summary>
    [Parameter] public IReadOnlySet<string>? MoveKeys { get; set; }
    [Parameter] public EventCallback<RosterMoveRequest> OnMove { get; set; }
    [Parameter] public EventCallback<RosterMenuRequest> OnContext { get; set; }

    /// <summary>
    /// MoveOf finds the dragged visit here by key, and MoveEnd compares its current Start and End
    /// to decide whether anything moved.
    /// </summary>
    [Parameter] public IReadOnlyList<LayoutVisit> RosterVisits { get; set; } = [];

    /// <summary>
    /// Detail is null for ghost cards; Ghost selects the void tone, the ghost click callback and no
    /// drag or menu.
    /// </summary>
    private sealed record StripCard(Card Card, ApptShiftDetailDto? Detail, bool Ghost);
    private List<StripCard> _cards = [];
    /// <summary>
    /// Lane index and lane count per card key, from RosterView.Lanes; a key that is missing here is
    /// drawn as lane 0 of 1.
    /// </summary>
    private Dictionary<string, (int Lane, int Lanes)> _lanes = new();
    /// <summary>
    /// Keys of explained spare gaps; null until a fetch succeeds, and it is passed to
    /// TimelineRoute.Spares as it stands.
    /// </summary>
    private IReadOnlySet<string>? _explained;
    /// <summary>
    /// Worker and date that _explained was last requested for, set before the fetch, so a failed
    /// fetch is not retried for the same pair.
    /// </summary>
    private (int Worker, DateTime Day)? _explainedFor;
    private Dictionary<int, ApptKindDto> _kinds = new();
    private IJSObjectReference? _module;
    /// <summary>
    /// Non-null once the script watcher is attached, which stops OnAfterRenderAsync from attaching
    /// it again.
    /// </summary>
    private IJSObjectReference? _watch;
    private DotNetObjectReference<ChartRosterStrip>? _self;

    public ElementReference ScrollElement { get; private set; }
    public ElementReference LensElement { get; private set; }

    /// <summary>
    /// Boolean data attributes are written as "1" or "0" rather than omitted, so both states can be
    /// matched.
    /// </summary>
    private static string On(bool on) => on ? "1" : "0";

    /// <summary>
    /// Segment keys use the same culture as PickZoomAsync's int.Parse, so a picked key parses back
    /// to its zoom value.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> ZoomSegments =>
        DayChain.Zooms.Select(z => new DsSegmentScope.Segment(
            z.ToString(RosterView.En), DayChain.ZoomWords(z), null, null, null, null, null)).ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "arv-pane arv-rpane");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "arv-ph");
        builder.AddMarkupContent(4, "<b>Roster</b>");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "k");
        builder.AddContent(7, Line);
        builder.CloseElement();
        builder.AddMarkupContent(8, "<span style=\"flex:1\"></span>");
        builder.OpenComponent<DsKindStrip>(9);
        builder.AddComponentParameter(10, "Bare", true);
        builder.AddComponentParameter(11, "Class", "arv-zstab");
        builder.AddComponentParameter(12, "AriaLabel", "Zoom");
        builder.AddComponentParameter(13, "Segments", ZoomSegments);
        builder.AddComponentParameter(14, "Value", Zoom.ToString(RosterView.En));
        builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, PickZoomAsync));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "arv-scroll");
        builder.AddElementReferenceCapture(19, r => ScrollElement = r);

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "arv-sg");
        builder.AddAttribute(22, "data-z", Zoom);

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "arv-gut");
        builder.AddAttribute(25, "aria-hidden", "true");
        // Hours 1 to 17 label 07:00 through 23:00; the column's 06:00 top edge and 24:00 bottom
        // edge get no label. The top value hour*4 is in the same units as the GridSpan spans that
        // QuarterPx scales.
        for (var hour = 1; hour < 18; hour++)
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "style", "top:" + DayChain.Pct(hour * 4));
            builder.AddContent(28, RosterView.Clock(DateTime.Today.AddHours(6 + hour)));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "arv-lens");
        builder.AddAttribute(32, "hidden");
        builder.AddAttribute(33, "aria-hidden", "true");
        builder.AddElementReferenceCapture(34, r => LensElement = r);
        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "arv-col");
        // The script sends this date back as the day argument, and MoveOf and MenuAt parse it with
        // the same yyyy-MM-dd invariant format. With no Day the value is null and Blazor leaves
        // the attribute out.
        builder.AddAttribute(38, "data-day", Day?.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddMarkupContent(39, "<span class=\"dsel rgd-drag\" aria-hidden=\"true\"><span class=\"rgd-dt\"></span></span>");
        if (Day is { } d)
        {
            var date = d.Date.Date;
            foreach (var zone in TimelineRoute.Zones(d))
            {
                var (top, height) = TimelineRoute.BandPlace(date, zone);
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "arv-zn");
                builder.AddAttribute(42, "data-zk", zone.Key);
                builder.AddAttribute(43, "style", "top:" + TimelineRoute.Css(top) + ";height:" + TimelineRoute.Css(height));
                builder.AddContent(44, zone.Label);
                builder.CloseElement();
            }
            // The column starts at 06:00, so the line is drawn only for today's column and only
            // from 06:00 onward.
            if (date == Centre.Now.Date && Centre.Now.Hour >= 6)
            {
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "arv-now");
                builder.AddAttribute(47, "style", "top:" + DayChain.PctAt(date, Centre.Now));
                builder.AddAttribute(48, "aria-hidden", "true");
                builder.CloseElement();
            }
            foreach (var band in TimelineRoute.Bands(d))
            {
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "arv-trv");
                builder.AddAttribute(51, "data-home", On(band.Home));
                builder.AddAttribute(52, "data-t", band.Warn ? "warn" : band.Off ? "off" : "");
                // Marked tiny below 25 minutes at zoom 18 or higher, below 12 otherwise. For
                // example, a 20-minute band is tiny at zoom 18 but not at zoom 9.
                builder.AddAttribute(53, "data-tiny", On((band.To - band.From).TotalMinutes < (Zoom >= 18 ? 25 : 12)));
                builder.AddAttribute(54, "style", "top:" + DayChain.PctAt(date, band.From) + ";height:calc("
                    + DayChain.PctAt(date, band.To) + " - " + DayChain.PctAt(date, band.From) + ")");
                builder.AddAttribute(55, "title", band.Label);
                builder.AddAttribute(56, "aria-hidden", "true");
                builder.OpenElement(57, "span");
                builder.AddContent(58, band.Label);
                builder.CloseElement();
                builder.CloseElement();
            }
            // Spares are drawn with the same geometry as bands, but their data-t is fixed to
            // "spare" and they carry no home flag.
            foreach (var spare in TimelineRoute.Spares(d, ShowSpare, _explained))
            {
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "arv-trv");
                builder.AddAttribute(61, "data-t", "spare");
                builder.AddAttribute(62, "data-tiny", On((spare.To - spare.From).TotalMinutes < (Zoom >= 18 ? 25 : 12)));
                builder.AddAttribute(63, "style", "top:" + DayChain.PctAt(date, spare.From) + ";height:calc("
                    + DayChain.PctAt(date, spare.To) + " - " + DayChain.PctAt(date, spare.From) + ")");
                builder.AddAttribute(64, "title", spare.Label);
                builder.AddAttribute(65, "aria-hidden", "true");
                builder.OpenElement(66, "span");
                builder.AddContent(67, spare.Label);
                builder.CloseElement();
                builder.CloseElement();
            }
            foreach (var card in _cards)
                builder.AddContent(68, CardOf(card, date));
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Which spare gaps are explained for this worker that day: asked only while spare gaps
    ///     are shown and the day has at least two shifts.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // Returns without touching the cache when gaps are hidden or there are fewer than two
        // shifts. Showing gaps again for the same worker and day then reuses the earlier answer.
        if (!ShowSpare || Day is not { Shifts.Count: >= 2 } d)
            return;
        var asked = (d.WorkerId, Day: d.Date.Date);
        if (_explainedFor is (var w, var day) && w == asked.WorkerId && day == asked.Day)
            return;
        _explainedFor = asked;
        // Clearing first means the gaps render as unexplained while the request runs.
        _explained = null;
        try
        {
            var spare = await Api.GetApptSpareAsync([d.WorkerId], d.Date.Date, d.Date.Date);
            // Parameters may have moved to another worker or day during the await; only a reply
            // that still matches _explainedFor is stored.
            if (_explainedFor is (var w2, var day2) && w2 == asked.WorkerId && day2 == asked.Day)
                _explained = spare.Where(g => g.Explained).Select(g => g.Key).ToHashSet(StringComparer.Ordinal);
        }
        catch (Exception) { }
    }

    protected override void OnParametersSet()
    {
        // ToDictionary throws on duplicate kind Ids, so Centre.Kinds must have unique Ids. The map
        // is rebuilt on each parameter pass.
        _kinds = Centre.Kinds.ToDictionary(k => k.Id);
        if (Day is not { } d)
        {
            _cards = [];
            _lanes = [];
            return;
        }
        // Shifts keep their detail and ghosts get none. Ordering by start, then by key with
        // ordinal comparison, gives a stable order for rendering and for lane assignment.
        _cards = d.Shifts
            .Select(s => new StripCard(RosterView.CardOf(s.Card, _kinds, Centre.Now), s, false))
            .Concat(d.Ghosts.Select(g => new StripCard(RosterView.CardOf(g, _kinds, Centre.Now), null, true)))
            .OrderBy(c => c.Card.Start).ThenBy(c => c.Card.Key, StringComparer.Ordinal)
            .ToList();
        // Lanes are computed over shifts and ghosts together, so a ghost takes a lane beside any
        // shift it overlaps.
        _lanes = RosterView.Lanes(_cards.Select(c => c.Card));
    }

    private string Line
    {
        get
        {
            if (Day is not { } d)
                return "";
            // The shift count includes every shift, but the hour total skips those
            // DayChain.NotThere flags. For example, three shifts with one flagged and 2.25 h plus
            // 3.5 h otherwise gives "3 shifts · 5.8 h".
            var shown = d.Shifts.Where(s => !DayChain.NotThere(s.Card));
            return (d.Shifts.Count == 1 ? "1 shift · " : $"{d.Shifts.Count} shifts · ")
                + Math.Round(shown.Sum(s => RosterView.Hours(s.Card.Start, s.Card.End)), 1).ToString("0.0", RosterView.En)
                + " h";
        }
    }

    /// <summary>
    /// Key strings come from ZoomSegments; the parent owns Zoom and must pass the new value back.
    /// </summary>
    private Task PickZoomAsync(string key) => ZoomChanged.InvokeAsync(int.Parse(key, RosterView.En));

    /// <summary>Minutes of the column: 06:00 to midnight.</summary>
    private static int ColumnMinutes => 1080;

    /// <summary>
    /// Estimated pixels per span unit, used only to choose the card layout. At zoom 18 it is
    /// 520/72, about 7.22; at zoom 9 it doubles to about 14.44. Math.Max keeps a zero or negative
    /// zoom from dividing by zero.
    /// </summary>
    private double QuarterPx => 520d * (18d / Math.Max(1, Zoom)) / 72d;

    private RenderFragment CardOf(StripCard sc, DateTime d0) => builder =>
    {
        var card = sc.Card;
        var shift = card.Shift;
        var (top, span) = RosterView.GridSpan(d0, shift.Start, shift.End);
        var (lane, lanes) = _lanes.GetValueOrDefault(shift.Key, (0, 1));
        // At zoom 18 a span of 8 gives about 55.8 px, which is tall; a span of 4 gives about 26.9
        // px, which is short with head and tag only; a span of 2 gives about 12.4 px, which is
        // tiny with no text.
        var height = span * QuarterPx - 2;
        var tall = height >= 34;
        var tiny = height < 15;
        var (tag, tagTone) = TimelineRoute.StripTag(shift, sc.Detail, Centre.Now);
        var (head, title) = TimelineRoute.StripTitle(card);
        // && binds tighter than ||, so a ghost is always void, and a real shift is void only when
        // it is both NotThere and unpaid. Otherwise the tag's err or warn tone carries over.
        var tone = sc.Ghost || DayChain.NotThere(shift) && !shift.Paid ? "void"
            : tagTone == "err" ? "err"
            : tagTone == "warn" ? "warn"
            : "";
        // Rows of 14 px after a 6 px allowance, minus two for the time line and head. For example,
        // 55.8 px gives floor(49.8/14) = 3, minus 2, so one meta line.
        var metaRows = Math.Max(0, (int)Math.Floor((height - 6) / 14) - 2);
        var meta = card.Meta(false).Take(metaRows).ToList();
        // Both this and the resize handles below depend on MoveKeys; the script drags only cards
        // carrying data-mv.
        var movable = !sc.Ghost && MoveKeys != null && MoveKeys.Contains(shift.Key);

        builder.OpenElement(69, "button");
        builder.AddAttribute(70, "type", "button");
        builder.AddAttribute(71, "class", "arv-sc");
        builder.AddAttribute(72, "data-kc", card.Colour);
        builder.AddAttribute(73, "data-tone", tone);
        builder.AddAttribute(74, "data-pay", On(card.Paid));
        builder.AddAttribute(75, "data-past", On(card.Past));
        builder.AddAttribute(76, "data-sel", On(shift.Key == SelectedKey));
        builder.AddAttribute(77, "data-short", On(!tall));
        builder.AddAttribute(78, "data-tiny", On(tiny));
        builder.AddAttribute(79, "data-k", shift.Key);
        builder.AddAttribute(80, "title", title);
        builder.AddAttribute(81, "aria-label", title);
        // A null value makes Blazor omit the attribute, so the script finds only movable or
        // menu-enabled cards.
        builder.AddAttribute(82, "data-mv", movable ? "1" : null);
        builder.AddAttribute(83, "data-menu", sc.Ghost || !OnContext.HasDelegate ? null : "1");
        builder.AddAttribute(84, "style", DayChain.LaneStyle(lane, lanes) + "top:calc(" + DayChain.Pct(top)
            + " + 1px);height:calc(" + DayChain.Pct(span) + " - 2px)");
        // The ghost or shift choice is made at click time from the captured card; both callbacks
        // receive the shift key.
        builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => sc.Ghost ? OnOpenGhost.InvokeAsync(shift.Key) : OnPick.InvokeAsync(shift.Key)));
        if (movable)
            builder.AddMarkupContent(86, "<span class=\"rgd-rz\" data-e=\"s\" aria-hidden=\"true\"></span>"
                + "<span class=\"rgd-rz\" data-e=\"e\" aria-hidden=\"true\"></span>");
        if (tall)
        {
            builder.OpenElement(87, "span");
            builder.AddAttribute(88, "class", "ln");
            builder.OpenElement(89, "span");
            builder.AddAttribute(90, "class", "tm");
            builder.AddContent(91, card.Time);
            builder.CloseElement();
            if (tag != null)
            {
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "arv-tag");
                builder.AddAttribute(94, "data-t", tagTone);
                builder.AddContent(95, tag);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(97, "b");
            builder.AddContent(98, head);
            builder.CloseElement();
            foreach (var text in meta)
            {
                // The service line carries the card's paid mark.
                var paid = card.Paid && text == card.Service;
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "kd");
                builder.AddAttribute(101, "data-p", On(paid));
                builder.AddContent(102, text);
                builder.CloseElement();
            }
        }
        else if (!tiny)
        {
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "ln");
            builder.OpenElement(105, "b");
            builder.AddContent(106, head);
            builder.CloseElement();
            if (tag != null)
            {
                builder.OpenElement(107, "span");
                builder.AddAttribute(108, "class", "arv-tag");
                builder.AddAttribute(109, "data-t", tagTone);
                builder.AddContent(110, tag);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // The bar is drawn only for real shifts that have a clock-in time and are not flagged
        // NotThere.
        if (!sc.Ghost && sc.Detail?.Attendance is { InAt: { } inAt } attendance && !DayChain.NotThere(shift))
        {
            // With no clock-out, the bar runs to now while the shift is still going, otherwise to
            // the shift end. An end at or before the clock-in is widened to 15 minutes so the bar
            // stays visible.
            var outAt = attendance.OutAt ?? (shift.End > Centre.Now ? Centre.Now : shift.End);
            var (barTop, barSpan) = RosterView.GridSpan(d0, inAt, outAt > inAt ? outAt : inAt.AddMinutes(15));
            builder.OpenElement(111, "span");
            builder.AddAttribute(112, "class", "arv-att");
            builder.AddAttribute(113, "data-open", On(attendance.OutAt == null));
            builder.AddAttribute(114, "style", DayChain.LaneBarStyle(lane, lanes) + "top:" + DayChain.Pct(barTop)
                + ";height:" + DayChain.Pct(barSpan));
            builder.AddAttribute(115, "aria-hidden", "true");
            builder.CloseElement();
        }
    };

    /// <summary>Connects the script only when a card may be dragged or a menu is asked for.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Attaching needs the ScrollElement captured during render, which is why it happens after
        // rendering. It is skipped when neither dragging nor a menu can be used.
        if (_watch != null || MoveKeys == null && !OnContext.HasDelegate)
            return;
        try
        {
            // The module and the .NET reference are reused if a previous attempt created them and
            // then failed. A script failure leaves _watch null, so the next render tries again.
            _module ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/roster.js");
            _self ??= DotNetObjectReference.Create(this);
            _watch = await _module.InvokeAsync<IJSObjectReference>(
                "watchStrip", ScrollElement, _self, ColumnMinutes, OnContext.HasDelegate);
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    private (LayoutVisit Card, DateTime Start, DateTime End, bool Held)? MoveOf(
        string key, string mode, string day, double fromMin, double toMin)
    {
        // Returns null unless the key is in MoveKeys, the mode string is recognised by
        // RosterMoves.ModeOf, and RosterVisits holds a visit with that key.
        if (MoveKeys is not { } keys || !keys.Contains(key) || RosterMoves.ModeOf(mode) is not { } m
            || RosterVisits.FirstOrDefault(v => v.Key == key) is not { } card)
            return null;
        var shown = DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        // Only the difference between the two minute offsets is used, applied to the visit's own
        // start and end. The parsed day is passed for both date arguments.
        var p = RosterMoves.Place(card.Start, card.End, m, shown, toMin - fromMin, Centre.Now, shown);
        return (card, p.Start, p.End, p.Held);
    }

    /// <summary>A drag's outline and its label while it runs.</summary>
    [JSInvokable]
    public StripDragBox? MoveAt(string key, string mode, string day, double fromMin, double toMin, string fromDay)
    {
        // A null return tells the script there is no valid placement for this drag.
        if (MoveOf(key, mode, day, fromMin, toMin) is not (var card, var start, var end, var held))
            return null;
        var label = RosterMoves.Label(card, start, end, RosterVisits, held);
        // Top and height are percentages of the 1080-minute column from 06:00 of the start's date.
        // For example, 09:00 to 10:30 gives a top of 180/1080, about 16.7, and a height of
        // 90/1080, about 8.3.
        return new StripDragBox((start - start.Date.AddHours(6)).TotalMinutes / ColumnMinutes * 100,
            (end - start).TotalMinutes / ColumnMinutes * 100, label, RosterMoves.Overlaps(label));
    }

    /// <summary>
    /// Called by the script when a drag is released. OnMove is raised through InvokeAsync on the
    /// component's dispatcher, and only when the placement differs from the visit's stored times.
    /// </summary>
    [JSInvokable]
    public Task MoveEnd(string key, string mode, string day, double fromMin, double toMin, string fromDay)
    {
        // Back on its own seat is a miss: no write.
        if (MoveOf(key, mode, day, fromMin, toMin) is (var card, var start, var end, _)
            && (start != card.Start || end != card.End))
            return InvokeAsync(() => OnMove.InvokeAsync(new RosterMoveRequest(key, start, end)));
        return Task.CompletedTask;
    }

    /// <summary>
    /// A menu for an existing card: the key is set and no slot time is given.
    /// </summary>
    [JSInvokable]
    public Task MenuOf(string key, double clientX, double clientY)
        => InvokeAsync(() => OnContext.InvokeAsync(new RosterMenuRequest(key, null, null, clientX, clientY)));

    /// <summary>The right click's menu on an empty part of the column: the hovered thirty-minute cell
    ///     of the clicked day.</summary>
    [JSInvokable]
    public Task MenuAt(string day, double minute, double clientX, double clientY)
    {
        var date = DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        // The minute is floored to a 30-minute step and clamped to 0..1050. For example, 437 gives
        // 420, so 13:00; 1075 gives 1050, so 23:30; a negative minute gives 06:00.
        var start = date.AddHours(6).AddMinutes(Math.Clamp(Math.Floor(minute / 30) * 30, 0, ColumnMinutes - 30));
        var (head, sub) = GridCards.SlotHead(date);
        return InvokeAsync(() => OnContext.InvokeAsync(new RosterMenuRequest(null, start, null, clientX, clientY, head, sub)));
    }

    /// <summary>
    /// Stops the script watcher before releasing its reference and the module. Disconnect and
    /// script errors are ignored, and the .NET reference is released outside the try so a script
    /// failure does not skip it.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_watch != null)
            {
                await _watch.InvokeVoidAsync("dispose");
                await _watch.DisposeAsync();
            }
            if (_module != null)
                await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        _self?.Dispose();
    }

    /// <summary>
    /// Top and Height are percentages of the column, and Over is RosterMoves.Overlaps applied to
    /// the label.
    /// </summary>
    public sealed record StripDragBox(double Top, double Height, string Label, bool Over);
}
