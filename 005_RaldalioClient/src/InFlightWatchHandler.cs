using System.Net.Http;

namespace Raldalio.Client;

/// <summary>
/// Tells the connectivity observer when a watched request is handed to the server and
/// when it has ended, so the observer knows what is in flight. Every attempt is counted
/// first, watched or not.
/// </summary>
public sealed class InFlightWatchHandler : DelegatingHandler
{
    private readonly IConnectivityObserver? _observer;

    public InFlightWatchHandler(IConnectivityObserver? observer = null) => _observer = observer;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                 CancellationToken cancellationToken)
    {
        // Every attempt that reaches this handler is counted.
        CallTries.Tried(request);

        if (_observer is null || !SendRules.IsWatched(request))
            return await base.SendAsync(request, cancellationToken);

        // Created once so Started and Ended receive the same instance.
        var flight = new RequestFlight(request.RequestUri);
        Tell(o => o.Started(flight));
        try
        {
            return await base.SendAsync(request, cancellationToken);
        }
        finally
        {
            // In finally, so Ended follows Started on every outcome, including exceptions and
            // cancellation.
            Tell(o => o.Ended(flight));
        }
    }

    private void Tell(Action<IConnectivityObserver> tell)
    {
        try
        {
            // Only reached once the observer was checked non-null in SendAsync.
            tell(_observer!);
        }
        catch
        {
        }
    }
}
