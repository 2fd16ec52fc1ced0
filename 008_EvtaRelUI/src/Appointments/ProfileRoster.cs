using System;
using System.Net;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments
{
    /// <summary>
    /// The roster for one person, staff member or client: the calendar pane and its slide-outs.
    /// It reads the centre, shuts out a client looking at someone else, and offers a retry when
    /// the read fails.
    /// </summary>
    public class ProfileRoster : ComponentBase, IDisposable
    {
        private KeptLoad? _kept;
        private string? _gapOpened;
        private RosterPane? _pane;
        private bool? _booksTold;
        private FreshnessSource? _freshnessSource;
        private ApptCentreDto? _centre;
        private string? _failure;
        private int? _shownFor;
        private DateTime? _dayFor;
        private RosterDayAsk? _dayAsk;
        private int _dayAsks;
        private bool _gated;
        private bool _retrying;
        private bool _focusRetry;

        /// <summary>The retry button, focused when a retry fails again.</summary>
        private ElementReference _retry;
        private RosterSlide? _slide;
        private RosterDraft? _draft;
        private int _version;
        private RosterClock? _clock;

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "appt rsh-contents");
            // The shut-out message comes first, so a client gated out sees neither an error nor
            // another person's roster.
            if (_gated)
            {
                __builder.AddMarkupContent(2, "<p class=\"rsh-gate\">The roster is not switched on for you.</p>");
            }
            else if (_failure is { } failure)
            {
                __builder.OpenComponent<DsStateInlineError>(3);
                __builder.AddComponentParameter(4, "Title", "The roster did not load");
                __builder.AddComponentParameter(5, "Message", failure);
                __builder.AddAttribute(6, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.OpenElement(7, "button");
                    __builder2.AddAttribute(8, "class", "pctl");
                    __builder2.AddAttribute(9, "type", "button");
                    __builder2.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
                    __builder2.AddElementReferenceCapture(11, (__value) => _retry = __value);
                    __builder2.AddContent(12, "Try again");
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
            else if (_centre is null)
            {
                __builder.OpenComponent<DsStateLoading>(13);
                __builder.AddComponentParameter(14, "Label", "Loading the roster");
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<CascadingValue<RosterDayAsk>>(15);
                __builder.AddComponentParameter(16, "Value", _dayAsk);
                __builder.AddComponentParameter(17, "IsFixed", false);
                __builder.AddComponentParameter(18, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<RosterPane>(19);
                    __builder2.AddComponentParameter(20, "Centre", _centre);
                    // The same id goes to PersonId for staff and to ClientId for clients, and the
                    // other one stays null.
                    __builder2.AddComponentParameter(21, "PersonId", IsClient ? (int?)null : PersonId);
                    __builder2.AddComponentParameter(22, "ClientId", IsClient ? PersonId : (int?)null);
                    __builder2.AddComponentParameter(23, "Locked", true);
                    __builder2.AddComponentParameter(24, "InitialDate", InitialDate);
                    __builder2.AddComponentParameter(25, "DayAsk", _dayAsks);
                    __builder2.AddComponentParameter(26, "Version", _version);
                    __builder2.AddComponentParameter(27, "OpenKey", RosterSlides.OpenKey(_slide));
                    __builder2.AddComponentParameter(28, "Draft", _draft);
                    __builder2.AddComponentParameter(29, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, (RosterSlide s) => _slide = s));
                    // Bumping the version after a change makes the pane get a new Version, which
                    // tells it to reload.
                    __builder2.AddComponentParameter(30, "OnChanged", EventCallback.Factory.Create(this, () => _version++));
                    __builder2.AddComponentReferenceCapture(31, (__value) => _pane = (RosterPane)__value);
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(32, "\r\n            ");
                    __builder2.OpenComponent<RosterSlideouts>(33);
                    __builder2.AddComponentParameter(34, "Request", _slide);
                    __builder2.AddComponentParameter(35, "Centre", _centre);
                    __builder2.AddComponentParameter(36, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, (RosterSlide s) => _slide = s));
                    __builder2.AddComponentParameter(37, "OnChanged", EventCallback.Factory.Create(this, () => _version++));
                    __builder2.AddComponentParameter(38, "OnDraft", EventCallback.Factory.Create<RosterDraft>(this, (RosterDraft d) => _draft = d));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }

        private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

        /// <summary>The person the roster is for: a user for the office, a client for the portal.</summary>
        [Parameter, EditorRequired]
        public int PersonId { get; set; }

        /// <summary>True when the person is a client.</summary>
        [Parameter]
        public bool IsClient { get; set; }

        /// <summary>The day the roster opens on.</summary>
        [Parameter]
        public DateTime? InitialDate { get; set; }

        /// <summary>
        /// Opens the travel gap asked for in the address once the centre is read, once per value,
        /// and then takes the gap off the address.
        /// </summary>
        private void OpenAskedGap()
        {
            // The gap opens only for staff, after the centre is read, with a day to anchor it, and
            // only once for each gap value, so a re-render or another read never opens it again.
            if (!IsClient && _centre is not null && InitialGap is { Length: > 0 } gap && InitialDate is { } day && gap != _gapOpened)
            {
                _gapOpened = gap;
                _slide = new TravelGapSlide(PersonId, new TravelGapAt(gap, day.Date), null, false);
                // The gap is taken off the address by replacing the history entry, so Back does
                // not bring it back and the slide-out does not open again.
                Nav.NavigateTo(Nav.GetUriWithQueryParameter("gap", (string?)null), new NavigationOptions { ReplaceHistoryEntry = true });
            }
        }

        /// <summary>The travel gap asked for in the address.</summary>
        [Parameter]
        public string? InitialGap { get; set; }

        /// <summary>Told, once known, whether the viewer can add shifts here.</summary>
        [Parameter]
        public EventCallback<bool> OnBooks { get; set; }

        /// <summary>Registers for refreshes, keeps the day ask current and reads the centre when the person changes.</summary>
        protected override async Task OnParametersSetAsync()
        {
            // Registered once; each refresh reloads the centre and then re-renders through
            // InvokeAsync, because the refresh may come from outside the render context.
            _freshnessSource ??= Freshness?.Register(async () =>
            {
                await LoadAsync();
                await InvokeAsync(StateHasChanged);
            });
            // One clock for the life of this roster.
            _clock ??= new RosterClock(() => InvokeAsync(() =>
            {
                // A tick re-renders only when a centre has been read and the clock says the
                // reading has moved on.
                if (_centre is { } reading && (_clock?.Advance(reading) ?? false))
                {
                    StateHasChanged();
                }
            }));
            // A new day ask is made only when the person or day changes, so the cascaded value
            // stays the same object while they don't.
            if (_dayAsk is null || _dayAsk.PersonId != PersonId || _dayAsk.Day != InitialDate)
            {
                _dayAsk = new RosterDayAsk(PersonId, InitialDate, ShowDay);
            }
            // For the same person, a new day only closes the open slide-out; the centre is not
            // read again.
            if (_shownFor == PersonId)
            {
                if (InitialDate is { } day && _dayFor != day)
                {
                    _dayFor = day;
                    _slide = null;
                }
                OpenAskedGap();
                return;
            }
            _shownFor = PersonId;
            _dayFor = InitialDate;
            _slide = null;
            _draft = null;
            // A centre already read is kept when the person changes, unless the viewer is a client:
            // then it is read again, so the shut-out is checked for the new person.
            if (_centre is null || _centre.Viewer.IsClient)
            {
                await LoadAsync();
            }
            OpenAskedGap();
        }

        /// <summary>Tells the parent, once a render knows it, whether the new-shift button shows.</summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The parent is told only when the answer changes, and it starts out unknown, so the
            // first render always tells it, false included.
            if (_booksTold != Books)
            {
                _booksTold = Books;
                await OnBooks.InvokeAsync(Books);
            }
            if (_focusRetry)
            {
                _focusRetry = false;
                ElementReference where = _retry;
                try
                {
                    // Focus is moved only after a retry fails; if the element is gone or the
                    // circuit has dropped, the error is swallowed so a focus call cannot break the
                    // render.
                    await where.FocusAsync();
                }
                catch (Microsoft.JSInterop.JSException) { }
                catch (Microsoft.JSInterop.JSDisconnectedException) { }
                catch (System.InvalidOperationException) { }
            }
        }

        /// <summary>Starts a new shift for the person.</summary>
        public Task NewShiftAsync() => _pane?.NewShiftAsync() ?? Task.CompletedTask;

        // Whether the viewer can add shifts here.
        private bool Books => _centre is { } c && ShellViews.AddsShifts(c.Viewer.CanChange, c.Viewer.IsRostered, c.Viewer.IsClient);

        [CascadingParameter]
        public FreshnessTracker? Freshness { get; set; }

        [Inject]
        private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Closes any slide-out and bumps the count the pane gets as DayAsk, so the pane is told to
        /// go to the day.
        /// </summary>
        private void ShowDay(DateTime day)
        {
            _slide = null;
            _dayAsks++;
            StateHasChanged();
        }

        [Inject]
        private IRaldalioApiClient Api { get; set; } = default!;

        [Inject]
        private IServiceProvider Provider { get; set; } = default!;

        /// <summary>Unhooks the refresh source and stops the clock.</summary>
        public void Dispose()
        {
            _freshnessSource?.Dispose();
            _clock?.Dispose();
        }

        private async Task RetryAsync()
        {
            _retrying = true;
            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // Clear the last error and the shut-out before each read, so the loading state shows
            // while it runs.
            _failure = null;
            _gated = false;
            // The retry flag is taken and cleared here, so only a load started from the button
            // moves focus when it fails.
            bool retrying = _retrying;
            _retrying = false;
            try
            {
                await Kept.RunAsync("roster.centre-for-profile", () => Api.GetAppointmentCentreAsync(), (centre) =>
                {
                    // The portal's PersonId may be stale; if the signed-in client is not this one,
                    // show the message rather than another person's roster.
                    _freshnessSource?.Loaded();
                    // A client can only see their own roster. A client viewer is shut out from any
                    // staff roster and from any other client's roster.
                    if (centre.Viewer.IsClient && (!IsClient || PersonId != centre.Viewer.UserId))
                    {
                        _centre = null;
                        _gated = true;
                    }
                    else
                    {
                        _gated = false;
                        _centre = centre;
                        _clock?.Read(centre);
                        OpenAskedGap();
                    }
                }, StateHasChanged, null);
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                _centre = null;
                _gated = true;
            }
            catch (Exception ex)
            {
                _failure = ex.ToUserMessage();
                _focusRetry = retrying;
            }
        }
    }
}
#pragma warning restore 1591
