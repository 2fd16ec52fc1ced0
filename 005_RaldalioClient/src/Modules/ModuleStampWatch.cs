using System.Linq;
using Raldalio.Core.Interfaces;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Modules;

/// <summary>Listens for the switched-on set changing while the app is on, by the stamp the Raldalio API sends with its answers.</summary>
/// <remarks>
/// A new stamp is trusted only once it has been seen twice running, and the app is then told
/// after a wait, so that not every device asks again at the same moment.
/// </remarks>
public sealed class ModuleStampWatch : IDisposable
{
    /// <summary>The longest wait before a trusted change is told.</summary>
    public static readonly TimeSpan MostWait = TimeSpan.FromMinutes(1);

    private readonly ICacheService _cache;
    private readonly ISessionStorage? _session;
    private readonly ILogger? _log;
    private readonly TimeProvider _time;
    private readonly Func<TimeSpan> _pickWait;
    private readonly object _gate = new();
    private string? _current;
    private string? _candidate;
    private bool _headersHeard;
    private object? _waiting;
    private ITimer? _timer;
    private bool _disposed;

    /// <param name="cache">What a change has its dependent keys removed from.</param>
    /// <param name="session">When present, a session change clears the stamps — nothing the old session saw is read as this one's.</param>
    /// <param name="log">Where changes and failures are logged.</param>
    /// <param name="time">The clock of the wait the change is held for — null means the system clock.</param>
    /// <param name="pickWait">The wait before the change is told, picked afresh for each change — by default between none and <see cref="MostWait"/>. A pick outside that window is held to it.</param>
    public ModuleStampWatch(
        ICacheService cache,
        ISessionStorage? session = null,
        ILogger<ModuleStampWatch>? log = null,
        TimeProvider? time = null,
        Func<TimeSpan>? pickWait = null)
    {
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        _session = session;
        _log = log;
        _time = time ?? TimeProvider.System;
        _pickWait = pickWait ?? PickWait;
        if (_session != null) _session.SessionChanged += Reset;
    }

    /// <summary>The switched-on set's stamp as last trusted — null before the first reading.</summary>
    /// <remarks>Mid-wait this is already the next set's: the wait is only about when the change is told.</remarks>
    public string? Current
    {
        get { lock (_gate) return _current; }
    }

    /// <summary>Whether a change has been heard and not yet <see cref="Changed"/>.</summary>
    public bool Waiting
    {
        get { lock (_gate) return _waiting != null; }
    }

    /// <summary>The switched-on modules changed.</summary>
    /// <remarks>
    /// Raised for a switch on as well as off. The dependent cache keys are removed before the
    /// listeners run, so the first of them to read again reads fresh values.
    /// </remarks>
    public event Action? Changed;

    /// <summary>A stamp read off a response header — <see cref="ModuleStampHandler"/> is the one caller.</summary>
    public void SawHeader(string stamp) => See(stamp, header: true);

    /// <summary>A stamp read off the roster feed.</summary>
    /// <remarks>Ignored once any header has been heard; the feed only stands in where no header arrives.</remarks>
    public void SawFeed(string stamp) => See(stamp, header: false);

    /// <summary>Forgets the stamps and any change being waited for, as on a session change.</summary>
    public void Reset()
    {
        ITimer? retire;
        lock (_gate)
        {
            _current = null;
            _candidate = null;
            _waiting = null;
            retire = _timer;
            _timer = null;
        }

        retire?.Dispose();
    }

    /// <summary>Ends the waiting and stops listening to the session. Safe with nothing running.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
        }

        if (_session != null) _session.SessionChanged -= Reset;
        Reset();
    }

    private void See(string heard, bool header)
    {
        var stamp = heard?.Trim();
        if (string.IsNullOrEmpty(stamp)) return;

        object waiting;
        TimeSpan delay;
        string was;
        lock (_gate)
        {
            if (_disposed) return;

            // Once a header has been heard, the headers alone decide.
            if (header) _headersHeard = true;
            else if (_headersHeard) return;

            // The first stamp is taken as it is, with no change told, since there is nothing
            // before it to differ from.
            if (_current == null)
            {
                _current = stamp;
                _candidate = null;
                return;
            }

            if (string.Equals(stamp, _current, StringComparison.Ordinal))
            {
                // A sighting of the set already trusted — a lagging instance's reply after a
                // fresh one, or a change made back before anything was told.
                _candidate = null;
                return;
            }

            // Twice running, because an instance behind its fleet answers with the last set it
            // heard — and that need not be the last the organisation had.
            if (!string.Equals(stamp, _candidate, StringComparison.Ordinal))
            {
                _candidate = stamp;
                return;
            }

            was = _current;
            _current = stamp;
            _candidate = null;
            // When a wait is already running, _current moves on and the pending tell will cover
            // it, so a second timer is never made.
            if (_waiting != null) return;

            waiting = _waiting = new object();
            delay = WaitFor();
        }

        _log?.LogInformation(
            "The organisation's modules changed (stamp {Was} to {Now}): the app reads them again in {Seconds:F0} s", was, stamp,
            delay.TotalSeconds);
        ITimer timer;
        try
        {
            // The timer is made outside the gate, and its callback may fire before it is stored
            // below; Tell takes the timer off under the gate, so it is still retired.
            timer = _time.CreateTimer(_ => Tell(waiting), null, delay, Timeout.InfiniteTimeSpan);
        }
        catch (Exception ex)
        {
            _log?.LogWarning(ex, "The module cue could not wait, so the app is told at once");
            Tell(waiting);
            return;
        }

        lock (_gate)
        {
            // When a Reset or a Tell came in between, this timer is no longer wanted and is
            // disposed here.
            if (_waiting == waiting)
            {
                _timer = timer;
                return;
            }
        }

        timer.Dispose();
    }

    /// <summary>The wait for a change — the delegate's pick, held between zero and <see cref="MostWait"/>.</summary>
    private TimeSpan WaitFor()
    {
        TimeSpan pick;
        try
        {
            pick = _pickWait();
        }
        catch
        {
            // A delegate that throws falls back to the default pick.
            pick = PickWait();
        }

        // Example: a pick of 90 s is held to 60 s, and one of -5 s is held to zero.
        if (pick < TimeSpan.Zero) return TimeSpan.Zero;
        return pick > MostWait ? MostWait : pick;
    }

    /// <summary>The default wait — none up to <see cref="MostWait"/>, uniformly, so devices are not all asking at once.</summary>
    public static TimeSpan PickWait() => TimeSpan.FromTicks((long)(Random.Shared.NextDouble() * MostWait.Ticks));

    /// <summary>After the wait: removes the cached values that depend on the modules, then tells the listeners — only while the wait is still current, since a reset ends it.</summary>
    private void Tell(object waiting)
    {
        ITimer? retire;
        lock (_gate)
        {
            // Tell compares the token it was given, so a Reset, or a later wait, cancels an older
            // timer's tell without racing it.
            if (_waiting != waiting) return;

            _waiting = null;
            retire = _timer;
            _timer = null;
        }

        retire?.Dispose();
        try
        {
            // The cache is cleared before the listeners run, and a failure to clear is logged
            // without keeping them from being told.
            ModuleCacheKeys.Clear(_cache);
        }
        catch (Exception e)
        {
            _log?.LogWarning(e, "The module-dependent entries of the client cache could not all be removed");
        }

        var changed = Changed;
        if (changed == null) return;

        // Each listener is called on its own, so one that throws does not keep the rest from being
        // told.
        foreach (var listener in changed.GetInvocationList().Cast<Action>())
        {
            try
            {
                listener();
            }
            catch (Exception e)
            {
                _log?.LogWarning(e, "A listener of the module cue failed; the others were still told");
            }
        }
    }
}
