using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// One "try now" press and the checking state it puts on every Try now button, so a press shows that it took, and
/// so a second press while one check is already running does not start another.
/// </summary>
public sealed class TryNowGate
{
    /// <summary>How long the panel stays on "Checking..." at least, so a check is seen to have run.</summary>
    public static readonly TimeSpan MinimumShown = EvtaRel.UI.Services.SaveStatus.SaveStatusState.MinimumShown;

    readonly IConnectionState _connection;
    readonly TimeProvider _clock;
    readonly ILogger<TryNowGate>? _logger;
    readonly Lock _gate = new();
    Task? _running;

    public TryNowGate(IConnectionState connection, TimeProvider? clock = null, ILogger<TryNowGate>? logger = null)
    {
        _connection = connection;
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
    }

    /// <summary>Whether a check is running now.</summary>
    public bool IsChecking { get { lock (_gate) return _running is not null; } }

    /// <summary>Raised when <see cref="IsChecking"/> changes.</summary>
    public event Action? Changed;

    /// <summary>
    /// Runs one check, at least as long as <see cref="MinimumShown"/>, raising <see cref="Changed"/> as the state
    /// changes. A press while a check is already running gets that check rather than starting another.
    /// </summary>
    public Task TryAsync()
    {
        TaskCompletionSource done;
        lock (_gate)
        {
            // A second press shares the running check, so no two checks ever overlap.
            if (_running is { } running) return running;
            // Continuations run asynchronously so awaiting callers do not resume inside RunAsync's
            // finally.
            done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _running = done.Task;
        }
        // Raised outside the lock so subscribers can read IsChecking without deadlock.
        Raise();
        _ = RunAsync(done);
        return done.Task;
    }

    async Task RunAsync(TaskCompletionSource done)
    {
        try
        {
            // The delay runs beside the check, so a fast check still shows Checking for
            // MinimumShown; the clock allows a test to advance it.
            await Task.WhenAll(CheckAsync(), Task.Delay(MinimumShown, _clock)).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Try now's wait failed");
        }
        finally
        {
            // Cleared before completion, so a caller resumed by the task can press again and start
            // a fresh check.
            lock (_gate) _running = null;
            Raise();
            done.TrySetResult();
        }
    }

    async Task CheckAsync()
    {
        // Failures are logged and kept from the task, so every press completes normally.
        try { await _connection.TryNowAsync().ConfigureAwait(false); }
        catch (Exception ex) { _logger?.LogDebug(ex, "Try now failed outright"); }
    }

    void Raise()
    {
        try { Changed?.Invoke(); }
        catch (Exception ex) { _logger?.LogWarning(ex, "A Try now subscriber failed"); }
    }
}
