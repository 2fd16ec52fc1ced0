namespace Raldalio.Client;

/// <summary>
/// Walks the probe ladder and asks whether the session is live.
/// </summary>
public interface IProbeClient
{
    /// <summary>Run the ladder bottom-up this once.</summary>
    Task<ProbeLadderResult> RunLadderAsync(CancellationToken cancellationToken = default);

    /// <summary>Ask the server whether the current session is live — the shallower check, not a ladder.</summary>
    Task<SessionCheck> CheckSessionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The session check together with why a signed-out answer is what it is.
    /// </summary>
    async Task<SessionAnswer> CheckSessionWhyAsync(CancellationToken cancellationToken = default)
    {
        // The default asks only the shallow check, so it learns no rung and no reason;
        // implementers who can tell why a session ended must override this method.
        var check = await CheckSessionAsync(cancellationToken).ConfigureAwait(false);
        // Over stays at its default, Unknown, even when the check answers signed-out.
        return new SessionAnswer(check);
    }

    /// <summary>The bare reachability answer. By default it answers 200 on the health rung.</summary>
    Task<ProbeStep> HealthAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(new ProbeStep(ProbeRung.Health, ProbeStepEnding.Answered, 200));
}
