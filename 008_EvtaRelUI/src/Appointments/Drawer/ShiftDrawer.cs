/*
 * Renders a side drawer for one shared shift and runs the actions the viewer may take on it. A
 * change of Request resets the drawer's state, bumps a serial and reads the shift from the API.
 * ReadAsync drops any answer whose serial has gone stale, and a registered freshness source
 * repeats the same read. BuildRenderTree draws the header, then either the cancel form (while
 * _cancel is set) or the body and footer, with footer buttons taken from Acts. OnAfterRenderAsync
 * imports a JS module on the first render, sets up tab holding and keyboard walking, and moves
 * focus whenever _focusPending asks; DisposeAsync releases those JS handles.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Act = Raldalio.Client.Appointments.DrawerShift.Act;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// The side drawer for one shared shift: its facts, its clients, its
/// history and the actions the viewer may take on it. Every button that
/// is off carries the written reason for being off.
/// </summary>
public class ShiftDrawer : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Captured on the aside at every render, open or closed. It is the focus target and the root
    /// handed to holdTab and walkRadios.
    /// </summary>
    private ElementReference _panel;
    /// <summary>
    /// Captured only while the loaded body is rendered, and handed to walkList; it is stale
    /// whenever the client list is not in the DOM.
    /// </summary>
    private ElementReference _clients;
    /// <summary>
    /// The imported module. It stays null until the first render's import finishes, and every later
    /// JS step is skipped while it is null.
    /// </summary>
    private IJSObjectReference? _js;
    /// <summary>
    /// Handles returned by the module. Each one is released with its own "dispose" call before the
    /// .NET reference is disposed.
    /// </summary>
    private IJSObjectReference? _tabHold;
    private IJSObjectReference? _walk;
    private IJSObjectReference? _radios;
    /// <summary>
    /// Kept across request changes because it is assigned with ??=; only a null Request or disposal
    /// ends it.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// The last Request acted on, compared by reference, so a new object for the same shift still
    /// reloads.
    /// </summary>
    private ShiftSlide? _for;
    private ApptShiftDetailDto? _detail;
    /// <summary>
    /// Non-null while the cancel form takes the place of the body and footer; holds the client
    /// chosen for it, which may be null.
    /// </summary>
    private CancelOpen? _cancel;
    /// <summary>
    /// Load error text, checked before _detail in BuildBody, so it hides any detail that is still
    /// held.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Write error from RestoreAsync, shown in the footer as an alert.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// True only while RestoreAsync is in flight. It marks every footer button aria-disabled and
    /// makes DoAsync return early.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Asks the next OnAfterRenderAsync to focus the panel. It is set on open and on entering or
    /// leaving the cancel form.
    /// </summary>
    private bool _focusPending;
    /// <summary>
    /// Whether a walkList handle should be live now. It is compared with the current state on each
    /// render, so setup and release run only on a change.
    /// </summary>
    private bool _walking;
    /// <summary>
    /// Bumped on each request change; ReadAsync compares its captured copy with it to discard late
    /// answers.
    /// </summary>
    private int _serial;
    /// <summary>
    /// Bumped each time the cancel form opens and used as the form's key, so each opening builds a
    /// new form instance rather than reusing the old one's state.
    /// </summary>
    private int _formSerial;
    /// <summary>
    /// "ashf" plus the first 8 hex digits of a new GUID, so reason ids from two drawers on one page
    /// do not collide.
    /// </summary>
    private readonly string _uid = "ashf" + Guid.NewGuid().ToString("N").Substring(0, 8);

    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// What the grid asked for. Null closes. Setting it again — even
    /// to the same shift — reloads, because the caller only changes it
    /// when it means it.
    /// </summary>
    [Parameter] public ShiftSlide? Request { get; set; }

    /// <summary>What it was opened from, and what a write is sent with.</summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;

    /// <summary>The scrim or the close control. The caller clears Request.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// A change was committed. The drawer has already taken the fresh
    /// record, so this asks only for the page's own copy to be rebuilt.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>Another slide is asked for from within: booking, adding or removing a client, extending, recording work or opening a client.</summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>Asks for the worker's week to be opened in review.</summary>
    [Parameter] public EventCallback<RosterReviewRequest> OnReview { get; set; }

    /// <summary>Cascaded. Registered once a shift is open; it may be absent.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>The centre's edit cutoff in minutes, which decides whether an open shift can be changed and what button changes it.</summary>
    private int Cutoff => Centre.Settings.ChangeCutoffMinutes;

    /// <summary>The header's small line: the worker on the shift, or that it is open.</summary>
    private string Eyebrow => $"Shared shift · {_detail?.Card.WorkerName ?? "Open shift"}";

    /// <summary>The place's name, falling back to the group and then to the first part of the address.</summary>
    private string Title => _detail is { } d
        ? d.Card.PlaceName ?? d.Card.GroupName ?? d.Card.PlaceAddress?.Split(',')[0] ?? "Shared shift"
        : "Shared shift";

    /// <summary>What the drawer is about, for the landmark a screen reader hears on focus.</summary>
    private string DialogName =>
        _detail is null ? "Shared shift" : $"{Eyebrow} · {Title}";

    /// <summary>
    /// The actions shown: recording work always, review only where it can
    /// be opened for a worker, the rest only where the server offers them,
    /// and extending last.
    /// </summary>
    private IEnumerable<(Act, ApptActDto?)> Acts
    {
        // Built anew on every enumeration, and BuildFoot enumerates it several times per render,
        // each pass calling ActsOf with the current clock.
        get
        {
            // Nothing is offered until the detail has loaded.
            if (_detail is not { } d)
                yield break;
            // The order of the buttons follows ActsOf, apart from Extend.
            foreach (var act in DrawerShift.ActsOf(d, NzClock.Now, Cutoff))
            {
                // RecordWork carries no server entry, so it has no reason text and is never shown
                // as disabled.
                if (act == Act.RecordWork)
                {
                    yield return (act, null);
                }
                else if (act == Act.Review)
                {
                    // Review needs a handler from the caller, the viewer's permission and a worker
                    // on the shift; if any is missing the act is dropped, not disabled.
                    if (OnReview.HasDelegate && Centre.Viewer.CanReview && d.Card.WorkerId is not null)
                        yield return (act, null);
                }
                else if (DrawerShift.ServerAct(d.Actions, act) is { } server)
                {
                    yield return (act, server);
                }
            }
            // Extend is looked up in the server's list separately and appended after everything
            // ActsOf produced.
            if (DrawerShift.ServerAct(d.Actions, Act.Extend) is { } extend)
                yield return (Act.Extend, extend);
        }
    }

    /// <summary>A reason's id, derived from the text rather than keyed by position.</summary>
    private string ReasonId(string why) => $"{_uid}-{((uint)why.GetHashCode()).ToString()}";

    /// <summary>
    /// Blazor calls this whenever the parent sets parameters, including re-renders that pass the
    /// same Request.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The same object means nothing was asked for, so the loaded state is kept.
        if (ReferenceEquals(Request, _for))
            return;
        _for = Request;
        // The serial is bumped before anything else so a read still in flight for the previous
        // request is discarded when it returns.
        _serial++;
        _detail = null;
        _cancel = null;
        _failure = _problem = null;
        // Closing ends freshness tracking; the detail has already been cleared above.
        if (Request is null)
        {
            _freshnessSource?.Dispose();
            _freshnessSource = null;
            return;
        }
        // Focus moves to the panel after the next render.
        _focusPending = true;
        // Registered once per open stretch. The callback rereads whatever Request is current when
        // it fires, then re-renders through InvokeAsync, which runs StateHasChanged on the
        // component's dispatcher.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await ReadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // The first read for this request. The drawer renders its loading state until the read
        // settles.
        await ReadAsync();
    }

    /// <summary>
    /// Reads the shift. An answer that arrives after the request has
    /// changed is dropped.
    /// </summary>
    private async Task ReadAsync()
    {
        // A closed drawer reads nothing.
        if (Request is null)
            return;
        // The serial at the start of the read; any request change while the call awaits makes it
        // differ.
        var serial = _serial;
        try
        {
            var d = await Api.GetApptShiftAsync(Request.Key);
            // A late answer for an earlier request is dropped, even when it succeeded.
            if (serial != _serial)
                return;
            // Success clears any earlier error and tells the freshness source that a load
            // completed.
            _detail = d;
            _failure = null;
            _freshnessSource?.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // A 404 becomes a fixed sentence. A failed reread keeps the old _detail, but the body
            // shows the error because _failure is checked first.
            if (serial == _serial)
                _failure = "It is not one you can open.";
        }
        catch (Exception ex)
        {
            // Any other failure becomes a user message, again only if the request has not changed.
            if (serial == _serial)
                _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Runs after each render; JS work is done here because element references exist only after
    /// rendering.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            // The aside is rendered even while closed, so the module and the panel handles are set
            // up once and live as long as the component.
            if (firstRender)
            {
                _js = await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/roster-drawer.js");
                _tabHold = await _js.InvokeAsync<IJSObjectReference>("holdTab", _panel);
                _radios = await _js.InvokeAsync<IJSObjectReference>("walkRadios", _panel);
            }
            // True only when the client list is in the DOM: open, loaded, and not replaced by the
            // cancel form.
            var listed = _detail is not null && _cancel is null && Request is not null;
            // _walking changes only when the module is loaded, so a failed import leaves list
            // walking off.
            if (listed != _walking && _js is not null)
            {
                _walking = listed;
                // The old handle is released before a new one is made, so at most one walkList
                // handle is live.
                await ReleaseWalkAsync();
                if (listed)
                    _walk = await _js.InvokeAsync<IJSObjectReference>("walkList", _clients, "button.ash-gr");
            }
            // Focus waits for an open drawer; preventScroll keeps the page from jumping to the
            // panel.
            if (_focusPending && Request is not null)
            {
                _focusPending = false;
                // The flag is cleared before the await, so a render that lands during the call
                // does not focus twice.
                await _panel.FocusAsync(preventScroll: true);
            }
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// The wrapper, scrim and aside are always rendered; data-open and inert show or hide them,
    /// which keeps _panel and its JS handles valid across open and close.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dwrap");
        __builder.AddAttribute(2, "data-open", Request is null ? "0" : "1");

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "dscrim");
        // A click on the scrim asks the caller to close; the drawer does not clear Request itself.
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        __builder.CloseElement();

        __builder.OpenElement(6, "aside");
        __builder.AddAttribute(7, "class", "drw ash-drw");
        __builder.AddAttribute(8, "role", "dialog");
        __builder.AddAttribute(9, "aria-modal", "true");
        __builder.AddAttribute(10, "aria-label", DialogName);
        __builder.AddAttribute(11, "tabindex", "-1");
        // A false boolean attribute is left out by Blazor, so inert is present only while closed.
        __builder.AddAttribute(12, "inert", Request is null);
        // Key presses anywhere in the panel reach KeyAsync.
        __builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        __builder.AddElementReferenceCapture(14, r => _panel = r);

        // The rest of the content is built only while a request is open.
        if (Request is not null)
        {
            // Header
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "dhead");
            __builder.OpenElement(17, "span");
            __builder.AddAttribute(18, "class", "dhead-t");
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "dhead-k");
            __builder.AddContent(21, Eyebrow);
            __builder.CloseElement();
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "dhead-n");
            __builder.AddContent(24, Title);
            __builder.CloseElement();
            // The time line under the title appears only once the detail has loaded.
            if (_detail is { } shown)
            {
                __builder.OpenElement(25, "span");
                __builder.AddAttribute(26, "class", "dhead-s");
                __builder.AddContent(27, DrawerTimes.Sub(shown.Card.Start, shown.Card.End));
                __builder.CloseElement();
            }
            // While loading, Id and Label are null, so the record id has nothing to show yet.
            __builder.OpenComponent<DsRecordId>(28);
            __builder.AddComponentParameter(29, "Kind", "Shift");
            __builder.AddComponentParameter(30, "Id", (object?)_detail?.Card.ShiftId);
            __builder.AddComponentParameter(31, "Label",
                _detail is { } labelled ? FeedbackBugForm.ShiftLabel(Title, labelled.Card.Start, labelled.Card.End) : null);
            __builder.CloseComponent();
            __builder.CloseElement();

            if (_detail is { } tagged)
            {
                // The tag is computed against the current clock on each render, so it can change
                // without a reread.
                var (text, tone) = DrawerShift.Tag(tagged.Card, NzClock.Now);
                __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "ash-tag");
                __builder.AddAttribute(34, "data-t", tone);
                __builder.AddContent(35, text);
                __builder.CloseElement();
            }

            __builder.OpenElement(36, "button");
            __builder.AddAttribute(37, "type", "button");
            __builder.AddAttribute(38, "class", "dhead-x");
            __builder.AddAttribute(39, "aria-label", "Close");
            __builder.AddAttribute(40, "title", "Close");
            __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            __builder.AddMarkupContent(42, "✕");
            __builder.CloseElement();
            __builder.CloseElement();

            // The cancel form needs both the loaded detail and an open _cancel; otherwise the body
            // and footer are drawn.
            if (_detail is { } d && _cancel is { } open)
            {
                // The cancel form takes the body and the footer's place.
                __builder.OpenComponent<ShiftCancelForm>(43);
                __builder.AddComponentParameter(44, "Detail", d);
                __builder.AddComponentParameter(45, "ClientId", open.ClientId);
                __builder.AddComponentParameter(46, "Centre", Centre);
                // The form reports a committed change through CancelledAsync and asks for a reread
                // when the server calls its write stale.
                __builder.AddComponentParameter(47, "OnChanged", EventCallback.Factory.Create<ApptShiftDetailDto>(this, CancelledAsync));
                __builder.AddComponentParameter(48, "OnStale", EventCallback.Factory.Create(this, ReadAsync));
                __builder.AddComponentParameter(49, "OnBack", EventCallback.Factory.Create(this, BackAsync));
                // The same Facts fragment as the body, so the form shows the shift's details above
                // its own fields.
                __builder.AddComponentParameter(50, "ChildContent", Facts(d));
                // A new _formSerial makes Blazor discard the old form instance and build a fresh
                // one.
                __builder.SetKey(_formSerial);
                __builder.CloseComponent();
            }
            else
            {
                BuildBody(__builder);
                BuildFoot(__builder);
            }
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Shows one of three states in this order: error, loading, loaded.
    /// </summary>
    private void BuildBody(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dbody ash");
        if (_failure is { } failure)
        {
            __builder.OpenComponent<DsStateInlineError>(2);
            __builder.AddComponentParameter(3, "Title", "That shift did not load");
            __builder.AddComponentParameter(4, "Message", failure);
            __builder.CloseComponent();
        }
        else if (_detail is not { } k)
        {
            __builder.OpenComponent<DsStateLoading>(5);
            __builder.AddComponentParameter(6, "Label", "Loading the shift");
            __builder.CloseComponent();
        }
        else
        {
            __builder.AddContent(7, Facts(k));

            __builder.OpenElement(8, "section");
            __builder.AddAttribute(9, "class", "ash-sec");
            __builder.AddAttribute(10, "aria-labelledby", "ash-clients");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "ash-sh");
            __builder.AddMarkupContent(13, "<h3 class=\"ash-st\" id=\"ash-clients\">Clients</h3>");
            __builder.OpenElement(14, "span");
            __builder.AddAttribute(15, "class", "ash-k");
            __builder.AddContent(16, DrawerShift.Count(k.Card));
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "ash-gl");
            __builder.AddElementReferenceCapture(19, r => _clients = r);
            // Each client is a button that opens that client's visit; clients who are not going
            // are marked with data-x.
            foreach (var v in k.Card.Clients)
            {
                var gone = DrawerShift.NotGoing(v.Outcome);
                var span = SeriesRules.Span(v.Start, v.End);
                __builder.OpenElement(20, "button");
                __builder.AddAttribute(21, "type", "button");
                __builder.AddAttribute(22, "class", "ash-gr");
                __builder.AddAttribute(23, "data-x", gone ? "1" : "0");
                // The lambda captures this iteration's v, so each button opens its own client.
                __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenClientAsync(v.ClientId)));
                // For a client who is not going, the outcome's name is appended, giving "name,
                // span, outcome"; for others it stays "name, span".
                __builder.AddAttribute(25, "aria-label", $"{v.ClientName}, {span}{(gone ? $", {OutcomeRules.Name(v.Outcome)}" : "")}");
                __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "ash-gt");
                __builder.AddContent(28, span);
                __builder.CloseElement();
                __builder.OpenElement(29, "span");
                __builder.AddAttribute(30, "class", "ash-gn");
                __builder.OpenElement(31, "b");
                __builder.AddContent(32, v.ClientName);
                __builder.CloseElement();
                __builder.OpenElement(33, "span");
                __builder.AddAttribute(34, "class", "ash-k");
                __builder.AddContent(35, DrawerShift.ClientNote(v, k.Card.AwaitsReview, k.Card.OnTheDayCorrections));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(36, "span");
                __builder.AddAttribute(37, "class", "ash-gk");
                __builder.AddContent(38, DrawerShift.ClientFigure(v));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Clients the viewer cannot open are only counted. The row is a span with data-off, so
            // it cannot be clicked and list walking skips it.
            if (k.Card.OtherClients > 0)
            {
                var others = k.Card.OtherClients;
                __builder.OpenElement(39, "span");
                __builder.AddAttribute(40, "class", "ash-gr");
                __builder.AddAttribute(41, "data-x", "0");
                __builder.AddAttribute(42, "data-off", "1");
                __builder.AddMarkupContent(43, "<span class=\"ash-gt\"></span>");
                __builder.OpenElement(44, "span");
                __builder.AddAttribute(45, "class", "ash-gn");
                __builder.OpenElement(46, "span");
                __builder.AddAttribute(47, "class", "ash-k");
                // One gives "1 more client you cannot open"; three gives "3 more clients you
                // cannot open".
                __builder.AddContent(48, $"{others} {(others == 1 ? "more client you cannot open" : "more clients you cannot open")}");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(49, "<span class=\"ash-gk\"></span>");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();

            // The section appears only if there is history, and shows at most the first 12 entries
            // in the order given.
            if (k.History.Count > 0)
            {
                __builder.OpenElement(50, "section");
                __builder.AddAttribute(51, "class", "ash-sec");
                __builder.AddAttribute(52, "aria-labelledby", "ash-history");
                __builder.AddMarkupContent(53, "<div class=\"ash-sh\"><h3 class=\"ash-st\" id=\"ash-history\">History</h3></div>");
                __builder.OpenElement(54, "div");
                foreach (var q in k.History.Take(12))
                {
                    __builder.OpenElement(55, "div");
                    __builder.AddAttribute(56, "class", "ash-ev");
                    __builder.OpenElement(57, "span");
                    __builder.AddAttribute(58, "class", "ash-evk");
                    // Day and short month, formatted with RosterView.En.
                    __builder.AddContent(59, q.At.ToString("d MMM", RosterView.En));
                    __builder.CloseElement();
                    __builder.OpenElement(60, "span");
                    __builder.AddAttribute(61, "class", "ash-evt");
                    // Summary falls back to Action; the actor is appended after " · " only when it
                    // is a non-empty string.
                    __builder.AddContent(62, (q.Summary ?? q.Action) + (q.By is { Length: > 0 } by ? $" · {by}" : ""));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Holds any write error, then reason texts, the restore note, the series status and the action
    /// buttons.
    /// </summary>
    private void BuildFoot(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(100, "div");
        __builder.AddAttribute(101, "class", "dfoot");
        // role alert makes a screen reader announce the write error as soon as it appears.
        if (_problem is { } problem)
        {
            __builder.OpenElement(102, "p");
            __builder.AddAttribute(103, "class", "dnote");
            __builder.AddAttribute(104, "data-tone", "bad");
            __builder.AddAttribute(105, "role", "alert");
            __builder.AddContent(106, problem);
            __builder.CloseElement();
        }
        // Reasons gets each act with its server Why. The id is built from the reason string and
        // must equal ReasonId(why) on the button, or aria-describedby points at nothing.
        foreach (var (reason, text) in DrawerShift.Reasons(Acts.Select(a => (a.Item1, a.Item2?.Why))))
        {
            __builder.OpenElement(107, "p");
            __builder.AddAttribute(108, "class", "dhint");
            __builder.AddAttribute(109, "id", ReasonId(reason));
            __builder.AddContent(110, text);
            __builder.CloseElement();
        }
        // The notification note is shown only while Restore is among the offered acts.
        if (Acts.Any(a => a.Item1 == Act.Restore))
        {
            __builder.OpenComponent<NotifyNote>(111);
            __builder.AddComponentParameter(112, "Centre", Centre);
            __builder.CloseComponent();
        }

        __builder.OpenElement(113, "div");
        __builder.AddAttribute(114, "class", "dfoot-row");
        __builder.OpenElement(115, "span");
        __builder.AddAttribute(116, "class", "dstat");
        // ?? binds tighter than ?:, so this reads (IsSeries ?? false) ? "Part of a series" : "",
        // and a missing detail gives an empty status.
        __builder.AddContent(117, _detail?.Card.IsSeries ?? false ? "Part of a series" : "");
        __builder.CloseElement();
        foreach (var (act, server) in Acts)
        {
            var why = server?.Why;
            // RecordWork is always the primary button. Review becomes primary only when the shift
            // awaits review and no RecordWork button is present.
            var primary = act == Act.RecordWork
                || (act == Act.Review
                    && (_detail?.Card.AwaitsReview ?? false)
                    && !Acts.Any(x => x.Item1 == Act.RecordWork));
            __builder.OpenElement(118, "button");
            __builder.AddAttribute(119, "type", "button");
            __builder.AddAttribute(120, "class", primary ? "dsave" : "dcancel");
            // aria-disabled rather than disabled keeps the button focusable so its reason can be
            // read; a null value leaves the attribute off, and DoAsync refuses the click.
            __builder.AddAttribute(121, "aria-disabled", _busy || why is not null ? "true" : null);
            __builder.AddAttribute(122, "aria-describedby", why is null ? null : ReasonId(why));
            __builder.AddAttribute(123, "title", why);
            // The click passes the why seen at render time, so a disabled button does nothing even
            // if it is clicked.
            __builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoAsync(act, why)));
            __builder.AddContent(125, DrawerShift.Label(act));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// A fragment built from the detail it is given, so the body and the cancel form can show the
    /// same facts.
    /// </summary>
    private RenderFragment Facts(ApptShiftDetailDto d) => __builder =>
    {
        var c = d.Card;
        // Null when the centre has no kind with this id; the check-in and pay lines below allow
        // for that.
        var kind = Centre.Kinds.FirstOrDefault(k => k.Id == c.KindId);

        // The hold banner appears only when HoldOf returns one for the current time and cutoff.
        if (DrawerShift.HoldOf(d, NzClock.Now, Cutoff) is { } hold)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "ash-hold");
            __builder.AddAttribute(2, "data-t", hold.Warn ? "warn" : "");
            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "ash-holdt");
            __builder.OpenElement(5, "b");
            __builder.AddContent(6, hold.Title);
            __builder.CloseElement();
            if (hold.Line is { Length: > 0 } line)
            {
                __builder.OpenElement(7, "span");
                __builder.AddAttribute(8, "class", "ash-k");
                __builder.AddContent(9, line);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // Same conditions as the Review act, plus the hold must ask for review.
            if (hold.ToReview && OnReview.HasDelegate && Centre.Viewer.CanReview && c.WorkerId is not null)
            {
                __builder.OpenElement(10, "button");
                __builder.AddAttribute(11, "type", "button");
                __builder.AddAttribute(12, "class", "ash-btn");
                __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReviewAsync));
                __builder.AddContent(14, "Open in Variance review");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        __builder.OpenElement(15, "section");
        __builder.AddAttribute(16, "class", "ash-sec");
        __builder.AddAttribute(17, "aria-labelledby", "ash-shift");
        __builder.AddMarkupContent(18, "<div class=\"ash-sh\"><h3 class=\"ash-st\" id=\"ash-shift\">Shift</h3></div>");
        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", "ash-fl");

        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "ash-fr");
        __builder.AddMarkupContent(23, "<span class=\"ash-k\">Staff</span>");
        __builder.OpenElement(24, "span");
        __builder.AddAttribute(25, "class", "ash-v");
        __builder.AddAttribute(26, "data-none", c.WorkerName is null ? "1" : "0");
        __builder.AddContent(27, c.WorkerName ?? "Nobody yet");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(28, "div");
        __builder.AddAttribute(29, "class", "ash-fr");
        __builder.AddMarkupContent(30, "<span class=\"ash-k\">Place</span>");
        __builder.OpenElement(31, "span");
        __builder.AddAttribute(32, "class", "ash-v");
        // Blank parts are skipped, and Distinct drops an address that equals the name: name "A"
        // with address "A" gives "A", and name "A" with address "B" gives "A · B".
        __builder.AddContent(33, string.Join(" · ", new[] { c.PlaceName, c.PlaceAddress }.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct()));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(34, "div");
        __builder.AddAttribute(35, "class", "ash-fr");
        __builder.AddAttribute(36, "data-wide", "1");
        __builder.AddMarkupContent(37, "<span class=\"ash-k\">Repeats</span>");
        __builder.OpenElement(38, "span");
        __builder.AddAttribute(39, "class", "ash-v");
        // The written repeat line wins, then the raw Repeats value, then "Does not repeat".
        __builder.AddContent(40, c.RepeatsLine ?? c.Repeats ?? "Does not repeat");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(41, "div");
        __builder.AddAttribute(42, "class", "ash-fr");
        __builder.AddMarkupContent(43, "<span class=\"ash-k\">Pay</span>");
        __builder.OpenElement(44, "span");
        __builder.AddAttribute(45, "class", "ash-v");
        __builder.AddContent(46, PayWords(d, kind));
        __builder.CloseElement();
        __builder.CloseElement();

        // Shown only when there are charge entries and at least one for every client, visible or
        // hidden: two shown plus one other needs three entries, so two entries hide the row.
        if (d.PayCharge is { Charge: { Count: > 0 } charge } && charge.Count >= c.Clients.Count + c.OtherClients)
        {
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "ash-fr");
            __builder.AddMarkupContent(49, "<span class=\"ash-k\">Charged</span>");
            __builder.OpenElement(50, "span");
            __builder.AddAttribute(51, "class", "ash-v");
            __builder.AddContent(52, DrawerShift.Charged(charge));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.OpenElement(53, "div");
        __builder.AddAttribute(54, "class", "ash-fr");
        __builder.AddMarkupContent(55, "<span class=\"ash-k\">Check-in</span>");
        __builder.OpenElement(56, "span");
        __builder.AddAttribute(57, "class", "ash-v");
        // "None" needs a known kind set to no check-in; an unknown kind shows "Once for the
        // shift".
        __builder.AddContent(58, kind is not null && kind.CheckIn == WorkCheckIn.NoCheckIn ? "None" : "Once for the shift");
        __builder.CloseElement();
        __builder.CloseElement();

        // The km row appears only when the words are a non-empty string.
        if (d.PayCharge?.KmWords is { Length: > 0 } km)
        {
            __builder.OpenElement(59, "div");
            __builder.AddAttribute(60, "class", "ash-fr");
            __builder.AddMarkupContent(61, "<span class=\"ash-k\">Km</span>");
            __builder.OpenElement(62, "span");
            __builder.AddAttribute(63, "class", "ash-v");
            __builder.AddContent(64, km);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>The first pay row when there is one; otherwise why it is not paid, or the shift's length and kind.</summary>
    private static string PayWords(ApptShiftDetailDto d, ApptKindDto? kind)
    {
        // A pay row wins: its hours figure plus " h", and its words after " · " when there are
        // any.
        if (d.PayCharge?.Pay.FirstOrDefault() is { } row)
            return BookingRules.Figure(row.Hours) + " h" + (row.Words.Length > 0 ? " · " + row.Words : "");
        // With no worker, the shift says why it is not paid before looking at the paid flag.
        if (d.Card.WorkerId is null)
            return "Not paid: nobody is on the shift";
        if (!d.Card.Paid)
            return "Not paid";
        // Length is whole minutes from start to end, passed to BookingRules.Length: 09:00 to 11:30
        // gives 150, with the kind's name appended when the kind is known.
        return BookingRules.Length((int)(d.Card.End - d.Card.Start).TotalMinutes) + (kind is null ? "" : " · " + kind.Name);
    }

    // ----------------------------------------------------------------
    //   Actions
    // ----------------------------------------------------------------

    /// <summary>
    /// One action. A disabled button routes nowhere at all — its
    /// reason is the text already rendered beside it.
    /// </summary>
    private async Task DoAsync(Act act, string? why)
    {
        // Taken once, so every case below works on the same record even if a reread lands during
        // an await.
        var d = _detail;
        // A busy drawer, a disabled act or a missing detail ends here without any effect.
        if (_busy || why is not null || d is null)
            return;
        var key = d.Card.Key;
        switch (act)
        {
            // Opens the cancel form for the first client who is still going, or with no client
            // when none is.
            case Act.Assign:
                _formSerial++;
                _cancel = new(d.Card.Clients.FirstOrDefault(v => !DrawerShift.NotGoing(v.Outcome))?.ClientId);
                _focusPending = true;
                break;
            // Opens the cancel form with no client chosen.
            case Act.Remove:
                _formSerial++;
                _cancel = new(ClientId: null);
                _focusPending = true;
                break;
            // The remaining acts hand a slide to the caller, keyed by this shift, and change
            // nothing here.
            case Act.Book:
                await OnSlide.InvokeAsync(new BookSlide(new() { Key = key }));
                break;
            case Act.AddClient:
                await OnSlide.InvokeAsync(new VisitSlide(key, null, VisitStart.AddNote));
                break;
            case Act.Review:
                await ReviewAsync();
                break;
            case Act.RecordWork:
                await OnSlide.InvokeAsync(new VisitSlide(key, null, VisitStart.None));
                break;
            case Act.Restore:
                await RestoreAsync(d);
                break;
            case Act.RemoveClient:
                await OnSlide.InvokeAsync(new VisitSlide(key, null, VisitStart.Remove));
                break;
            case Act.Extend:
                await OnSlide.InvokeAsync(new ExtendSlide(key));
                break;
        }
    }

    /// <summary>Clears the visit outcome; a stale answer re-reads the shift.</summary>
    private async Task RestoreAsync(ApptShiftDetailDto d)
    {
        // A second restore while one is in flight is ignored.
        if (_busy) return;
        _busy = true;
        _problem = null;
        try
        {
            // The version the drawer last read is sent with the key, which lets the server tell
            // when the write is stale.
            var r = await Api.ClearVisitOutcomeAsync(new() { Key = d.Card.Key, Version = d.Card.Version });
            if (r.Problem is { } problem)
            {
                _problem = problem;
                // On a stale answer the problem text stays in the footer while the shift is read
                // again.
                if (DetailWrites.IsStale(problem))
                    await ReadAsync();
            }
            else
            {
                // The returned record replaces the detail when there is one; the page is told
                // either way.
                if (r.Shift is { } fresh)
                    _detail = fresh;
                await OnChanged.InvokeAsync();
            }
        }
        catch (Exception ex)
        {
            // A thrown error becomes footer text and leaves the detail as it was.
            _problem = ex.ToUserMessage();
        }
        finally
        {
            // Cleared in finally so a failure cannot leave the buttons marked busy.
            _busy = false;
        }
    }

    /// <summary>Opens this worker's week in review.</summary>
    private Task ReviewAsync()
    {
        // The week is chosen from the date of the shift's start; with no worker or no detail,
        // nothing happens.
        var c = _detail?.Card;
        return c?.WorkerId is { } worker
            ? OnReview.InvokeAsync(new RosterReviewRequest(worker, c.Start.Date))
            : Task.CompletedTask;
    }

    /// <summary>
    /// With no detail loaded, a client click does nothing.
    /// </summary>
    private Task OpenClientAsync(int clientId)
    {
        var d = _detail;
        return d is null
            ? Task.CompletedTask
            : OnSlide.InvokeAsync(new VisitSlide(d.Card.Key, null, VisitStart.None, clientId));
    }

    // ----------------------------------------------------------------
    //   Closing and the claim panel
    // ----------------------------------------------------------------

    private async Task CancelledAsync(ApptShiftDetailDto fresh)
    {
        // If the form hands back the record already held, nothing new came with it, so the shift
        // is read again; otherwise the returned record is taken as is.
        if (ReferenceEquals(fresh, _detail))
            await ReadAsync();
        else
            _detail = fresh;
        // Leaving the form brings the body and footer back, and focus returns to the panel after
        // the next render.
        _cancel = null;
        _focusPending = true;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Leaves the cancel form without writing anything; the focus flag returns focus to the panel.
    /// </summary>
    private Task BackAsync()
    {
        _cancel = null;
        _focusPending = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only asks the caller; the drawer closes once the caller clears Request.
    /// </summary>
    private Task CloseAsync() => OnClose.InvokeAsync();

    /// <summary>
    /// Escape steps back out of the cancel form, and closes when there
    /// is nothing there.
    /// </summary>
    private Task KeyAsync(KeyboardEventArgs e)
    {
        // Escape does nothing while the drawer is closed.
        if (e.Key != "Escape" || Request is null) return Task.CompletedTask;
        // From the cancel form Escape steps back; otherwise it closes the drawer.
        return _cancel is null ? CloseAsync() : BackAsync();
    }

    /// <summary>One route, held open only while the list is on it.</summary>
    private async Task ReleaseWalkAsync()
    {
        // The field is cleared before any await, so a second call made meanwhile finds nothing to
        // release.
        var walk = _walk;
        _walk = null;
        if (walk is null) return;
        try
        {
            // The JS side's dispose runs first, then the reference is released; JS errors and a
            // lost connection are ignored.
            await walk.InvokeVoidAsync("dispose");
            await walk.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>Ref-count order: walk, tab hold, walk radios, then the import it called.</summary>
    public async ValueTask DisposeAsync()
    {
        // Freshness tracking ends first, then the handles are released in order with the module
        // last. One JS failure skips the steps after it.
        _freshnessSource?.Dispose();
        await ReleaseWalkAsync();
        try
        {
            if (_tabHold is not null)
            {
                await _tabHold.InvokeVoidAsync("dispose");
                await _tabHold.DisposeAsync();
            }
            if (_radios is not null)
            {
                await _radios.InvokeVoidAsync("dispose");
                await _radios.DisposeAsync();
            }
            if (_js is not null)
                await _js.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// The client the cancel form opens with; null means no client is chosen.
    /// </summary>
    private sealed record CancelOpen(int? ClientId);
}
