using System.Net;
using Polly;
using Polly.CircuitBreaker;
using Raldalio.Application.DTOs.Maintenance;

namespace Raldalio.Client;

/// <summary>
/// The one circuit breaker every call to Raldalio passes through: after
/// <see cref="HttpConfig.CircuitBreaker.FailuresBeforeBreak"/> failures in a row (no connection,
/// or a server fault that is not a maintenance refusal) calls fail at once for
/// <see cref="HttpConfig.CircuitBreaker.BreakDurationSeconds"/> seconds. Opening is told to the
/// connectivity observer, where there is one.
/// </summary>
public sealed class ApiCircuitBreaker
{
    private readonly IConnectivityObserver? _observer;

    public ApiCircuitBreaker(IConnectivityObserver? observer = null)
    {
        _observer = observer;
        Policy = Polly.Policy<HttpResponseMessage>
            .Handle<HttpRequestException>()
            .OrResult(IsFault)
            .CircuitBreakerAsync(
                HttpConfig.CircuitBreaker.FailuresBeforeBreak,
                TimeSpan.FromSeconds(HttpConfig.CircuitBreaker.BreakDurationSeconds),
                onBreak: (outcome, _) => _observer?.CircuitOpened(EndingOf(outcome)),
                onReset: () => { });
    }

    /// <summary>The policy the HTTP pipeline adds.</summary>
    public AsyncCircuitBreakerPolicy<HttpResponseMessage> Policy { get; }

    /// <summary>Whether the circuit is letting calls through.</summary>
    public CircuitState State => Policy.CircuitState;

    /// <summary>A server fault counts; a refusal for planned maintenance is the server answering on purpose.</summary>
    private static bool IsFault(HttpResponseMessage response)
        => (int)response.StatusCode >= 500 && !MaintenanceRefusal.IsRefusal(response);

    private static RequestEnding EndingOf(DelegateResult<HttpResponseMessage> outcome)
        => outcome.Exception is not null ? RequestEnding.TransportFailed
            : ConnectivityHandler.IsGatewayPage(outcome.Result) ? RequestEnding.GatewayPage
            : outcome.Result.StatusCode == HttpStatusCode.GatewayTimeout ? RequestEnding.TimedOut
            : RequestEnding.Answered;
}
