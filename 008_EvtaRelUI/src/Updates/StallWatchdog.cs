namespace EvtaRel.UI.Updates;

/// <summary>
/// Cancels a fetch that goes without reporting progress for longer
/// than its limit. Every report re-arms the clock, so a slow but
/// advancing fetch goes on.
/// </summary>
/// <remarks>
/// Each reported value is passed on to the inner progress handler
/// unchanged.
/// </remarks>
public sealed class StallWatchdog : IProgress<int>, IDisposable
{
    private readonly CancellationTokenSource _stalled;
    private readonly TimeSpan _limit;
    private readonly IProgress<int>? _inner;

    /// <summary>
    /// Wraps the fetch about to start. The deadline is built on the
    /// supplied <see cref="TimeProvider"/>, so a test can advance it
    /// deterministically; production callers omit it and get the
    /// system clock.
    /// </summary>
    public StallWatchdog(TimeSpan limit, IProgress<int>? inner = null, TimeProvider? time = null)
    {
        _limit = limit;
        _inner = inner;
        // The first deadline is armed at construction, so the limit runs from the moment the
        // watchdog is built even if no report ever comes.
        _stalled = new CancellationTokenSource(limit, time ?? TimeProvider.System);
    }

    /// <summary>What the fetch watches for cancellation.</summary>
    public CancellationToken Token => _stalled.Token;

    /// <summary>True once the fetch went silent for longer than the limit.</summary>
    public bool HasStalled => _stalled.IsCancellationRequested;

    /// <inheritdoc/>
    public void Report(int value)
    {
        // Report can arrive after Dispose through a queued Progress callback; re-arming a disposed
        // source throws, and that is ignored so the report still passes on.
        try { _stalled.CancelAfter(_limit); }
        catch (ObjectDisposedException) { }

        _inner?.Report(value);
    }

    /// <inheritdoc/>
    public void Dispose() => _stalled.Dispose();
}
