using Polly;
using Polly.Timeout;

namespace Raldalio.Client;

/// <summary>
/// Shared HTTP configuration for consistent timeouts and retry policies.
/// </summary>
public static class HttpConfig
{
    /// <summary>
    /// Default timeout applied to all requests.
    /// </summary>
    public const int TimeoutSeconds = 30;

    /// <summary>
    /// Extended timeout for user-initiated file uploads and downloads.
    /// </summary>
    public const int FileTransferTimeoutSeconds = 300;

    /// <summary>
    /// Ceiling for one Assist attempt, ticket to closure, polled at
    /// <see cref="AssistPollSeconds"/>.
    /// </summary>
    /// <remarks>
    /// Each poll is its own GET, so the request timeout applies per call.
    /// </remarks>
    public const int AssistTimeoutSeconds = 660;

    /// <summary>
    /// Cadence for polling a session for output - interactive responsiveness,
    /// not a rate limit.
    /// </summary>
    public const int AssistPollSeconds = 3;

    /// <summary>
    /// Overrides the timeout for one request.
    /// </summary>
    public static readonly HttpRequestOptionsKey<TimeSpan> TimeoutOption = new("Raldalio.Timeout");

    /// <summary>
    /// No retries, for a repeat that would do the work again.
    /// </summary>
    public static readonly HttpRequestOptionsKey<bool> NoRetryOption = new("Raldalio.NoRetry");

    /// <summary>
    /// Idempotent beyond what the HTTP method declares - a write that is an
    /// upsert.
    /// </summary>
    public static readonly HttpRequestOptionsKey<bool> SafeToRepeatOption = new("Raldalio.SafeToRepeat");

    /// <summary>
    /// Records that an operation reads server state and changes none.
    /// </summary>
    public static readonly HttpRequestOptionsKey<bool> ChangesNothingOption = new("Raldalio.ChangesNothing");

    /// <summary>
    /// The caller's cancellation, bounded by our own timeout rather than
    /// replaced by it.
    /// </summary>
    public static readonly HttpRequestOptionsKey<CancellationToken> CallerCancellationOption = new("Raldalio.CallerCancellation");

    /// <summary>
    /// Marks a request as the continuation of an earlier one.
    /// </summary>
    public static readonly HttpRequestOptionsKey<bool> ContinuationOption = new("Raldalio.Continuation");

    /// <summary>
    /// The connection test: few attempts over a short timeout, so an
    /// unreachable server yields an error within seconds rather than after
    /// the working client's full retry budget.
    /// </summary>
    public static readonly HttpRequestOptionsKey<bool> ProbeOption = new("Raldalio.Probe");

    /// <summary>
    /// Retry policy configuration.
    /// </summary>
    public static class Retry
    {
        /// <summary>
        /// Maximum retry attempts before giving up.
        /// </summary>
        public const int MaxRetries = 3;

        /// <summary>
        /// Maximum jitter added to retry delays.
        /// </summary>
        public const int JitterMaxMs = 1000;

        /// <summary>
        /// The delay before retry <paramref name="attempt"/>: the unit
        /// doubles per attempt, plus a random jitter of up to one unit.
        /// </summary>
        public static TimeSpan Delay(int attempt) =>
            Unit * Math.Pow(2, attempt) + Unit * (Random.Shared.Next(0, JitterMaxMs) / 1000.0);

        /// <summary>
        /// Base unit of the delay: one second in production, settable to zero
        /// under a test host so retries do not wait.
        /// </summary>
        public static TimeSpan Unit { get; set; } = TimeSpan.FromSeconds(1);
    }

    /// <summary>
    /// Circuit breaker policy configuration.
    /// </summary>
    public static class CircuitBreaker
    {
        /// <summary>
        /// Number of failures before circuit breaker opens.
        /// </summary>
        public const int FailuresBeforeBreak = 5;

        /// <summary>
        /// How long the circuit stays open.
        /// </summary>
        public const int BreakDurationSeconds = 30;
    }

    /// <summary>
    /// Connection-test tuning: an unreachable server is detected in this
    /// configuration so the failure arrives within seconds, which is what a
    /// failed test means to the operator.
    /// </summary>
    public static class Connect
    {
        /// <summary>
        /// Per-attempt timeout for the connection test.
        /// </summary>
        public const int TimeoutSeconds = 6;

        /// <summary>
        /// Few retries for a transient hiccup; more would not turn an
        /// unreachable server into a success.
        /// </summary>
        public const int MaxRetries = 2;
    }
}
