using Microsoft.Extensions.Http;

namespace Raldalio.Client.Offline.Items;

// Reads the server's own clock off every answer the app's client gets,
// from the Date header, skipping a gateway's sign-in page.
public sealed class HeldServerTimeHandler(HeldServerTime time) : DelegatingHandler {
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) {
        var response = await base.SendAsync(request, ct).ConfigureAwait(false);
        // Reading the clock must never break the call; the response is returned whatever the
        // header holds.
        try {
            // A gateway's sign-in page carries the gateway's clock, not the server's, so it is
            // skipped.
            if (response.Headers.Date is { } date && !ConnectivityHandler.IsGatewayPage(response)) {
                time.Saw(date.UtcDateTime);
            }
        } catch {
            // a bad Date header is not worth failing the request over
        }
        return response;
    }
}

// Adds the handler above to the named API client, so no consumer has to
// wire it.
public sealed class HeldServerTimeFilter(HeldServerTime time) : IHttpMessageHandlerBuilderFilter {
    public static string ClientName { get; } = "RaldalioApiClient";

    public Action<HttpMessageHandlerBuilder> Configure(Action<HttpMessageHandlerBuilder> next) {
        ArgumentNullException.ThrowIfNull(next);
        return builder => {
            // The chain is built first, then this handler goes in at position 0, outermost of the
            // added handlers, so it sees every response the others pass back.
            next(builder);
            // Only the named API client gets the handler; other clients built by the same factory
            // are left as they are.
            if (string.Equals(builder.Name, ClientName, StringComparison.Ordinal)) {
                builder.AdditionalHandlers.Insert(0, new HeldServerTimeHandler(time));
            }
        };
    }
}
