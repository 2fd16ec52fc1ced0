namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Decides which platform signals lock, apart from any platform: session changes that lock may arrive as
/// a burst, and the lid locks only as it turns. Held apart so every rule can be tested without the platform.
/// </summary>
public sealed class LockSignalGate
{
    /// <summary>
    /// Two seconds folds the ordinary burst — a logoff is sometimes announced as the session locking and
    /// then ending — into one lock, yet a session that ends again after this long is locked again.
    /// </summary>
    public static readonly TimeSpan Burst = TimeSpan.FromSeconds(2);

    private readonly TimeProvider _clock;
    private readonly object _gate;

    /// <summary>When a signal last locked, on the clock's own timebase; absent before the first.</summary>
    private long? _lastRaised;

    /// <summary>The lid as the platform last reported it; absent before the first lid reading.</summary>
    private bool? _lidOpen;

    public LockSignalGate(TimeProvider? clock = null)
    {
        _clock = clock ?? TimeProvider.System;
        _gate = new object();
    }

    /// <summary>True for the session changes that may announce a walk-away — disconnects, logoffs and
    /// locks. Every other change is no sign of a walk-away.</summary>
    public static bool Locks(WindowsSessionChange change)
    {
        return change is WindowsSessionChange.ConsoleDisconnect or WindowsSessionChange.RemoteDisconnect
            or WindowsSessionChange.SessionLogoff or WindowsSessionChange.SessionLock;
    }

    /// <summary>True when this signal should lock — the first of a burst, and any sign further apart.</summary>
    public bool Signal(SittingLockReason reason)
    {
        lock (_gate)
        {
            var now = _clock.GetTimestamp();
            if (_lastRaised is { } last)
                if (_clock.GetElapsedTime(last, now) is { } since && since >= TimeSpan.Zero && since < Burst)
                    return false;
            // Only a signal that locks restarts the window; suppressed ones do not stretch it, so
            // two seconds after the first lock another signal locks again.
            _lastRaised = now;
            return true;
        }
    }

    /// <summary>
    /// Takes an open-lid reading, and locks only on the open-to-closed turn: the same reading again is
    /// not another walk-away, and neither is the first reading taken. Readings other than 0 and 1 are ignored.
    /// </summary>
    public bool LidReading(uint value)
    {
        lock (_gate)
        {
            // Readings above 1 neither lock nor update the remembered lid state.
            if (value > 1) return false;
            var open = value == 1;
            // Only open turning to closed counts; the first reading, when _lidOpen is still null,
            // never locks.
            var turnedOver = _lidOpen is { } was && was && !open;
            _lidOpen = open;
            // Signal re-enters _gate, which is allowed because Monitor locks are re-entrant on the
            // same thread.
            return turnedOver && Signal(SittingLockReason.LidClosed);
        }
    }

    /// <summary>
    /// Forgets what has happened, for the start of a listening period, so a later signal is carried out
    /// rather than cut short by one from long ago.
    /// </summary>
    public void Reset()
    {
        lock (_gate)
        {
            _lastRaised = null;
            _lidOpen = null;
        }
    }
}
