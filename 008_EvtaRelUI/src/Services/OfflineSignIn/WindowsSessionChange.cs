namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>The Windows session changes that lock an offline sitting.</summary>
public enum WindowsSessionChange
{
    SessionLock,
    SessionLogoff,
    ConsoleDisconnect,
    RemoteDisconnect,
}
