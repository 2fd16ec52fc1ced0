namespace Raldalio.Client;

/// <summary>
/// A handler that keeps one inner connection handler until a renewal is asked for, then builds
/// a fresh one. The old one is disposed only after a delay, so an answer that is still in flight
/// is never chopped off.
/// </summary>
public sealed class RenewingHttpHandler : HttpMessageHandler
{
    private readonly Func<HttpMessageHandler> _make;
    private readonly ConnectionRenewal? _renewal;
    private HttpMessageInvoker _current;
    private HttpMessageHandler _currentHandler;
    private int _generation;
    private bool _disposed;

    /// How long a replaced connection is kept before it is disposed.
    public static readonly TimeSpan Retire = TimeSpan.FromMinutes(2);

    /// Gate the connection object itself is swapped under.
    private readonly object _gate = new();

    public RenewingHttpHandler(Func<HttpMessageHandler> make, ConnectionRenewal? renewal)
    {
        _make = make;
        _renewal = renewal;
        // Starts at the shared counter's present value, so a renewal made before this handler
        // existed does not force an immediate rebuild.
        _generation = renewal?.Generation ?? 0;
        _currentHandler = make();
        _current = new HttpMessageInvoker(_currentHandler, disposeHandler: true);
    }

    /// The inner handler currently in use, renewed first if a renewal is pending.
    public HttpMessageHandler Current
    {
        get
        {
            // Called for its side effect: a pending renewal is applied before the handler is read.
            Invoker();
            lock (_gate)
            {
                return _currentHandler;
            }
        }
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        => Invoker().SendAsync(request, cancellationToken);

    private HttpMessageInvoker Invoker()
    {
        // Without a shared counter the first connection is kept for the handler's whole life.
        if (_renewal is null)
        {
            return _current;
        }

        // Read outside the lock; only a change in the value leads to a rebuild, so the common path
        // returns at once.
        var generation = _renewal.Generation;
        lock (_gate)
        {
            // Once disposed, no new handler is built; the old invoker is handed back as it stands.
            if (generation == _generation || _disposed)
            {
                return _current;
            }

            // Kept apart from the swap so that requests already running on it can finish.
            var discard = _current;
            _currentHandler = _make();
            _current = new HttpMessageInvoker(_currentHandler, disposeHandler: true);
            // Jumps straight to the value just read, so several renewals in a row cost one
            // rebuild, not one each.
            _generation = generation;
            // Not awaited: the swap must not block the caller for the two minute delay.
            RetireAsync(discard);
            return _current;
        }
    }

    /// A request may still be running on the connection being swapped out, so it is not disposed
    /// at once but after <see cref="Retire"/>.
    private static async Task RetireAsync(HttpMessageInvoker old)
    {
        try
        {
            await Task.Delay(Retire).ConfigureAwait(continueOnCapturedContext: false);
        }
        finally
        {
            // In finally, so the old invoker, and with it its handler through disposeHandler, is
            // disposed however the delay ends.
            old.Dispose();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            lock (_gate)
            {
                // Set under the same lock as the swap, so Invoker cannot build a new handler after
                // this point.
                _disposed = true;
                // Only the current invoker is disposed here; one already being retired is disposed
                // by its own delayed task.
                _current.Dispose();
            }
        }

        base.Dispose(disposing);
    }
}
