/*
 * Times each non-probe call and reports how it ended, its elapsed milliseconds and its attempt
 * count to ICallHealth. It puts a fresh CallTries counter on the request, which CallTries.Tried
 * raises, so one report can cover every attempt.
 */
using System;
using System.Diagnostics;
using System.Net.Http;

namespace Raldalio.Client;

public sealed class CallHealthHandler : DelegatingHandler
{
    private readonly ICallHealth health;

    public CallHealthHandler(ICallHealth health)
    {
        this.health = health;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        if (SendRules.IsProbe(request)) return await base.SendAsync(request, cancellationToken);

        CallTries.StrongBox tries = CallTries.Begin(request);
        long started = Stopwatch.GetTimestamp();
        try
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
            // A response is reported only once an attempt was counted; status 500 and above counts
            // as a server error.
            if (tries.Value > 0)
                Tell(response.StatusCode >= System.Net.HttpStatusCode.InternalServerError
                    ? CallEnd.ServerError : CallEnd.Answered, started, tries.Value);
            return response;
        }
        catch (ConnectivityException ex) when (ex.Kind <= ConnectivityKind.OutcomeUnknown)
        {
            // Connectivity failures of kind up to OutcomeUnknown report as a timeout or server
            // error; exceptions neither clause catches propagate unreported.
            Tell(ex.TimedOut ? CallEnd.TimedOut : CallEnd.ServerError, started, tries.Value);
            throw;
        }
        catch (HttpRequestException)
        {
            Tell(CallEnd.NetworkError, started, tries.Value);
            throw;
        }
    }

    private void Tell(CallEnd end, long started, int tries)
    {
        try
        {
            // Clamped so a very long call cannot overflow the int.
            int millis = (int)Math.Min(int.MaxValue, Stopwatch.GetElapsedTime(started).TotalMilliseconds);
            health.Ended(end, millis, tries);
        }
        catch
        {
        }
    }
}
