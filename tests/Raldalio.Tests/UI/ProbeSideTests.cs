/*
 * Checks that when a probe gets a server error back, ConnectionMonitor names the side as
 * NotAnswering. A hand-set clock lets the test move time past the monitor's Dwell, and a handler
 * gives every request the same status with an empty JSON object.
 */
using System.Net;
using EvtaRel.UI.Services.Connectivity;
using Raldalio.Client;

namespace Raldalio.Tests.UI;

// A probe step ends as ProbeClient tells it, and ConnectionMonitor names the side from that ending.
public class ProbeSideTests
{
    /// <summary>
    /// A TimeProvider whose current time is only what the test sets in Now. Only GetUtcNow is
    /// overridden.
    /// </summary>
    private sealed class Later : TimeProvider
    {
        public DateTimeOffset Now = DateTimeOffset.UtcNow;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    private sealed class Answers(HttpStatusCode status) : HttpMessageHandler
    {
        /// <summary>
        /// Every request gets the same status and a "{}" JSON body, whatever its path.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent("{}", System.Text.Encoding.UTF8, "application/json") });
    }

    [Fact]
    public async Task A_probe_the_server_answers_with_an_error_reads_as_not_answering()
    {
        var clock = new Later();
        var probe = new ProbeClient(new HttpClient(new Answers(HttpStatusCode.InternalServerError)) { BaseAddress = new Uri("http://raldalio.test/") }, new SessionStorage());
        using var monitor = new ConnectionMonitor(probe, clock: clock);
        // The clock moves forward by exactly ConnectionMonitor.Dwell before the failure is
        // observed, so any wait the monitor keeps since it was created has passed.
        clock.Now += ConnectionMonitor.Dwell;
        // A transport failure on an ordinary request is reported to the monitor. TryNowAsync then
        // runs the probe through ProbeClient.
        monitor.Observe(new RequestOutcome(RequestEnding.TransportFailure, "api/people"));
        await monitor.TryNowAsync();

        // A 500 answer counts as the server not answering.
        Assert.Equal(ConnectionSide.NotAnswering, monitor.Side);
    }
}
