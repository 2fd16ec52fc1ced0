namespace EvtaRel.UI.Updates;

/// <summary>
/// What one check of the update service found, and the sentence that tells the user.
/// </summary>
public sealed record UpdateCheckResult(UpdateCheckOutcome Outcome, string? Version = null)
{
    /// <summary>The answer as a sentence for the user.</summary>
    public string Sentence(string currentVersion) => Outcome switch
    {
        UpdateCheckOutcome.Available => "Version " + Version + " is available. It installs when you next close Raldalio or sign in — never while you have a record open.",
        UpdateCheckOutcome.UpToDate => "You are on the latest version (" + currentVersion + ").",
        UpdateCheckOutcome.Unreachable => "Could not reach the update service. Check your connection and try again.",
        _ => "Automatic updates are switched off on this computer.",
    };

    /// <summary>Whether the answer is that nothing newer is waiting.</summary>
    public bool IsGoodNews => Outcome == UpdateCheckOutcome.UpToDate;
}
