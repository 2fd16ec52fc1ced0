using Raldalio.Core.Offline;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// The background turn on a schedule: every fifteen minutes, jittered, while no
/// session is on, run off the caller's thread; and a turn when the machine goes
/// onto battery or the network comes up, at most once per two minutes.
/// The run is idle work - it leaves anything it cannot do now for the next turn.
/// </summary>
public sealed class BackgroundRefreshLoop : IDisposable
{
    /// <summary>The delay between timer turns, before jitter.</summary>
    public static readonly TimeSpan Every = TimeSpan.FromMinutes(15);

    /// <summary>The longest random wait after a power or network wake before its turn runs.</summary>
    public static readonly TimeSpan TriggerSpread = TimeSpan.FromSeconds(30);

    /// <summary>At most one power/network wake per two minutes.</summary>
    public static readonly TimeSpan TriggerGap = TimeSpan.FromMinutes(2);

    /// <summary>How far the timer is scattered either side of the fifteen minutes: a fraction of it.</summary>
    public const double Jitter = 0.2;

    /// <summary>At most one chosen refresh per account per fifteen minutes.</summary>
    public static readonly TimeSpan RefreshNowGap = TimeSpan.FromMinutes(15);

    private readonly BackgroundRefreshRun _run;
    private readonly ICopySync? _sync;
    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    private readonly IPowerAndNetwork? _events;
    private readonly Func<bool> _standAside;
    private readonly Func<CancellationToken, Task>? _beforeSignedRefresh;
    private readonly TimeProvider _clock;
    private readonly Func<double> _random;
    private readonly ILogger<BackgroundRefreshLoop>? _logger;
    private readonly object _gate = new();
    /// <summary>
    /// Timestamps come from _clock.GetTimestamp, so gaps are measured on a monotonic clock and are
    /// unaffected by wall-clock changes.
    /// </summary>
    private readonly Dictionary<OfflineAccount, long> _refreshNowStarted = new();
    private readonly HashSet<OfflineAccount> _watchAnswered = new();
    private ITimer? _timer;
    private bool _started;
    private bool _disposed;
    /// <summary>
    /// Changed only through Interlocked, outside _gate, so a turn's long awaits never hold the
    /// lock.
    /// </summary>
    private int _running; // 0/1 - one turn at a time, whoever asked
    private long? _lastTrigger;

    /// <summary>
    /// <c>standAside</c> is checked before a turn starts and handed on to the
    /// run; when it says so, the turn does nothing.
    /// </summary>
    public BackgroundRefreshLoop(
        BackgroundRefreshRun run,
        ICopySync? sync,
        ISessionStorage session,
        IViewingAs viewingAs,
        IPowerAndNetwork? events,
        TimeProvider? clock = null,
        Func<double>? random = null,
        ILogger<BackgroundRefreshLoop>? logger = null,
        Func<bool>? standAside = null,
        // The app's own refresh, run first on every turn that has no session.
        Func<CancellationToken, Task>? beforeSignedRefresh = null)
    {
        _run = run ?? throw new ArgumentNullException(nameof(run));
        _sync = sync;
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _viewingAs = viewingAs ?? throw new ArgumentNullException(nameof(viewingAs));
        _events = events;
        _clock = clock ?? TimeProvider.System;
        _random = random ?? Random.Shared.NextDouble;
        _logger = logger;
        _standAside = standAside ?? (() => false);
        _beforeSignedRefresh = beforeSignedRefresh;
    }

    /// <summary>The last turn started, so callers can wait on it.</summary>
    public Task? Current { get; private set; }

    /// <summary>
    /// Arms the first turn one jittered interval on and listens for power and
    /// network changes. No timer before this, so a loop built and not started
    /// runs nothing.
    /// </summary>
    public void Start()
    {
        lock (_gate)
        {
            if (_started || _disposed) return;
            _started = true;
            // One-shot timer, with no period; OnTurn re-arms it each time so every wait gets its
            // own jitter.
            _timer = _clock.CreateTimer(_ => OnTurn(), null, NextInterval(), Timeout.InfiniteTimeSpan);
        }
        if (_events is not null)
        {
            // Subscribed outside the lock; a wake arriving before Start is never seen, and Trigger
            // itself rechecks _disposed.
            _events.PowerChanged += OnPowerChanged;
            _events.NetworkChanged += OnNetworkChanged;
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            // A turn already running is not cancelled; RefreshAsync only checks _disposed when it
            // begins.
            _timer?.Dispose();
            _timer = null;
        }
        if (_events is not null)
        {
            _events.PowerChanged -= OnPowerChanged;
            _events.NetworkChanged -= OnNetworkChanged;
        }
    }

    /// <summary>
    /// A verdict heard for an account: a refresh now, or the end of a watch.
    /// </summary>
    public void Heard(OfflineAccount account, bool refreshNow)
    {
        if (refreshNow) RefreshNow(account);
        else WatchEnded(account);
    }

    /// <summary>
    /// A chosen refresh for one account, run off the caller's thread: at most
    /// one per account per <see cref="RefreshNowGap"/>, nothing before
    /// <see cref="Start"/> or after <see cref="Dispose"/>, and nothing while
    /// the account's watch has been answered and not yet ended.
    /// </summary>
    public void RefreshNow(OfflineAccount account)
    {
        lock (_gate)
        {
            if (_disposed || !_started) return;
            if (_watchAnswered.Contains(account)) return;
            // The gap is counted from when the last chosen refresh started, not ended, so a slow
            // one still blocks a new one for the full fifteen minutes.
            if (_refreshNowStarted.TryGetValue(account, out var last)
                && _clock.GetElapsedTime(last, _clock.GetTimestamp()) < RefreshNowGap) return;
        }
        // Current is overwritten by whichever turn was requested last, so waiting on it does not
        // wait on earlier turns.
        Current = Task.Run(() => RefreshAsync("refresh-now", account));
    }

    /// <summary>
    /// A watch has ended - the account may be chosen again.
    /// </summary>
    public void WatchEnded(OfflineAccount account)
    {
        lock (_gate) _watchAnswered.Remove(account);
    }

    private void OnTurn()
    {
        // With a session on, the timer turn is not even queued; the check is repeated in
        // RefreshAsync for turns from other sources.
        if (_session.SessionId is null)
            Current = Task.Run(() => RefreshAsync("every-15-minutes"));
        // Re-armed whether or not a turn was queued, so the schedule keeps going through long
        // sessions.
        lock (_gate)
        {
            // Re-armed after each turn with a fresh jittered interval.
            if (!_disposed) _timer?.Change(NextInterval(), Timeout.InfiniteTimeSpan);
        }
    }

    private void OnPowerChanged(PowerSource source)
    {
        if (source == PowerSource.Battery) Trigger("battery");
    }

    private void OnNetworkChanged(bool up)
    {
        if (up) Trigger("network");
    }

    private void Trigger(string why)
    {
        lock (_gate)
        {
            if (_disposed) return;
            var now = _clock.GetTimestamp();
            // Wakes inside the two-minute gap are dropped, not postponed; the gap runs from the
            // last accepted wake, not from when its turn ran.
            if (_lastTrigger is { } last && _clock.GetElapsedTime(last, now) < TriggerGap) return;
            _lastTrigger = now;
        }

        // A random wait before the turn, so wakes are spread out.
        var wait = Task.Delay(TriggerSpread * Math.Clamp(_random(), 0, 1), _clock);
        // The gap is claimed before the random wait, so a second wake during that wait is already
        // refused.
        Current = AfterAsync(wait, why);
    }

    private async Task AfterAsync(Task wait, string why)
    {
        await wait.ConfigureAwait(false);

        // Off the event's thread before the turn runs.
        await Task.Yield();
        await RefreshAsync(why).ConfigureAwait(false);
    }

    /// <summary>
    /// One turn. With a session on, the session's sync does the work (for a
    /// chosen account only when the session is on that account); without one,
    /// the app's own refresh runs first and then the offline refreshes - for
    /// the chosen account only when <paramref name="refreshNowFor"/> is given.
    /// On a metered connection the refreshes stay narrow. A failure is logged
    /// and left for the next turn.
    /// </summary>
    private async Task RefreshAsync(string why, OfflineAccount? refreshNowFor = null)
    {
        lock (_gate)
        {
            if (_disposed) return;
        }
        // Checked before claiming _running, so standing aside never leaves the flag set.
        if (_standAside()) return;
        // One turn at a time: a second one - another wake, or the timer
        // landing on one - does nothing while the first runs.
        if (Interlocked.CompareExchange(ref _running, 1, 0) != 0) return;
        try
        {
            var metered = _events?.Metered ?? false;

            if (_session.SessionId is not null)
            {
                // A signed session refreshes through its own sync; viewing as
                // someone else, or with no sync, the turn has nothing to do.
                if (_viewingAs.IsViewingAs || _sync is null) return;
                // A chosen refresh for an account the session is not on does nothing and leaves no
                // Started mark.
                if (refreshNowFor is { } requested && OfflineAccount.Of(_session) != requested) return;
                if (refreshNowFor is { } started) Started(started);
                // On a metered connection even a chosen refresh uses the lighter after-pick sync.
                var outcome = refreshNowFor is not null && !metered
                    ? await _sync.SyncNowAsync(CancellationToken.None).ConfigureAwait(false)
                    : await _sync.AfterNewPickAsync(CancellationToken.None).ConfigureAwait(false);
                if (refreshNowFor is { } answered && outcome.Succeeded) Answered(answered);
                _logger?.LogInformation(
                    "Background refresh ({Why}) through the session ended {Ending}", why, outcome.Ending);
                return;
            }

            if (_beforeSignedRefresh is { } before)
                await before(CancellationToken.None).ConfigureAwait(false);
            // Checked again because the app's own refresh can take long enough for the answer to
            // change.
            if (_standAside()) return;

            if (refreshNowFor is { } chosenAccount)
            {
                // Full outside the quiet band on an unmetered connection.
                var full = !metered && !CopyTiming.InQuietBand(_clock.GetUtcNow().UtcDateTime);
                Started(chosenAccount);
                var chosenSummary = await _run.RunAsync(
                    narrowOnly: metered, standAside: _standAside, only: chosenAccount,
                    mode: full ? "full" : "narrow").ConfigureAwait(false);
                // A refresh that did nothing is not the account's answer.
                if (chosenSummary.Refreshed > 0 && (full || metered)) Answered(chosenAccount);
                _logger?.LogInformation(
                    "Background refresh ({Why}): {Refreshed} of {Enrolled} refreshed",
                    why, chosenSummary.Refreshed, chosenSummary.Enrolled);
                return;
            }

            var summary = await _run.RunAsync(narrowOnly: metered, standAside: _standAside).ConfigureAwait(false);
            _logger?.LogInformation(
                "Background refresh ({Why}): {Refreshed} of {Enrolled} refreshed",
                why, summary.Refreshed, summary.Enrolled);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // A refresh that could not bring copies up to date is work left
            // for the next turn, and the store still offers what it has.
            _logger?.LogWarning("A background refresh ({Why}) failed ({Exception})", why, exception.GetType().Name);
        }
        finally
        {
            // Released in finally so an exception cannot block every later turn.
            Interlocked.Exchange(ref _running, 0);
        }
    }

    // When the account's last chosen refresh started, for the gap between them.
    private void Started(OfflineAccount account)
    {
        lock (_gate) _refreshNowStarted[account] = _clock.GetTimestamp();
    }

    // A chosen refresh that brought the account up to date: no more chosen
    // refreshes for it until its watch ends.
    private void Answered(OfflineAccount account)
    {
        lock (_gate) _watchAnswered.Add(account);
    }

    /// <summary>
    /// The random value is mapped from 0..1 to -1..1 and scaled by Jitter, so the wait falls
    /// between 12 and 18 minutes; 0.75 gives 15 × 1.1 = 16.5 minutes.
    /// </summary>
    private TimeSpan NextInterval() =>
        Every * (1 + (Math.Clamp(_random(), 0, 1) * 2 - 1) * Jitter);
}
