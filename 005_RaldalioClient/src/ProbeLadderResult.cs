namespace Raldalio.Client;

/// <summary>
/// What a run of the ladder learned.
/// </summary>
public sealed record ProbeLadderResult(
    ProbeVerdict Verdict,
    IReadOnlyList<ProbeStep> Steps,
    bool FellBack = false)
{
    /// <summary>Set when the result is held for a later return.</summary>
    public bool HeldForReturn { get; init; }

    /// <summary>The ladder passed.</summary>
    public bool Passed => Verdict == ProbeVerdict.Passed;

    /// <summary>The rung a failing ladder stopped at, or <c>null</c> where it did not stop.</summary>
    public ProbeStep? FailedStep => Verdict == ProbeVerdict.Failed && Steps.Count > 0 ? Steps[^1] : null;

    /// <summary>Some rung of the ladder timed out.</summary>
    public bool StepTimedOut => Steps.Any(s => s.TimedOut);

    /// <summary>The rung that stopped answered that its database is not answering.</summary>
    public bool DatabaseNotAnswering => FailedStep?.DatabaseNotAnswering == true;

    /// <summary>The rung that stopped is an announced planned shutdown.</summary>
    public bool Maintenance => FailedStep?.Maintenance == true;

    /// <summary>When the planned shutdown is expected to end; <c>null</c> when it did not say.</summary>
    public DateTime? MaintenanceEndsUtc => Maintenance ? FailedStep!.MaintenanceEndsUtc : null;

    /// <summary>
    /// Why a signed-out ladder answered signed-out — carried from the last rung,
    /// <see cref="SessionOverReason.Unknown"/> otherwise.
    /// </summary>
    public SessionOverReason Over =>
        Verdict is ProbeVerdict.SignedOut && Steps.Count > 0 ? Steps[^1].Over : SessionOverReason.Unknown;
}
