using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using EvtaRel.UI.Appointments.Grid;
using EvtaRel.UI.Appointments.Timeline;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;

namespace EvtaRel.UI.Appointments;

/// <summary>The team roster working pane — Day / Week / Month over a timeline (visit cards), a kinds legend
/// and a card-scoped grid, driven by one <see cref="Raldalio.Client.Appointments.RosterContext"/>.</summary>
public partial class RosterPane : ComponentBase, IAsyncDisposable
{
    private readonly Dictionary<string, (ApptRosterDto Roster, DateTime Next)> _ahead = new(StringComparer.Ordinal);
    private RosterMoveScope _moveScope = new RosterMoveScope(new HashSet<string>(StringComparer.Ordinal));
    private RosterPicksDto _picks = new RosterPicksDto();
    private readonly object _reviewNav = new();
    private static readonly TimeSpan AheadKeptFor = TimeSpan.FromMinutes(5);
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    [Inject] private IRecordPopout Popout { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ThemeState Theme { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;
    [Parameter] public EventCallback<string> OnMeta { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public int Version { get; set; }
    [Parameter] public bool Team { get; set; }
    [Parameter] public bool Review { get; set; }
    /// <summary>Person roster: the person whose roster this is (single source of truth). Null for other rosters.</summary>
    [Parameter] public int? PersonId { get; set; }
    /// <summary>Client roster: the client whose roster this is (single source). Null unless the client shell.</summary>
    [Parameter] public int? ClientId { get; set; }
    [Parameter] public bool Locked { get; set; }
    /// <summary>Day/Week/Month to open on (incoming nav).</summary>
    [Parameter] public string? InitialView { get; set; }
    [Parameter] public EventCallback OnTeam { get; set; }
    [Parameter] public EventCallback<int> OnPerson { get; set; }
    [Parameter] public EventCallback<int> OnClient { get; set; }
    /// <summary>Whose roster the switcher came back to — the key it jumps to when it last left, so a roster opens under it
    /// rather than saying so.</summary>
    [Parameter] public string? OpenKey { get; set; }
    [Parameter] public EventCallback<RosterCreateRequest> OnCreate { get; set; }
    [Parameter] public EventCallback<RosterMenuRequest> OnContext { get; set; }
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }
    /// <summary>A shift being built fresh: it sits in the grid as an unsaved row and lights up only where the booking fits. Null when
    /// the pane is plain.</summary>
    [Parameter] public RosterDraft? Draft { get; set; }
    /// <summary>Person roster: the day to centre on and expand, for the days-away card. Null keeps the current window.</summary>
    [Parameter] public DateTime? InitialDate { get; set; }
    /// <summary>Team roster: every team the builder workspace is holding, coloured together — the multi-team draft. Null leaves them
    /// off, so the ordinary roster neither pays for them nor changes.</summary>
    [Parameter] public IReadOnlyList<int>? SeedTeams { get; set; }
    /// <summary>Bumped once per date-navigation intent (Today, a preset) so the same intent twice still counts.</summary>
    [Parameter] public int DayAsk { get; set; }
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private RosterView.Range _range = RosterView.Range.Week;
    /// <summary>
    /// A unit picked by the user wins. Otherwise the unit follows the range, and anything other
    /// than Day or Week maps to Month.
    /// </summary>
    private TimesheetUnit _unit => _unitPicked ?? _range switch
    {
        RosterView.Range.Day => TimesheetUnit.Day,
        RosterView.Range.Week => TimesheetUnit.Week,
        _ => TimesheetUnit.Month
    };
    private List<ApptPersonDto> _people = new();
    private string _title = "Team roster";
    private TeamView _teamView = TeamView.LightUp;
    private IReadOnlyList<LayoutVisit> _visits = [];
    private IReadOnlyList<LayoutZone> _zones = [];
    private Dictionary<int, ApptKindDto> _kinds = new();
    private RosterContext _ctx = new() { Now = DateTime.MinValue }; // placeholder until the real ctx is built with Centre (never rendered before)
    private HashSet<int> _pickedCars = new();
    private List<ApptShiftCardDto> _picked = new();
    private readonly RosterActsKept _actsKept = new(); // Multi rows this pane lets go of, under the scope they were built for
    private bool _leaveLayer = true; // the working layer: show/hide the peach leave lozenges, persisted per-user like the preference
    private bool _spareLayer = true; // the working layer: show/hide the lime stock-spare lozenges, same persistence
    private bool _openPending = true;
    private bool _measurePending = true;

    protected override async Task OnInitializedAsync()
    {
        _anchor = (InitialDate ?? Today).Date;
        _initialDate = InitialDate;
        _dayAsk = DayAsk;
        _kinds = Centre.Kinds.ToDictionary(k => k.Id);
        _view = InitialView;
        _subject = SubjectKey; _version = Version; _openKey = OpenKey;
        // Only an explicit "off" hides the spare layer. No stored reading, or no GridViewStates
        // service, leaves it on.
        _spareLayer = (Provider.GetService(typeof(EvtaRel.UI.Components.GridViewStates)) as EvtaRel.UI.Components.GridViewStates)?.Reading(SpareReading) != "off"; // default on
        Rebuild();
        Theme.Changed += ThemeChanged;
        // ??= registers with the freshness tracker once, however often initialisation runs. The
        // callback reloads everything and then re-renders.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAllAsync();
            await InvokeAsync(StateHasChanged);
        });
        await LoadAllAsync();
    }

    /// <summary>Some shells keep one screen for several people, so <c>Team</c>, <c>Review</c>, the subject id and
    /// its client follow the subject while <c>Version</c> stays the whole page's key — changing with any action
    /// on it. Reload on the key alone and picking another person leaves that person's roster in place; on the
    /// subject instead when the key changed without the subject doing so.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // The context is rebuilt only when the centre's clock moved or the open key changed. The
        // placeholder's MinValue makes the first real Centre always count as a change.
        var contextChanged = _ctx.Now != Centre.Now;
        if (_openKey != OpenKey) { _openKey = OpenKey; contextChanged = true; }
        if (contextChanged) Rebuild();
        // Before the first load finishes, neither a roster nor a failure exists, so parameter
        // changes are ignored here and OnInitializedAsync does the loading.
        if (_roster is null && _failure is null) return; // not loaded yet — OnInitializedAsync does it
        if (_subject != SubjectKey)
        {
            // Taking Version along with the subject stops the version check below from reloading a
            // second time for the same switch.
            _subject = SubjectKey; _version = Version;
            _pop = Pop.None; // the model it sat on moved with that person
            _roster = null; _summary = null; _summaryFailure = null; // don't let a carried-over control read as loaded
            StopGrouping(); _measurePending = _openPending = true;
            // A date is adopted only when it differs from the last one seen. A date carried over
            // unchanged with the new subject keeps the current anchor.
            if (InitialDate is { } jumped && (_initialDate is null || jumped != _initialDate.Value))
            { _initialDate = jumped; _anchor = jumped.Date; }
            _dayAsk = DayAsk;
            await LoadAllAsync();
            return;
        }
        if (InitialDate is { } again)
        {
            // A date: a bookmark's page or a switcher's return, both carrying one. The jumper's OnChanged delivers a
            // new VERSION right behind it, and that branch would stop that person's grouping over a timeline that is
            // about to draw it — so the date leads. A navigation ASK leads too, and ahead of both: it is an act.
            if (again != _initialDate || DayAsk != _dayAsk)
            {
                _initialDate = again; _dayAsk = DayAsk;
                // The version is consumed here so the version branch below cannot stop grouping
                // again after this reload.
                if (_version != Version) { _version = Version; StopGrouping(); }
                _anchor = again.Date;
                if (InitialView is { } wanted) _view = wanted;
                // The cached summary belongs to one pay run. Once the anchor falls outside its
                // Start..End, it is dropped rather than shown against the wrong dates.
                if (_summary?.PayRun is { } run && (_anchor < run.Start || _anchor > run.End)) _summary = null;
                _measurePending = _openPending = true;
                await LoadAllAsync();
                return;
            }
        }
        // With the same subject, no new date or ask and the same version, nothing reloads.
        if (_version == Version) return;
        _version = Version;
        StopGrouping();
        // Same person, the roster changed → reload.
        await LoadAllAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            // The module import and the watch are set up once, on the first render, and are reused
            // by later renders.
            if (firstRender)
            {
                _self = DotNetObjectReference.Create(this);
                _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-shell.js");
                _watch = await _module.InvokeAsync<IJSObjectReference>("watch", _root, _self);
            }
            // A re-render is requested only when the measure reports a change, which avoids a
            // render loop.
            if (_watch is not null && await AfterRenderMeasureAsync(_watch)) StateHasChanged();
            await WatchEscapeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }

    public async ValueTask DisposeAsync()
    {
        Theme.Changed -= ThemeChanged;
        // Unsubscribing first stops a theme change or freshness reload from reaching a disposed
        // pane.
        _freshnessSource?.Dispose();
        try
        {
            if (_watch is not null)
            {
                await _watch.InvokeVoidAsync("dispose");
                await _watch.DisposeAsync();
            }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        // The moves are disposed even when the JS teardown failed, because those exceptions are
        // caught above.
        await DisposeMovesAsync();
        // The .NET reference is released last, after the script's watch that holds it has been
        // disposed.
        _self?.Dispose();
    }

    private void Rebuild() => _ctx = new RosterContext
    {
        Now = Centre.Now,
        Side = IsClientRoster ? RosterSide.Client : RosterSide.Staff,
        ClientId = ClientId,
        ReaderIsClient = Centre.Viewer.IsClient,
        QuarterPx = RosterGeometry.QuarterPx(_availPx, _zoomQp),
        OpenKey = OpenKey,
        SeriesShape = SeriesShape.Default,
        Metrics = CardMetrics.ForScale(Theme.CurrentScale)
    };

    /// <summary>
    /// Theme events can arrive off the render context, so InvokeAsync marshals the rebuild. The
    /// returned task is deliberately not awaited.
    /// </summary>
    private void ThemeChanged() => _ = InvokeAsync(() =>
    {
        Rebuild();
        StateHasChanged();
    });

    private async Task LoadAllAsync()
    {   // The roster, summary and (review) workers load together; the cars follow.
        // The roster, the summary and, in review, the workers are fetched in parallel. The cars
        // wait until all of them have finished.
        var loads = new List<Task> { LoadAsync(), LoadSummaryAsync() };
        if (Review) loads.Add(LoadWorkersAsync());
        await Task.WhenAll(loads);
        await LoadCarsAsync();
    }

    private async Task LoadSummaryAsync()
    {
        // Each call takes a new sequence number, and only the latest one may write the summary or
        // its failure, so a slow earlier answer cannot overwrite a newer one.
        var seq = ++_summarySeq;
        _summaryFailure = null;
        try
        {
            // The anchor is captured once, so the cache key and the API call use the same day even
            // if _anchor moves while awaiting.
            var anchor = _anchor;
            await KeptSummary.ShowAsync<ApptPersonSummaryDto>(
                KeptScreens.Key("roster.summary", new object?[] { Whose, Person, ClientId, anchor.ToString("yyyyMMdd") }),
                async () => Whose switch
                {
                    ShellWhose.Team => await Api.GetApptPayRunAsync(anchor, null),
                    ShellWhose.Client => await Api.GetApptClientPayRunAsync(anchor, Person),
                    _ => await Api.GetApptPayRunAsync(anchor, Person)
                },
                summary => { if (seq == _summarySeq) _summary = summary; },
                () => _ = InvokeAsync(StateHasChanged));
        }
        catch (Exception ex)
        {
            // A failure from a superseded call is dropped, like its result.
            if (seq == _summarySeq) _summaryFailure = ex.ToUserMessage();
        }
    }

    private async Task LoadWorkersAsync()
    {
        try
        {
            await KeptWorkers.ShowAsync<ApptReviewWorkersDto>("roster.review-workers",
                () => Api.GetReviewWorkersAsync(null),
                w => _workers = w,
                () => _ = InvokeAsync(StateHasChanged));
        }
        catch (Exception)
        {
            // Any failure leaves the switcher with no workers rather than stale ones.
            _workers = null;
        }
    }

    private async Task LoadCarsAsync()
    {
        await LoadSpareAsync();
        await LoadPoolCarsAsync();
    }

    private async Task SpareLayerAsync(bool on)
    {
        _spareLayer = on;
        // Turning the layer off keeps the loaded spares and only hides them. Turning it on fetches
        // fresh ones.
        if (on) await LoadSpareAsync();
        if (Provider.GetService(typeof(PersonalPreferences)) is PersonalPreferences prefs)
        {
            // The layer is already switched in this pane, so a failed preference save changes only
            // what the next session opens with.
            try { await prefs.SetReadingAsync(SpareReading, on ? "on" : "off"); }
            catch (Exception) { }
        }
    }

    private async Task LoadSpareAsync()
    {
        // Nothing is fetched while the spare layer is hidden or not offered.
        if (!SpareShown || !_spareLayer) return;
        var seq = ++_spareSeq;
        var (from, days) = ShellWindow.CarDays(Shown);
        try
        {
            var people = SparePeople;
            // With no people, the API is not called and the layer shows an empty list.
            var spare = people.Count == 0
                ? new List<ApptSpareDto>()
                : await Api.GetApptSpareAsync(people, from, from.AddDays(Math.Max(1, days) - 1));
            if (seq == _spareSeq) _spare = spare;
        }
        catch (Exception)
        {
            // A failure from the latest call clears the spares instead of leaving an older
            // window's lozenges.
            if (seq == _spareSeq) _spare = null;
        }
    }

    private async Task LoadPoolCarsAsync()
    {
        if (!ShellViews.ShowsPoolCars(Centre.Viewer.CanSeePoolCars, Whose, Range)) return;
        var seq = ++_carSeq;
        var (from, days) = ShellWindow.CarDays(Shown);
        try
        {
            var cars = await Api.GetApptPoolCarsAsync(from, days);
            // A stale response is discarded whole, so picks are not trimmed against the wrong
            // window.
            if (seq != _carSeq) return;
            _cars = cars;
            // Picked cars that the new window no longer returns are dropped from the selection.
            _pickedCars.IntersectWith(cars.Cars.Select(c => c.PropertyItemId));
        }
        catch (Exception)
        {
            if (seq == _carSeq) _cars = null;
        }
    }

    private RenderFragment SubjectFragment => builder =>
    {
        builder.OpenComponent<SubjectPicker>(0);
        // The team picker tracks its own picking flag, while the other rosters use the shared
        // popover state.
        builder.AddComponentParameter(1, "Open", Whose == ShellWhose.Team ? _picking : _pop == Pop.Subject);
        builder.AddComponentParameter(2, "OpenChanged", EventCallback.Factory.Create<bool>(this, o => SetPop(Pop.Subject, o)));
        builder.AddComponentParameter(3, "CanPick", CanPickSubject);
        builder.AddComponentParameter(4, "Name", SubjectName);
        builder.AddComponentParameter(5, "Sub", SubjectSub);
        builder.AddComponentParameter(6, "Large", Review);
        builder.AddComponentParameter(7, "OnPress", Whose == ShellWhose.Team ? EventCallback.Factory.Create(this, OpenPicker) : default(EventCallback));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
        {
            // Outside review the picker has no body, so the worker switcher is never built.
            if (!Review) return;
            content.OpenComponent<ReviewSubjects>(9);
            content.AddComponentParameter(10, "Workers", _workers);
            // A client roster passes no person, so the switcher does not mark a worker as current.
            content.AddComponentParameter(11, "PersonId", IsClientRoster ? null : (int?)Person);
            content.AddComponentParameter(12, "ClientId", ClientId);
            content.AddComponentParameter(13, "OnTeam", EventCallback.Factory.Create(this, ToTeamAsync));
            content.AddComponentParameter(14, "OnPerson", EventCallback.Factory.Create<int>(this, ToPersonAsync));
            content.AddComponentParameter(15, "OnClient", EventCallback.Factory.Create<int>(this, ToClientAsync));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    };

    public override Task SetParametersAsync(ParameterView parameters)
    {
        // Every incoming parameter set is counted as a render request, whether or not it leads to
        // a draw.
        _renderMeter.Asked();
        return base.SetParametersAsync(parameters);
    }

    /// <summary>
    /// Rendering is never suppressed. The meter only records how often it was asked for.
    /// </summary>
    protected override bool ShouldRender()
    {
        _renderMeter.Asked();
        return true;
    }

    protected override void OnAfterRender(bool firstRender) => _renderMeter.Drawn(RenderedPart.RosterPane);
}
