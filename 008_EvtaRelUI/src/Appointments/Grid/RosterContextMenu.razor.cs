/*
 * Renders a roster grid's right-click menu for a request the host supplies, and reports the chosen
 * act back to the host instead of running it. When a new request instance arrives, parameter
 * handling resets the per-request state and picks the row's actions. It uses the host's own copy
 * when there is one; otherwise it shows the cached copy and downloads fresh ones, with a sequence
 * number so a stale reply cannot overwrite newer state. After each render, roster.js measures and
 * clamps the panel, remembers focus, and attaches a keyboard walk and, when open, a submenu. Those
 * JS handles, the freshness registration and the dismiss helper are released on close, on a new
 * request and on dispose.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net;
using System.Text.Json;
namespace EvtaRel.UI.Appointments.Grid;
/// <summary>
/// The grid's right-click menu: a fixed-position <c>.rmenu</c> placed at the request's pointer coordinates
/// and clamped to the window once measured. It closes on an outside click, on Tab, or once an item ran.
/// The rows come from <see cref="GridMenuItems"/>: the roster's own actions when the host holds them,
/// otherwise the kept copy while a fresh download runs.
/// </summary>
public class RosterContextMenu : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The request being shown; null renders nothing. It is compared by reference in
    /// OnParametersSetAsync, so only a new instance resets the menu and reloads actions. Passing
    /// the same object again changes nothing.
    /// </summary>
    [Parameter]
    public RosterMenuRequest? Request { get; set; }

    /// <summary>
    /// Only its Now is read here, as an input to GridMenuItems.For.
    /// </summary>
    [Parameter][EditorRequired]
    public ApptCentreDto Centre { get; set; } = null!;

    /// <summary>
    /// From here to Grouping, these values are read only by the GridMenuItems.For call, which
    /// decides the rows. Grouping is the exception: it also stops actions from being loaded.
    /// </summary>
    [Parameter]
    public RosterView.Range Range { get; set; }

    [Parameter]
    public bool AwayFromToday { get; set; }

    [Parameter]
    public bool CanCreate { get; set; }

    /// <summary>
    /// HasMonth and CanPick default to true, so a host that leaves them unset gets them switched
    /// on.
    /// </summary>
    [Parameter]
    public bool HasMonth { get; set; } = true;

    [Parameter]
    public bool CanPick { get; set; } = true;

    [Parameter]
    public bool CanAvailability { get; set; }

    /// <summary>The rosters in view.</summary>
    [Parameter]
    public IReadOnlyList<GridMenuItems.RosterTarget>? Rosters { get; set; }

    [Parameter]
    public bool CanPopOut { get; set; }

    [Parameter]
    public bool CanSupervise { get; set; }

    [Parameter]
    public bool CanOffSick { get; set; }

    [Parameter]
    public GridMenuItems.RemovableSick? RemoveSick { get; set; }

    /// <summary>
    /// When non-null, OnParametersSetAsync neither reads the host's actions nor downloads any, and
    /// the freshness watch is released.
    /// </summary>
    [Parameter]
    public GridMenuItems.Grouping? Grouping { get; set; }

    /// <summary>
    /// What one row does — reported, never performed; the host runs it.
    /// </summary>
    [Parameter]
    public EventCallback<RosterActRequest> OnAct { get; set; }

    /// <summary>The menu closed (dismissed, tabbed on, or an item ran); drops the host's request.</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// The host's shared actions cache (<see cref="RosterActsKept"/>). Unset, the menu caches on its own.
    /// </summary>
    [Parameter]
    public RosterActsKept? Kept { get; set; }

    /// <summary>The menu's own cache, used while <see cref="Kept"/> is unset.</summary>
    private readonly RosterActsKept _ownKept = new();

    /// <summary>
    /// The roster's own downloaded actions, when the host holds them — supplied by the host, so this menu
    /// never reaches into the grid's data.
    /// </summary>
    [Parameter]
    public Func<string, ApptActsDto?>? OwnActs { get; set; }

    /// <summary>
    /// The cache that LoadActsAsync reads and fills, and that RunAsync clears through Forget before
    /// reporting an act.
    /// </summary>
    private RosterActsKept KeptActs => Kept ?? _ownKept;

    /// <summary>
    /// The grid's freshness tracker; when it signals, the menu re-reads its row's actions. A menu outside
    /// the roster's tree has none.
    /// </summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    [Inject]
    private IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// Used only for GetVisitActsAsync in LoadActsAsync.
    /// </summary>
    [Inject]
    private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Inline left/top for the panel. It first holds the raw pointer position, then the clamped one
    /// once OnAfterRenderAsync has measured the panel.
    /// </summary>
    private string _style = "";

    /// <summary>
    /// The imported roster.js module, loaded on the first render that has a request and reused
    /// afterwards. It is disposed only in DisposeAsync.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// Keyboard-walk handle. It is created after placement settles and released on close and on
    /// each new request, so the walk always covers the current rows.
    /// </summary>
    private IJSObjectReference? _walk;
    /// <summary>
    /// Submenu handle; it exists only while the unavailable submenu is open and has been rendered.
    /// </summary>
    private IJSObjectReference? _sub;
    /// <summary>
    /// Handed to JS so roster.js can call Tabbed and SubClosed. It is created once and disposed
    /// last in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<RosterContextMenu>? _self;
    /// <summary>
    /// Created on the first after-render; its callback closes the menu and restores focus.
    /// </summary>
    private PopoverDismiss? _dismiss;
    /// <summary>
    /// At most one registration with the cascaded tracker at a time, because WatchFreshness only
    /// assigns it while it is null.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    private ElementReference _el;
    private ElementReference _unavailableRow;
    private ElementReference _unavailableEl;
    /// <summary>
    /// The request the state was last reset for; OnParametersSetAsync compares it by reference with
    /// Request.
    /// </summary>
    private RosterMenuRequest? _shown;
    /// <summary>
    /// The actions handed to GridMenuItems.For; null means none are known for this row.
    /// </summary>
    private ApptActsDto? _acts;
    /// <summary>
    /// A download error message, rendered as an alert at the end of the menu. It is cleared by a
    /// new request or a successful load.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// False until a clamped position has been applied. It is exposed as data-placed so the panel's
    /// look can depend on it.
    /// </summary>
    private bool _placed;
    /// <summary>
    /// Makes rememberFocus run once per request; OnParametersSetAsync resets it.
    /// </summary>
    private bool _remembered;
    private bool _unavailableOpen;
    private bool _reading;
    /// <summary>
    /// Generation counter, raised on each new request and each load. A load only writes shown state
    /// when the value it captured still matches. Example: a request raises it to 2, and its load
    /// raises it to 3 and captures 3. If another request then arrives, it goes to 4 and then 5, so
    /// the first reply still fills the cache but sees 3 ≠ 5 and leaves the screen alone.
    /// </summary>
    private int _seq;

    /// <summary>
    /// Rows are recomputed on every render from the current _acts and _reading, so a finished
    /// download only needs a re-render to show.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Request is not { } request) { return; }

        var items = GridMenuItems.For(request, _acts, Range, AwayFromToday, CanCreate, HasMonth, CanPick,
            CanAvailability, Grouping, Rosters, CanPopOut, CanSupervise, Centre.Now, _reading, CanOffSick, RemoveSick);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rmenu");
        builder.AddAttribute(2, "role", "menu");
        builder.AddAttribute(3, "aria-label", request.Head ?? "Roster");
        builder.AddAttribute(4, "data-placed", _placed ? "1" : "0");
        builder.AddAttribute(5, "style", _style);
        // A right-click on the menu itself does not open the browser's own menu over it.
        builder.AddEventPreventDefaultAttribute(6, "oncontextmenu", true);
        builder.AddElementReferenceCapture(7, el => _el = el);

        // The header renders only with a Head, and Sub renders only inside that header.
        if (request.Head is not null)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "rgd-mh");
            builder.AddAttribute(10, "role", "presentation");
            builder.OpenElement(11, "b");
            builder.AddContent(12, request.Head);
            builder.CloseElement();
            if (request.Sub is not null)
            {
                builder.OpenElement(13, "span");
                builder.AddContent(14, request.Sub);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        foreach (var item in items)
        {
            // The separator is emitted before the row and does not replace it; the row still
            // renders below.
            if (item.Break)
            {
                builder.AddMarkupContent(15, "<span class=\"rgd-ms\" role=\"separator\"></span>");
            }

            // A pop-out row renders two buttons in one wrapper. The first runs the item's own act;
            // the second runs the same item with its act swapped for PopOutRoster. Both carry
            // rgd-mi, so the keyboard walk reaches both.
            if (item.PopOutLabel is { } popOut)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "rgd-mrow");
                builder.AddAttribute(18, "role", "none");

                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "type", "button");
                builder.AddAttribute(21, "role", "menuitem");
                builder.AddAttribute(22, "class", "rgd-mi");
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(item)));
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "rgd-mic");
                builder.AddAttribute(26, "aria-hidden", "true");
                builder.OpenComponent<DsStrokeIcon>(27);
                builder.AddComponentParameter(28, "Kind", GridMenuLook.Icon(item.Act));
                builder.AddComponentParameter(29, "Size", "15px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(30, " ");
                builder.OpenElement(31, "span");
                builder.OpenElement(32, "b");
                builder.AddContent(33, item.Label);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(34, " ");

                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "role", "menuitem");
                builder.AddAttribute(38, "class", "rgd-mi rgd-mpo");
                builder.AddAttribute(39, "aria-label", popOut);
                builder.AddAttribute(40, "title", popOut);
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopOutAsync(item)));
                builder.OpenComponent<DsStrokeIcon>(42);
                builder.AddComponentParameter(43, "Kind", "popout");
                builder.AddComponentParameter(44, "Size", "14px");
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
            else if (item.Act == RosterAct.Reading)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "rgd-mload");
                builder.AddAttribute(47, "role", "status");
                builder.AddMarkupContent(48, "<span class=\"ds-loading-bar\" aria-hidden=\"true\"></span>");
                builder.OpenElement(49, "span");
                builder.AddContent(50, item.Label);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (item.Unavailable is { } unavailable)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "rgd-mwrap");
                builder.AddAttribute(53, "role", "none");

                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "type", "button");
                builder.AddAttribute(56, "role", "menuitem");
                builder.AddAttribute(57, "class", "rgd-mi rgd-mna");
                builder.AddAttribute(58, "aria-haspopup", "menu");
                builder.AddAttribute(59, "aria-expanded", _unavailableOpen ? "true" : "false");
                builder.AddAttribute(60, "aria-label", $"{item.Label}, {unavailable.Count}");
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleUnavailableAsync));
                builder.AddAttribute(62, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, UnavailableKeyAsync));
                builder.AddElementReferenceCapture(63, el => _unavailableRow = el);
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "rgd-mic");
                builder.AddAttribute(66, "aria-hidden", "true");
                builder.OpenComponent<DsStrokeIcon>(67);
                builder.AddComponentParameter(68, "Kind", "info");
                builder.AddComponentParameter(69, "Size", "15px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(70, " ");
                builder.OpenElement(71, "span");
                builder.OpenElement(72, "b");
                builder.AddContent(73, item.Label);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(74, " ");
                builder.OpenElement(75, "em");
                builder.AddContent(76, unavailable.Count);
                builder.CloseElement();
                builder.AddMarkupContent(77, " ");
                builder.OpenComponent<DsStrokeIcon>(78);
                builder.AddComponentParameter(79, "Kind", "chev-right");
                builder.AddComponentParameter(80, "Size", "14px");
                builder.CloseComponent();
                builder.CloseElement();

                if (_unavailableOpen)
                {
                    builder.OpenElement(81, "div");
                    builder.AddAttribute(82, "class", "rgd-msub");
                    builder.AddAttribute(83, "role", "menu");
                    builder.AddAttribute(84, "aria-label", item.Label);
                    // Captured so OnAfterRenderAsync can hand this element to openSubMenu after it
                    // exists in the DOM.
                    builder.AddElementReferenceCapture(85, el => _unavailableEl = el);
                    foreach (var entry in unavailable)
                    {
                        builder.OpenElement(86, "button");
                        builder.AddAttribute(87, "type", "button");
                        builder.AddAttribute(88, "role", "menuitem");
                        builder.AddAttribute(89, "class", "rgd-mi");
                        // Entries are marked disabled and have no click handler; they only list
                        // what cannot be done.
                        builder.AddAttribute(90, "aria-disabled", "true");
                        builder.OpenElement(91, "span");
                        builder.AddAttribute(92, "class", "rgd-mic");
                        builder.AddAttribute(93, "aria-hidden", "true");
                        builder.OpenComponent<DsStrokeIcon>(94);
                        builder.AddComponentParameter(95, "Kind", GridMenuLook.Icon(entry.Act));
                        builder.AddComponentParameter(96, "Size", "15px");
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.AddMarkupContent(97, " ");
                        builder.OpenElement(98, "span");
                        builder.OpenElement(99, "b");
                        builder.AddContent(100, entry.Label);
                        builder.CloseElement();
                        if (entry.Line is { } entryLine)
                        {
                            builder.OpenElement(101, "i");
                            builder.AddContent(102, entryLine);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                // An ordinary row. Off rows still get a click handler, but RunAsync returns at
                // once for them.
                builder.OpenElement(103, "button");
                builder.AddAttribute(104, "type", "button");
                builder.AddAttribute(105, "role", "menuitem");
                builder.AddAttribute(106, "class", "rgd-mi");
                // A null value omits the attribute, so aria-disabled and data-tone appear only
                // when they apply.
                builder.AddAttribute(107, "aria-disabled", item.Off ? "true" : null);
                builder.AddAttribute(108, "data-tone", GridMenuLook.Danger(item.Act) ? "danger" : null);
                builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(item)));
                builder.OpenElement(110, "span");
                builder.AddAttribute(111, "class", "rgd-mic");
                builder.AddAttribute(112, "aria-hidden", "true");
                builder.OpenComponent<DsStrokeIcon>(113);
                builder.AddComponentParameter(114, "Kind", GridMenuLook.Icon(item.Act));
                builder.AddComponentParameter(115, "Size", "15px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(116, " ");
                builder.OpenElement(117, "span");
                builder.OpenElement(118, "b");
                builder.AddContent(119, item.Label);
                builder.CloseElement();
                if (item.Line is { } line)
                {
                    builder.OpenElement(120, "i");
                    builder.AddContent(121, line);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // Rendered after all rows, so a failed refresh shows under the rows that are still in
        // place.
        if (_failure is { } failure)
        {
            builder.OpenElement(122, "span");
            builder.AddAttribute(123, "class", "rgd-mn");
            builder.AddAttribute(124, "role", "alert");
            builder.AddContent(125, failure);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs on every parameter set, but returns at once for the same request instance. Host
    /// re-renders therefore neither reset the menu nor refetch. The old submenu and walk are
    /// released because they belonged to the previous rows.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (ReferenceEquals(Request, _shown)) { return; }

        _shown = Request;
        _placed = false;
        _remembered = false;
        _acts = null;
        _reading = false;
        _failure = null;
        _seq++;
        _unavailableOpen = false;
        // Unclamped pointer position for the first paint; OnAfterRenderAsync replaces it once the
        // panel is measured.
        _style = Request is { } request ? Place(request.X, request.Y) : "";
        await ReleaseSubAsync();
        await ReleaseWalkAsync();

        // Actions the host already holds are used as they are. Otherwise the kept copy shows at once and
        // the download follows. A shared shift or a grouped grid reads none.
        if (Request is { Key: { } key } own
            && !own.SharedShift && Grouping is null
            && OwnActs?.Invoke(key) is { } loaded)
        {
            // The host's copy is used as it is, so nothing needs re-reading and any freshness
            // watch is dropped.
            _acts = loaded;
            ReleaseFreshness();
            return;
        }
        if (Request is { Key: { } load }
            && !Request.SharedShift && Grouping is null)
        {
            // The cached copy may be null; LoadActsAsync then shows the loading row until the
            // reply arrives.
            _acts = KeptActs.Get(load, Request.AsClientId);
            await LoadActsAsync(load);
            return;
        }
        // With no key, a shared shift or a grouped grid, there are no row actions to watch.
        ReleaseFreshness();
    }

    /// <summary>
    /// Download the row's actions for the For-ID in play and keep them; they are shown unless a later
    /// request superseded this one. A missing row drops the kept copy; any other failure leaves what is
    /// shown in place and reports it.
    /// </summary>
    private async Task LoadActsAsync(string key)
    {
        // Captured before the await and compared against _seq afterwards; see _seq.
        int generation = ++_seq;
        // Captured before the await, so Keep and Drop use the same For-ID the download used, even
        // if Request changes meanwhile.
        int? forId = Request?.AsClientId;
        // The loading row shows only when there is nothing else to show. With a cached copy, the
        // rows stay visible and update quietly.
        _reading = _acts == null;
        // Called on every load, but it registers only once per request.
        WatchFreshness();
        try
        {
            var acts = await Api.GetVisitActsAsync(key, forId);
            // Cached even when superseded, so reopening that row later can show this reply at
            // once.
            KeptActs.Keep(key, forId, acts);
            if (generation != _seq) { return; }
            // Unchanged actions keep the current object and leave an open submenu alone.
            if (_acts is not null && Same(_acts, acts))
            {
                _failure = null;
                _freshnessSource?.Loaded();
                return;
            }
            // The actions changed, so an open submenu may list rows the new actions do not hold: it closes,
            // and reopening reads the new rows.
            if (_unavailableOpen)
            {
                _unavailableOpen = false;
                await ReleaseSubAsync();
            }
            _acts = acts;
            _failure = null;
            _freshnessSource?.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // A missing row loses its cached copy. The shown actions are cleared only if this load
            // is still current.
            KeptActs.Drop(key, forId);
            if (generation == _seq) { _acts = null; }
        }
        catch (Exception ex)
        {
            if (generation == _seq)
            {
                // Other failures keep _acts as it was, so the cached or previous rows stay usable
                // beside the message.
                _failure = ex.ToUserMessage();
            }
        }
        finally
        {
            // Only the current generation clears the flag, so an older load finishing late cannot
            // hide a newer load's loading row.
            if (generation == _seq) { _reading = false; }
        }
    }

    /// <summary>
    /// Content equality as the serializer sees it: both values are turned into JSON and the strings
    /// compared.
    /// </summary>
    private static bool Same(ApptActsDto a, ApptActsDto b)
        => JsonSerializer.Serialize(a) == JsonSerializer.Serialize(b);

    /// <summary>
    /// Re-read the row's actions whenever the grid's cascaded freshness tracker signals.
    /// </summary>
    private void WatchFreshness()
        => _freshnessSource ??= Freshness?.Register(async () =>
        {
            if (Request is { Key: { } key } && !Request.SharedShift)
            {
                await LoadActsAsync(key);
                await InvokeAsync(StateHasChanged);
            }
        });

    /// <summary>
    /// Steps run in order: sync dismiss, import the module, remember focus once, clamp, then attach
    /// the walk and the submenu. A changed position returns early and renders again, so the walk
    /// attaches only once placement is stable. JS errors and a lost connection are swallowed so
    /// rendering does not fault.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            _dismiss ??= new PopoverDismiss(Js, () => InvokeAsync(() => CloseAsync(restoreFocus: true)));
            // Runs on every render, with whether a request is shown, so outside-click handling
            // follows the menu's open state.
            await _dismiss.SyncAsync(Request is not null, _el, _el);

            if (Request is not { } request) { return; }

            _module ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/roster.js");

            // Runs before anything moves focus, so focus can later be returned to where it was.
            if (!_remembered)
            {
                _remembered = true;
                await _module.InvokeVoidAsync("rememberFocus", _el);
            }

            // Once measured, the menu is clamped into the window; a changed position renders again first.
            if (await _module.InvokeAsync<MenuSize?>("sizeOf", _el) is { } size)
            {
                var (left, top) = GridCards.Clamp(
                    request.X, request.Y, size.Width, size.Height, size.WindowWidth, size.WindowHeight);
                string style = $"left:{RosterGeometry.Css(left)};top:{RosterGeometry.Css(top)}";
                if (!_placed || style != _style)
                {
                    _style = style;
                    _placed = true;
                    StateHasChanged();
                    return;
                }
            }

            // The keyboard walk covers the menu's own rows; the submenu's rows are walked by its own list.
            _self ??= DotNetObjectReference.Create(this);
            // The selector leaves out the submenu's rows, which openSubMenu walks on its own.
            _walk ??= await _module.InvokeAsync<IJSObjectReference>(
                "walkList", _el, ".rgd-mi:not(.rgd-msub .rgd-mi)", _self);
            if (_unavailableOpen)
            {
                // Created only after a render in which _unavailableEl was captured, and only once
                // per opening, because closing clears _sub.
                _sub ??= await _module.InvokeAsync<IJSObjectReference>(
                    "openSubMenu", _unavailableEl, _unavailableRow, _self);
            }
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    /// <summary>The walk yielded up at a Tab edge; the menu closes and focus returns to the roster.</summary>
    [JSInvokable]
    public Task Tabbed() => InvokeAsync(() => CloseAsync(restoreFocus: true));

    /// <summary>
    /// The submenu was closed from its own keyboard; its resources are released.
    /// </summary>
    [JSInvokable]
    public Task SubClosed() => InvokeAsync(async () => { await CloseUnavailableAsync(); StateHasChanged(); });

    /// <summary>
    /// The submenu's own row is toggled by click.
    /// </summary>
    private async Task ToggleUnavailableAsync()
    {
        if (_unavailableOpen) { await CloseUnavailableAsync(); }
        else { _unavailableOpen = true; }
    }

    /// <summary>
    /// ArrowRight opens the submenu and, once it is open, moves focus into it; walking on to another row
    /// closes it.
    /// </summary>
    private async Task UnavailableKeyAsync(KeyboardEventArgs e)
    {
        // The first ArrowRight opens the submenu. A second one focuses it only once _sub exists,
        // so a press before the submenu is attached does nothing. Other keys are ignored here.
        switch (e.Key)
        {
            case "ArrowRight" when !_unavailableOpen:
                _unavailableOpen = true;
                break;

            case "ArrowRight" when _sub is not null:
                try { await _sub.InvokeVoidAsync("focus"); }
                catch (JSException) { }
                catch (JSDisconnectedException) { }
                break;

            // Vertical or edge navigation closes the submenu while the main walk moves to another
            // row.
            case "ArrowUp" or "ArrowDown" or "Home" or "End" when _unavailableOpen:
                await CloseUnavailableAsync();
                break;
        }
    }

    private async Task CloseUnavailableAsync()
    {
        _unavailableOpen = false;
        await ReleaseSubAsync();
    }

    /// <summary>
    /// Off rows and a missing request are ignored. For acts in StaysOnRoster, focus is restored and
    /// settled first. The act is then reported, and the menu closes without restoring focus a
    /// second time.
    /// </summary>
    private async Task RunAsync(GridMenuItems.Item item)
    {
        if (item.Off || Request is not { } request) { return; }

        KeptActs.Forget();

        // Acts that leave the roster in place return focus to it, settled, before the host runs them.
        if (StaysOnRoster.Contains(item.Act))
        {
            await RestoreAsync(request, settle: true);
        }

        // A row's own moment and person take precedence over the request's.
        await OnAct.InvokeAsync(new RosterActRequest(item.Act, request.Key, item.At ?? request.At,
            item.PersonId ?? request.PersonId, request.AsClientId, item.Until, item.FormId));
        await CloseAsync(restoreFocus: false);
    }

    /// <summary>
    /// PopOutRoster is in StaysOnRoster, so popping out also restores settled focus before the host
    /// runs it.
    /// </summary>
    private Task PopOutAsync(GridMenuItems.Item item)
        => RunAsync(item with { Act = RosterAct.PopOutRoster });

    /// <summary>
    /// With no request, nothing happens, so a second close after the host cleared Request is
    /// harmless. JS handles and the freshness watch are released before the host is told. The
    /// module is kept for reuse.
    /// </summary>
    private async Task CloseAsync(bool restoreFocus)
    {
        if (Request is not { } request) { return; }

        await ReleaseSubAsync();
        await ReleaseWalkAsync();
        ReleaseFreshness();
        if (restoreFocus) { await RestoreAsync(request, settle: false); }
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Return focus to the roster through <c>roster.js</c>'s <c>restoreFocus</c>, passing the row's key
    /// and whether to settle.
    /// </summary>
    private async Task RestoreAsync(RosterMenuRequest request, bool settle)
    {
        // If the module was never imported, there is no focus to restore through it.
        if (_module is null) { return; }

        try
        {
            await _module.InvokeVoidAsync("restoreFocus", _el, request.Key, settle);
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Raw pointer position, used before measurement; compare the clamped style in
    /// OnAfterRenderAsync.
    /// </summary>
    private static string Place(double x, double y)
        => $"left:{RosterGeometry.Css(x)};top:{RosterGeometry.Css(y)}";

    private void ReleaseFreshness()
    {
        _freshnessSource?.Dispose();
        _freshnessSource = null;
    }

    /// <summary>
    /// The field is cleared before the await, so a call arriving meanwhile sees null and does not
    /// release the same handle twice.
    /// </summary>
    private async Task ReleaseWalkAsync()
    {
        var walk = _walk;
        _walk = null;
        await ReleaseAsync(walk);
    }

    private async Task ReleaseSubAsync()
    {
        var sub = _sub;
        _sub = null;
        await ReleaseAsync(sub);
    }

    /// <summary>Release a walk (roster.js): its own dispose first, then the reference itself.</summary>
    private static async Task ReleaseAsync(IJSObjectReference? walk)
    {
        if (walk is null) { return; }

        try
        {
            await walk.InvokeVoidAsync("dispose");
            await walk.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// The handles, the watch and the dismiss helper go first, then the module they were created
    /// from. _self is disposed last, so JS can reach the component until the very end.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        ReleaseFreshness();
        await ReleaseSubAsync();
        await ReleaseWalkAsync();

        if (_dismiss is not null) { await _dismiss.DisposeAsync(); }

        try
        {
            if (_module is not null) { await _module.DisposeAsync(); }
        }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException) { }

        _self?.Dispose();
    }

    /// <summary>The menu panel's box and the window (<c>roster.js</c> <c>sizeOf</c>) — what the clamp needs.</summary>
    internal sealed record MenuSize(double Width, double Height, double WindowWidth, double WindowHeight);

    /// <summary>
    /// The acts after which focus returns to the roster, settled, before the host runs them.
    /// </summary>
    private static readonly HashSet<RosterAct> StaysOnRoster =
    [
        RosterAct.Group, RosterAct.GroupToggle, RosterAct.GroupCancel, RosterAct.ShowThisDay,
        RosterAct.GoToday, RosterAct.RangeDay, RosterAct.RangeWeek, RosterAct.RangeMonth,
        RosterAct.PopOutRoster, RosterAct.DeletePending, RosterAct.SendNow,
        RosterAct.HolidayWorked, RosterAct.HolidayTaken, RosterAct.Approve,
        RosterAct.WorkDuringLeave, RosterAct.WorkSeriesDuringLeave, RosterAct.RemoveSick,
    ];
}
