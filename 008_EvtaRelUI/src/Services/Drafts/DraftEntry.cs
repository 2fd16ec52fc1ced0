namespace EvtaRel.UI.Services.Drafts;

/// <summary>One unsent form, shown so the operator can see and discard it.</summary>
/// <param name="What">What the form had been opened for.</param>
/// <param name="Scope">The draft's identity.</param>
public sealed record DraftEntry(string What, DraftSaveState State, DraftScope? Scope = null, DateTime? SavedAtUtc = null)
{
    /// <summary>The words for this state.</summary>
    public string StateWord => State switch
    {
        DraftSaveState.Saving => "saving",
        DraftSaveState.Saved => "saved",
        _ => "could not save",
    };

}
