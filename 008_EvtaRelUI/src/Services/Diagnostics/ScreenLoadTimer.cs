using Raldalio.Application.DTOs.Management;
using Raldalio.Client;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>Turns calls-in-flight into how long each screen made its user wait</summary>
/// <remarks>
/// <para>
/// Logged out to signed in is always one wait, named for that. After it every landing starts one.
/// </para>
/// <para>
/// A wait has not landed while any call it left is still out. Calls hardly ever come back in the
/// order they went, so the last call back is what the user sat through. The time the server was
/// busy is counted from the first call out to the last call back, and a wait's server time is at
/// most its own length.
/// </para>
/// <para>One timer, stepped while a screen is being timed.</para>
/// </remarks>
public sealed class ScreenLoadTimer : ICallFlight, IDisposable
{
    /// <summary>The wait from signing in to the first screen being ready</summary>
    public const string OpeningScreen = "Opening (sign-in to ready)";

    /// <summary>How long no call may be out before a screen counts as landed</summary>
    /// <remarks>
    /// Quiet is short, because it only runs once the calls are all back; it is what cuts off the
    /// loads a page keeps making out of sight once it looks ready. Cap bounds what a screen that
    /// never settles — a poller — can say about itself: it ends there and is recorded that far.
    /// </remarks>
    public static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(400);

    /// <summary>How long a screen may go on being measured before it is stopped and written as it stands</summary>
    public static readonly TimeSpan Cap = TimeSpan.FromSeconds(60);

    /// <summary>How often the open screen is asked whether it has settled</summary>
    public static readonly TimeSpan Every = TimeSpan.FromMilliseconds(100);

    private readonly ScreenLoadLog _log;
    private readonly TimeProvider _clock;

    private readonly object _gate = new();
    /// <summary>
    /// Tokens map to the Load id, not the Load, so a late reply cannot touch a newer wait.
    /// </summary>
    private readonly Dictionary<long, long> _flights = [];   // token → the screen it left for
    private long _nextToken;
    private long _nextLoad;

    private Load? _load;
    private ITimer? _timer;
    /// <summary>
    /// True at start and after sign-out, so the first landing after sign-in is named OpeningScreen.
    /// </summary>
    private bool _nextIsOpening = true;

    public ScreenLoadTimer(ScreenLoadLog log, TimeProvider? clock = null)
    {
        _log = log;
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>The screen it is timing right now</summary>
    public string? Timing { get { lock (_gate) return _load?.Screen; } }

    /// <summary>Starts the next wait the user has had to sit through</summary>
    /// <remarks>
    /// The opening is kept whole: a screen landing while the opening is still being timed does not
    /// end it, so the opening covers everything up to the first screen being ready.
    /// </remarks>
    public void Arrived(string screen)
    {
        ScreenLoadTimer.Finished? ended = null;
        lock (_gate)
        {
            // While the opening is being timed, later landings neither end it nor start a new
            // wait.
            if (_load?.Opening == true) return;

            // What was being waited on is closed before the next is started.
            var now = _clock.GetUtcNow();
            ended = _load is { } was
                ? (was.Out > 0 ? was.Finish(now, leftEarly: true)          // went again before it had landed
                               : was.Finish(was.LastLanded, leftEarly: false))
                : null;

            _load = new Load(++_nextLoad, _nextIsOpening ? OpeningScreen : screen, now, _nextIsOpening);
            _nextIsOpening = false;
            Arm();
        }
        // Recorded outside the lock, since the log takes its own lock and may start a send.
        if (ended is { } finished) Count(finished);
    }

    /// <summary>The wait being timed is not counted</summary>
    public void Cancel()
    {
        // The timer keeps running; the next Tick sees no load and stops it.
        lock (_gate) _load = null;
    }

    /// <summary>The sign-in page is not a screen; and what was waited for before it is not opening it either</summary>
    public void SignedOut()
    {
        lock (_gate)
        {
            _load = null;
            // Whatever page lands once this user is signed in again is the opening again.
            _nextIsOpening = true;
        }
    }

    /// <summary>Went to the server</summary>
    public long Left(string Method, string Route)
    {
        lock (_gate)
        {
            // A token is returned even with no screen being timed; its Landed is then ignored.
            var token = ++_nextToken;

            // The call is counted under the screen it went out for.
            if (_load is { } load)
            {
                _flights[token] = load.Id;
                load.Leave(_clock.GetUtcNow());
            }
            return token;
        }
    }

    /// <summary>Any response was given</summary>
    public void Landed(long token)
    {
        lock (_gate)
        {
            // What left for a wait already ended is none of this one.
            if (_flights.Remove(token, out var load) && _load is { } timing && timing.Id == load)
                timing.Land(_clock.GetUtcNow());
        }
    }

    /// <summary>Looks at the open screen, and only while there is one</summary>
    /// <remarks>
    /// A screen ends once no call has been out for <see cref="Quiet"/>, or once it has been timed
    /// for <see cref="Cap"/>. With no screen open the timer is stopped.
    /// </remarks>
    public void Tick()
    {
        ScreenLoadTimer.Finished? ended = null;

        lock (_gate)
        {
            // Stopping here is what keeps the timer from ticking while nothing is open.
            if (_load is not { } load) { _timer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan); return; }

            var now = _clock.GetUtcNow();
            // Quiet is measured from the last reply, so a wait with replies at 100 and 900 ms ends
            // at 900 once 1300 passes.
            ended = load.Out == 0 && now - load.LastLanded >= ScreenLoadTimer.Quiet
                ? load.Finish(load.LastLanded, leftEarly: false)
                : now - load.Started >= ScreenLoadTimer.Cap
                    ? load.Finish(load.Started + ScreenLoadTimer.Cap, leftEarly: false)
                    : null;
            if (ended is not null) _load = null;
        }
        if (ended is { } finished) Count(finished);
    }

    public void Dispose() => _timer?.Dispose();

    private void Arm()
    {
        // Created once and reused; each Arm restarts the period from now.
        _timer ??= _clock.CreateTimer(_ => Tick(), null, Timeout.InfiniteTimeSpan,
                                      Timeout.InfiniteTimeSpan);
        _timer.Change(ScreenLoadTimer.Every, ScreenLoadTimer.Every);
    }

    private void Count(ScreenLoadTimer.Finished f)
    {
        // Record can throw; the timer thread and navigation must not.
        try { _log.Record(f.Screen, f.Ms, f.ServerMs, f.Calls, f.LeftEarly); }
        catch
        {
            // What a screen costs the user is not something to fail a screen for.
        }
    }

    /// <summary>What a wait comes to, mutable while it is being waited through</summary>
    private sealed class Load
    {
        public Load(long id, string screen, DateTimeOffset started, bool opening)
        {
            Id = id;
            Opening = opening;
            Screen = screen;
            Started = started;
            LastLanded = started;
        }

        public long Id { get; }
        public bool Opening { get; }
        public string Screen { get; }
        public DateTimeOffset Started { get; }
        public DateTimeOffset LastLanded { get; private set; }
        public int Out { get; private set; }
        public int Calls { get; private set; }

        private DateTimeOffset _busySince;
        private TimeSpan _server;

        public void Leave(DateTimeOffset now)
        {
            // Server time is counted from the first call out, so overlapping calls are not counted
            // twice.
            if (Out == 0) _busySince = now;
            Out++;
            Calls++;
        }

        public void Land(DateTimeOffset now)
        {
            // A reply with nothing outstanding is ignored so Out never goes negative.
            if (Out == 0) return;

            Out--;
            LastLanded = now;
            if (Out == 0) _server += now - _busySince;
        }

        public ScreenLoadTimer.Finished Finish(DateTimeOffset at, bool leftEarly)
        {
            // Calls still out at the end count as server time up to the cut, e.g. busy since 2 s
            // and cut at 5 s adds 3 s.
            var server = _server + (Out > 0 && at > _busySince ? at - _busySince : TimeSpan.Zero);
            // A load with nothing asked of the server in it is not the user sitting through a wait,
            // unless the user left it early. Server time is never more than the wait itself.
            var ms = Calls == 0 && !leftEarly ? 0 : Ms(at - Started);
            return new ScreenLoadTimer.Finished(Screen, ms, Math.Min(Ms(server), ms), Calls, leftEarly);
        }

        private static int Ms(TimeSpan span) => (int)Math.Clamp(span.TotalMilliseconds, 0, int.MaxValue);
    }

    /// <summary>A wait made countable</summary>
    private readonly record struct Finished(string Screen, int Ms, int ServerMs, int Calls, bool LeftEarly);
}
