namespace EvtaRel.UI.Services;

/// <summary>
/// Decides, once, that this window's life is over. Watchers use
/// <see cref="Closed"/>; calling <see cref="End"/> makes it fire.
/// </summary>
/// <remarks>
/// <see cref="End"/> may be called more than once; cancelling an
/// already-cancelled source is a no-op.
/// </remarks>
public sealed class WindowLifetime
{
    /// <summary>
    /// One source for the window's whole life; it is never reset, so once closed it stays closed.
    /// </summary>
    private readonly CancellationTokenSource _closed = new();

    public bool HasClosed => _closed.IsCancellationRequested;

    public CancellationToken Closed => _closed.Token;

    /// <remarks>
    /// Failures thrown by registrations are collected as an aggregate;
    /// they are swallowed rather than allowed to stop the window going.
    /// </remarks>
    public void End()
    {
        try
        {
            // Runs every registration on this thread before returning, so watchers see the close
            // before End returns.
            _closed.Cancel();
        }
        catch (AggregateException)
        {
        }
    }
}
