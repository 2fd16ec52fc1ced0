namespace EvtaRel.UI.Services.Drafts;

/// <summary>Where the draft of one scope stands.</summary>
public enum DraftSaveState
{
    Idle,
    Saving,
    Saved,
    Held,
    Failed,
}
