using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Services;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// One person's week of the shared grid: a row of day names with the all-day spans under it, then the
/// quarter-hour gutter and a column for each day.
/// </summary>
public class MineTimeGrid : ComponentBase, IAsyncDisposable {
    [Parameter] public int PersonId { get; set; }
    [Inject] ThemeState Themes { get; set; } = default!;
    [Inject] IJSRuntime Js { get; set; } = default!;

    /// <summary>The day the grid is anchored on; unset, today.</summary>
    [Parameter] public DateTime Anchor { get; set; }

    [Parameter, EditorRequired] public RosterContext Context { get; set; } = default!;

    /// <summary>The context with the card metrics of the current display scale.</summary>
    RosterContext Ctx => Context with { Metrics = CardMetrics.ForScale(Themes.CurrentScale) };
    [Parameter] public RosterView.Range Range { get; set; } = RosterView.Range.Expanded;
    [Parameter] public double ScrollPx { get; set; }

    /// <summary>The pool cars, shown as bands on each day.</summary>
    [Parameter] public ApptPoolCarsDto? PoolCars { get; set; }

    /// <summary>Cars showing by request.</summary>
    [Parameter] public IReadOnlySet<int> PickedCars { get; set; } = new HashSet<int>();

    /// <summary>Spare time, banded per day for this person.</summary>
    [Parameter] public IReadOnlyList<ApptSpareDto> Spare { get; set; } = Array.Empty<ApptSpareDto>();

    /// <summary>Zones, shown per day as bands and across the days as all-day spans.</summary>
    [Parameter] public IReadOnlyList<LayoutZone> Zones { get; set; } = Array.Empty<LayoutZone>();

    /// <summary>The visits laid out on the grid.</summary>
    [Parameter] public IReadOnlyList<LayoutVisit> Visits { get; set; } = Array.Empty<LayoutVisit>();

    /// <summary>The cards marked as picked, by their keys.</summary>
    [Parameter] public IReadOnlySet<string> Picked { get; set; } = new HashSet<string>();

    /// <summary>A draft not committed yet, shown on its days for the people it names, or for everyone when it
    /// names none.</summary>
    [Parameter] public RosterDraft? Draft { get; set; }

    /// <summary>
    /// Lets someone create a card where there is none. Mine turns it on; it mounts the component once per
    /// person, so each column passes its own person.
    /// </summary>
    [Parameter] public bool CanCreate { get; set; }

    /// <summary>Lets a tap pick a card.</summary>
    [Parameter] public bool CanPick { get; set; }

    /// <summary>Tell the parent something should slide.</summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>A gesture ended: a span to offer or set. Time and place, nothing else.</summary>
    [Parameter] public EventCallback<RosterCreateRequest> OnCreate { get; set; }

    /// <summary>A right-click on the grid or a card, to the parent that holds the manager.</summary>
    [Parameter] public EventCallback<RosterMenuRequest> OnContext { get; set; }

    /// <summary>A card picked, by its fragment key, and nothing else.</summary>
    [Parameter] public EventCallback<string> OnPick { get; set; }

    /// <summary>A card moved: dragged for the move, or its edge pulled for the length.</summary>
    [Parameter] public EventCallback<RosterMoveRequest> OnMove { get; set; }

    ElementReference _root;
    IJSObjectReference? _module;
    // Opened on the first render; a later change of CanCreate is passed on to it.
    IJSObjectReference? _watch;
    DotNetObjectReference<MineTimeGrid>? _self;
    bool _watchCreate; // the CanCreate the open watch has
    RosterCardModel.Content? _popup;
    RosterRect? _popupAt;

    /// <summary>The day a day key names (the key is invariant yyyy-MM-dd on the wire).</summary>
    static DateTime DayOf(string day) => DateTime.ParseExact(day, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        var ctx = Ctx;
        var visits = GridVisits.Of(Visits, PersonId, ctx);
        var grid = RosterLayout.Grid(Range, AnchorDay(ctx), visits, ctx, ScrollPx);
        var columns = "grid-template-columns:" + grid.Template;
        var isClient = ctx.Side == RosterSide.Client;
        var pitch = GridCars.PitchFor(ctx.Metrics);
        var allDay = RosterAllDay.Spans(grid.Columns.Select(c => c.Day.Date).ToList(), PersonId, isClient, Zones);

        // The row of day names, with the all-day spans under it.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dh");
        builder.AddAttribute(2, "style", columns);
        builder.AddAttribute(3, "data-across", ctx.EveryCard ? "1" : null);
        // The empty span fills the gutter's cell, so the day names line up over their columns.
        builder.AddMarkupContent(4, "<span></span>");
        foreach (var col in grid.Columns) {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "data-today", RosterMarks.On(col.Day.Today));
            builder.AddAttribute(7, "data-slim", col.Day.Slim ? "1" : null);
            builder.AddAttribute(8, "title", SlimTip(col.Day));
            builder.AddContent(9, col.Day.Head);
            builder.CloseElement();
        }
        foreach (var span in allDay) {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "rgd-ad");
            builder.AddAttribute(12, "data-zk", span.Key);
            builder.AddAttribute(13, "title", span.Label);
            // Grid lines are one-based and the first column is the gutter, so day index 0 starts
            // at line 2; the end line is exclusive, hence To + 3. Row 1 holds the day names, so
            // span row 0 sits on row 2.
            builder.AddAttribute(14, "style", $"grid-column:{span.From + 2} / {span.To + 3};grid-row:{span.Row + 2}");
            builder.AddContent(15, span.Label);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The time grid: the gutter, then a column per day.
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "tg");
        builder.AddAttribute(19, "data-fine", grid.Fine ? "1" : null);
        builder.AddAttribute(20, "data-across", ctx.EveryCard ? "1" : null);
        builder.AddAttribute(21, "style", columns + ";--qp:" + RosterGeometry.Css(grid.QuarterPx));
        // The captured root is what the script watches and what rectOf measures in, so the watch
        // can only open after the first render has set it.
        builder.AddElementReferenceCapture(22, r => _root = r);
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "gut");
        builder.AddAttribute(25, "aria-hidden", "true");
        foreach (var label in grid.Gutter) {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "data-m", label.Minor ? "1" : null);
            builder.AddAttribute(28, "style", "top:" + RosterGeometry.Css(label.TopPx(grid.QuarterPx)));
            builder.AddContent(29, label.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        foreach (var col in grid.Columns) {
            builder.OpenComponent<Grid.GridDay>(30);
            builder.AddComponentParameter(31, "Column", col);
            builder.AddComponentParameter(32, "Grid", grid);
            builder.AddComponentParameter(33, "Context", ctx);
            builder.AddComponentParameter(34, "Zones", RosterZones.On(col.Day.Date, PersonId, isClient, Zones));
            builder.AddComponentParameter(35, "Cars", GridCars.On(col.Day.Date, PoolCars, PickedCars, grid.QuarterPx, pitch));
            builder.AddComponentParameter(36, "Spares", GridSpare.On(col.Day.Date, PersonId, Spare));
            builder.AddComponentParameter(37, "Draft", DraftOn(col.Day.Date, visits, isClient));
            builder.AddComponentParameter(38, "CanCreate", CanCreate);
            builder.AddComponentParameter(39, "Picked", Picked);
            builder.AddComponentParameter(40, "OnOpen", EventCallback.Factory.Create<RosterCardModel.Content>(this, OpenAsync));
            builder.AddComponentParameter(41, "OnPick", CanPick
                ? EventCallback.Factory.Create<RosterCardModel.Content>(this, PickAsync)
                : default(EventCallback<RosterCardModel.Content>));
            builder.AddComponentParameter(42, "OnContext", EventCallback.Factory.Create<RosterMenuRequest>(this, MenuAsync));
            builder.AddComponentParameter(43, "OnGap", EventCallback.Factory.Create<GridSpare.Band>(this, OpenGapAsync));
            // Keyed by date, so when the week moves each day keeps its own GridDay instance
            // instead of reusing the one at the same position.
            builder.SetKey(col.Day.Date);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenComponent<Grid.RosterPopup>(45);
        builder.AddComponentParameter(46, "Card", _popup);
        builder.AddComponentParameter(47, "Context", ctx);
        builder.AddComponentParameter(48, "At", _popupAt);
        builder.AddComponentParameter(49, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
        builder.AddComponentParameter(50, "OnClose", EventCallback.Factory.Create(this, ClosePopup));
        builder.AddComponentParameter(51, "OnContext", EventCallback.Factory.Create<RosterMenuRequest>(this, MenuAsync));
        builder.AddComponentParameter(52, "Picked", Picked);
        builder.AddComponentParameter(53, "OnPick", CanPick
            ? EventCallback.Factory.Create<string>(this, (string k) => OnPick.InvokeAsync(k))
            : default(EventCallback<string>));
        builder.CloseComponent();
    }

    /// <summary>The day the grid starts from: the anchor, or today when none was given.</summary>
    DateTime AnchorDay(RosterContext ctx) => Anchor == default ? ctx.Now.Date : Anchor.Date;

    /// <summary>The tip on a slim day's head; nothing on a full one.</summary>
    string? SlimTip(RosterWidth.DayColumn day) {
        if (!day.Slim) return null;
        // A slim day that can't be added to says it has nothing booked instead of offering the
        // create tip.
        return CanCreate ? day.SlimTip : RosterView.DayHead(day.Date) + " · nothing booked";
    }

    /// <summary>The draft's piece on a day, when the draft is for this person; fitted against this row's
    /// cards, or against none on the client side.</summary>
    GridCards.DraftPiece? DraftOn(DateTime day, IReadOnlyList<LayoutVisit> visits, bool isClient) {
        var draft = Draft;
        // A draft naming no people shows for everyone; one that names people shows only in their
        // columns.
        if (draft is null || (draft.People.Count != 0 && !draft.People.Contains(PersonId))) return null;
        // On the client side the draft is fitted against no cards, so this person's visits never
        // push it aside there.
        return GridCards.Draft(day, draft.Start, draft.End, isClient ? Array.Empty<LayoutVisit>() : visits);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender) {
        try {
            // The watch is opened once, on whichever render first gets here; a failed import or
            // watchGrid call is swallowed and leaves _watch null, so the next render tries again.
            if (_watch is null) {
                _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster.js");
                _self ??= DotNetObjectReference.Create(this);
                _watch = await _module.InvokeAsync<IJSObjectReference>("watchGrid", _root, _self, CanCreate);
                _watchCreate = CanCreate;
                // The watch was opened with the current CanCreate, so there is nothing to pass on
                // this render.
                return;
            }
            // Turned on after the watch opened (OnAfterRenderAsync does not wait for the parent to finish),
            // or off again: move the drag and its hint to the truth that is now.
            if (_watchCreate != CanCreate) {
                _watchCreate = CanCreate;
                await _watch.InvokeVoidAsync("create", CanCreate);
            }
        } catch (JSDisconnectedException) {
        } catch (JSException) {
        }
    }

    async Task OpenAsync(RosterCardModel.Content c) {
        switch (GridCards.OpenOf(c)) {
            case GridCards.Opens.Popup:
                // The card's box is asked of the page first, so the popup opens already placed; it
                // is null if the page can't give it.
                _popupAt = await RectOfAsync(c.Key);
                _popup = c;
                break;
            case GridCards.Opens.Shift:
                await SlideAsync(new ShiftSlide(c.Key));
                break;
            default:
                // Cards that open as the client carry the context's client id; the rest open with
                // none.
                await SlideAsync(new VisitSlide(c.OpensKey, c.OpenAsClient ? Ctx.ClientId : null, VisitStart.None));
                break;
        }
    }

    // What slides is carried out by the parent.
    Task SlideAsync(RosterSlide slide) => OnSlide.InvokeAsync(slide);

    // A tap on a gap asks the page for a travel slide, when the gap has one to offer.
    Task OpenGapAsync(GridSpare.Band band) {
        var gap = TravelGapSlide.Of(band);
        // A gap that has no travel slide to offer does nothing on a tap.
        return gap is null ? Task.CompletedTask : SlideAsync(gap);
    }

    void ClosePopup() => _popup = null;

    // A tap on a shown card picks it, by its key and nothing else.
    Task PickAsync(RosterCardModel.Content c) => OnPick.InvokeAsync(c.Key);

    // One handler for the grid and its popup, stamped with this column's person.
    Task MenuAsync(RosterMenuRequest r) => OnContext.InvokeAsync(r with { PersonId = PersonId });

    /// <summary>A card's on-screen box, asked of the page; null when it cannot be had.</summary>
    async Task<RosterRect?> RectOfAsync(string key) {
        try {
            // Before the module has been imported there is no page to ask, and the popup opens
            // with no position.
            if (_module is null) return null;
            var r = await _module.InvokeAsync<GridRect?>("rectOf", _root, key);
            return r is null ? null : new RosterRect(r.Left, r.Top, r.Right, r.Bottom);
        } catch (JSException) { return null; } catch (JSDisconnectedException) { return null; }
    }

    /// <summary>What the add is drawing right now: where the span sits, in box coordinates, and its label.
    /// Called as the drag moves over a day, fitted exactly as the save will fit it.</summary>
    [JSInvokable]
    public GridDragBox DragAt(string day, double fromPx, double toPx) {
        var ctx = Ctx;
        var at = DayOf(day);
        var (start, end) = RosterGeometry.DragSpan(fromPx, toPx, ctx.QuarterPx);
        // Fit it the way the save will: against this row's own cards (the client and everyone views'
        // don't), so a span under one turns red and says so.
        var colliding = ctx.Side is RosterSide.Client or RosterSide.Everyone ? Array.Empty<LayoutVisit>() : GridVisits.Of(Visits, PersonId, ctx);
        var label = RosterGeometry.DragLabel(at, start, end, colliding);
        return new GridDragBox(RosterGeometry.TopPx(start, ctx.QuarterPx), RosterGeometry.HeightPx(end - start, ctx.QuarterPx),
            label, label.Contains(" · overlaps ", StringComparison.Ordinal));
    }

    /// <summary>The drag let go: offer the span to the page as a new card.</summary>
    [JSInvokable]
    public Task DragEnd(string day, double fromPx, double toPx) {
        // The watch can still report a gesture after CanCreate has been turned off, before the
        // "create" call reaches it, so the flag is checked again here.
        if (!CanCreate) return Task.CompletedTask;
        var at = DayOf(day);
        var (from, to) = RosterGeometry.DragSpan(fromPx, toPx, Ctx.QuarterPx);
        // Calls from script arrive off the renderer's context; InvokeAsync puts the callback back
        // on it.
        return InvokeAsync(() => OnCreate.InvokeAsync(new RosterCreateRequest(RosterGeometry.At(at, from), RosterGeometry.At(at, to), new[] { PersonId })));
    }

    /// <summary>A click on the grid of a day: ask for a card at that quarter.</summary>
    [JSInvokable]
    public Task Clicked(string day, double yPx) {
        if (!CanCreate) return Task.CompletedTask;
        var start = RosterGeometry.At(DayOf(day), RosterGeometry.ClickAt(yPx, Ctx.QuarterPx));
        // A plain click asks for a card that starts and ends at the same quarter; the parent
        // decides what length it gets.
        return InvokeAsync(() => OnCreate.InvokeAsync(new RosterCreateRequest(start, start, new[] { PersonId })));
    }

    /// <summary>A right-click or Enter on the grid: the menu for that day and quarter, asked of the page with
    /// the day, the time and the person (and the client, on the client side).</summary>
    [JSInvokable]
    public Task MenuAt(string day, double yPx, double clientX, double clientY) {
        var ctx = Ctx;
        var at = DayOf(day);
        var (head, sub) = GridCards.SlotHead(at);
        var when = RosterGeometry.At(at, RosterGeometry.ClickAt(yPx, ctx.QuarterPx));
        // The client id goes along only on the client side; the null key and the two false flags
        // mark this as a menu on the grid, not on a card.
        return InvokeAsync(() => OnContext.InvokeAsync(new RosterMenuRequest(null, when, PersonId, clientX, clientY, head, sub, false, false, ctx.Side == RosterSide.Client ? ctx.ClientId : null)));
    }

    /// <summary>What a move is drawing right now: the card as the quarters say it would be (the dragged one
    /// rides to the hovered day; a pull moves one edge), its label, and whether it is held.</summary>
    [JSInvokable]
    public GridDragBox? MoveAt(string key, string mode, string day, double fromPx, double toPx, string fromDay) {
        var m = MoveOf(key, mode, day, fromPx, toPx, fromDay);
        if (m is null) return null;
        var (v, start, end, held) = m.Value;
        var ctx = Ctx;
        // A span within one day is drawn from its own day; one across midnight, from the hovered day.
        var shownStart = (start.Date == end.AddTicks(-1).Date) ? start.Date : DayOf(day);
        var label = RosterMoves.Label(v, start, end, GridVisits.Of(Visits, PersonId, ctx), held);
        return new GridDragBox(RosterGeometry.TopPx((start - shownStart).TotalMinutes, ctx.QuarterPx), RosterGeometry.HeightPx((end - start).TotalMinutes, ctx.QuarterPx),
            label, RosterMoves.Overlaps(label));
    }

    /// <summary>The drag let go over a day: the card's new times, unless they are its old ones.</summary>
    [JSInvokable]
    public Task MoveEnd(string key, string mode, string day, double fromPx, double toPx, string fromDay) {
        var m = MoveOf(key, mode, day, fromPx, toPx, fromDay);
        // A move that lands back on the card's own start and end is dropped, so letting go without
        // a change sends nothing.
        if (m is null || (m.Value.start == m.Value.v.Start && m.Value.end == m.Value.v.End)) return Task.CompletedTask;
        return InvokeAsync(() => OnMove.InvokeAsync(new RosterMoveRequest(key, m.Value.start, m.Value.end)));
    }

    (LayoutVisit v, DateTime start, DateTime end, bool held)? MoveOf(string key, string mode, string day, double fromPx, double toPx, string fromDay) {
        // With no OnMove handler, or a mode RosterMoves does not know, there is no move to draw or
        // save.
        if (!OnMove.HasDelegate || RosterMoves.ModeOf(mode) is not { } mn) return null;
        // A key no longer among the visits, for example after a refresh during the drag, gives no
        // move.
        var v = Visits.FirstOrDefault(x => x.Key == key); if (v is null) return null;
        var ctx = Ctx;
        // Pixels become minutes through the quarter height: with a QuarterPx of 12, a 48 px drag
        // is 4 quarters, or 60 minutes. An empty fromDay is passed on as null.
        var p = RosterMoves.Place(v.Start, v.End, mn, DayOf(day), (toPx - fromPx) / ctx.QuarterPx * 15, ctx.Now, string.IsNullOrEmpty(fromDay) ? null : DayOf(fromDay));
        return (v, p.Start, p.End, p.Held);
    }

    private sealed record GridRect(double Left, double Top, double Right, double Bottom);

    /// <summary>An add in progress, in box coordinates, the same arithmetic as the saved card.</summary>
    public sealed record GridDragBox(double Top, double Height, string Label, bool Over);

    public async ValueTask DisposeAsync() {
        // The handler is removed first, so a theme change can't repaint a component that is being
        // disposed.
        Themes.Changed -= OnTheme;
        try {
            // The page-side watch is told to dispose before its reference is released, so it can
            // drop its listeners first.
            if (_watch is not null) { await _watch.InvokeVoidAsync("dispose"); await _watch.DisposeAsync(); }
            if (_module is not null) await _module.DisposeAsync();
        } catch (JSDisconnectedException) {
        } catch (JSException) {
        }
        // The .NET reference is released last, after the script that holds it has been shut down,
        // and even if that shutdown failed.
        _self?.Dispose();
    }

    /// <summary>Repaint on a changed display setting: the card metrics follow it.</summary>
    protected override void OnInitialized() => Themes.Changed += OnTheme;

    /// <summary>
    /// The theme event can fire outside the renderer's context, so the repaint is marshalled
    /// through InvokeAsync.
    /// </summary>
    void OnTheme() => InvokeAsync(StateHasChanged);
}
