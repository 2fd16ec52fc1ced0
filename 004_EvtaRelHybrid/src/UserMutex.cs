namespace EvtaRel.Hybrid;

/// <summary>
/// A named mutex a copy takes to be the only one running under that name.
/// </summary>
public sealed class UserMutex : IInstanceLock
{
    private readonly Mutex? _mutex;
    private bool _held;

    public UserMutex(string name)
    {
        // Not owned on creation, so ownership only ever comes through TryTake and its wait.
        try { _mutex = new Mutex(false, name); }
        catch (Exception) { _mutex = null; }                       // could not be made: this copy will not be able to tell, and must not be why nothing opens
    }

    /// <summary>
    /// With no mutex, the copy behaves as if it holds it, so it still opens.
    /// </summary>
    public bool Held => _mutex is null || _held;

    public bool TryTake(TimeSpan wait)
    {
        if (Held) return true;
        // An abandoned mutex still passes ownership to the waiting thread, so it counts as taken.
        try { _held = _mutex!.WaitOne(wait); } catch (AbandonedMutexException) { _held = true; }   // it was free; that is all this asks
        return _held;
    }

    public void Dispose()
    {
        // ReleaseMutex throws ApplicationException when the calling thread does not own the mutex.
        // Dispose releases it only when called on the thread that took it.
        if (_held) { _held = false; try { _mutex!.ReleaseMutex(); } catch (ApplicationException) { /* not ours to worry over */ } }
        _mutex?.Dispose();
    }
}
