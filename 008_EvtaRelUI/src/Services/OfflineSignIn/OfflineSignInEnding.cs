namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How an offline sign-in ended.</summary>
public enum OfflineSignInEnding
{
    SignedIn,
    Unlocked,
    Cancelled,
    Stopped,
    Opened = SignedIn,
    SomethingWentWrong = Stopped,
}
