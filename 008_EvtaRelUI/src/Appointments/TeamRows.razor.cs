/*
 * Draws a team roster grid and turns pointer gestures on it into create, move, slide and menu
 * requests. A header row shows the hour ticks, then each day gets a block of rows, one per person
 * or open-seat line, from RosterTeamLayout.Day. Each row's lane shows the now marker, zone bands,
 * a selection ghost, travel gaps and visit bars. The gesture overrides keep `_drag` and `_move` up
 * to date while a gesture runs, and PickOn reads them during rendering, so each drag step redraws
 * the ghost. The popup at the end is fed by popup state that this class does not declare.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Appointments.Grid;
using EvtaRel.UI.Components;
using EvtaRel.UI.Appointments.TeamRoster;
using EvtaRel.UI.Services.Diagnostics;

namespace EvtaRel.UI.Appointments;

public class TeamRows : TeamLaneBase
{
    /// <summary>
    /// Lane key and ghost of a create-drag in progress. OnDrag sets it, and OnCancel or OnDropAsync
    /// clears it.
    /// </summary>
    private (string Lane, TeamLanes.Pick Pick)? _drag;
    /// <summary>
    /// Lane key and ghost of a move-drag in progress. PickOn checks it before `_drag`, so a move
    /// ghost wins over a create ghost.
    /// </summary>
    private (string Lane, TeamLanes.Pick Pick)? _move;

    [Parameter] public DateTime Anchor { get; set; }
    [Parameter] public DateTime Today { get; set; }
    [Parameter, EditorRequired] public int Me { get; set; }
    [Parameter, EditorRequired] public IReadOnlyList<ApptPersonDto> People { get; set; } = Array.Empty<ApptPersonDto>();
    [Parameter, EditorRequired] public IReadOnlyList<DateTime> Days { get; set; } = Array.Empty<DateTime>();
    [Parameter] public IReadOnlyList<LayoutVisit> Visits { get; set; } = Array.Empty<LayoutVisit>();
    [Parameter] public IReadOnlyList<LayoutZone> Zones { get; set; } = Array.Empty<LayoutZone>();
    [Parameter] public IReadOnlyList<ApptSpareDto> Spare { get; set; } = Array.Empty<ApptSpareDto>();
    [Parameter] public RosterContext? Context { get; set; }
    [Parameter] public double ScrollPx { get; set; }
    [Parameter] public double? HourPx { get; set; }
    [Parameter] public int? FocusPersonId { get; set; }
    [Parameter] public bool PanelWide { get; set; }
    [Parameter] public IReadOnlySet<string> Picked { get; set; } = new HashSet<string>();
    [Parameter] public RosterDraft? Draft { get; set; }
    [Parameter] public bool CanCreate { get; set; }
    [Parameter] public bool CanPick { get; set; }
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }
    [Parameter] public EventCallback<RosterCreateRequest> OnCreate { get; set; }
    [Parameter] public EventCallback<RosterMenuRequest> OnContext { get; set; }
    [Parameter] public EventCallback<string> OnPick { get; set; }
    [Parameter] public EventCallback<int> OnFocus { get; set; }
    [Parameter] public EventCallback<RosterMoveRequest> OnMove { get; set; }

    /// <summary>
    /// The exclude selector matches the name buttons, which carry a bare data-walk attribute. The
    /// row divs carry data-walk-row, which that selector does not match.
    /// </summary>
    protected override object LaneOptions => new { selector = "x", exclude = "[data-walk]", press = false, menu = true };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Without a Context, a bare one dated Today is used, so the today and now checks below
        // still have a date to compare.
        var ctx = Context ?? new RosterContext { Now = Today };
        var people = TeamLanes.People(People);
        var byId = people.ToDictionary(p => p.Id);
        var hourPx = RosterTeamLayout.HourPx(ScrollPx, HourPx);
        var minWidth = RosterTeamLayout.MinWidth(hourPx);
        // A single day, or no days, gets no week start, so the layout has no week to compute
        // against.
        DateTime? weekStart = Days.Count <= 1 ? null : RosterView.WeekStart(Anchor);
        var now = RosterGeometry.Now(ctx.Now, Days);
        // Context for rows whose person id is missing or unknown: worker side with no client.
        var unplaced = ctx with { Side = RosterSide.Worker, ClientId = null };

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "rtm-rows");
        __builder.AddAttribute(2, "data-fine", RosterMarks.On(RosterTeamLayout.IsFine(hourPx)));
        // Root is not declared here and receives the outer element reference.
        __builder.AddElementReferenceCapture(3, value => Root = value);

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "dh rz");
        __builder.AddAttribute(6, "style", "min-width:" + minWidth);
        __builder.AddMarkupContent(7, "<span></span>");
        __builder.OpenElement(8, "span");
        __builder.AddContent(9, RosterTeamLayout.PeopleLabel(people));
        __builder.CloseElement();
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "ticks");
        __builder.AddAttribute(13, "aria-hidden", "true");
        // Each tick is placed by its left percentage across the lane width that the hour scale
        // produces.
        foreach (var tick in RosterTeamLayout.Ticks(hourPx))
        {
            __builder.OpenElement(14, "span");
            __builder.AddAttribute(15, "class", "tick");
            __builder.AddAttribute(16, "style", "left:" + RosterMarks.Pct(tick.LeftPercent));
            __builder.AddContent(17, tick.Label);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "<span>Hours</span>");
        __builder.CloseElement();

        // Day blocks share the header's min-width, so columns stay lined up. --n passes the row
        // count to the stylesheet.
        foreach (var day in Days)
        {
            var rows = RosterTeamLayout.Day(day, people, Visits, ctx, weekStart);
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "tday rz");
            __builder.AddAttribute(22, "data-today", RosterMarks.On(day.Date == ctx.Now.Date));
            __builder.AddAttribute(23, "style", "min-width:" + minWidth + ";--n:" + rows.Count.ToString());
            // Keying by day lets the diff match day blocks when Days shifts, instead of rebuilding
            // them by position.
            __builder.SetKey(day);

            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "tdl");
            __builder.OpenElement(26, "span");
            __builder.AddAttribute(27, "class", "rtm-tdl");
            __builder.OpenElement(28, "b");
            __builder.AddContent(29, day.ToString("ddd", RosterView.En));
            __builder.CloseElement();
            __builder.OpenElement(30, "span");
            __builder.AddContent(31, day.ToString("d MMM", RosterView.En));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(33, "div");
            foreach (var row in rows)
            {
                // Inert rows get a label only, with no lane, so no gestures or bars attach to
                // them.
                if (row.Inert)
                {
                    __builder.AddContent(34, InertRow(row));
                }
                else
                {
                    // A row whose id is not among People falls back to the unplaced context rather
                    // than failing.
                    var person = row.PersonId is { } personId ? byId.GetValueOrDefault(personId) : null;
                    var side = person is null ? unplaced : RosterTeamLayout.SideFor(person, ctx);
                    __builder.AddContent(35, Row(day, row, person, side, now));
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // OnPick is passed to the popup only when picking is allowed and a handler exists.
        // Otherwise the default callback leaves the popup without one.
        __builder.OpenComponent<RosterPopup>(36);
        __builder.AddComponentParameter(37, "Card", PopupCard);
        __builder.AddComponentParameter(38, "Context", PopupSide ?? ctx);
        __builder.AddComponentParameter(39, "At", PopupAt);
        __builder.AddComponentParameter(40, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, PopupSlideAsync));
        __builder.AddComponentParameter(41, "OnClose", EventCallback.Factory.Create(this, ClosePopup));
        __builder.AddComponentParameter(42, "OnContext", OnContext);
        __builder.AddComponentParameter(43, "Picked", Picked);
        __builder.AddComponentParameter(44, "OnPick", CanPick && OnPick.HasDelegate
            ? EventCallback.Factory.Create<string>(this, k => OnPick.InvokeAsync(k))
            : default(EventCallback<string>));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// Builds one active row: a name cell in one of three forms, then a lane with its overlays and
    /// bars in drawing order, then the totals cell.
    /// </summary>
    private RenderFragment Row(DateTime d, RosterTeamLayout.Row r, RosterTeamLayout.Person? person, RosterContext side, RosterGeometry.NowMark now) => __builder =>
    {
        // The lane key joins day and row key. The same string goes out as data-lane and comes back
        // from gestures, where PickOn and Measure compare or parse it.
        var lane = TeamLanes.LaneKey(d, r.Key);
        var pick = PickOn(d, r, person, lane);
        __builder.OpenElement(45, "div");
        __builder.AddAttribute(46, "class", "row");
        __builder.AddAttribute(47, "data-walk-row", r.Key);
        __builder.SetKey(r.Key);
        // Open-seat rows show the raw Sub text, not the TeamLanes.Sub form used for people rows.
        if (r.OpenSeats)
        {
            __builder.OpenElement(48, "span");
            __builder.AddAttribute(49, "class", "who");
            __builder.AddAttribute(50, "data-open", "1");
            __builder.OpenElement(51, "b");
            __builder.AddContent(52, r.Name);
            __builder.CloseElement();
            __builder.OpenElement(53, "span");
            __builder.AddAttribute(54, "class", "k");
            __builder.AddContent(55, r.Sub);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (r.Shared || OnFocus.HasDelegate is false || r.PersonId is not { } id)
        {
            __builder.OpenElement(70, "span");
            __builder.AddAttribute(71, "class", "who");
            __builder.AddAttribute(72, "title", r.Shared ? "Shared with you, to look at" : null);
            __builder.OpenElement(73, "b");
            __builder.AddContent(74, r.Name);
            __builder.CloseElement();
            __builder.OpenElement(75, "span");
            __builder.AddAttribute(76, "class", "k");
            __builder.AddContent(77, Sub(r));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // aria-pressed follows focus alone, while data-sel also needs the wide panel.
            var focused = FocusPersonId == id;
            __builder.OpenElement(56, "button");
            __builder.AddAttribute(57, "type", "button");
            __builder.AddAttribute(58, "class", "who");
            __builder.AddAttribute(59, "data-walk");
            __builder.AddAttribute(60, "data-f", "1");
            __builder.AddAttribute(61, "data-sel", RosterMarks.On(PanelWide && focused));
            __builder.AddAttribute(62, "aria-pressed", RosterMarks.Ar(focused));
            __builder.AddAttribute(63, "title", "Show their hours");
            __builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFocus.InvokeAsync(id)));
            __builder.OpenElement(65, "b");
            __builder.AddContent(66, r.Name);
            __builder.CloseElement();
            __builder.OpenElement(67, "span");
            __builder.AddAttribute(68, "class", "k");
            __builder.AddContent(69, Sub(r));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.OpenElement(78, "div");
        __builder.AddAttribute(79, "class", "lane");
        __builder.AddAttribute(80, "data-lane", lane);
        // Shared rows never get data-add, even when creating is allowed.
        __builder.AddAttribute(81, "data-add", CanCreate && r.Shared is false ? "1" : null);
        // The now line is drawn only in the lane of the day it falls on.
        if (now.Shown && now.On(d))
        {
            __builder.OpenElement(82, "span");
            __builder.AddAttribute(83, "class", "nowv");
            __builder.AddAttribute(84, "style", "left:" + RosterMarks.Pct(now.LeftPercent));
            __builder.CloseElement();
        }
        if (r.PersonId is { } personId)
        {
            // Rail zone kinds are drawn as thin rails with a tooltip. Other kinds become labelled
            // bands unless they are marked as undrawn, in which case nothing is drawn.
            foreach (var band in RosterZones.On(d, personId, r.IsClient, Zones))
            {
                if (RosterZones.OnRail(band.Zone.Kind))
                {
                    __builder.OpenElement(85, "span");
                    __builder.AddAttribute(86, "class", "rgd-rail");
                    __builder.AddAttribute(87, "data-zk", band.Key);
                    __builder.AddAttribute(88, "title", RosterKey.RailTip(band));
                    __builder.AddAttribute(89, "style", "left:" + RosterMarks.Pct(band.LeftPercent) + ";width:" + RosterMarks.Pct(band.WidthPercent));
                    __builder.CloseElement();
                }
                else if (RosterZones.Undrawn(band.Zone.Kind) is false)
                {
                    __builder.OpenElement(90, "span");
                    __builder.AddAttribute(91, "class", "zl");
                    __builder.AddAttribute(92, "data-zk", band.Key);
                    __builder.AddAttribute(93, "data-up", band.Unpaid ? "1" : null);
                    __builder.AddAttribute(94, "title", band.Label);
                    __builder.AddAttribute(95, "style", "left:" + RosterMarks.Pct(band.LeftPercent) + ";width:" + RosterMarks.Pct(band.WidthPercent));
                    __builder.AddContent(96, band.Label);
                    __builder.CloseElement();
                }
            }
        }
        if (pick is not null)
        {
            // Span turns the ghost's minute range into left and width percentages. data-end is set
            // past the middle; for example, left 62 sets it, so the label can sit on the other
            // side.
            var (left, width) = RosterTeamLayout.Span(pick.From, pick.To);
            __builder.OpenElement(97, "span");
            __builder.AddAttribute(98, "class", "dsel");
            __builder.AddAttribute(99, "data-ov", RosterMarks.On(pick.Overlaps));
            __builder.AddAttribute(100, "data-end", RosterMarks.On(left > 50));
            __builder.AddAttribute(101, "style", "left:" + RosterMarks.Pct(left) + ";width:" + RosterMarks.Pct(width));
            __builder.OpenElement(102, "span");
            __builder.AddAttribute(103, "class", "rgd-dt");
            __builder.AddContent(104, pick.Label);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Travel gaps apply only to non-client rows with a person. Every other row gets an empty
        // list, which is also what its bars receive as Spares.
        var spares = r.PersonId is { } sparePersonId && r.IsClient is false ? GridSpare.On(d, sparePersonId, Spare) : Array.Empty<GridSpare.Band>();
        if (spares.Count > 0)
        {
            foreach (var sp in spares)
            {
                var (spLeft, spWidth) = RosterTeamLayout.Span(sp.Start, sp.RoadEnd);
                __builder.OpenElement(105, "span");
                __builder.AddAttribute(106, "class", "rtm-road");
                __builder.AddAttribute(107, "style", "left:" + RosterMarks.Pct(spLeft) + ";width:" + RosterMarks.Pct(spWidth));
                __builder.OpenComponent<TravelHover>(108);
                __builder.AddComponentParameter(109, "Band", sp);
                __builder.CloseComponent();
                __builder.OpenElement(110, "button");
                __builder.AddAttribute(111, "type", "button");
                __builder.AddAttribute(112, "class", "rtm-roadcar");
                __builder.AddAttribute(113, "aria-label", sp.Label + ". Open the gap");
                __builder.AddAttribute(114, "data-opens", "1");
                __builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenGapAsync(sp)));
                // Stopping propagation keeps the car click from also reaching the lane as a
                // gesture.
                __builder.AddEventStopPropagationAttribute(116, "onclick", true);
                __builder.OpenComponent<DsStrokeIcon>(117);
                __builder.AddComponentParameter(118, "Kind", "car-side");
                __builder.AddComponentParameter(119, "Size", "100%");
                __builder.AddComponentParameter(120, "StrokeWidth", 1.5);
                __builder.CloseComponent();
                __builder.OpenElement(121, "span");
                __builder.AddAttribute(122, "class", "rgd-fit");
                // Right chooses a check mark or a cross for both data-ok and the path below.
                // Through marks the gap as tight.
                __builder.AddAttribute(123, "data-ok", sp.Right ? "1" : "0");
                __builder.AddAttribute(124, "data-tight", sp.Fit == TravelFit.Through ? "1" : null);
                __builder.OpenElement(125, "svg");
                __builder.AddAttribute(126, "viewBox", "0 0 16 16");
                __builder.AddAttribute(127, "fill", "none");
                __builder.AddAttribute(128, "stroke", "currentColor");
                __builder.AddAttribute(129, "stroke-width", "2.4");
                __builder.AddAttribute(130, "stroke-linecap", "round");
                __builder.AddAttribute(131, "stroke-linejoin", "round");
                __builder.AddAttribute(132, "aria-hidden", "true");
                __builder.OpenElement(133, "path");
                __builder.AddAttribute(134, "d", sp.Right ? "M3.5 8.5l3 3 6-6.5" : "M4.5 4.5l7 7M11.5 4.5l-7 7");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        // Bars are keyed by content key. Each bar gets its own picked flag and opens with this
        // row's side context.
        foreach (var bar in r.Bars)
        {
            __builder.OpenComponent<TeamBar>(135);
            __builder.AddComponentParameter(136, "Bar", bar);
            __builder.AddComponentParameter(137, "Context", side);
            __builder.AddComponentParameter(138, "Spares", spares);
            __builder.AddComponentParameter(139, "Picked", TeamLanes.ShowsPicked(Picked, bar.Content.Key, side));
            __builder.AddComponentParameter(140, "OnOpen", EventCallback.Factory.Create<RosterCardModel.Content>(this, open => OpenAsync(open, side)));
            __builder.AddComponentParameter(141, "OnPick", PickCallback);
            __builder.AddComponentParameter(142, "OnContext", OnContext);
            __builder.SetKey(bar.Content.Key);
            __builder.CloseComponent();
        }
        __builder.CloseElement();

        __builder.OpenElement(144, "span");
        __builder.AddAttribute(145, "class", "tot");
        __builder.OpenElement(146, "span");
        __builder.AddContent(147, r.Hours);
        __builder.CloseElement();
        // The weekly figure appears only when the layout provides one.
        if (r.Week is { } week)
        {
            __builder.OpenElement(148, "span");
            __builder.AddAttribute(149, "class", "k");
            __builder.AddContent(150, week);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// Inert rows keep the three-column shape with empty lane and total spans, so they line up with
    /// active rows.
    /// </summary>
    private RenderFragment InertRow(RosterTeamLayout.Row r) => __builder =>
    {
        __builder.OpenElement(151, "div");
        __builder.AddAttribute(152, "class", "row");
        __builder.AddAttribute(153, "data-inert", "1");
        __builder.SetKey(r.Key);
        __builder.OpenElement(154, "span");
        __builder.AddAttribute(155, "class", "who");
        __builder.AddAttribute(156, "data-inert", "1");
        __builder.OpenElement(157, "b");
        __builder.AddContent(158, r.Name);
        __builder.CloseElement();
        __builder.OpenElement(159, "span");
        __builder.AddAttribute(160, "class", "k");
        // A non-empty inert reason from People replaces the row's Sub text.
        __builder.AddContent(161, InertReason(r) ?? r.Sub);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(162, "<span></span><span class=\"tot\"></span>");
        __builder.CloseElement();
    };

    private string Sub(RosterTeamLayout.Row r) => TeamLanes.Sub(r.Sub, r.PersonId, r.IsClient, Me);

    /// <summary>
    /// Returns the default callback when picking is off or no handler exists, so bars get no pick
    /// action.
    /// </summary>
    private EventCallback<RosterCardModel.Content> PickCallback =>
        CanPick is false || OnPick.HasDelegate is false ? default : EventCallback.Factory.Create<RosterCardModel.Content>(this, x => OnPick.InvokeAsync(x.Key));

    /// <summary>
    /// Finds the first person with the row's id. An empty or null reason counts as none.
    /// </summary>
    private string? InertReason(RosterTeamLayout.Row r) => People.FirstOrDefault(p => p.Id == r.PersonId)?.InertReason is { Length: > 0 } why ? why : null;

    /// <summary>
    /// Picks the ghost for a lane in priority order: move drag, then create drag, then draft.
    /// During a drag, lanes other than the dragged one return null and show no draft ghost.
    /// </summary>
    private TeamLanes.Pick? PickOn(DateTime d, RosterTeamLayout.Row r, RosterTeamLayout.Person? person, string lane)
    {
        if (_move is { } moved) return moved.Lane == lane ? moved.Pick : null;
        if (_drag is { } dragged) return dragged.Lane == lane ? dragged.Pick : null;
        if (Draft is not { } draft) return null;
        // Person rows are held when the draft lists their id. Open-seat rows are held only when
        // the draft lists no people at all.
        var held = r.PersonId is { } personId ? draft.People.Contains(personId) : r.OpenSeats && draft.People.Count == 0;
        // A missing person counts as a client here, so SameWorker yields no visits to check
        // overlap against.
        return held is false ? null : TeamLanes.Draft(d, draft.Start, draft.End, SameWorker(person?.Id, person?.IsClient ?? true), true);
    }

    /// <summary>
    /// Visits of the same worker supply the overlap check. Clients and rows without an id get none.
    /// </summary>
    private IEnumerable<LayoutVisit> SameWorker(int? personId, bool isClient) =>
        personId is not { } id || isClient ? Array.Empty<LayoutVisit>() : Visits.Where(v => v.WorkerId == id);

    /// <summary>
    /// Recomputes the hour scale from the same parameters the render uses, so snapping matches what
    /// is drawn.
    /// </summary>
    private bool Fine => RosterTeamLayout.IsFine(RosterTeamLayout.HourPx(ScrollPx, HourPx));

    /// <summary>
    /// Parses the lane key, snaps the raw positions a and b to a minute span, and builds a
    /// selection. It returns null when the key does not parse.
    /// </summary>
    private (string Lane, DateTime Day, int? PersonId, TeamLanes.Pick Pick)? Measure(string lane, double a, double b)
    {
        if (TeamLanes.Lane(lane) is not var (day, personId)) return null;
        var (from, to) = TeamLanes.Span(a, b, Fine);
        // client is true when there is no id, the id is not in People, or the person is a client.
        // Only a known worker gets overlap checking.
        var client = personId is not { } id || People.FirstOrDefault(p => p.Id == id) is not { IsClient: false };
        return (lane, day, personId, TeamLanes.Selection(day, from, to, SameWorker(personId, client), true));
    }

    protected override void OnDrag(string from, string to, double a, double b)
    {
        var measured = Measure(from, a, b);
        // Only the starting lane is measured, and the lane under the pointer is ignored. An
        // unparseable lane clears the ghost.
        _drag = measured is { } m ? (m.Lane, m.Pick) : null;
    }

    protected override void OnCancel() => _drag = null;

    protected override async Task OnDropAsync(string from, string to, double a, double b)
    {
        var measured = Measure(from, a, b);
        // The ghost is cleared and a render is queued before OnCreate is awaited, so it disappears
        // whatever the handler does.
        _drag = null;
        StateHasChanged();
        // Nothing is created when the lane does not parse or creating is off.
        if (measured is not var (_, day, personId, pick) || CanCreate is false) return;
        // Pick minutes are offsets from the day's midnight. For example, From 540 and To 600 give
        // 09:00 to 10:00 on that day.
        await OnCreate.InvokeAsync(new(day.AddMinutes(pick.From), day.AddMinutes(pick.To), PeopleOf(personId)));
    }

    protected override Task OnPressAsync(string lane, double at)
    {
        if (CanCreate is false || TeamLanes.Lane(lane) is not var (day, personId)) return Task.CompletedTask;
        // A press creates a zero-length request at the pressed time, converted from lane position
        // to minutes.
        var when = day.AddMinutes(TeamLanes.At(at));
        return OnCreate.InvokeAsync(new(when, when, PeopleOf(personId)));
    }

    protected override Task OnMenuAsync(string lane, double at, double x, double y)
    {
        if (TeamLanes.Lane(lane) is not var (day, personId) || OnContext.HasDelegate is false) return Task.CompletedTask;
        var (client, name) = GridCards.SlotHead(day);
        // The menu request carries no visit, the clicked time and the row's person. Client and
        // name come from the slot head for that day.
        return OnContext.InvokeAsync(new(null, day.AddMinutes(TeamLanes.At(at)), personId, x, y, client, name, false, false));
    }

    /// <summary>
    /// Open-seat rows have no id and send an empty people list.
    /// </summary>
    private static IReadOnlyList<int> PeopleOf(int? personId) => personId is { } id ? [id] : Array.Empty<int>();

    protected override Task SlideAsync(RosterSlide slide) => OnSlide.InvokeAsync(slide);

    private Task OpenGapAsync(GridSpare.Band band)
    {
        // A band with no slide produces no request.
        if (TravelGapSlide.Of(band) is not { } slide) return Task.CompletedTask;
        return OnSlide.InvokeAsync(slide);
    }

    /// <summary>
    /// Returns null when nobody listens for moves or the mode string is not recognised, so no move
    /// ghost appears.
    /// </summary>
    private RosterMoves.Landing? Land(string key, string mode, string from, string to, double a, double b) =>
        OnMove.HasDelegate && RosterMoves.ModeOf(mode) is { } m ? RosterMoves.OnLane(key, m, from, to, a, b, Visits, Context?.Now) : null;

    protected override void OnMoveDrag(string key, string mode, string from, string to, double a, double b)
    {
        var landing = Land(key, mode, from, to, a, b);
        // The ghost sits on the lane the landing reports, which may differ from the lane the drag
        // started in.
        _move = landing is null ? null : (landing.Lane, Ghost(landing));
    }

    protected override void OnMoveCancel() => _move = null;

    protected override async Task OnMoveDropAsync(string key, string mode, string from, string to, double a, double b)
    {
        var landing = Land(key, mode, from, to, a, b);
        // Cleared and re-rendered before the callback, as in OnDropAsync.
        _move = null;
        StateHasChanged();
        // A drop that lands back on the same times sends no request.
        if (landing is null || landing.Unchanged) return;
        await OnMove.InvokeAsync(new(key, landing.Start, landing.End));
    }

    /// <summary>
    /// Converts a landing into minute offsets from a base day for drawing. The lane's day is used
    /// unless start and end share a date, in which case the start date is used.
    /// </summary>
    private static TeamLanes.Pick Ghost(RosterMoves.Landing l)
    {
        var day = TeamLanes.Lane(l.Lane)?.Day ?? l.Start.Date;
        // End minus one tick lets an end at midnight count as the same day. For example, 22:00 to
        // 00:00 gives From 1320 and To 1440.
        if (l.Start.Date == l.End.AddTicks(-1).Date) day = l.Start.Date;
        return new((l.Start - day).TotalMinutes, (l.End - day).TotalMinutes, l.Label, l.Overlaps);
    }

    /// <summary>
    /// Records how many renders were asked for and how many were drawn for this part.
    /// </summary>
    private RenderMeter _renderMeter;

    public override Task SetParametersAsync(ParameterView parameters)
    {
        // Each incoming parameter set counts as a request to render.
        _renderMeter.Asked();
        return base.SetParametersAsync(parameters);
    }

    protected override bool ShouldRender()
    {
        _renderMeter.Asked();
        // This component always re-renders. The request is still counted, so the meter can compare
        // asks with draws.
        return true;
    }

    /// <summary>
    /// Each finished render is recorded as a draw of the team rows part.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) => _renderMeter.Drawn(RenderedPart.TeamRows);
}
