using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Updates;

using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

public sealed class RevocationSchedule : IDisposable
{
    /// <summary>Shares the update watch's cadence, so a computer waking from sleep catches up on
    /// whichever came due first.</summary>
    public static readonly TimeSpan Every = UpdateWatch.PollInterval;

    /// <summary>How long network state must stay settled before a check on reconnect: adapter flicker
    /// while a link settles is one sign, not one sign per flicker.</summary>
    public static readonly TimeSpan NetworkSettle = TimeSpan.FromSeconds(5);

    private readonly RevocationCheck _check;
    private readonly IWindowsNetwork _network;
    private readonly TimeProvider _clock;
    private readonly ILogger<RevocationSchedule>? _logger;
    private readonly object _gate = new();
    private ITimer? _timer;
    private ITimer? _settle;
    private bool _started;
    private bool _disposed;

    public RevocationSchedule(RevocationCheck check, IWindowsNetwork network, TimeProvider? clock = null,
        ILogger<RevocationSchedule>? logger = null)
    {
        _check = check ?? throw new ArgumentNullException(nameof(check));
        _network = network ?? throw new ArgumentNullException(nameof(network));
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
    }

    /// <summary>The check underway, or the last one asked for, so a caller can wait on what it decided.</summary>
    public Task? CurrentPass { get; private set; }

    public void Start()
    {
        lock (_gate)
        {
            if (_started || _disposed) return;
            _started = true;
            _network.Changed += OnNetworkChanged;
            // The first hourly tick is one Every after start, the launch pass below covers the
            // start.
            _timer = _clock.CreateTimer(_ => Pass("hourly"), null, Every, Every);
        }
        // Called outside the lock: Pass takes _gate itself, and the check runs on the thread pool.
        Pass("launch");
    }

    private void OnNetworkChanged()
    {
        lock (_gate)
        {
            if (_disposed) return;
            // Each change restarts the settle timer, so a burst of changes within five seconds
            // yields one pass, five seconds after the last.
            _settle?.Dispose();
            _settle = _clock.CreateTimer(_ => Pass("network-change"), null, NetworkSettle, Timeout.InfiniteTimeSpan);
        }
    }

    private void Pass(string why)
    {
        // Checked under the lock, but a pass that has already started is not cancelled by Dispose.
        lock (_gate) { if (_disposed) return; }
        // The handle is kept so a caller that needs what this check decided can wait on it.
        CurrentPass = Task.Run(async () =>
        {
            try { await _check.CheckAsync(why, RevocationCheck.Budget).ConfigureAwait(false); }
            catch (Exception ex)
            {
                // The check already reports what it can; a check that could not run at all does not stop
                // the schedule.
                _logger?.LogWarning("A revocation list check could not run ({Exception})", ex.GetType().Name);
            }
        });
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            // Unsubscribed only if Start subscribed, so disposing an unstarted schedule touches no
            // handler.
            if (_started) _network.Changed -= OnNetworkChanged;
            _timer?.Dispose();
            _settle?.Dispose();
        }
    }
}
