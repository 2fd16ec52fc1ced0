namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Whether the computer's security chip is there and ready.</summary>
public enum TpmState
{
    Unknown,
    Absent,
    NotReady,
    Ready,
    Blocked,
    Present = Ready,
}
