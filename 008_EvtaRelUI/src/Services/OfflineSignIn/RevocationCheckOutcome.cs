namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// How the revocation check ended and what it stopped and erased, for the single
/// line kept behind it.
/// </summary>
/// <remarks>
/// One value rather than single setter parameters, so a closing cannot forget half
/// of it and a pair that had to be passed separately cannot drift apart.
/// </remarks>
public sealed record RevocationCheckOutcome(RevocationCheckEnding Ending, int Stopped = 0, int Erased = 0)
{
    /// <summary>
    /// A closing with nothing to count. <c>Stopped</c> and <c>Erased</c> cannot be
    /// passed here and are both zero.
    /// </summary>
    public static RevocationCheckOutcome Of(RevocationCheckEnding ending)
    {
        // Both counts take their zero defaults, for an ending where nothing was stopped or erased.
        return new RevocationCheckOutcome(ending);
    }
}
