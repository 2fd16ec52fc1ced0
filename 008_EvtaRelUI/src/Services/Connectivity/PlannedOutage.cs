using Raldalio.Application.DTOs.Maintenance;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// Whether a planned outage is in force, from the most recent status and from what the connection says, and
/// when it ends. A timer recomputes the state once the known end passes.
/// </summary>
public sealed class PlannedOutage : IDisposable
{
    readonly IConnectionState _connection;
    readonly TimeProvider _clock;
    readonly ILogger<PlannedOutage>? _logger;
    readonly Lock _gate = new();
    readonly ITimer? _timer;
    MaintenanceStatusDto? _last;
    PlannedWindow? _current;
    MaintenanceStatusDto? _said;
    bool _saidByRaldalio;
    bool _disposed;

    public PlannedOutage(IConnectionState connection, bool on, TimeProvider? clock = null, ILogger<PlannedOutage>? logger = null)
    {
        _connection = connection;
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
        On = on;
        if (!on) return;
        // Created stopped; Recompute arms it for the known end, so no timer fires while no end is
        // known.
        _timer = _clock.CreateTimer(_ => Recompute(), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        // Subscribed only when on, which is why Dispose unsubscribes only when on.
        _connection.Changed += Recompute;
    }

    public static PlannedOutage Off(IConnectionState connection) => new(connection, false);

    /// <summary>Whether this is read at all: with it off no planned outage is ever in force.</summary>
    public bool On { get; }

    /// <summary>The planned outage in force now, or <see langword="null"/> when there is none.</summary>
    public PlannedWindow? Current { get { lock (_gate) return _current; } }

    /// <summary>
    /// Whether a planned outage is in force that Raldalio did not state itself on the current connection, so a
    /// room may step aside from the lockout.
    /// </summary>
    public bool StepsLockoutAside
    {
        get
        {
            // False while Raldalio stated the outage itself on this connection, even though an
            // outage is in force.
            lock (_gate) return _current != null && !_saidByRaldalio;
        }
    }

    /// <summary>Now, UTC, from the same clock the timer reads.</summary>
    public DateTime NowUtc => _clock.GetUtcNow().UtcDateTime;

    /// <summary>
    /// The planned outage in force as caption words, or <see langword="null"/> when no planned outage is in force.
    /// </summary>
    public string? CaptionWords => Current is { } window ? PlannedOutageRules.Caption(window, NowUtc) : null;

    /// <summary>Raised when the planned outage in force changes.</summary>
    public event Action? Changed;

    /// <summary>Told each status read from Raldalio.</summary>
    public void Remember(MaintenanceStatusDto? status)
    {
        if (!On) return;
        lock (_gate)
        {
            if (_disposed) return;
            _last = status;
        }
        Recompute();
    }

    void Recompute()
    {
        if (!On) return;
        bool changed;
        lock (_gate)
        {
            if (_disposed) return;
            var now = _clock.GetUtcNow().UtcDateTime;
            PlannedWindow? window = null;
            var status = _connection.Status;
            // Only a lost connection can carry a planned outage; while connected or connecting the
            // window stays null.
            if (status == ConnectionStatus.NotConnected)
            {
                // What the connection says now wins over a remembered statement, which wins over
                // the last status read.
                if (_connection.Side == ConnectionSide.Maintenance)
                {
                    // Raldalio said the outage itself: remember it as a planned status.
                    var endsUtc = _connection.MaintenanceEndsUtc;
                    _said = PlannedOutageRules.SaidByRaldalio(endsUtc);
                    window = PlannedOutageRules.FromRaldalio(endsUtc, now);
                }
                else if (PlannedOutageRules.Covering(_said, now) is { } said) window = said;
                else if (PlannedOutageRules.Covering(_last, now) is { } remembered) window = remembered;
            }
            else if (status is ConnectionStatus.Online)
            {
                // Cleared only on Connected or Connecting, so any other status keeps the earlier
                // statement for the next loss.
                _said = null; // the connection is back: what Raldalio said earlier no longer applies
            }
            // Wakes exactly at the known end so the window drops without waiting for another
            // change; an end already past, or none, stops the timer.
            var wake = window?.EndUtc is { } end && end > now ? end - now : Timeout.InfiniteTimeSpan;
            _timer?.Change(wake, Timeout.InfiniteTimeSpan);
            var withRaldalio = window is not null && _connection.Side == ConnectionSide.Maintenance;
            // Both values are compared because a record compares by its end, and the lockout
            // answer can change while the window stays equal.
            changed = window != _current || withRaldalio != _saidByRaldalio;
            _current = window;
            _saidByRaldalio = withRaldalio;
        }
        // Raised outside the lock so a subscriber reading Current cannot deadlock against it.
        if (!changed) return;
        try { Changed?.Invoke(); }
        catch (Exception ex) { _logger?.LogWarning(ex, "A planned outage subscriber failed"); }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
        }
        // Disposed outside the lock; a Recompute still running sees the flag and returns.
        _timer?.Dispose();
        if (On) _connection.Changed -= Recompute;
    }
}
