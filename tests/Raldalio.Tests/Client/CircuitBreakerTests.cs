/*
 * Checks the shared API circuit breaker by feeding responses straight to its policy. A run of
 * server faults as long as the configured threshold opens it. Refusals marked as maintenance do
 * not count, and a good answer in between resets the count.
 */
using System.Net;
using System.Text;
using Polly.CircuitBreaker;
using Raldalio.Client;

namespace Raldalio.Tests.Client;

/// <summary>The one circuit breaker: server faults in a row open it; a planned maintenance refusal does not.</summary>
public class CircuitBreakerTests
{
    private static HttpResponseMessage Fault() => new(HttpStatusCode.InternalServerError);

    /// <summary>
    /// A 503 that carries X-Raldalio-Code MAINTENANCE, the mark that stops the breaker from
    /// counting it as a fault.
    /// </summary>
    private static HttpResponseMessage Maintenance()
    {
        var response = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
        {
            Content = new StringContent("{}", Encoding.UTF8, "application/json"),
        };
        response.Headers.Add("X-Raldalio-Code", "MAINTENANCE");
        return response;
    }

    [Theory]
    [InlineData(false, CircuitState.Open)]
    [InlineData(true, CircuitState.Closed)]
    public async Task Five_faults_in_a_row_open_it_but_maintenance_refusals_do_not(bool maintenance, CircuitState after)
    {
        // Each test makes its own breaker, so counts from one test never carry into another.
        var breaker = new ApiCircuitBreaker();
        for (var i = 0; i < HttpConfig.CircuitBreaker.FailuresBeforeBreak; i++)
            await breaker.Policy.ExecuteAsync(() => Task.FromResult(maintenance ? Maintenance() : Fault()));

        Assert.Equal(after, breaker.State);
    }

    [Fact]
    public async Task An_answer_between_faults_starts_the_count_again()
    {
        var breaker = new ApiCircuitBreaker();
        // Stops one fault short of the threshold. The OK that follows resets the count, so the
        // final fault is counted as the first again and the circuit stays closed.
        for (var i = 0; i < HttpConfig.CircuitBreaker.FailuresBeforeBreak - 1; i++)
            await breaker.Policy.ExecuteAsync(() => Task.FromResult(Fault()));
        await breaker.Policy.ExecuteAsync(() => Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)));
        await breaker.Policy.ExecuteAsync(() => Task.FromResult(Fault()));

        Assert.Equal(CircuitState.Closed, breaker.State);
    }
}
