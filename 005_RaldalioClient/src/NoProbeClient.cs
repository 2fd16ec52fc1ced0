namespace Raldalio.Client;

/// <summary>
/// The probe client where the host registers none: it sends nothing, so it has nothing to say
/// against the connection, and it cannot tell whether a session is still open.
/// </summary>
public sealed class NoProbeClient : IProbeClient
{
    public Task<ProbeLadderResult> RunLadderAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(new ProbeLadderResult(ProbeVerdict.Passed, Array.Empty<ProbeStep>()));

    public Task<SessionCheck> CheckSessionAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(SessionCheck.Unknown);
}
