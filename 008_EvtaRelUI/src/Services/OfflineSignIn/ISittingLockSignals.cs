namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// What the computer tells that should lock an offline sitting at once: the Windows session
/// locked or signed out, the computer going to sleep, the lid closed. The desktop head listens;
/// elsewhere <see cref="NoSittingLockSignals"/> never fires.
/// </summary>
public interface ISittingLockSignals : IDisposable
{
    event Action<SittingLockReason> LockNow;

    void Start();

    void Stop();
}
