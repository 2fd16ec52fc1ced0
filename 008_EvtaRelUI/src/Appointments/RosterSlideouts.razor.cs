/*
 * Shows the slide-out panels of the roster screen and relays their callbacks to that screen. Each
 * render opens every panel and passes it `Request` cast to that panel's own slide type, so only
 * the panel whose type matches gets a non-null request. `OnParametersSetAsync` compares each new
 * `Request` with the one it last saw in `_shown`. Opening a slide collects focus keys, switching
 * slides adds to them, and closing sets `_returnFocus`. After the next render,
 * `OnAfterRenderAsync` passes the keys and the `_away` flag to the JS module's `returnFocus` and
 * then clears them, and saves put the saved keys at the front.
 */
using Raldalio.Application;
using Raldalio.Application.DTOs.AppointmentCentre;
using EvtaRel.UI.Appointments.Availability;
using EvtaRel.UI.Appointments.Drawer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The slide-out panels drawn over the Appointments &amp; Shifts screen - one per slide type.
/// </summary>
/// <remarks>
/// The screen hands over one <see cref="RosterSlide"/> and gets callbacks back, so it does not
/// need to know which panel shows it. When a slide closes, focus is handed back to the places
/// the slide was opened from (see <c>roster-shell.js</c>).
/// </remarks>
public class RosterSlideouts : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The open slide, or null when none is open; its runtime type decides which panel receives it.
    /// </summary>
    [Parameter] public RosterSlide? Request { get; set; }
    [Parameter, EditorRequired] public Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto Centre { get; set; } = null!;
    /// <summary>
    /// The screen sets its open slide from this; null closes it, and closing, saving and the
    /// leave-form redirect all send null here.
    /// </summary>
    [Parameter] public EventCallback<RosterSlide?> OnSlide { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }

    // The booking drawer's draft; null once the drawer is closed or saved.
    [Parameter] public EventCallback<RosterDraft> OnDraft { get; set; }

    // Opens the approval form of a booking.
    [Parameter] public EventCallback<RosterReviewRequest> OnReview { get; set; }

    // Find cover on one booking, by its key.
    [Parameter] public EventCallback<string> OnFindCover { get; set; }

    // The roster-shell module, imported on the first render.
    private IJSObjectReference? _module;

    // The slide that was open when the parameters were last set.
    private bool _returnFocus;

    // Set when the open slide closes; focus is handed back after the next render.
    private RosterSlide? _shown;

    // Whether the panel sent the operator elsewhere (review or find cover), passed on with the focus keys.
    private bool _away;

    // The keys of the places focus goes back to once the slide closes.
    private List<string> _focusKeys = new();

    /// <summary>
    /// The sequence numbers are fixed literals, so the renderer diff matches the same panel across
    /// renders. The close, changed and slide callbacks are created once per render and shared by
    /// all panels.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var close = EventCallback.Factory.Create(this, CloseAsync);
        var changed = EventCallback.Factory.Create(this, ChangedAsync);
        var slide = EventCallback.Factory.Create<RosterSlide?>(this, SwitchAsync);
        // When Request is not a visit, visit is null, so Key, AsClientId and FocusClientId pass as
        // null and OpenOn passes as VisitStart.None.
        var visit = Request as VisitSlide;

        // Each panel falls through to nothing where its type is not open.
        builder.OpenComponent<VisitDetailPanel>(0);
        // A visit whose key maps to a leave form gets a null key, because OnParametersSetAsync
        // navigates to that form instead. When no visit is open, both branches give null.
        builder.AddComponentParameter(1, "Key", RosterSlides.LeaveFormOf(visit?.Key) is null ? visit?.Key : null);
        builder.AddComponentParameter(2, "AsClientId", visit?.AsClientId);
        builder.AddComponentParameter(3, "OpenOn", visit?.OpenOn ?? VisitStart.None);
        builder.AddComponentParameter(4, "FocusClientId", visit?.FocusClientId);
        builder.AddComponentParameter(5, "Centre", Centre);
        builder.AddComponentParameter(6, "OnClose", close);
        builder.AddComponentParameter(7, "OnChanged", changed);
        builder.AddComponentParameter(8, "OnSlide", slide);
        // Review and FindCover have no delegate when the screen bound no handler, and panels
        // receive that empty callback.
        builder.AddComponentParameter(9, "OnReview", Review);
        builder.AddComponentParameter(10, "OnFindCover", FindCover);
        builder.CloseComponent();

        builder.OpenComponent<AppointmentDrawer>(11);
        builder.AddComponentParameter(12, "Request", Request as BookSlide);
        builder.AddComponentParameter(13, "Centre", Centre);
        builder.AddComponentParameter(14, "OnClose", close);
        // Saving goes through SavedAsync, which also closes the drawer and drops the draft.
        builder.AddComponentParameter(15, "OnSaved", EventCallback.Factory.Create<ApptBookResultDto>(this, SavedAsync));
        builder.AddComponentParameter(16, "OnDraft", EventCallback.Factory.Create<RosterDraft>(this, DraftAsync));
        builder.AddComponentParameter(17, "OnSlide", slide);
        builder.CloseComponent();

        builder.OpenComponent<ShiftDrawer>(18);
        builder.AddComponentParameter(19, "Request", Request as ShiftSlide);
        builder.AddComponentParameter(20, "Centre", Centre);
        builder.AddComponentParameter(21, "OnClose", close);
        builder.AddComponentParameter(22, "OnChanged", changed);
        builder.AddComponentParameter(23, "OnSlide", slide);
        builder.AddComponentParameter(24, "OnReview", Review);
        builder.CloseComponent();

        builder.OpenComponent<GroupDialog>(25);
        builder.AddComponentParameter(26, "Request", Request as GroupSlide);
        builder.AddComponentParameter(27, "Centre", Centre);
        builder.AddComponentParameter(28, "OnClose", close);
        builder.AddComponentParameter(29, "OnChanged", changed);
        builder.CloseComponent();

        builder.OpenComponent<AvailabilitySlideout>(30);
        builder.AddComponentParameter(31, "Request", Request as AvailabilitySlide);
        builder.AddComponentParameter(32, "Centre", Centre);
        builder.AddComponentParameter(33, "OnClose", close);
        builder.AddComponentParameter(34, "OnChanged", changed);
        builder.AddComponentParameter(35, "OnSlide", slide);
        builder.CloseComponent();

        builder.OpenComponent<ZoneSlideout>(36);
        builder.AddComponentParameter(37, "Request", Request as ZoneSlide);
        builder.AddComponentParameter(38, "Centre", Centre);
        builder.AddComponentParameter(39, "OnClose", close);
        builder.AddComponentParameter(40, "OnChanged", changed);
        builder.AddComponentParameter(41, "OnSlide", slide);
        builder.CloseComponent();

        builder.OpenComponent<OffSickSlideout>(42);
        builder.AddComponentParameter(43, "Request", Request as OffSickSlide);
        builder.AddComponentParameter(44, "Centre", Centre);
        builder.AddComponentParameter(45, "OnClose", close);
        builder.AddComponentParameter(46, "OnChanged", changed);
        builder.CloseComponent();

        builder.OpenComponent<ExtendSlideout>(47);
        builder.AddComponentParameter(48, "Request", Request as ExtendSlide);
        builder.AddComponentParameter(49, "OnClose", close);
        builder.AddComponentParameter(50, "OnChanged", changed);
        builder.CloseComponent();

        builder.OpenComponent<TravelGapSlideout>(51);
        builder.AddComponentParameter(52, "Request", Request as TravelGapSlide);
        builder.AddComponentParameter(53, "Centre", Centre);
        builder.AddComponentParameter(54, "OnClose", close);
        builder.AddComponentParameter(55, "OnChanged", changed);
        builder.AddComponentParameter(56, "OnSlide", slide);
        builder.CloseComponent();

        builder.OpenComponent<PlannedDrawer>(57);
        builder.AddComponentParameter(58, "Request", Request as PlannedSlide);
        builder.AddComponentParameter(59, "Centre", Centre);
        builder.AddComponentParameter(60, "OnClose", close);
        builder.AddComponentParameter(61, "OnChanged", changed);
        builder.AddComponentParameter(62, "OnSlide", slide);
        builder.CloseComponent();

        builder.OpenComponent<OutlookEventSlideout>(63);
        builder.AddComponentParameter(64, "Request", Request as OutlookSlide);
        builder.AddComponentParameter(65, "OnClose", close);
        builder.AddComponentParameter(66, "OnChanged", changed);
        builder.AddComponentParameter(67, "OnSlide", slide);
        builder.CloseComponent();

        builder.OpenComponent<SharedRosterPanel>(68);
        builder.AddComponentParameter(69, "Request", Request as SharedRosterSlide);
        builder.AddComponentParameter(70, "Centre", Centre);
        builder.AddComponentParameter(71, "OnClose", close);
        builder.CloseComponent();

        builder.OpenComponent<EvtaRel.UI.Appointments.Own.OwnShiftPanel>(72);
        builder.AddComponentParameter(73, "Request", Request as EvtaRel.UI.Appointments.Own.OwnShiftSlide);
        builder.AddComponentParameter(74, "OnClose", close);
        builder.AddComponentParameter(75, "OnChanged", changed);
        builder.AddComponentParameter(76, "OnSlide", slide);
        builder.CloseComponent();

        builder.OpenComponent<EvtaRel.UI.Appointments.Own.OwnShiftDrawer>(77);
        builder.AddComponentParameter(78, "Request", Request as EvtaRel.UI.Appointments.Own.OwnBookSlide);
        builder.AddComponentParameter(79, "OnClose", close);
        // Own-shift saves go through OwnSavedAsync, which closes the slide but sends no draft.
        builder.AddComponentParameter(80, "OnSaved", EventCallback.Factory.Create<OwnShiftSavedDto>(this, OwnSavedAsync));
        builder.CloseComponent();

        builder.OpenComponent<EvtaRel.UI.Appointments.Own.OwnInvoicePanel>(81);
        builder.AddComponentParameter(82, "Request", Request as EvtaRel.UI.Appointments.Own.OwnInvoiceSlide);
        builder.AddComponentParameter(83, "OnClose", close);
        builder.AddComponentParameter(84, "OnChanged", changed);
        builder.CloseComponent();
    }

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// Each branch below depends on `_shown`, the Request seen at the previous parameter set, to
    /// tell opening, closing and switching apart.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // A visit that is really a leave request opens its form instead.
        if (Request is VisitSlide visit && RosterSlides.LeaveFormOf(visit.Key) is int form)
        {
            // The slide is cleared straight after navigating. The early return skips the focus
            // bookkeeping and leaves `_shown` unchanged.
            Nav.NavigateTo($"/forms?form={form}");
            await OnSlide.InvokeAsync(null);
            return;
        }

        // Opening from nothing starts a fresh key list and clears `_away`. The opener is noted
        // only once the module has loaded after the first render; before that the call is skipped.
        // JS failures and a lost connection are ignored.
        if (_shown is null && Request is not null)
        {
            _focusKeys = RosterSlides.FocusKeys(Request).ToList();
            _away = false;
            if (_module is not null)
            {
                try
                {
                    await _module.InvokeVoidAsync("noteOpener");
                }
                catch (JSException) { }
                catch (JSDisconnectedException) { }
            }
        }
        else if (_shown is not null && Request is null)
        {
            // Closing keeps the collected keys. The flag makes the next OnAfterRenderAsync send
            // them to JS.
            _returnFocus = true;
        }
        else if (Request is not null)
        {
            // Switching from one slide to another adds only keys not already present, compared
            // ordinally, so the first opener's keys stay in front. For example, ["a","b"] plus
            // ["b","c"] gives ["a","b","c"].
            foreach (var k in RosterSlides.FocusKeys(Request))
            {
                if (!_focusKeys.Contains(k, StringComparer.Ordinal)) _focusKeys.Add(k);
            }
        }
        // This also runs when both values are null, which keeps `_shown` in step with Request.
        _shown = Request;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                // The module is imported only on the first render. If the import fails, `_module`
                // stays null and focus return never runs.
                _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-shell.js");
            }
            if (_returnFocus && _module is not null)
            {
                // The flag, keys and away state are copied and reset before the await, so a
                // failing JS call still leaves the next opening clean.
                _returnFocus = false;
                var keys = _focusKeys.ToArray();
                var away = _away;
                _focusKeys = new List<string>();
                _away = false;
                await _module.InvokeVoidAsync("returnFocus", keys, away);
            }
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// A new callback is built on each read. ReviewAsync sits in the path so `_away` is set before
    /// the screen handles the review.
    /// </summary>
    private Microsoft.AspNetCore.Components.EventCallback<RosterReviewRequest> Review => OnReview.HasDelegate
        ? EventCallback.Factory.Create<RosterReviewRequest>(this, ReviewAsync) : default;

    private Microsoft.AspNetCore.Components.EventCallback<string> FindCover =>
        OnFindCover.HasDelegate ? EventCallback.Factory.Create<string>(this, FindCoverAsync) : default;

    /// <summary>
    /// Marks that the operator was sent elsewhere, so returnFocus later receives away as true.
    /// </summary>
    private Task ReviewAsync(RosterReviewRequest r)
    {
        _away = true;
        return OnReview.InvokeAsync(r);
    }

    private Task FindCoverAsync(string key)
    {
        _away = true;
        return OnFindCover.InvokeAsync(key);
    }

    private Task SwitchAsync(RosterSlide? slide) => OnSlide.InvokeAsync(slide);
    /// <summary>
    /// The slide is cleared first and the draft second. Both calls go to the screen, in this order.
    /// </summary>
    private async Task CloseAsync()
    {
        // Closing drops the slide and any draft with it.
        await OnSlide.InvokeAsync(null);
        await OnDraft.InvokeAsync(null);
    }

    private Task ChangedAsync() => OnChanged.InvokeAsync();

    // The booking went in: its keys go to the front of the focus keys, the slide and draft
    // drop, and the screen is told it changed.
    private async Task SavedAsync(ApptBookResultDto result)
    {
        // The saved keys go in front of the keys from the opener, skipping any already present.
        // For example, focus ["x"] and saved ["y","x"] give ["y","x"]. ToList evaluates the filter
        // before InsertRange changes the list it reads.
        _focusKeys.InsertRange(0,
            RosterSlides.SavedKeys(result).Where(k => !_focusKeys.Contains(k, StringComparer.Ordinal)).ToList());
        await OnSlide.InvokeAsync(null);
        await OnDraft.InvokeAsync(null);
        // The screen is told about the change only after the slide and draft are cleared.
        await OnChanged.InvokeAsync();
    }

    // An own-shift save: focus goes to the first saved key; there is no draft to drop.
    private async Task OwnSavedAsync(Raldalio.Application.DTOs.AppointmentCentre.OwnShiftSavedDto saved)
    {
        // At most the first saved key is added. An empty Keys list adds nothing, and the opener's
        // keys stay.
        _focusKeys.InsertRange(0, saved.Keys.Take(1).Where(k => !_focusKeys.Contains(k, StringComparer.Ordinal)).ToList());
        await OnSlide.InvokeAsync(null);
        await OnChanged.InvokeAsync();
    }

    // The booking drawer's draft is passed on to the screen as it is.
    private Task DraftAsync(RosterDraft draft) => OnDraft.InvokeAsync(draft);

    /// <summary>
    /// Releases the imported module if it was loaded. JS errors and disconnection during disposal
    /// are swallowed; any other exception still propagates.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException) { }
    }
}
