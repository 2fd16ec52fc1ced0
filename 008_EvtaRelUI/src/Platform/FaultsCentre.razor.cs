/*
 * Serves the /faults page, which lists a provider's crash reports in a grid and shows tabs for
 * related fault views. OnInitializedAsync checks the caller's permission rank. It then subscribes
 * to live-count events, loads the first page, counts feedback and primes both watchers before a
 * background loop starts polling. Each poll runs a fault turn and then a feedback turn on the
 * component's dispatcher, refreshing only what the current tab and selection need. QueryAsync is
 * the one place that reads counts and rows together and reconciles the chosen source selection
 * against them. The user actions (find by reference, change selection or queue view, review one,
 * mark all reviewed, delete reviewed) all share _selection, _unreviewedOnly and _counts, and most
 * end by calling LoadAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Net;

namespace EvtaRel.UI.Platform;

[Layout(typeof(AppLayout))]
[Route("/faults")]
public partial class FaultsCentre : ComponentBase, IDisposable
{
    /// <summary>
    /// Minimum RoleRank compared in OnInitializedAsync; a lower rank, or a permission read that
    /// throws, sets the denied state and nothing else loads.
    /// </summary>
    private const int QueueRank = 10000;
    /// <summary>
    /// One page of up to 500 reports is requested; the same figure goes to ProviderReadIsTruncated
    /// to decide whether the list was cut short.
    /// </summary>
    private const int PageSize = 500;

    /// <summary>
    /// The report open in detail; LoadAsync, SetTab and a successful delete set it back to null.
    /// </summary>
    private CrashReportDto? _report;
    private int? _issueCount;
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Linked token source for the polling loop; Dispose cancels it and nulls it, so a second
    /// Dispose does nothing to it.
    /// </summary>
    private CancellationTokenSource? _watch;
    /// <summary>
    /// Checked before StartWatching, so a window closed while initialisation was still awaiting
    /// never starts a loop.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Only ever incremented, by the watch turns while the Issues or Feedback tab is showing, in
    /// place of reloading those tabs' data here.
    /// </summary>
    private int _issuesRefresh;
    private int _feedbackRefresh;
    private bool _filterIgnored;
    /// <summary>
    /// Set by FindAsync and OpenReportAsync, with _findFailed telling a failure note from a success
    /// note.
    /// </summary>
    private string? _findNote;
    private bool _findFailed;
    private bool _finding;
    private bool _denied;
    private bool _loaded;
    private bool _reviewing;
    private bool _truncated;
    private string? _error;
    private string? _note;

    /// <summary>
    /// The grid starts sorted on the "when" column.
    /// </summary>
    private static readonly GridSort _initialSort = new("when", true);
    /// <summary>
    /// Rows are keyed by report Id.
    /// </summary>
    private static readonly Func<CrashReportDto, object> _rowKey = r => r.Id;

    /// <summary>
    /// Static, so every instance of the page shares one column list; Value gives the shown text
    /// and, where present, SortValue gives what the column sorts on instead.
    /// </summary>
    private static readonly List<GridColumn<CrashReportDto>> _columns =
    [
        new GridColumn<CrashReportDto>
        {
            // Shown as New Zealand time text such as "3 Mar, 4:05PM" but sorted on the raw Date,
            // because sorting that text would put "10 Mar" before "3 Mar".
            Key = "when", Label = "When", Width = "150px", Mono = true,
            Value = r => NzClock.ToNz(r.Date).ToString("d MMM, h:mmtt"),
            SortValue = r => r.Date,
            SortLabels = ("oldest first", "newest first"),
            Noun = "when it happened",
        },
        new GridColumn<CrashReportDto>
        {
            Key = "kind", FilterSection = "What", Label = "Kind", Width = "104px",
            Value = r => r.Severity,
            Filter = true, Groupable = true, AllLabel = "Every kind",
        },
        new GridColumn<CrashReportDto>
        {
            Key = "area", FilterSection = "Where", Label = "Where in the app", Width = "150px",
            Value = FailureRules.Area,
            Filter = true, Groupable = true, AllLabel = "Everywhere",
        },
        new GridColumn<CrashReportDto>
        {
            Key = "source", FilterSection = "What", Label = "Source", Width = "116px",
            Value = r => r.Source,
            Filter = true, Groupable = true, AllLabel = "Every source",
        },
        new GridColumn<CrashReportDto>
        {
            Key = "reference", Label = "Reference", Width = "104px", Mono = true, Tone = "muted",
            Value = r => string.IsNullOrWhiteSpace(r.Reference) ? "—" : r.Reference,
            Sortable = false,
        },
        new GridColumn<CrashReportDto>
        {
            Key = "who", Label = "Who hit it", Width = "minmax(0,1fr)",
            Value = FailureRules.Who,
            Sub = r => r.ExceptionMessage,
        },
        new GridColumn<CrashReportDto>
        {
            Key = "seen", Label = "Seen", Width = "74px", Align = "end", Mono = true,
            Value = FailureRules.SeenShort,
            SortValue = r => r.SeenCount,
            SortLabels = ("fewest first", "most first"),
            Noun = "times seen",
        },
        new GridColumn<CrashReportDto>
        {
            Key = "version", FilterSection = "What", Label = "Version", Width = "108px", Mono = true, Tone = "muted",
            Value = FailureRules.Version,
            SortLabels = ("A–Z", "Z–A"),
            Filter = true, AllLabel = "Every version",
        },
        new GridColumn<CrashReportDto>
        {
            Key = "review", FilterSection = "Status", Label = "Review", Width = "132px", Tone = "muted",
            Value = FailureRules.ReviewShort,
            SortValue = r => r.Reviewed ? 1 : 0,
            SortLabels = ("unreviewed first", "reviewed first"),
            Filter = true, AllLabel = "Reviewed or not",
        },
        GridColumn<CrashReportDto>.RecordId(r => r.Id, "ID", true),
    ];

    /// <summary>
    /// Supplies retention days and rows held to the band line; null until the read returns, and
    /// again after a failed read.
    /// </summary>
    private WritesReading? _writes;
    /// <summary>
    /// Changed through SetTab, except that a successful find jumps straight to Failures.
    /// </summary>
    private FaultTab _tab;
    private int? _stallCount;
    private int? _unreadCount;
    /// <summary>
    /// Null until CountFeedbackAsync succeeds; FeedbackTurnAsync only adds to it once it has a
    /// value, and a null or zero count hides the badge.
    /// </summary>
    private int? _feedbackCount;
    /// <summary>
    /// Set by OpenStall just before it switches to the Stalls tab.
    /// </summary>
    private long? _openStallId;
    /// <summary>
    /// Confirmation flag; ClearAsync resets it first, and DeleteReviewedAsync does the same with
    /// _askDelete.
    /// </summary>
    private bool _askClear;
    private bool _clearing;
    private string? _clearNote;
    private bool _clearFailed;
    private bool _askDelete;
    private bool _deleting;

    /// <summary>
    /// The rows after FaultRules.Narrow; cleared to empty when a query fails or is forbidden.
    /// </summary>
    private IReadOnlyList<CrashReportDto> _rows = Array.Empty<CrashReportDto>();
    /// <summary>
    /// Per-source totals; an empty list means counts are unknown, so the selection counts return
    /// null rather than zero.
    /// </summary>
    private IReadOnlyList<CrashSourceCount> _counts = Array.Empty<CrashSourceCount>();
    /// <summary>
    /// Each watcher is called once during initialisation with its result discarded, so the first
    /// polled turn is not its first call; a null result from TurnAsync ends a turn with no change.
    /// </summary>
    private readonly FaultWatcher _watcher = new FaultWatcher();
    private readonly FeedbackWatcher _feedbackWatcher = new FeedbackWatcher();
    /// <summary>
    /// Built from an empty count list before anything is read; QueryAsync rebuilds it from real
    /// counts.
    /// </summary>
    private IReadOnlyList<FaultSelection> _selections = FaultRules.Selections(Array.Empty<CrashSourceCount>());
    /// <summary>
    /// Element 0 is also the fallback QueryAsync uses when the current key no longer appears.
    /// </summary>
    private FaultSelection _selection = FaultRules.Selections(Array.Empty<CrashSourceCount>())[0];
    private string _findText = string.Empty;
    /// <summary>
    /// The queue opens on unreviewed faults only; SetUnreviewedAsync toggles this and reloads.
    /// </summary>
    private bool _unreviewedOnly = true;
    /// <summary>
    /// Non-null from the start so the grid shows its loading state until the first query ends.
    /// </summary>
    private GridLoading? _loading = new GridLoading("Reading this provider's faults", null);

    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    [CascadingParameter]
    public PopoutWindowContext? Popped { get; set; }

    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    [Inject]
    private IWindowHost ShellWindow { get; set; } = default!;

    [Inject]
    private IServiceProvider Provider { get; set; } = default!;

    [Inject]
    private IConnectionState Connection { get; set; } = default!;

    [Inject]
    private FaultFeed Feed { get; set; } = default!;

    [Inject]
    private FaultLiveCount FaultLive { get; set; } = default!;

    [Inject]
    private AuthFlow Auth { get; set; } = default!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Registered with the freshness tracker; unlike LoadAsync it keeps any open report, and it
    /// requests the render through InvokeAsync whatever thread the tracker calls from.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await QueryAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Can run twice, once from the Lifetime.Closed registration and once from the framework;
    /// removing handlers that are not attached has no effect.
    /// </summary>
    public void Dispose()
    {
        _watch?.Cancel();
        _watch?.Dispose();
        _watch = null;
        _disposed = true;
        _freshnessSource?.Dispose();
        FaultLive.Changed -= OnLiveChanged;
        FaultLive.Began -= OnLiveBegan;
    }

    private void OnLiveChanged()
    {
        // The render request is fired and not awaited, since the event handler returns void.
        _ = InvokeAsync(StateHasChanged);
    }

    private void OnLiveBegan()
    {
        RequestAttention();
    }

    private void RequestAttention()
    {
        (Popped?.Window ?? ShellWindow).RequestAttention();
    }

    /// <summary>
    /// The token is linked to Lifetime.Closed, so closing the window ends the loop even before
    /// Dispose runs; without a lifetime only Dispose cancels it.
    /// </summary>
    private void StartWatching()
    {
        var cts = CancellationTokenSource.CreateLinkedTokenSource(Lifetime?.Closed ?? default);
        _watch = cts;
        _ = Task.Run(async () =>
        {
            try
            {
                while (!cts.IsCancellationRequested)
                {
                    // The delay comes first, so the first turn runs one interval after start;
                    // cancellation throws OperationCanceledException out of the delay, which the
                    // empty catch swallows to end the loop.
                    await Task.Delay(FaultNowPane.PollInterval, cts.Token);
                    // Each turn is marshalled through InvokeAsync, so it reads and writes the same
                    // fields as the UI handlers on the component's dispatcher.
                    await PollTurns.WhenReachableAsync(Connection, () => InvokeAsync(WatchTurnAsync));
                }
            }
            catch (OperationCanceledException)
            {
            }
        }, cts.Token);
    }

    private async Task WatchTurnAsync()
    {
        // Awaited in sequence, so the feedback turn always sees the state left by the fault turn.
        await FaultTurnAsync();
        await FeedbackTurnAsync();
    }

    private async Task FaultTurnAsync()
    {
        var watch = await _watcher.TurnAsync(Api);
        if (watch is null)
        {
            return;
        }

        // App-side rows raise window attention and are written to the feed without awaiting,
        // before the selection check, so they are reported even when outside the current
        // selection.
        var appRows = FaultWatchRules.AppRows(watch);
        if (appRows.Count > 0)
        {
            RequestAttention();
            _ = Feed.WriteAsync(appRows, Api);
        }

        // Changes outside the current selection leave the page untouched.
        if (!FaultWatchRules.TouchesSelection(watch, _selection))
        {
            return;
        }

        // The open tab decides the cost: Issues gets a refresh signal, Failures gets a full query,
        // and any other tab only re-reads counts so badges stay current.
        if (_tab == FaultTab.Issues)
        {
            _issuesRefresh++;
        }
        else if (_tab == FaultTab.Failures)
        {
            await QueryAsync();
        }
        else
        {
            _counts = await ReadCountsAsync();
        }
        StateHasChanged();
    }

    private async Task FeedbackTurnAsync()
    {
        var watch = await _feedbackWatcher.TurnAsync(Api);
        if (watch is null)
        {
            return;
        }

        // Fire and forget; the feed write does not hold up the tab refresh below.
        _ = Feed.WriteFeedbackAsync(watch, Api);
        if (_tab == FaultTab.Feedback)
        {
            _feedbackRefresh++;
        }
        else if (_feedbackCount is int count)
        {
            // For example, a known count of 3 with two New reports, More of 1 and one
            // added-but-not-cleared activity becomes 3 + 2 + 1 + 1 = 7.
            _feedbackCount = count
                + watch.Reports.Count(r => r.Stage == FeedbackStage.New)
                + watch.More
                + (watch.Activity ?? Array.Empty<FeedbackReportDto>()).Count(r => r.TheyAdded && !r.ClearedAt.HasValue);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Empty when denied; otherwise the band line once counts exist, "Loading…" before the first
    /// successful load, and empty after a load that found no counts.
    /// </summary>
    private string SecondLine
    {
        get
        {
            if (_denied)
            {
                return string.Empty;
            }
            if (_counts.Count > 0)
            {
                return FaultRules.BandLine(_counts, _writes?.CrashRetentionDays, _writes?.RowsHeld) + FeedClause;
            }
            if (!_loaded)
            {
                return "Loading…";
            }
            return string.Empty;
        }
    }

    private string FeedClause
    {
        get
        {
            // The clause is appended only when the feed has a folder.
            var folder = Feed.Folder;
            if (folder == null)
            {
                return string.Empty;
            }
            return " · New crashes and feedback from this app go to " + folder;
        }
    }

    /// <summary>
    /// Returns null while counts are unknown; a selection with no sources sums every source. With
    /// counts A=5, B=3, C=2, the sources {"a", "B"} give 8, because matching ignores case.
    /// </summary>
    private int? SelectionCount(FaultSelection selection)
    {
        if (_counts.Count == 0)
        {
            return null;
        }
        var wanted = selection.Sources;
        if (wanted == null || wanted.Count <= 0)
        {
            return _counts.Sum(c => c.Total);
        }
        return _counts
            .Where(c => wanted.Contains(c.Source, StringComparer.OrdinalIgnoreCase))
            .Sum(c => c.Total);
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Any exception here also counts as denied, so the page never loads with an unknown
            // rank.
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            if (permissions.RoleRank < QueueRank)
            {
                _denied = true;
                _loading = null;
                return;
            }
        }
        catch
        {
            _denied = true;
            _loading = null;
            return;
        }

        // The ??= keeps a second initialisation from registering twice.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        FaultLive.Changed += OnLiveChanged;
        FaultLive.Began += OnLiveBegan;
        // Closing the window runs Dispose through this registration.
        Lifetime?.Closed.Register(Dispose);

        await LoadAsync();
        // Not awaited, so a slow feedback read does not delay priming the watchers or starting the
        // poll.
        _ = CountFeedbackAsync();
        await _watcher.TurnAsync(Api);
        await _feedbackWatcher.TurnAsync(Api);
        if (!_disposed) StartWatching();
    }

    /// <summary>
    /// The ??= keeps a count a watch turn may already hold; on failure the count stays null and the
    /// badge stays hidden.
    /// </summary>
    private async Task CountFeedbackAsync()
    {
        try
        {
            var reports = await Api.GetFeedbackReportsAsync();
            _feedbackCount ??= FeedbackText.Waiting(reports);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Clears the open report and shows the loading state, rendering once before the query runs.
    /// </summary>
    private async Task LoadAsync()
    {
        _report = null;
        _loading = new GridLoading("Reading this provider's faults", null);
        StateHasChanged();
        await QueryAsync();
    }

    /// <summary>
    /// Counts and the first page are read in parallel, while the writes reading is started without
    /// awaiting and updates the band on its own.
    /// </summary>
    private async Task QueryAsync()
    {
        _error = null;
        try
        {
            var countsTask = ReadCountsAsync();
            _ = ReadWritesForBandAsync();
            var reportsTask = Api.GetCrashReportsAsync(_unreviewedOnly, 1, PageSize, _selection.Sources);
            await Task.WhenAll(countsTask, reportsTask);

            _counts = await countsTask;
            var reports = await reportsTask;

            var previous = _selection;
            _selections = FaultRules.Selections(_counts);
            // If the kept key is missing from the new counts, for example a source that has gone,
            // the first selection is used; the rows fetched with the old sources then no longer
            // match, so they are fetched again.
            _selection = _selections.FirstOrDefault(x => x.Key == _selection.Key) ?? _selections[0];
            if (_selection.Key != previous.Key)
            {
                reports = await Api.GetCrashReportsAsync(_unreviewedOnly, 1, PageSize, _selection.Sources);
            }

            _truncated = FailureRules.ProviderReadIsTruncated(reports.Count, PageSize);
            _filterIgnored = FaultRules.ServerIgnoredTheFilter(_selection, reports);
            _rows = FaultRules.Narrow(reports, _selection);
            _note = FaultRules.Coverage(_selection, _rows.Count, _truncated, _unreviewedOnly);
            _loaded = true;
            // Only a successful query tells the freshness source it has loaded.
            _freshnessSource?.Loaded();
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.Forbidden)
        {
            _denied = true;
            _rows = Array.Empty<CrashReportDto>();
            _loaded = false;
        }
        catch (Exception e)
        {
            _error = "This provider's faults could not be read. " + e.ToUserMessage();
            _rows = Array.Empty<CrashReportDto>();
            _loaded = false;
        }
        finally
        {
            // Runs on success and on both failure paths, so the grid never stays in its loading
            // state.
            _loading = null;
        }
    }

    /// <summary>
    /// A failed read leaves _writes null, and the band line then gets null retention days and rows
    /// held.
    /// </summary>
    private async Task ReadWritesForBandAsync()
    {
        try
        {
            _writes = await Api.GetWritesReadingAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            _writes = null;
        }
    }

    /// <summary>
    /// Failures return an empty list, so counts can never fail QueryAsync; the empty list reads as
    /// unknown counts downstream.
    /// </summary>
    private async Task<IReadOnlyList<CrashSourceCount>> ReadCountsAsync()
    {
        try
        {
            return await Api.GetCrashSourceCountsAsync();
        }
        catch
        {
            return Array.Empty<CrashSourceCount>();
        }
    }

    /// <summary>
    /// Re-entry while a lookup runs and blank input are ignored; text that FaultRules cannot turn
    /// into a reference gets a note without a server call.
    /// </summary>
    private async Task FindAsync()
    {
        if (_finding)
        {
            return;
        }
        var text = _findText;
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        var reference = FaultRules.ReferenceToFind(text);
        if (reference == null)
        {
            _findNote = FaultRules.NotAReference(text);
            _findFailed = true;
            return;
        }

        _finding = true;
        _findNote = null;
        _error = null;
        StateHasChanged();
        try
        {
            var found = await Api.FindCrashReportByReferenceAsync(reference);
            if (found is null)
            {
                _findNote = FaultRules.NotOnFile(reference);
                _findFailed = true;
                return;
            }
            // Sets _tab directly rather than through SetTab, which would clear the report just
            // found; NavigationTracker is not told of this switch.
            _findText = reference;
            _findNote = FaultRules.Found(found);
            _findFailed = false;
            _tab = FaultTab.Failures;
            _report = found;
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            _findNote = "The server could not look a reference up — it is running a build older than this screen. Restart the API, then try again.";
            _findFailed = true;
        }
        catch (Exception e)
        {
            _findNote = "That reference could not be looked up. " + e.ToUserMessage();
            _findFailed = true;
        }
        finally
        {
            _finding = false;
        }
    }

    /// <summary>
    /// Choosing the selection already shown does nothing; otherwise the find note is cleared and
    /// the whole page reloads.
    /// </summary>
    private async Task SelectAsync(FaultSelection selection)
    {
        if (_selection.Key == selection.Key)
        {
            return;
        }
        _selection = selection;
        _findNote = null;
        _findFailed = false;
        await LoadAsync();
    }

    private async Task SelectByKeyAsync(string key)
    {
        // An unknown key is ignored.
        var selection = _selections.FirstOrDefault(s => s.Key == key);
        if (selection is not null)
        {
            await SelectAsync(selection);
        }
    }

    /// <summary>
    /// Each scope entry's count may be null while counts are unknown.
    /// </summary>
    private IReadOnlyList<DsMenuScope<string>.ScopeItem> ScopeItems =>
        [.. _selections.Select(s => new DsMenuScope<string>.ScopeItem(s.Key, s.Label, SelectionCount(s)))];

    private IReadOnlyList<DsSegment.Option> QueueViews =>
    [
        new DsSegment.Option("unreviewed", "Unreviewed", SelectionUnreviewed(_selection), null, false),
        new DsSegment.Option("all", "All failures", SelectionCount(_selection), null, false),
    ];

    /// <summary>
    /// A repeated choice does nothing, so no reload happens.
    /// </summary>
    private async Task SetUnreviewedAsync(bool unreviewedOnly)
    {
        if (_unreviewedOnly == unreviewedOnly)
        {
            return;
        }
        _unreviewedOnly = unreviewedOnly;
        await LoadAsync();
    }

    /// <summary>
    /// Mirrors SelectionCount but sums Unreviewed instead of Total.
    /// </summary>
    private int? SelectionUnreviewed(FaultSelection selection)
    {
        if (_counts.Count == 0)
        {
            return null;
        }
        var wanted = selection.Sources;
        if (wanted == null || wanted.Count <= 0)
        {
            return _counts.Sum(c => c.Unreviewed);
        }
        return _counts
            .Where(c => wanted.Contains(c.Source, StringComparer.OrdinalIgnoreCase))
            .Sum(c => c.Unreviewed);
    }

    private void OpenStall(long? id)
    {
        // Set before the tab switch, so a second call while already on Stalls still updates the id
        // even though SetTab returns early.
        _openStallId = id;
        SetTab(FaultTab.Stalls);
    }

    /// <summary>
    /// Reports the old and new tab names, then clears any open report.
    /// </summary>
    private void SetTab(FaultTab tab)
    {
        if (_tab == tab)
        {
            return;
        }
        NavigationTracker.TabShown(Provider, "/faults", _tab.ToString(), tab.ToString());
        _tab = tab;
        _report = null;
    }

    private IReadOnlyList<DsTabBar.Tab> _tabs =>
        [.. FaultTabs.All.Select(t => new DsTabBar.Tab(t.Key.ToString(), t.Label, TabCount(t.Key), t.Icon, false, false, null, false, false))];

    private void SetTabByKey(string key)
    {
        // Keys that do not parse as a FaultTab are ignored.
        if (Enum.TryParse<FaultTab>(key, out var tab))
        {
            SetTab(tab);
        }
    }

    /// <summary>
    /// Failures shows its count even at zero and follows the queue view; Now, Stalls, Unread claims
    /// and Feedback hide the badge at zero or null; any other tab falls through to _issueCount.
    /// </summary>
    private string? TabCount(FaultTab tab)
    {
        if (!FaultTabs.CountsAreMeaningful(tab))
        {
            return null;
        }
        if (tab == FaultTab.Failures)
        {
            var count = _unreviewedOnly ? SelectionUnreviewed(_selection) : SelectionCount(_selection);
            return count?.ToString("N0");
        }
        if (tab == FaultTab.Now)
        {
            return FaultLive.Count is int live && live > 0 ? live.ToString("N0") : null;
        }
        if (tab == FaultTab.Stalls)
        {
            return _stallCount is int stalls && stalls > 0 ? stalls.ToString("N0") : null;
        }
        if (tab == FaultTab.UnreadClaims)
        {
            return _unreadCount is int unread && unread > 0 ? unread.ToString("N0") : null;
        }
        if (tab == FaultTab.Feedback)
        {
            return _feedbackCount is int feedback && feedback > 0 ? feedback.ToString("N0") : null;
        }
        return _issueCount?.ToString("N0");
    }

    /// <summary>
    /// Clears the previous find note first; a null report means the id is no longer on file, and
    /// API errors show their own message.
    /// </summary>
    private async Task OpenReportAsync(int id)
    {
        _findFailed = false;
        _findNote = null;
        try
        {
            var report = await Api.GetCrashReportAsync(id);
            if (report is null)
            {
                _findNote = "That report is no longer on file — retention has removed it since the issue was grouped.";
                _findFailed = true;
                return;
            }
            _report = report;
        }
        catch (Exception e)
        {
            _findNote = e is ApiException ? e.Message : "That report could not be opened. " + e.ToUserMessage();
            _findFailed = true;
        }
    }

    /// <summary>
    /// An unknown unreviewed count is passed as 0.
    /// </summary>
    private string ClearBody => FaultRules.ClearBody(_selection, SelectionUnreviewed(_selection).GetValueOrDefault());

    private string DeleteBody => FaultRules.DeleteBody(_selection, SelectionReviewed(_selection).GetValueOrDefault());

    /// <summary>
    /// Null unless both counts are known; a total of 12 with 5 unreviewed gives 7.
    /// </summary>
    private int? SelectionReviewed(FaultSelection selection)
    {
        if (SelectionCount(selection) is int total && SelectionUnreviewed(selection) is int unreviewed)
        {
            return total - unreviewed;
        }
        return null;
    }

    private async Task DeleteReviewedAsync()
    {
        // The confirmation closes before the re-entry guard, so a repeated confirm only closes the
        // dialog.
        _askDelete = false;
        if (_deleting)
        {
            return;
        }
        _deleting = true;
        _clearNote = null;
        _clearFailed = false;
        try
        {
            var deleted = await Api.DeleteReviewedFaultsAsync(new FaultDeleteReviewed(_selection.Sources));
            // One deletion reads "1 reviewed fault deleted."; 1200 reads "1,200 reviewed faults
            // deleted."
            _clearNote = deleted == 1 ? "1 reviewed fault deleted." : $"{deleted:N0} reviewed faults deleted.";
            _report = null;
            await LoadAsync();
        }
        catch (Exception e)
        {
            _clearNote = e is ApiException
                ? "The reviewed faults could not be deleted. " + e.Message
                : "The reviewed faults could not be deleted. " + e.ToUserMessage();
            _clearFailed = true;
        }
        finally
        {
            _deleting = false;
        }
    }

    private async Task ClearAsync()
    {
        _askClear = false;
        // Does nothing when there are no loaded rows, since the call needs a highest loaded Id.
        if (_clearing || _rows.Count == 0)
        {
            return;
        }
        _clearing = true;
        _clearNote = null;
        _clearFailed = false;
        try
        {
            // Sends the highest Id among the loaded rows with the selection's sources; rows with
            // Ids 40, 57 and 52 send 57.
            var marked = await Api.ReviewAllFaultsAsync(new FaultReviewAll(_rows.Max(r => r.Id), _selection.Sources));
            _clearNote = marked == 1 ? "1 fault marked reviewed." : $"{marked:N0} faults marked reviewed.";
            await LoadAsync();
        }
        catch (Exception e)
        {
            _clearNote = e is ApiException
                ? "The faults could not be marked reviewed. " + e.Message
                : "The faults could not be marked reviewed. " + e.ToUserMessage();
            _clearFailed = true;
        }
        finally
        {
            _clearing = false;
        }
    }

    private async Task ReviewAsync(CrashReportDto report)
    {
        _reviewing = true;
        try
        {
            if (await Api.MarkCrashReportReviewedAsync(report.Id))
            {
                // The row is updated in place; in the unreviewed-only view a reload follows so it
                // leaves the list, while in the all-failures view it stays, now marked reviewed.
                report.Reviewed = true;
                report.ReviewedDate = DateTime.UtcNow;
                if (_unreviewedOnly)
                {
                    await LoadAsync();
                }
            }
            else
            {
                // A false result from the API gets its own message, apart from a thrown error.
                _error = "That could not be marked reviewed.";
            }
        }
        catch (Exception e)
        {
            _error = "That could not be marked reviewed. " + e.ToUserMessage();
        }
        finally
        {
            _reviewing = false;
        }
    }
}
