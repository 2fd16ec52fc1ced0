using Microsoft.Extensions.Logging;

namespace Raldalio.Client;

/// <summary>Which turn a request waits for while the gate releases work after a return.</summary>
public enum ReturnTurn
{
    /// <summary>What the person has open; released first.</summary>
    Screen,
    /// <summary>Work nobody is waiting on; released after the screen's reads.</summary>
    Background
}

/// <summary>The device's place around an outage of Raldalio.</summary>
public enum ReturnStage
{
    /// <summary>Every send goes through.</summary>
    Open,
    /// <summary>Cut off: waiting requests stop at once, and only api/health is looked at, on a
    /// spacing that grows longer with each attempt.</summary>
    CutOff,
    /// <summary>Raldalio answers again; the screen's reads and then background work are
    /// released at drawn moments.</summary>
    Returning
}

/// <summary>
/// Holds requests while Raldalio is unreachable and spreads the return over moments drawn per
/// device, so that devices coming back together do not all hit the server at once. A planned
/// restart can be announced ahead of time; its cut-off holds until Raldalio has been seen down
/// or <see cref="PlannedHoldAtMost"/> has passed.
/// </summary>
public sealed class ReturnGate : IDisposable
{
    /// <summary>The screen's reads go out at a moment drawn within <see cref="ScreenSpread"/>
    /// of the return; background work at a further moment drawn within
    /// <see cref="BackgroundSpread"/> after that.</summary>
    public static readonly TimeSpan ScreenSpread = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Background work never goes out before the screen's reads: its moment is drawn on top of the
    /// screen's moment, so the whole return ends within 60 seconds of the answer.
    /// </summary>
    public static readonly TimeSpan BackgroundSpread = TimeSpan.FromSeconds(30);

    /// <summary>The first look happens a few seconds into the cut-off, then the spacing
    /// doubles, capped at <see cref="LookAtMost"/>, each with ±30% jitter.</summary>
    public static readonly TimeSpan FirstLook = TimeSpan.FromSeconds(3);
    /// <summary>
    /// With the doubling from 3 seconds the cap is reached at the third attempt: 3, 6, 12, then 20
    /// seconds from there on.
    /// </summary>
    public static readonly TimeSpan LookAtMost = TimeSpan.FromSeconds(20);
    /// <summary>
    /// A fraction either way: a 20-second spacing becomes anywhere from 14 to 26 seconds.
    /// </summary>
    public const double LookJitter = 0.3;

    /// <summary>How long a planned cut-off waits to see Raldalio down before an answering
    /// health check is allowed to end it.</summary>
    public static readonly TimeSpan PlannedHoldAtMost = TimeSpan.FromMinutes(2);

    private readonly Func<CancellationToken, Task<bool>> _serverAnswers;
    private readonly TimeProvider _clock;
    private readonly Func<double> _draw;
    private readonly Microsoft.Extensions.Logging.ILogger<ReturnGate>? _logger;
    private readonly Lock _lock = new();
    private readonly CancellationTokenSource _stop = new();
    private ReturnStage _stage = ReturnStage.Open;
    /// <summary>
    /// Only meaningful while the stage is Returning; both moments are drawn afresh at each return.
    /// </summary>
    private DateTimeOffset _screenAt;
    private DateTimeOffset _backgroundAt;

    // Whether the look task is running; only one runs at a time.
    private bool _looking;

    // The announced restart, and the timer that cuts off at it.
    private DateTimeOffset? _announcedAt;
    private ITimer? _announcedTimer;

    /// <summary>The cut-off was entered at an announced restart, and Raldalio has not been
    /// seen down yet.</summary>
    private bool _planned;
    private DateTimeOffset _plannedSince;
    private bool _seenDown;

    /// <summary>When the device last came back from a cut-off.</summary>
    private DateTimeOffset? _lastBackAt;

    /// <summary>When a health answer was last reported from outside the look.</summary>
    private DateTimeOffset _lastReadingAt = DateTimeOffset.MinValue;

    /// <summary>
    /// Completed and replaced on every stage change, so each waiter wakes once and then picks up
    /// the new task.
    /// </summary>
    private TaskCompletionSource _changed = NewSignal();

    public ReturnGate(
        Func<CancellationToken, Task<bool>> serverAnswers,
        TimeProvider? clock = null,
        Func<double>? draw = null,
        Microsoft.Extensions.Logging.ILogger<ReturnGate>? logger = null)
    {
        _serverAnswers = serverAnswers ?? throw new ArgumentNullException(nameof(serverAnswers));
        _clock = clock ?? TimeProvider.System;
        // The draw is expected in [0, 1]; Draw() clamps anything else and turns NaN into 0.
        _draw = draw ?? Random.Shared.NextDouble;
        _logger = logger;
    }

    /// <summary>The device's current stage.</summary>
    public ReturnStage Stage
    {
        get
        {
            lock (_lock)
            {
                // Reading the stage can itself open a finished return, which is why even getters
                // take the lock.
                return StageNow(_clock.GetUtcNow());
            }
        }
    }

    /// <summary>When the screen's reads may go out, while the return is in progress.</summary>
    public DateTimeOffset? ScreenAt
    {
        get
        {
            lock (_lock)
            {
                return StageNow(_clock.GetUtcNow()) == ReturnStage.Returning ? _screenAt : null;
            }
        }
    }

    /// <summary>When the background reads may go out, while the return is in progress.</summary>
    public DateTimeOffset? BackgroundAt
    {
        get
        {
            lock (_lock)
            {
                return StageNow(_clock.GetUtcNow()) == ReturnStage.Returning ? _backgroundAt : null;
            }
        }
    }

    /// <summary>The gate is cut off for an announced restart (see <see cref="Announce"/>).</summary>
    public bool Planned
    {
        get
        {
            lock (_lock)
            {
                return StageNow(_clock.GetUtcNow()) == ReturnStage.CutOff && _planned;
            }
        }
    }

    /// <summary>The announced restart that is still ahead, or null if none is.</summary>
    public DateTimeOffset? AnnouncedAt
    {
        get
        {
            lock (_lock)
            {
                // A passed announcement reads as none, even though the field still holds it until
                // the next Announce.
                return _announcedAt is { } at && at > _clock.GetUtcNow() ? at : null;
            }
        }
    }

    /// <summary>Whether the device last came back at or after a moment.</summary>
    public bool BackSince(DateTimeOffset at)
    {
        lock (_lock)
        {
            return _lastBackAt is { } lastBack && lastBack >= at;
        }
    }

    /// <summary>Schedules a cut-off at an announced restart; null withdraws the announcement.
    /// Only a moment still ahead arms the timer.</summary>
    public void Announce(DateTimeOffset? restartAt)
    {
        lock (_lock)
        {
            // Repeating the same moment keeps the running timer instead of restarting it.
            if (_stop.IsCancellationRequested || _announcedAt == restartAt)
            {
                return;
            }

            // The last announcement wins.
            _announcedTimer?.Dispose();
            _announcedTimer = null;
            _announcedAt = restartAt;
            if (restartAt is not { } at)
            {
                return;
            }

            DateTimeOffset now = _clock.GetUtcNow();
            // A moment already passed is recorded but cuts nothing off.
            if (at <= now)
            {
                return;
            }

            _announcedTimer = _clock.CreateTimer(
                _ => PlannedCutOff(at), null, at - now, Timeout.InfiniteTimeSpan);
            Log(Microsoft.Extensions.Logging.LogLevel.Information,
                "Raldalio announced a planned restart in {Seconds:F0}s; this app stops sending then",
                (at - now).TotalSeconds);
        }
    }

    private void PlannedCutOff(DateTimeOffset at)
    {
        lock (_lock)
        {
            // A withdrawal, or a newer announcement, must not be cut off by this timer.
            if (_stop.IsCancellationRequested || _announcedAt != at)
            {
                return;
            }

            _planned = true;
            _plannedSince = _clock.GetUtcNow();
            _seenDown = false;
        }

        // Called after the lock is released, because CutOff takes the lock itself and may start
        // the look.
        CutOff("planned restart");
    }

    /// <summary>Whether a request of this turn must not go out yet.</summary>
    public bool Holds(ReturnTurn turn)
    {
        lock (_lock)
        {
            DateTimeOffset now = _clock.GetUtcNow();
            return StageNow(now) switch
            {
                ReturnStage.Open => false,
                ReturnStage.CutOff => true,
                _ => now < TurnAt(turn)
            };
        }
    }

    /// <summary>Raldalio has stopped answering: enters the cut-off and starts the look if none
    /// is running.</summary>
    public void CutOff(string cause)
    {
        bool lookIsNew;
        lock (_lock)
        {
            if (_stop.IsCancellationRequested)
            {
                return;
            }

            // A repeated cut-off logs and signals once; only the look bookkeeping runs again.
            if (StageNow(_clock.GetUtcNow()) != ReturnStage.CutOff)
            {
                _stage = ReturnStage.CutOff;
                Signal();
                Log(Microsoft.Extensions.Logging.LogLevel.Information,
                    "Cut off from Raldalio ({Cause}); only api/health is looked at until it answers",
                    cause);
            }

            // Decided under the lock so two concurrent cut-offs cannot start two looks.
            lookIsNew = !_looking;
            _looking = true;
        }

        if (lookIsNew)
        {
            // Deliberately not awaited; the look runs until the stage leaves CutOff or the gate is
            // disposed.
            LookAsync();
        }
    }

    /// <summary>Reports the answer of a health check made outside the gate's own look.</summary>
    public void HealthSaid(bool answers)
    {
        Said(answers, byTheLook: false);
    }

    private void Said(bool answers, bool byTheLook)
    {
        if (!answers)
        {
            lock (_lock)
            {
                // A reading from outside the look spares the look its next attempt.
                if (!byTheLook)
                {
                    _lastReadingAt = _clock.GetUtcNow();
                }

                // A failed answer during a planned hold marks the server as seen down, which lets
                // the next good answer end the hold.
                if (_planned)
                {
                    _seenDown = true;
                }
            }

            CutOff("api/health did not answer");
            return;
        }

        lock (_lock)
        {
            DateTimeOffset now = _clock.GetUtcNow();
            if (!byTheLook)
            {
                _lastReadingAt = now;
            }

            // A good answer outside a cut-off changes nothing but the reading time.
            if (_stop.IsCancellationRequested || StageNow(now) != ReturnStage.CutOff)
            {
                return;
            }

            // At an announced restart the server may still answer before it goes down; the
            // cut-off holds until it has been seen down or the hold has passed.
            if (_planned && !_seenDown && now - _plannedSince < PlannedHoldAtMost)
            {
                return;
            }

            _planned = false;
            _lastBackAt = now;
            // Example: draws of 0.5 and 0.2 put the screen at 15 seconds and background at 15 + 6
            // = 21 seconds after the answer.
            _screenAt = now + ScreenSpread * Draw();
            _backgroundAt = _screenAt + BackgroundSpread * Draw();
            _stage = ReturnStage.Returning;
            Signal();
            Log(Microsoft.Extensions.Logging.LogLevel.Information,
                "Raldalio answers again; this app's screen reads go in {ScreenSeconds:F1}s and background work in {BackgroundSeconds:F1}s",
                (_screenAt - now).TotalSeconds, (_backgroundAt - now).TotalSeconds);
        }
    }

    /// <summary>Waits until a request of this turn may go out. True when it may; false when
    /// the gate is cut off.</summary>
    public async Task<bool> WaitForTurnAsync(ReturnTurn turn, CancellationToken cancellationToken = default)
    {
        while (true)
        {
            TimeSpan remaining;
            Task changed;
            lock (_lock)
            {
                DateTimeOffset now = _clock.GetUtcNow();
                switch (StageNow(now))
                {
                    case ReturnStage.Open:
                        return true;
                    case ReturnStage.CutOff:
                        return false;
                }

                // Reached only while Returning.
                DateTimeOffset at = TurnAt(turn);
                if (now >= at)
                {
                    return true;
                }

                remaining = at - now;
                changed = _changed.Task;
            }

            using (CancellationTokenSource waiting =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                // Waits for the turn's moment or for any stage change, whichever comes first, then
                // loops to read the stage again.
                Task delay = Task.Delay(remaining, _clock, waiting.Token);
                await Task.WhenAny(delay, changed).ConfigureAwait(false);
                // Cancels the delay so it does not linger after a stage change woke the wait.
                waiting.Cancel();
                // A caller's cancellation surfaces as an exception, never as a false result.
                cancellationToken.ThrowIfCancellationRequested();
                Observe(delay);
            }
        }
    }

    /// <summary>The turn a request waits for: background inside an
    /// <see cref="InTheBackground"/> scope or for a background route, otherwise the screen's.</summary>
    public static ReturnTurn TurnOf(HttpRequestMessage request)
    {
        if (InTheBackground.IsActive)
        {
            return ReturnTurn.Background;
        }

        try
        {
            // Any failure naming the route gives the screen's turn, so a request is never held
            // longer for being unrecognised.
            string template = RouteTemplate.For(request.RequestUri);
            return CallFlightHandler.IsBackground(request.Method.Method, template)
                ? ReturnTurn.Background
                : ReturnTurn.Screen;
        }
        catch
        {
            return ReturnTurn.Screen;
        }
    }

    /// <summary>The wait before a look: doubling from <see cref="FirstLook"/>, capped at
    /// <see cref="LookAtMost"/>, with <see cref="LookJitter"/> either way.</summary>
    public TimeSpan LookDelay(int attempt) =>
        TimeSpan.FromSeconds(Math.Min(
            FirstLook.TotalSeconds * Math.Pow(2, Math.Min(attempt, 10)),
            LookAtMost.TotalSeconds))
        * (1 + (Draw() * 2 - 1) * LookJitter);

    /// <summary>Stops the look and the announcement's timer and releases every waiting
    /// request.</summary>
    public void Dispose()
    {
        using (_lock.EnterScope())
        {
            if (_stop.IsCancellationRequested)
            {
                return;
            }

            _stop.Cancel();
            _announcedTimer?.Dispose();
            _announcedTimer = null;
            // Opening the stage releases every waiter with true, so disposal never leaves a
            // request waiting.
            _stage = ReturnStage.Open;
            Signal();
        }

        // Disposed outside the lock; a look still running ends through the ObjectDisposedException
        // or cancellation it then meets.
        _stop.Dispose();
    }

    private async Task LookAsync()
    {
        int attempt = 0;
        try
        {
            CancellationToken token = _stop.Token;
            while (true)
            {
                TimeSpan wait = LookDelay(attempt++);
                await Task.Delay(wait, _clock, token).ConfigureAwait(false);
                lock (_lock)
                {
                    if (_stage != ReturnStage.CutOff)
                    {
                        return;
                    }

                    // A reading reported during the wait already answered this attempt.
                    if (_clock.GetUtcNow() - _lastReadingAt < wait)
                    {
                        continue;
                    }
                }

                bool answers;
                try
                {
                    answers = await _serverAnswers(token).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is not OperationCanceledException
                                           || !token.IsCancellationRequested)
                {
                    answers = false;
                }

                Said(answers, byTheLook: true);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        finally
        {
            lock (_lock)
            {
                _looking = false;
                // A cut-off entered while this look was ending still needs a look.
                if (_stage == ReturnStage.CutOff && !_stop.IsCancellationRequested)
                {
                    _looking = true;
                    // Restarted here because CutOff saw _looking still true and started none.
                    _ = LookAsync();
                }
            }
        }
    }

    private ReturnStage StageNow(DateTimeOffset now)
    {
        // A return whose background moment has passed opens when next asked about.
        if (_stage == ReturnStage.Returning && now >= _backgroundAt)
        {
            _stage = ReturnStage.Open;
            Signal();
        }

        return _stage;
    }

    private DateTimeOffset TurnAt(ReturnTurn turn) =>
        turn == ReturnTurn.Background ? _backgroundAt : _screenAt;

    private double Draw()
    {
        double draw = _draw();
        return double.IsNaN(draw) ? 0 : Math.Clamp(draw, 0, 1);
    }

    private void Log(Microsoft.Extensions.Logging.LogLevel level, string message, params object?[] args)
    {
        try { _logger?.Log(level, message, args); } catch { }
    }

    private void Signal()
    {
        TaskCompletionSource previous = _changed;
        _changed = NewSignal();
        // Completed after the swap so continuations that re-read _changed see the new signal.
        previous.TrySetResult();
    }

    private static TaskCompletionSource NewSignal() =>
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>Observes a faulted delay so its exception does not go unobserved.</summary>
    private static void Observe(Task delay)
    {
        delay.ContinueWith(
            t => t.Exception,
            CancellationToken.None,
            TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled
                | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }
}
