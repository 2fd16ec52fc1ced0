namespace EvtaRel.UI.Services.ComputerSignIn;

public enum ComputerSignInEnding
{
    /// <summary>
    /// Starts at 1 so that 0 means no ending has been set yet.
    /// </summary>
    Done = 1,
    Cancelled,
    WrongPin,
    Forgotten,
    Stopped,

    // The sign-in page's names: a session opened, the stored way proved stale, nothing offered.
    Opened = Done,
    SendAway = Forgotten,
    NotOffered = Cancelled,
}
