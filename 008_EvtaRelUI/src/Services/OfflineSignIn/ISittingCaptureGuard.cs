namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Keeps the program's windows out of screenshots, recordings and screen sharing while an offline
/// sitting is open, since what is shown then was read from the copy on this computer.
/// </summary>
public interface ISittingCaptureGuard
{
    void KeepOutOfCapture(bool on);
}

/// <summary>The guard of a host that has no way to keep its windows out of capture.</summary>
public sealed class NoSittingCaptureGuard : ISittingCaptureGuard
{
    public void KeepOutOfCapture(bool on) { }
}
