namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How an offline sign-in ended.</summary>
public enum OfflineSignInEnding
{
    SignedIn,
    Opened,
    Unlocked,
    Cancelled,
    Stopped,
    SomethingWentWrong,
}
