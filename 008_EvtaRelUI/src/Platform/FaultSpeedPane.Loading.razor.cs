using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Platform;

/// <summary>
/// The speed facet of the fault hub: the server's own timings (requests and queries) and
/// the application's readings of itself — screen loads, lag, editors, feedback, friction,
/// sittings and connections. Each reading is read on its own, so one miss does not blank
/// the others.
/// </summary>
public partial class FaultSpeedPane : ComponentBase, IDisposable
{
    /// <summary>The simulation button, here the way it is there.</summary>
    private SlowServerSimulation? Slow => Services.GetService(typeof(SlowServerSimulation)) as SlowServerSimulation;

    /// <summary>The selection this facet belongs to.</summary>
    [Parameter, EditorRequired] public FaultSelection Source { get; set; } = null!;

    /// <summary>
    /// The hub's freshness tracker. A reload it triggers reads THIS facet's readings again.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    public void Dispose()
    {
        // Ends the registration so the tracker stops calling back into a disposed pane.
        _freshnessSource?.Dispose();
    }

    /// <summary>Whether the span the folks have chosen is the monthly one.</summary>
    private bool ByMonth => _span == "months";

    /// <summary>Switching span is switching the plot. No fetch: both readings are loaded.</summary>
    private void PickSpan(string span)
    {
        // Restate runs on the next render through ShouldRender, so the count line follows the new
        // span without a call here.
        _span = span;
    }

    /// <summary>Whether this reading swaps its plot over to whole months — the four
    /// readings that have a monthly summary and nothing else.</summary>
    private bool HasMonths => _kind is
        SpeedReadingKind.ScreenLoads or
        SpeedReadingKind.Lag or
        SpeedReadingKind.Sittings or
        SpeedReadingKind.Connections;

    /// <summary>The day/month selection, shared with the trend line (SittingHealthRules):
    /// the span names its own count.</summary>
    private IReadOnlyList<DsSegmentScope.Segment> SpanSegments => new[]
    {
        new DsSegmentScope.Segment("recent", SittingHealthRules.SpanLabel("recent", Window)),
        new DsSegmentScope.Segment("months", SittingHealthRules.SpanLabel("months", Window)),
    };

    /// <summary>The editor flow whose timeline is open, if it is still among the flows read.
    /// Narrowing to another application lets go of it.</summary>
    private EditorFlowRow? OpenFlow
        => _openFlow is null ? null : _editors?.Flows.FirstOrDefault(f => f.Flow == _openFlow);

    /// <summary>Open a flow's timeline — its screens in order, each with the context it had.</summary>
    private void OpenFlowRow(EditorFlowRow row)
    {
        _openFlow = row.Flow;
    }

    /// <summary>
    /// The applications a reading can be narrowed to.
    /// </summary>
    private static IReadOnlyList<DsSegment.Option> AppOptions =>
        Apps.Select(a => new DsSegment.Option(a.Key ?? "", a.Label)).ToList();

    /// <summary>A delay in whole seconds, as the segmented control carries it — no double in a value.</summary>
    private static string SlowKey(TimeSpan delay) => ((int)delay.TotalSeconds).ToString();

    /// <summary>
    /// Off first: the screen as it really behaves, which is the reading to take; the slower
    /// orders after it only stress-test a screen for a moment.
    /// </summary>
    private static IReadOnlyList<DsSegment.Option> SlowOptions
    {
        get
        {
            var options = new List<DsSegment.Option> { new("off", "Off") };
            // Keys are whole seconds, so two offered delays within the same second would share a
            // key; the label rounds the same way, e.g. 2.4 s shows as "2 s" with key "2".
            options.AddRange(SlowServerSimulation.Offered.Select(d => new DsSegment.Option(SlowKey(d), $"{d.TotalSeconds:0} s")));
            return new ReadOnlyCollection<DsSegment.Option>(options);
        }
    }

    /// <summary>
    /// What the dropdown offers — each reading with the count of things it holds, once
    /// that reading is in.
    /// </summary>
    private IReadOnlyList<DsSegment.Option> ReadingOptions { get => new[]
    {
        new DsSegment.Option(SpeedReadingKind.ScreenLoads.ToString(), "Screen loads",
            _loads is { Ready: true } l ? l.Screens.Count : null),
        new DsSegment.Option(SpeedReadingKind.Lag.ToString(), "Freezes and lag",
            _lags is { Ready: true } g ? g.Screens.Count : null),
        new DsSegment.Option(SpeedReadingKind.Editors.ToString(), "Editors",
            _editors is { Ready: true } e ? e.Flows.Count : null),
        new DsSegment.Option(SpeedReadingKind.Feedback.ToString(), "Send feedback",
            _feedbackOpens is { Ready: true } fo ? fo.Screens.Count : null),
        new DsSegment.Option(SpeedReadingKind.Friction.ToString(), "Friction",
            _friction is { Ready: true } u ? u.Screens.Count : null),
        new DsSegment.Option(SpeedReadingKind.Sittings.ToString(), "Long sittings",
            _sittings is { Ready: true } h ? h.Hours.Count : null),
        new DsSegment.Option(SpeedReadingKind.Connections.ToString(), "Connections",
            _connections is { Ready: true } c ? c.Computers.Count : null),
        new DsSegment.Option(SpeedReadingKind.Requests.ToString(), "Requests", _requests?.Routes.Count),
        new DsSegment.Option(SpeedReadingKind.Queries.ToString(), "Queries", _queries?.Queries.Count),
        new DsSegment.Option(SpeedReadingKind.Actions.ToString(), "Actions", _reading?.Actions.Count),
        new DsSegment.Option(SpeedReadingKind.Screens.ToString(), "Time on screen", _reading?.Screens.Count),
    }; }

    /// <summary>Whether the reading at hand is the application's own timing rather than the server's.</summary>
    private bool AppReading => _kind <= SpeedReadingKind.Connections;

    private string? ServerError => _serverError;

    protected override async Task OnInitializedAsync()
    {
        // Registered once, before the first load.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    /// <summary>
    /// The freshness pill's reload: reads everything again, then re-renders, since nothing
    /// else re-renders after this await.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // Runs through InvokeAsync because the tracker may call this off the renderer's context.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The server's calls first: a screen whose server could not be read still answers its
    /// own — the readings go independent rather than one miss blanking the whole facet.
    /// </summary>
    private async Task LoadAsync()
    {
        _error = null;
        _loading = new GridLoading("Reading what the app has timed");

        // Started before the application's readings are awaited so both server calls overlap with
        // them; an exception from either surfaces only at the WhenAll below, not here.
        var requestsTask = Api.GetRequestSpeedAsync(Window);
        var queriesTask = Api.GetSlowQueriesAsync(Window);
        await ReadAppReadingsAsync();

        // The server's readings, started first and awaited once the application's are in.
        try
        {
            // WhenAll throws the first failure, so one failing call means neither result is taken:
            // requests and queries stand or fall together and keep their previous values on error.
            await Task.WhenAll(requestsTask, queriesTask);
            _requests = requestsTask.Result;
            _queries = queriesTask.Result;
            _serverError = null;
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // A 404 is read as the API lacking this endpoint, not as an empty answer, so it gets
            // its own message instead of the general one.
            _serverError = "The server could not answer — it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _serverError = "The server's timings could not be read. " + ex.ToUserMessage();
        }

        // The application's own actions and screens.
        try
        {
            // Any exception from this call is caught here, so a failed reading still reaches the
            // restate below; the finally clears the spinner.
            _reading = await Api.GetSpeedReadingAsync(Window);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            _reading = null;
        }
        finally
        {
            // Cleared in finally so a thrown reading never leaves the grid stuck on its loading
            // banner.
            _loading = null;
        }

        // A clean load marks the pill fresh.
        if (_error is null)
        {
            _freshnessSource?.Loaded();
        }

        // Recomputed after every field is set, so the count line never mixes an old answer with a
        // new one.
        Restate();
    }

    /// <summary>
    /// The application's readings, asked for together and taken one by one.
    /// One failing to read says so for that reading, and leaves the others answering —
    /// which is why each one catches on its own.
    /// </summary>
    private async Task ReadAppReadingsAsync()
    {
        // All eight calls start here, before any await, so they run at once; the awaits below only
        // collect them in turn, and a slow one holds up the rest without blocking their requests.
        var loadsTask = Api.GetScreenLoadsAsync(Window, _app);
        var lagsTask = Api.GetScreenLagsAsync(Window, _app);
        var frictionTask = Api.GetUiSignalsAsync(Window, _app);
        var editorsTask = Api.GetEditorTrailsAsync(Window, _app);
        var feedbackTask = Api.GetFeedbackOpensAsync(Window, _app);
        var sittingsTask = Api.GetSittingHealthAsync(Window, _app);
        var connectionsTask = Api.GetConnectionsAsync(Window, _app);
        var monthsTask = Api.GetSpeedMonthsAsync(24, _app);
        // Each await sits in its own try so a failure is recorded against that one reading; the
        // field keeps whatever it held before, so a failed reload still shows the last good answer
        // beside its error.
        try
        {
            _loads = await loadsTask;
            _loadsError = null;
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _loadsError = "The server could not answer — it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _loadsError = "The screen loads could not be read. " + ex.ToUserMessage();
        }

        try
        {
            _lags = await lagsTask;
            _lagsError = null;
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _lagsError = "The server could not answer: it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _lagsError = "The freezes and lag could not be read. " + ex.ToUserMessage();
        }

        try
        {
            _editors = await editorsTask;
            _editorsError = null;
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _editorsError = "The server could not answer: it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _editorsError = "The editor trails could not be read. " + ex.ToUserMessage();
        }

        try
        {
            _friction = await frictionTask;
            _frictionError = null;
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _frictionError = "The server could not answer: it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _frictionError = "The friction counts could not be read. " + ex.ToUserMessage();
        }

        try
        {
            _feedbackOpens = await feedbackTask;
            _feedbackError = null;
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _feedbackError = "The server could not answer: it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _feedbackError = "The Send feedback counts could not be read. " + ex.ToUserMessage();
        }

        try
        {
            _sittings = await sittingsTask;
            _sittingsError = null;
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _sittingsError = "The server could not answer: it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _sittingsError = "The sitting readings could not be read. " + ex.ToUserMessage();
        }

        try
        {
            _connections = await connectionsTask;
            _connectionsError = null;
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _connectionsError = "The server could not answer: it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _connectionsError = "The connection counts could not be read. " + ex.ToUserMessage();
        }

        try
        {
            _months = await monthsTask;
            _monthsError = null;
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _monthsError = "The server could not answer: it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _monthsError = "The monthly summary could not be read. " + ex.ToUserMessage();
        }
    }

    /// <summary>Narrowing to one application — only the application's own readings are read again.</summary>
    private async Task SetAppAsync(string? app)
    {
        // Picking the same application again reads nothing, keeping a stray click from a full
        // reload.
        if (_app == app) return;
        _app = app;
        // Dropped because the open flow may not exist under the new application; OpenFlow would
        // hide it anyway, but clearing keeps it from reappearing when switching back.
        _openFlow = null;
        _loading = new GridLoading("Reading what the app has timed");
        // Server requests, queries and the action/screen reading are not narrowed by application,
        // so they are left as read.
        await ReadAppReadingsAsync();
        _loading = null;
        Restate();
    }

    /// <summary>
    /// The marker line and the reading's note, out of the stored answers, from the shared
    /// rules. No I/O: reading the answers again is free.
    /// </summary>
    private void Restate()
    {
        // The four monthly kinds take their line from the monthly summary while the monthly span
        // is picked; every other kind ignores the span.
        if (HasMonths && ByMonth)
        {
            _countLine = _months is { Ready: true } m
                ? SittingHealthRules.MonthsCountLine(
                    _kind switch
                    {
                        SpeedReadingKind.ScreenLoads => m.Loads.Select(r => r.Month),
                        SpeedReadingKind.Lag => m.Lags.Select(r => r.Month),
                        SpeedReadingKind.Sittings => m.Sittings.Select(r => r.Month),
                        _ => m.Connections.Select(r => r.Month),
                    },
                    m.Months, _app)
                : string.Empty;
            return;
        }

        // Each of these readings has its own row shape, so each answers its own count line.
        if (_kind == SpeedReadingKind.Sittings)
        {
            _countLine = _sittings is { Ready: true } shealth ? SittingHealthRules.CountLine(shealth, _app) : string.Empty;
            return;
        }

        if (_kind == SpeedReadingKind.Connections)
        {
            _countLine = _connections is { Ready: true } conn ? SittingHealthRules.CountLine(conn, _app) : string.Empty;
            return;
        }

        if (_kind == SpeedReadingKind.ScreenLoads)
        {
            _countLine = _loads is { Ready: true } loads ? SpeedRules.CountLine(loads, _app) : string.Empty;
            return;
        }

        if (_kind == SpeedReadingKind.Lag)
        {
            _countLine = _lags is { Ready: true } lags ? SpeedRules.CountLine(lags, _app) : string.Empty;
            return;
        }

        if (_kind == SpeedReadingKind.Editors)
        {
            _countLine = _editors is { Ready: true } trail ? EditorTrailRules.CountLine(trail, _app) : string.Empty;
            return;
        }

        if (_kind == SpeedReadingKind.Feedback)
        {
            _countLine = _feedbackOpens is { Ready: true } opens ? EditorTrailRules.CountLine(opens, _app) : string.Empty;
            return;
        }

        if (_kind == SpeedReadingKind.Friction)
        {
            _countLine = _friction is { Ready: true } signals ? FrictionRules.CountLine(signals, _app) : string.Empty;
            return;
        }

        if (_kind == SpeedReadingKind.Requests)
        {
            _countLine = _requests is { } answers ? SpeedRules.CountLine(answers) : string.Empty;
            return;
        }

        if (_kind == SpeedReadingKind.Queries)
        {
            _countLine = _queries is { } queries ? SpeedRules.CountLine(queries) : string.Empty;
            return;
        }

        // Actions and Screens both come from the one action/screen reading; with none on hand, the
        // note is cleared as well so no stale text survives a failed load.
        if (_reading is not { } rows)
        {
            _countLine = string.Empty;
            _note = string.Empty;
            return;
        }

        _countLine = SpeedRules.CountLine(_kind, rows);
        // Only this path sets the note; the branches above leave it as it was.
        _note = SpeedRules.Note(_kind, rows);
    }

    /// <summary>Restates the kind's reading before the markup re-reads it.</summary>
    protected override void OnParametersSet()
    {
        // Needed because Source may change from the hub without any reading being fetched again.
        Restate();
    }

    /// <summary>
    /// Restates before every render too — Restate is free, so the numbers on screen always
    /// trace to the readings on hand.
    /// </summary>
    protected override bool ShouldRender()
    {
        // Returning true always keeps every render; the cost is one Restate per render, which
        // reads fields only.
        Restate();
        return true;
    }

    /// <summary>The backend's client — here the way every call of this screen's is made.</summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The app's services — how the slow-server toggle finds its tooling.</summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
}
