namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How removing this computer's offline copy went.</summary>
public enum OfflineRemovalEnding
{
    Removed,
    AlmostRemoved,
    NotFinished,
    Barred,
    CouldNotRead,
}
