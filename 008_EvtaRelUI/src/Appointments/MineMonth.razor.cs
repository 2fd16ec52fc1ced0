/*
 * Renders a month roster: it lays out the visits and zones through RosterLayout.Month, then emits
 * a weekday header, a keyed grid of day cells holding leave bands, card buttons and an overflow
 * label, and one shared popup component. A click on a cell or its day number raises OnDay. A click
 * on a card either opens the popup at a rectangle measured in JavaScript or raises OnSlide. Right
 * clicks raise OnContext with a prepared menu request. After rendering, it imports a JS module and
 * starts a watcher on the grid root, and it releases both, plus its theme subscription, on
 * disposal.
 */
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Services;
using static Raldalio.Client.Appointments.RosterCardModel;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The month roster: a weekday header over a seven-column grid of day cells, each with its leave bands and cards.
/// </summary>
public class MineMonth : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Supplies CurrentScale for the card metrics in Ctx, and its Changed event triggers a
    /// re-render.
    /// </summary>
    [Inject] private ThemeState Themes { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Header labels for the seven equal columns the header and grid are styled with.
    /// </summary>
    private static readonly string[] Weekdays = ["Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun"];

    [Parameter] public IReadOnlyList<LayoutVisit> Visits { get; set; } = [];
    [Parameter] public IReadOnlyList<LayoutZone> Zones { get; set; } = [];
    [Parameter] public DateTime Anchor { get; set; }
    [Parameter] public int PersonId { get; set; }
    [Parameter] public EventCallback<DateTime> OnDay { get; set; }
    [Parameter, EditorRequired] public RosterContext Context { get; set; } = null!;
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }
    [Parameter] public EventCallback<RosterMenuRequest> OnContext { get; set; }

    /// <summary>
    /// Built afresh on each read as a copy of Context with metrics for the current theme scale, so
    /// the Context parameter is never modified; callers read it once into a local so one render or
    /// handler sees a single metrics value.
    /// </summary>
    private RosterContext Ctx => Context with { Metrics = CardMetrics.ForScale(Themes.CurrentScale) };

    private ElementReference _root;
    private IJSObjectReference? _module, _watch;
    private Content? _popup;
    private RosterRect? _popupAt;

    /// <summary>
    /// A default Anchor falls back to today from the context clock; any time of day is dropped.
    /// </summary>
    private DateTime AnchorDay(RosterContext ctx) => Anchor == default ? ctx.Now.Date : Anchor.Date;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var ctx = Ctx;
        var month = RosterLayout.Month(AnchorDay(ctx), GridVisits.Of(Visits, PersonId, ctx), Zones, PersonId, ctx);

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dh");
        // minmax(0,1fr) lets each of the seven columns shrink below its content width instead of
        // widening the grid.
        __builder.AddAttribute(2, "style", "grid-template-columns:repeat(7,minmax(0,1fr))");
        foreach (var weekday in Weekdays)
        {
            __builder.OpenElement(3, "span");
            __builder.AddContent(4, weekday);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(5, "\r\n");

        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "mg");
        // The captured root is what watchMonth and rectOf receive; it is only set once the element
        // exists, which is why the JS calls wait for OnAfterRenderAsync.
        __builder.AddElementReferenceCapture(8, value => { _root = value; });
        foreach (var day in month)
        {
            // Copied to a per-iteration local so each cell's click closures report that cell's own
            // date.
            var date = day.Date;

            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "md");
            __builder.AddAttribute(11, "data-out", RosterMarks.On(day.OutsideMonth));
            __builder.AddAttribute(12, "data-today", RosterMarks.On(day.Today));
            __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DayAsync(date)));
            __builder.AddAttribute(14, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => CellMenuAsync(e, date)));
            // Suppresses the browser's own menu so only the roster menu from CellMenuAsync
            // appears.
            __builder.AddEventPreventDefaultAttribute(15, "oncontextmenu", true);
            // Keys cells by date so the diff matches cells across months and re-renders; Blazor
            // rejects duplicate keys, so the layout must yield each date once.
            __builder.SetKey(date);

            __builder.OpenElement(16, "button");
            __builder.AddAttribute(17, "type", "button");
            __builder.AddAttribute(18, "class", "dn");
            __builder.AddAttribute(19, "aria-label", "Open " + date.ToString("dddd d MMMM", RosterView.En));
            __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DayAsync(date)));
            // Without this the click would bubble to the cell's own onclick and raise OnDay twice.
            __builder.AddEventStopPropagationAttribute(21, "onclick", true);
            __builder.AddContent(22, date.Day);
            __builder.CloseElement();

            foreach (var band in day.Chips)
            {
                __builder.OpenElement(23, "span");
                __builder.AddAttribute(24, "class", "cleave");
                __builder.AddAttribute(25, "data-zk", band.Key);
                // A null value makes Blazor omit the attribute, so data-up appears only on unpaid
                // bands.
                __builder.AddAttribute(26, "data-up", band.Unpaid ? "1" : null);
                __builder.AddAttribute(27, "title", band.Label);
                __builder.AddContent(28, band.Label);
                __builder.CloseElement();
            }

            foreach (var c in day.Items)
            {
                __builder.OpenElement(29, "button");
                __builder.AddAttribute(30, "type", "button");
                __builder.AddAttribute(31, "class", "mc");
                __builder.AddAttribute(32, "data-key", c.Key);
                __builder.AddAttribute(33, "data-kc", Attr(c.KindColour));
                __builder.AddAttribute(34, "data-tone", Attr(c.ToneKey));
                __builder.AddAttribute(35, "data-tmw", GridCards.MonthStartAttr(GridCards.MonthStartEm(c.StartTime, c.Word, c.RepeatIcon)));
                __builder.AddAttribute(36, "data-lv", c.Leave ? "1" : null);
                __builder.AddAttribute(37, "data-up", c.UnpaidKey);
                __builder.AddAttribute(38, "data-ph", c.HolidayKey);
                __builder.AddAttribute(39, "data-away", c.Away ? "1" : null);
                __builder.AddAttribute(40, "aria-label", GridCards.AccessibleName(c, false));
                __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(c)));
                // Keeps a card click from bubbling up to the cell and also opening the day.
                __builder.AddEventStopPropagationAttribute(42, "onclick", true);
                __builder.AddAttribute(43, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => ItemMenuAsync(e, c)));
                __builder.AddEventPreventDefaultAttribute(44, "oncontextmenu", true);
                // Both flags are needed: one hides the browser menu, the other stops the cell from
                // raising its own menu request on top of the card's.
                __builder.AddEventStopPropagationAttribute(45, "oncontextmenu", true);

                __builder.OpenElement(46, "span");
                __builder.AddAttribute(47, "class", "rgd-sw");
                __builder.AddAttribute(48, "data-kc", Attr(c.KindColour));
                __builder.AddAttribute(49, "aria-hidden", "true");
                __builder.CloseElement();
                __builder.AddMarkupContent(50, "\r\n                    ");

                __builder.OpenElement(51, "span");
                __builder.AddAttribute(52, "class", "tm");
                __builder.AddContent(53, c.StartTime);
                __builder.CloseElement();
                __builder.AddMarkupContent(54, "\r\n                    ");

                __builder.OpenElement(55, "span");
                __builder.AddAttribute(56, "class", "tt");
                __builder.AddContent(57, c.Title);
                __builder.CloseElement();
                __builder.AddMarkupContent(58, "\r\n                    ");

                __builder.OpenComponent<Grid.TwoPlaceMark>(59);
                __builder.AddComponentParameter(60, "Card", (object)c);
                __builder.CloseComponent();

                if (c.RepeatIcon)
                {
                    __builder.OpenElement(61, "span");
                    __builder.AddAttribute(62, "class", "rpt-i");
                    __builder.AddAttribute(63, "data-t", c.ChangedDot ? "chg" : null);
                    __builder.AddAttribute(64, "title", c.SeriesTip);
                    __builder.AddMarkupContent(65, "<svg viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M2.8 7.2A5.2 5.2 0 0 1 12 4.6l1.2 1.2M13.2 2.6v3.2H10M13.2 8.8A5.2 5.2 0 0 1 4 11.4l-1.2-1.2M2.8 13.4v-3.2H6\"></path></svg>");
                    __builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(c.Word))
                {
                    __builder.OpenElement(66, "span");
                    __builder.AddAttribute(67, "class", "tag");
                    __builder.AddAttribute(68, "data-t", Attr(c.WordKey));
                    __builder.AddContent(69, c.Word);
                    __builder.CloseElement();
                }

                __builder.OpenComponent<Grid.RosterHoverTemplate>(70);
                // The hover is built for this card, then its Key list is replaced with an empty
                // array so the month hover shows no key lines.
                __builder.AddComponentParameter(71, "Hover", (object)(RosterHover.Of(c, ctx) with { Key = Array.Empty<RosterKey.Line>() }));
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            var more = day.MoreLabel;
            // A null MoreLabel means every card for the day fits and no overflow text is drawn.
            if (more is not null)
            {
                __builder.OpenElement(72, "span");
                __builder.AddAttribute(73, "class", "rgd-more");
                __builder.AddContent(74, more);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(75, "\r\n");

        // One popup serves the whole grid; it shows whichever card _popup holds, and OnClose
        // clears that field, with the callback's re-render hiding it.
        __builder.OpenComponent<Grid.RosterPopup>(76);
        __builder.AddComponentParameter(77, "Card", (object?)_popup);
        __builder.AddComponentParameter(78, "Context", (object)ctx);
        __builder.AddComponentParameter(79, "At", (object?)_popupAt);
        __builder.AddComponentParameter(80, "OnSlide", (object)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
        __builder.AddComponentParameter(81, "OnClose", (object)EventCallback.Factory.Create(this, () => { _popup = null; }));
        __builder.AddComponentParameter(82, "OnContext", (object)EventCallback.Factory.Create<RosterMenuRequest>(this, OnContext));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Paired with the unsubscribe in DisposeAsync.
    /// </summary>
    protected override void OnInitialized() => Themes.Changed += OnTheme;
    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's context, since Changed may be raised
    /// outside it; the task is discarded.
    /// </summary>
    private void OnTheme() => _ = InvokeAsync(StateHasChanged);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Once the watcher exists, later renders skip this. If a call fails, _watch stays null and
        // the next render tries again, while ??= reuses an already imported module.
        if (_watch is not null) return;
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster.js");
            _watch = await _module.InvokeAsync<IJSObjectReference>("watchMonth", _root);
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    private Task DayAsync(DateTime d) => OnDay.InvokeAsync(d);

    /// <summary>
    /// A card either opens its popup beside itself, slides to its shift, or slides to its visit — as the client
    /// when the card asks for it.
    /// </summary>
    private async Task OpenAsync(Content c)
    {
        // For the Menu case the rectangle is awaited before _popup is set, so the popup renders
        // with both; a failed measurement leaves the position null.
        switch (GridCards.OpenOf(c))
        {
            case GridCards.Opens.Menu:
                _popupAt = await RectOfAsync(c.Key);
                _popup = c;
                break;
            case GridCards.Opens.Shift:
                await SlideAsync(new ShiftSlide(c.Key));
                break;
            default:
                // Any other card slides to the visit named by OpensKey, carrying the client id
                // only when the card opens as the client.
                await SlideAsync(new VisitSlide(c.OpensKey, c.OpenAsClient ? Ctx.ClientId : null, VisitStart.None, null));
                break;
        }
    }

    private Task SlideAsync(RosterSlide slide) => OnSlide.InvokeAsync(slide);

    private Task ItemMenuAsync(MouseEventArgs e, Content c)
    {
        // Cards that open a popup raise no context menu.
        if (c.OpensPopup) return Task.CompletedTask;
        var ctx = Ctx;
        var (head, sub) = GridCards.MenuHead(c, ctx);
        // The request carries the card key, no date, the person, the pointer position, the heading
        // pair, a flag set only for shift cards on the self side, a flag set only when the card
        // has exactly one member and that member is open, and the client id when opening as
        // client.
        return OnContext.InvokeAsync(new(c.Key, null, PersonId, e.ClientX, e.ClientY, head, sub,
            c.Kind == CardKind.Shift && ctx.Side == RosterSide.Self,
            c.Members.Count == 1 && c.Members[0].IsOpen,
            c.OpenAsClient ? ctx.ClientId : null));
    }

    private Task CellMenuAsync(MouseEventArgs e, DateTime date)
    {
        var ctx = Ctx;
        // Only the first part of the slot heading is used; the request has no card key or person
        // and both flags false.
        var head = GridCards.SlotHead(date).Item1;
        return OnContext.InvokeAsync(new(null, date, null, e.ClientX, e.ClientY, head, null, false, false,
            ctx.Side == RosterSide.Client ? ctx.ClientId : null));
    }

    private async Task<RosterRect?> RectOfAsync(string key)
    {
        try
        {
            // Before the first after-render import finishes there is no module, so the popup opens
            // without a position.
            if (_module is null) return null;
            var r = await _module.InvokeAsync<MonthRect?>("rectOf", _root, key);
            return r is null ? null : new(r.Left, r.Top, r.Right, r.Bottom);
        }
        catch (JSException) { return null; }
        catch (JSDisconnectedException) { return null; }
    }
    /// <summary>
    /// Shape the rectOf result is deserialised into before it is copied into a RosterRect.
    /// </summary>
    internal sealed record MonthRect(double Left, double Top, double Right, double Bottom);
    /// <summary>
    /// Maps empty strings to null so the matching data attributes are left out rather than rendered
    /// empty.
    /// </summary>
    private static string? Attr(string? value) => string.IsNullOrEmpty(value) ? null : value;

    public async ValueTask DisposeAsync()
    {
        // Unsubscribed first so a theme change cannot queue a render on a disposed component.
        Themes.Changed -= OnTheme;
        try
        {
            // The watcher's own dispose is called in JavaScript before its reference is released;
            // JS errors, including a lost connection, are ignored here as in the render hook.
            if (_watch is not null) { await _watch.InvokeVoidAsync("dispose"); await _watch.DisposeAsync(); }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }
}
