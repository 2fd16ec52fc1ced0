namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How an offline sign-in ended, and what to tell them.</summary>
public sealed record OfflineSignInResult(OfflineSignInEnding Ending, string Sentence = "")
{
    /// <summary>
    /// A single shared instance with an empty sentence.
    /// </summary>
    public static OfflineSignInResult Cancelled { get; } = new(OfflineSignInEnding.Cancelled);
}
