/*
 * Tracks which user-facing calls are in flight: before sending, it registers the call with
 * ICallFlight and gets a token, and once the send finishes, succeeds or throws, it lands that
 * token. Probes, calls made inside a BehindTheScreen scope and background routes are not tracked,
 * and tracking errors never disturb the request.
 */
using System.Net.Http;

namespace Raldalio.Client;

public sealed class CallFlightHandler : DelegatingHandler
{
    private readonly ICallFlight flight;

    public CallFlightHandler(ICallFlight flight)
    {
        this.flight = flight;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        long? token = Leave(request);
        try
        {
            return await base.SendAsync(request, cancellationToken);
        }
        finally
        {
            if (token is long entry) Land(entry);
        }
    }

    private long? Leave(HttpRequestMessage request)
    {
        try
        {
            if (SendRules.IsProbe(request) || BehindTheScreen.IsActive) return null;
            string route = RouteTemplate.For(request.RequestUri);
            return IsBackground(request.Method.Method, route) ? null : flight.Left(request.Method.Method, route);
        }
        catch
        {
            // A failure while registering just leaves the call untracked, and nothing is landed
            // for it.
            return null;
        }
    }

    private void Land(long token)
    {
        try
        {
            flight.Landed(token);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Route checks ignore case but verbs are compared exactly, so they must be uppercase; GET
    /// api/me/reminders is background while POST to it is not, and any route ending in /heartbeat
    /// is, whatever the verb.
    /// </summary>
    public static bool IsBackground(string method, string route)
    {
        if (route.StartsWith("api/activity/", StringComparison.OrdinalIgnoreCase) ||
            route.StartsWith("api/version/", StringComparison.OrdinalIgnoreCase))
            return true;

        if (method == "POST" && string.Equals(route, "api/crashreports", StringComparison.OrdinalIgnoreCase))
            return true;

        if (string.Equals(route, "api/faults/watch", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(route, "api/app-feedback/watch", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(route, "api/maintenance/status", StringComparison.OrdinalIgnoreCase) ||
            route.EndsWith("/heartbeat", StringComparison.OrdinalIgnoreCase))
            return true;

        return method == "GET" && string.Equals(route, "api/me/reminders", StringComparison.OrdinalIgnoreCase);
    }
}
