namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Whether Windows Recall may take snapshots of the screen on this computer. Unknown is 0, so an
/// unset value reads as not known rather than Off.
/// </summary>
public enum RecallState
{
    Unknown = 0,
    Off = 1,
    On = 2,
    NotPresent = 3,
    NotOffered = 4,
}
