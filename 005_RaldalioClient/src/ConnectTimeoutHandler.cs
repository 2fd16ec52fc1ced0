using System.Net.Http;

namespace Raldalio.Client;

/// <summary>
/// Turns a cancellation that did not come from the caller's token — a connect attempt
/// that timed out — into an <see cref="HttpRequestException"/> with
/// <see cref="HttpRequestError.ConnectionError"/>, so it is read as a request that
/// never left the machine.
/// </summary>
public sealed class ConnectTimeoutHandler : DelegatingHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                 CancellationToken cancellationToken)
    {
        try
        {
            return await base.SendAsync(request, cancellationToken);
        }
        catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Classed the same as a connection refused: never sent.
            throw new HttpRequestException(HttpRequestError.ConnectionError,
                "Raldalio did not accept a connection in time.", ex);
        }
    }
}
