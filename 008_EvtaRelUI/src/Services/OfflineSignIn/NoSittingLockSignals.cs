/*
 * Supplies a lock-signal source that does nothing, with empty start, stop and dispose.
 */
using System;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Raises no lock signals at all.</summary>
public sealed class NoSittingLockSignals : ISittingLockSignals
{
    /// <summary>
    /// Handlers are discarded, so LockNow never fires.
    /// </summary>
    public event Action<SittingLockReason> LockNow { add { } remove { } }
    public void Start() { }
    public void Stop() { }
    public void Dispose() { }
}
