using System.Timers;
using Raldalio.Application.DTOs.Maintenance;
using Raldalio.Client;
using Raldalio.Core.Enums;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Drafts;
using Timer = System.Timers.Timer;

namespace EvtaRel.UI.Maintenance;

/// <summary>
/// Watches for maintenance announced in advance and publishes what the page
/// should show, so a planned outage is announced before it starts.
/// </summary>
/// <remarks>
/// Whether a window is on is read from <c>IsInMaintenance</c> on each answer rather
/// than guessed from an estimated duration. While a hard window runs, the
/// Maintenance side of the connection stays up; once an answer says it is no longer
/// running, the side is closed.
/// </remarks>
public sealed class MaintenanceMonitor : IDisposable
{
    /// <summary>Between checks while nothing else is happening.</summary>
    private static readonly TimeSpan FetchInterval = TimeSpan.FromSeconds(60);

    /// <summary>
    /// How often the notice is re-derived between fetches, so its relative wording
    /// (the time left, the end of the window) stays current.
    /// </summary>
    private static readonly TimeSpan Tick = TimeSpan.FromSeconds(1);

    /// <summary>How soon to look again after a failure, rather than wait the minute.</summary>
    private static readonly TimeSpan RetryAfterFailure = TimeSpan.FromSeconds(15);

    private readonly IRaldalioApiClient _api;
    private readonly IDraftInventory _drafts;
    private readonly IConnectionState? _connection;
    private readonly PlannedOutage? _planned;
    private readonly ReturnGate? _return;

    /// <summary>
    /// The window as the host announced it, kept after it clears, so the come-back line
    /// can name when it ended. Cleared once the come-back has been derived.
    /// </summary>
    private MaintenanceStatusDto? _windowInProgress;

    private readonly System.Threading.Lock _gate = new();
    private readonly Timer _timer;
    private DateTime _lastFetchUtc = DateTime.MinValue;
    private bool _allClearDismissed;
    private bool _fetching;
    private bool _disposed;
    private bool _running;

    /// <param name="drafts">Whether the app is holding work worth keeping — what makes
    /// the notice carry the "save what's open" advice.</param>
    /// <param name="connection">Optional: its Maintenance side is closed when an answer
    /// says no hard window is running.</param>
    /// <param name="planned">Optional: remembers each answer, so the screen behind the
    /// pause can still name the work once the host is away.</param>
    /// <param name="returnGate">Optional: told the restart time each answer carries.</param>
    public MaintenanceMonitor(IRaldalioApiClient api, IDraftInventory drafts,
        IConnectionState? connection = null, PlannedOutage? planned = null, ReturnGate? returnGate = null)
    {
        _api = api;
        _drafts = drafts;
        _connection = connection;
        _planned = planned;
        _return = returnGate;
        // The timer fires every second; real fetches are spaced by the fetch interval in OnTick,
        // not by the timer.
        _timer = new Timer(Tick.TotalMilliseconds) { AutoReset = true };
        _timer.Elapsed += (_, _) => OnTick();
    }

    /// <summary>Best effort: a throwing drafts service is treated as having nothing.</summary>
    private bool HoldingWork
    {
        // A drafts failure must not stop the notice from being derived.
        get { try { return _drafts.KeepsWork(); } catch { return false; } }
    }

    /// <summary>The latest answer, once one has come back.</summary>
    public MaintenanceStatusDto? Status { get; private set; }

    /// <summary>
    /// What the page should show about maintenance right now, or <c>null</c> when there
    /// is nothing to announce.
    /// </summary>
    public SystemNotice? Notice { get; private set; }

    /// <summary>
    /// Raised after <see cref="Notice"/> changes. The payload is what it was when the
    /// change was published; after an <c>await</c>, read <see cref="Notice"/> rather
    /// than the argument.
    /// </summary>
    public event Action<SystemNotice?>? NoticeChanged;

    /// <summary>
    /// Begins watching and checks straight away. Calling it again while running, or
    /// after disposal, does nothing.
    /// </summary>
    public void Start()
    {
        if (_disposed || _running) return;
        _running = true;
        _timer.Start();
        // Not awaited, so Start returns at once; the first fetch runs in the background.
        CheckNowAsync();
    }

    /// <summary>Stops watching.</summary>
    public void Stop()
    {
        _running = false;
        _timer.Stop();
    }

    /// <summary>
    /// Fetches the current answer and re-derives the notice; it also re-derives when the
    /// fetch brought nothing back but the link is not paused. Returns the notice as it
    /// then stands.
    /// </summary>
    public async Task<SystemNotice?> CheckNowAsync()
    {
        // A failed fetch still re-derives from the held answer so time-based wording moves on,
        // unless the link is paused.
        if (await FetchAsync() || !Paused) Rederive();
        return Notice;
    }

    /// <summary>Whether the connectivity layer has the link paused for any reason other
    /// than maintenance.</summary>
    private bool Paused
    {
        get
        {
            var connection = _connection;
            // The Maintenance side keeps polling here — that poll is what closes the
            // side when the window ends.
            return connection is { Status: ConnectionStatus.NotConnected } and not { Side: ConnectionSide.Maintenance };
        }
    }

    /// <summary>
    /// Whether a <see cref="MaintenanceMode.HardMaintenance"/> window is in progress for
    /// this answer.
    /// </summary>
    /// <remarks>Static and side-effect free: it is a definition, not an entry point.</remarks>
    public static bool HardWindowRuns(MaintenanceStatusDto? status) =>
        status is not null and { IsInMaintenance: true, Mode: MaintenanceMode.Hard };

    /// <summary>
    /// Hides the all-clear banner for the rest of this session. Only an all-clear can be
    /// dismissed; a later announcement shows again.
    /// </summary>
    public void DismissNotice()
    {
        lock (_gate)
        {
            // Any notice other than an all-clear stays, so a warning can't be dismissed.
            if (Notice is not { Kind: SystemNoticeKind.BackUp }) return;
            _allClearDismissed = true;
            Notice = null;
        }
        // Raised outside the lock, so a handler cannot deadlock against a re-derive.
        NoticeChanged?.Invoke(null);
    }

    private void OnTick()
    {
        // While the link is paused there is nothing to fetch or re-derive.
        if (Paused) return;

        // Re-deriving between fetches never moves the next real check.
        if (DateTime.UtcNow - _lastFetchUtc >= FetchInterval) CheckNowAsync();
        else Rederive();
    }

    /// <summary>
    /// One fetch. Re-entry-guarded, so a slow host does not stack requests. True when
    /// it came back with an answer.
    /// </summary>
    private async Task<bool> FetchAsync()
    {
        // Not locked: the flag guards against overlapping fetches, not against threads racing.
        if (_fetching) return false;
        _fetching = true;
        try
        {
            var status = await _api.GetMaintenanceStatusAsync();
            if (status is null)
            {
                // Not reached. Ask again sooner than the minute, but not every tick.
                _lastFetchUtc = DateTime.UtcNow - FetchInterval + RetryAfterFailure;
                return false;
            }
            // Anchor the answer's relative wording to this device's clock.
            status = MaintenanceNotices.AsOf(status, DateTime.UtcNow);
            Status = status;
            _lastFetchUtc = DateTime.UtcNow;
            // Remembered before anything else so the pause screen can name the work even if the
            // host drops next.
            _planned?.Remember(status);
            Announce(status);

            var connection = _connection;
            // Only a Maintenance-side pause is closed here, and only once an answer shows no hard
            // window running.
            if (connection is { Status: ConnectionStatus.NotConnected }
                && connection.Side == ConnectionSide.Maintenance
                && !HardWindowRuns(status))
            {
                // The host is no longer in a hard window, so the Maintenance side can close.
                connection.HardWindowOver();
            }

            return true;
        }
        catch
        {
            // A read failure never changes the app's state; keep what is showing.
            return false;
        }
        finally
        {
            _fetching = false;
        }
    }

    /// <summary>Hands the return gate whatever restart time the answer carries, or
    /// clears it. Best effort.</summary>
    private void Announce(MaintenanceStatusDto status)
    {
        if (_return is null) return;
        try
        {
            // A restart time is marked UTC before handing on, so a value without a kind is not
            // taken as local time.
            _return.Announce(status.RestartAtUtc is { } at ? new DateTimeOffset(DateTime.SpecifyKind(at, DateTimeKind.Utc)) : null);
        }
        catch
        {
        }
    }

    /// <summary>The answer as the worker should hear it: with no return time when the
    /// gate already knows the host has come back since that time. Derivation only: the
    /// gate itself is untouched.</summary>
    private MaintenanceStatusDto? AsWorded(MaintenanceStatusDto? status) =>
        status is { RestartAtUtc: { } at }
        && _return?.BackSince(new DateTimeOffset(DateTime.SpecifyKind(at, DateTimeKind.Utc))) is true
            ? status with { RestartAtUtc = null, RestartBackInSeconds = null }
            : status;

    /// <summary>
    /// Re-derives and publishes the notice from the current <see cref="Status"/>.
    /// Publishes only when the derived notice changes, so callers may re-derive freely.
    /// The outcome is published after the lock is released.</summary>
    private void Rederive()
    {
        SystemNotice? published;
        lock (_gate)
        {
            if (!TryRederive(out published)) return;
        }
        NoticeChanged?.Invoke(published);
    }

    /// <summary>Re-derives under the lock and does nothing else: no service calls, no
    /// awaits.</summary>
    private bool TryRederive(out SystemNotice? published)
    {
        published = null;
        // Captured once, so every comparison below judges against the same instant.
        var now = DateTime.UtcNow;
        var derived = MaintenanceNotices.For(AsWorded(Status), now, HoldingWork);

        var status = Status;
        // While a window runs it is kept, so its scheduled end can name when it finished once it
        // clears.
        if (status is { IsInMaintenance: true })
            _windowInProgress = Status;
        else if (derived is null && _windowInProgress is not null)
        {
            // The come-back is derived only when nothing else is to be shown; without a scheduled
            // end it uses now.
            derived = MaintenanceNotices.BackUp(
                _windowInProgress.ScheduledEndUtc ?? now, HoldingWork);
            _windowInProgress = null;   // the come-back stands once; don't re-derive it
        }
        else if (derived is null && Notice is { Kind: SystemNoticeKind.BackUp })
            derived = Notice;   // a shown come-back stays until the worker dismisses it

        // Once the worker has closed the all-clear it stays closed; any other notice
        // makes a later all-clear showable again.
        if (derived is { Kind: SystemNoticeKind.BackUp })
        {
            if (_allClearDismissed) return false;
        }
        else
        {
            _allClearDismissed = false;
        }

        // Equality decides whether to publish, so repeated ticks with the same notice raise no
        // event.
        if (Notice == derived) return false;
        Notice = derived;
        published = derived;
        return true;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _running = false;
        _timer.Stop();
        _timer.Dispose();
        // Dropping handlers means a fetch that finishes after disposal notifies nobody.
        NoticeChanged = null;
    }
}
