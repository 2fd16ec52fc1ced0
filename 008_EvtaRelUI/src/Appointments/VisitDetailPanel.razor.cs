using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Raldalio.Client;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Time;
using Raldalio.Client.AppFeedback;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Appointments
{
    /// <summary>
    /// A shift, opened in the Appointments page.
    ///
    /// The drawer reads the shift by its card key through GetApptShiftAsync and shows it over
    /// the roster, so the page stays where it was. A shift whose page is the supervision page
    /// is sent on to that page instead.
    /// </summary>
    public class VisitDetailPanel : ComponentBase, IAsyncDisposable
    {
        [Inject] NavigationManager Nav { get; set; } = null!;
        [Inject] IJSRuntime Js { get; set; } = null!;
        [Inject] IRaldalioApiClient Api { get; set; } = null!;

        /// <summary>The shift's card key, the one a roster mark carries. Null shuts it.</summary>
        [Parameter] public string? Key { get; set; }

        /// <summary>The centre the shift is read against, for the kind the shift is held under.</summary>
        [Parameter] public ApptCentreDto? Centre { get; set; }

        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>The roster, told when the shift has changed so its screen is not left showing the old one.</summary>
        [Parameter] public EventCallback OnChanged { get; set; }

        /// <summary>Who the page is about, where it is about someone. The detail reads differently about them.</summary>
        [Parameter] public int? AsClientId { get; set; }

        /// <summary>The part of the shift the detail opens on.</summary>
        [Parameter] public VisitStart OpenOn { get; set; }

        /// <summary>The client the detail opens on, where it opens on one.</summary>
        [Parameter] public int? FocusClientId { get; set; }

        /// <summary>Moves the roster to where a changed shift now is.</summary>
        [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

        /// <summary>Passed through from the detail to the roster.</summary>
        [Parameter] public EventCallback<RosterReviewRequest> OnReview { get; set; }

        /// <summary>Passed through from the detail to the roster.</summary>
        [Parameter] public EventCallback<string> OnFindCover { get; set; }

        /// <summary>
        /// Set only where a page hosts the detail with a freshness tracker above it. The shift
        /// is read again when the tracker asks.
        /// </summary>
        [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

        private FreshnessSource? _freshnessSource;

        private string AriaLabel
        {
            get
            {
                var d = _detail;
                return d is null ? "Shift" : $"{DetailHead.Title(d, Kind(d))}, {DetailWords.Day(d.Card.Start)}";
            }
        }

        private ApptKindDto? Kind(ApptShiftDetailDto d) =>
            Centre?.Kinds.FirstOrDefault(k => k.Id == d.Card.KindId);

        // ------------------------------------------------------------------
        // The drawer: a tab hold and a focus hold taken around the panel.
        // ------------------------------------------------------------------

        private ElementReference _panel;
        private IJSObjectReference? _drawerJs;
        private IJSObjectReference? _tabHold;
        private IJSObjectReference? _detailJs;
        private IJSObjectReference? _focusHold;

        private ApptShiftDetailDto? _detail;
        private string? _failure;

        // _request is the last set of parameters handed in, so a re-render that changed nothing
        // is ignored. _opened is the request the panel is showing, and keys the detail so a new
        // request renders a fresh one. _askedKey and _askedAs are what was last read.
        //
        // _following is the key a changed shift has moved to. When the roster hands that key
        // back, the detail already showing it stays rather than being read again.
        private string? _request;
        private string? _askedKey;
        private string? _opened;
        private string? _following;
        private int? _askedAs;

        // So a read that lost a race to one for another shift is thrown away rather than taking
        // the panel over. Reads answer as different requests can, and the panel is the same one.
        private int _readSeq;

        // The request last sent on to the supervision page, so the same request read again
        // shows here rather than being sent away a second time.
        private string? _toSupervision;
        private bool _focused;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dwrap");
            builder.AddAttribute(2, "data-open", Key is null ? "0" : "1");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "dscrim");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.CloseElement();

            builder.OpenElement(7, "aside");
            builder.AddAttribute(8, "class", "drw avd-drw");
            builder.AddAttribute(9, "role", "dialog");
            builder.AddAttribute(10, "aria-modal", "true");
            builder.AddAttribute(11, "aria-label", AriaLabel);
            // A shut drawer stays in the page for its transition but is inert, so it takes no
            // focus or clicks.
            builder.AddAttribute(12, "inert", Key is null);
            builder.AddAttribute(13, "tabindex", "-1");
            builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Keydown));
            builder.AddElementReferenceCapture(15, reference => _panel = reference);

            if (Key is not null)
            {
                var detail = _detail;
                // The head is worked out against the clock at each render, so any words it derives
                // from the time stay current.
                var head = detail is null ? null : DetailHead.Of(detail, Kind(detail), NzClock.Now);
                RenderHead(builder, head);
                RenderBody(builder);
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderHead(RenderTreeBuilder builder, DetailHeadWords? head)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "dhead");

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "dhead-t");

            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "dhead-k");
            builder.AddContent(22, head?.Eyebrow ?? "Shift");
            builder.CloseElement();

            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "dhead-n");
            builder.AddContent(26, head?.Title ?? "Loading");
            builder.CloseElement();

            if (head is not null)
            {
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "dhead-s");
                builder.AddContent(29, head.Sub);
                builder.CloseElement();

                if (head.InPlaceOf is { } inPlaceOf)
                {
                    builder.OpenElement(30, "span");
                    builder.AddAttribute(31, "class", "dhead-s");
                    builder.AddContent(32, inPlaceOf);
                    builder.CloseElement();
                }
            }

            builder.OpenComponent<DsRecordId>(33);
            builder.AddComponentParameter(34, "Kind", "Shift");
            // The id is null while loading, and the label is built only once a head exists, which
            // means _detail is set.
            builder.AddComponentParameter(35, "Id", (object?)_detail?.Card.ShiftId);
            builder.AddComponentParameter(36, "Label",
                head is null ? null : FeedbackBugForm.ShiftLabel(head.Title, _detail!.Card.Start, _detail.Card.End));
            builder.CloseComponent();

            builder.CloseElement();

            if (head is not null)
            {
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "avd-tag");
                builder.AddAttribute(39, "data-t", head.Tone);
                builder.AddContent(40, head.Tag);
                builder.CloseElement();
            }

            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "dhead-x");
            builder.AddAttribute(44, "aria-label", "Close");
            builder.AddAttribute(45, "title", "Close");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddMarkupContent(47, "✕");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            if (_failure is { } failure)
            {
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "avd-load");
                builder.OpenComponent<DsStateInlineError>(50);
                builder.AddComponentParameter(51, "Title", "That shift did not load");
                builder.AddComponentParameter(52, "Message", failure);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_detail is null)
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "avd-load");
                builder.OpenComponent<DsStateLoading>(55);
                builder.AddComponentParameter(56, "Label", "Loading the shift");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<VisitDetailBody>(57);
                builder.AddComponentParameter(58, "Detail", _detail);
                builder.AddComponentParameter(59, "Centre", Centre);
                builder.AddComponentParameter(60, "OpenOn", OpenOn);
                builder.AddComponentParameter(61, "FocusClientId", FocusClientId);
                builder.AddComponentParameter(62, "OnChanged", EventCallback.Factory.Create<ApptShiftDetailDto>(this, ChangedAsync));
                builder.AddComponentParameter(63, "OnReread", EventCallback.Factory.Create(this, ReadAsync));
                builder.AddComponentParameter(64, "OnGone", EventCallback.Factory.Create(this, GoneAsync));
                builder.AddComponentParameter(65, "OnLost", EventCallback.Factory.Create(this, FocusPanelAsync));
                builder.AddComponentParameter(66, "DrawsAnswer", true);
                builder.AddComponentParameter(67, "OnSlide", OnSlide);
                builder.AddComponentParameter(68, "OnReview", OnReview);
                builder.AddComponentParameter(69, "OnFindCover", OnFindCover);
                // Keying on _opened makes a new request build a fresh body and drop the old body's
                // state, while the same request keeps it.
                builder.SetKey(_opened);
                builder.CloseComponent();
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            // The request string joins every parameter that changes what the panel shows, so a
            // parent re-render with the same four values returns here without touching state. Key
            // "A", client 7, Default, no focus gives "A|7|Default|".
            var request = Key is null ? null : $"{Key}|{AsClientId}|{OpenOn}|{FocusClientId}";
            if (request == _request) return;
            _request = request;

            // The key a changed shift has moved to, handed back by the roster for the same
            // person. The detail is already showing it.
            if (Key != null
                && Key == _following
                && AsClientId == _askedAs
                && _detail?.Card.Key == Key)
            {
                // The detail is kept and only _askedKey moves to the new key, so a later freshness
                // read uses the key the shift now has.
                _following = null;
                _askedKey = Key;
                return;
            }
            // Any other parameter change ends the follow, so a stale _following cannot match a
            // later key by chance.
            _following = null;

            _opened = request;
            // A new request takes focus again on the next render. The focus hold lives in
            // OnAfterRenderAsync.
            _focused = false;

            // The same shift for the same person, opened on another part of it: the detail
            // already read stays.
            if (Key == _askedKey && AsClientId == _askedAs) return;

            _askedKey = Key;
            _askedAs = AsClientId;

            // Bumping here cancels any read still running for the old key, including when the
            // panel is being shut.
            _readSeq++;
            _detail = null;
            _failure = null;

            if (Key is null)
            {
                // The freshness registration is held only while a shift is open, so a closed panel
                // is not read again.
                _freshnessSource?.Dispose();
                _freshnessSource = null;
                return;
            }

            // Registered once per open. ??= keeps a second request on an open panel from
            // registering twice.
            _freshnessSource ??= Freshness?.Register(async () =>
            {
                await ReadAsync();
                // The tracker calls from outside the render cycle, so the render is marshalled
                // back through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            });

            await ReadAsync();
        }

        private async Task ReadAsync()
        {
            // Nothing has been asked for, so there is nothing to read.
            if (_askedKey is null) return;

            var seq = ++_readSeq;
            try
            {
                var detail = await Api.GetApptShiftAsync(_askedKey, _askedAs);

                // A later read, a parameter change or ChangedAsync has bumped _readSeq since this
                // read started, so its answer is stale and must not replace the panel.
                if (seq != _readSeq) return;

                // Only an opening on the default part is sent away. _toSupervision stops the same
                // request from navigating twice, so reading it again after coming back shows it
                // here.
                if (OpenOn is VisitStart.Default && _toSupervision != _opened
                    && SupervisionView.OpensPage(detail.Card, Kind(detail), Centre?.Viewer.UserId))
                {
                    _toSupervision = _opened;
                    Nav.NavigateTo(SupervisionView.PageOf(detail.Card.Key));
                    return;
                }

                _detail = detail;
                _failure = null;
                // The tracker is told only on a successful read, so a failed or redirected read
                // does not count as fresh.
                _freshnessSource?.Loaded();
            }
            catch (Exception e)
            {
                // A stale failure is dropped for the same reason as a stale answer, so it cannot
                // show an error over a newer shift.
                if (seq != _readSeq) return;

                // A 404 covers both a removed shift and one the viewer may not see, so the message
                // names both rather than guessing which.
                _failure = e is ApiException { StatusCode: System.Net.HttpStatusCode.NotFound }
                    ? "You cannot open this shift. It has been removed, or it is not one you can see. "
                      + "If it was yours and someone else has it now, point at your card on the roster to see who covers it."
                    : e.ToUserMessage();
            }
        }

        /// <summary>
        /// The detail changed the shift and has read it again. It is shown as it is now, the
        /// roster is asked to follow it where it has moved, and then told that it changed.
        /// </summary>
        private async Task ChangedAsync(ApptShiftDetailDto fresh)
        {
            var was = _detail?.Card;
            // Bumping the sequence discards any read still in flight, which would otherwise
            // overwrite the fresh detail with an older copy.
            _readSeq++;
            _detail = fresh;
            _failure = null;

            // The slide goes before OnChanged so _following is set before the roster hands the new
            // key back as a parameter.
            await FollowAsync(was, fresh);
            await OnChanged.InvokeAsync();
        }

        /// <summary>
        /// Where the change gave the same visit another key, the roster is asked to slide to
        /// it. The new key is remembered so that, when the roster hands it back, the panel
        /// keeps the detail it already has.
        /// </summary>
        private Task FollowAsync(ApptShiftCardDto? was, ApptShiftDetailDto fresh)
        {
            // A slide is asked for only when the key changed but the card is still the same visit
            // and someone listens. A missing earlier card or a different visit leaves the roster
            // alone.
            if (Key is null || fresh.Card.Key == Key || was is null
                || !DetailWords.SameVisit(was, fresh.Card) || !OnSlide.HasDelegate)
                return Task.CompletedTask;

            _following = fresh.Card.Key;
            return OnSlide.InvokeAsync(new VisitSlide(fresh.Card.Key, AsClientId, OpenOn, FocusClientId));
        }

        /// <summary>
        /// The shift was deleted. There is nothing left to open, so it closes, and the roster
        /// is told so it does not show a shift that is gone.
        /// </summary>
        private async Task GoneAsync()
        {
            // The roster is told before the close so it stops showing the deleted shift even if
            // closing moves the page.
            await OnChanged.InvokeAsync();
            await Close();
        }

        private async Task FocusPanelAsync()
        {
            try
            {
                // FocusAsync(true) moves focus without scrolling the roster behind the drawer.
                await _panel.FocusAsync(true);
            }
            catch
            {
                // Focus may not move. The drawer is still open, which is the thing that matters.
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // Each module and hold is taken in its own try so a failure in one does not
                    // stop the other. A missing or disconnected script leaves the drawer working
                    // without it.
                    _drawerJs = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-drawer.js");
                    if (_drawerJs is not null)
                        _tabHold = await _drawerJs.InvokeAsync<IJSObjectReference>("holdTab", _panel);
                }
                catch (JSException)
                {
                }
                catch (JSDisconnectedException)
                {
                }

                try
                {
                    _detailJs = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-detail.js");
                    if (_detailJs is not null)
                        _focusHold = await _detailJs.InvokeAsync<IJSObjectReference>("holdFocus", _panel);
                }
                catch (JSException)
                {
                }
                catch (JSDisconnectedException)
                {
                }
            }

            // Focus belongs to the panel only once it is actually open, and to a panel that was
            // already open only when a different request lands in it. _focused is reset for a new
            // request in OnParametersSetAsync, which runs before this render.
            if (Key is not null && !_focused)
            {
                _focused = true;
                await FocusPanelAsync();
            }
        }

        private Task Close() => OnClose.InvokeAsync();

        private Task Keydown(KeyboardEventArgs e)
            => e.Key == "Escape" ? Close() : Task.CompletedTask;

        /// <summary>
        /// The freshness source is disposed outside the try so a lost JS connection cannot leave it
        /// registered.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            _freshnessSource?.Dispose();

            try
            {
                // Each hold is told to dispose in script before its reference is released, and
                // before the module that made it.
                if (_tabHold is not null)
                {
                    await _tabHold.InvokeVoidAsync("dispose");
                    await _tabHold.DisposeAsync();
                }
                if (_drawerJs is not null) await _drawerJs.DisposeAsync();

                if (_focusHold is not null)
                {
                    await _focusHold.InvokeVoidAsync("dispose");
                    await _focusHold.DisposeAsync();
                }
                if (_detailJs is not null) await _detailJs.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
            catch (JSException)
            {
            }
        }
    }
}
