namespace Raldalio.Client;

/// <summary>
/// The platform's slow server test: while it is on, every call this app makes waits
/// <see cref="Delay"/> before it is sent. This app only, and off when the app closes.
/// </summary>
public sealed class SlowServerSimulation
{
    /// <summary>The waits the speed page offers.</summary>
    public static readonly IReadOnlyList<TimeSpan> Offered =
        [TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10)];

    private long _ticks;

    /// <summary>How long each call waits; zero while off.</summary>
    public TimeSpan Delay => TimeSpan.FromTicks(Interlocked.Read(ref _ticks));

    /// <summary>Whether calls are slowed.</summary>
    public bool IsOn => Delay > TimeSpan.Zero;

    /// <summary>Raised when the wait is changed.</summary>
    public event Action? Changed;

    /// <summary>Sets the wait; zero or less turns the test off.</summary>
    public void Set(TimeSpan delay)
    {
        Interlocked.Exchange(ref _ticks, Math.Max(0, delay.Ticks));
        Changed?.Invoke();
    }

    /// <summary>Waits before a call is sent, while the test is on.</summary>
    public Task WaitAsync(CancellationToken cancellationToken = default) =>
        IsOn ? Task.Delay(Delay, cancellationToken) : Task.CompletedTask;

    /// <summary>The handler that makes each call of an HTTP client wait.</summary>
    public sealed class Handler(SlowServerSimulation simulation) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            await simulation.WaitAsync(cancellationToken).ConfigureAwait(false);
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
