using EvtaRel.UI.Services.Diagnostics;
using System.Diagnostics;
using System.Windows.Threading;

namespace EvtaRel.Hybrid;

/// <summary>Asks, every 200ms, whether the UI thread its dispatcher is pumping on is still answering.</summary>
/// <remarks>
/// A tick that arrives late means the UI thread could not run. What a background thread measured as lost by the whole
/// process at the same time is taken off, so only the UI thread's own stalls are reported.
/// </remarks>
public sealed class UiThreadHeartbeat
{
    /// <summary>How often the UI thread is asked. Short enough that a stall is placed close to where it happened, near enough free that it is worth always doing.</summary>
    public static readonly TimeSpan Every = TimeSpan.FromMilliseconds(200);

    private readonly ResponsivenessMeter _meter;
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// _last is touched only on the UI thread. The _back fields are shared with the background
    /// thread, hence the Interlocked calls.
    /// </summary>
    private long _last;

    private long _backLast;
    private long _backLostMs;
    private long _backLostAtLastTick;
    private volatile bool _running;

    public UiThreadHeartbeat(ResponsivenessMeter meter, Dispatcher dispatcher)
    {
        _meter = meter;
        // Created stopped; Start sets the baselines before the first tick.
        _timer = new DispatcherTimer(Every, DispatcherPriority.Normal, OnTick, dispatcher) { IsEnabled = false };
    }

    public void Start()
    {
        _last = Stopwatch.GetTimestamp();
        Interlocked.Exchange(ref _backLast, _last);
        // Loss recorded before this Start is taken as already accounted for, so it is not charged
        // to the first tick.
        _backLostAtLastTick = Interlocked.Read(ref _backLostMs);
        _running = true;

        // Its own thread, at a higher priority than the one it is here to notice stalling, to measure how long the
        // process as a whole was held up.
        new Thread(BackTicks) { IsBackground = true, Name = "Heartbeat (process)", Priority = ThreadPriority.AboveNormal }.Start();

        _timer.Start();
    }

    public void Stop()
    {
        // The background thread exits on its next pass, after at most one more sleep.
        _running = false;
        _timer.Stop();
    }

    private void BackTicks()
    {
        var every = (int)Every.TotalMilliseconds;
        while (_running)
        {
            Thread.Sleep(every);
            var now = Stopwatch.GetTimestamp();
            var behind = Lateness(Interlocked.Read(ref _backLast), now, Stopwatch.Frequency);
            Interlocked.Exchange(ref _backLast, now);
            // Lateness is clamped at 0, so adding only positive values keeps the total from going
            // down.
            if (behind > 0) Interlocked.Add(ref _backLostMs, behind);
        }
    }

    private void OnTick(object? sender, EventArgs e)
    {
        var now = Stopwatch.GetTimestamp();
        var late = Lateness(_last, now, Stopwatch.Frequency);
        _last = now;

        var lost = Interlocked.Read(ref _backLostMs);
        var lostSince = lost - _backLostAtLastTick;
        _backLostAtLastTick = lost;

        // What this tick's lateness does not account for, when the process as a whole was also late: see Frozen.
        var backBehind = Lateness(Interlocked.Read(ref _backLast), now, Stopwatch.Frequency);
        var frozen = Frozen(late, lostSince + backBehind);
        // Only stalls of half a second or more are reported.
        if (frozen >= 500) _meter.HostFroze(frozen);
    }

    /// <summary>
    /// How much later this tick arrived than it was asked to: 0 on a tick that came when it was due.
    /// </summary>
    /// <remarks>0, not negative: a tick that arrived early is not a freeze that ended.</remarks>
    public static int Lateness(long last, long now, long frequency)
        => (int)Math.Clamp((now - last) * 1000 / frequency - (long)Every.TotalMilliseconds, 0, int.MaxValue);

    /// <summary>
    /// What this tick was late by, less whatever the process as a whole was stopped for — every thread of it lost the CPU,
    /// so none of them could have been the one not running. 0 when it was all the process's.
    /// </summary>
    public static int Frozen(int windowLateMs, long processLostMs) => (int)Math.Clamp(windowLateMs - processLostMs, 0, windowLateMs);
}
