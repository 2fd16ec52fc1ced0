namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Whether the signed-in Windows user is a local administrator.</summary>
public enum LocalAdministratorState
{
    Unknown,
    StandardUser,
    Administrator,
}
