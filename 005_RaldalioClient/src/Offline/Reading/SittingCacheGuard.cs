
namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// Isolates the response cache while a sitting is held and releases it once none is, so
/// while a sitting lives the device never serves a response cached from before. Should
/// isolating or releasing fail, the cache is left isolated.
/// </summary>
public sealed class SittingCacheGuard : IDisposable
{
    private readonly IOfflineSitting _sitting;
    private readonly ICacheIsolation _cache;
    private bool _isolated;
    private bool _disposed;
    private readonly object _gate = new();

    public SittingCacheGuard(IOfflineSitting sitting, ICacheIsolation cache)
    {
        _sitting = sitting ?? throw new ArgumentNullException(nameof(sitting));
        _cache   = cache   ?? throw new ArgumentNullException(nameof(cache));

        // Subscribing before the first check means a phase change during construction is not
        // missed.
        _sitting.Changed += OnChanged;
        // Brings the cache in line with the phase the sitting already has.
        OnChanged();
    }

    /// <summary>Whether the cache is currently isolated on behalf of this sitting.</summary>
    public bool Isolated { get { lock (_gate) return _isolated; } }

    private void OnChanged()
    {
        lock (_gate)
        {
            // Once disposed, a change still arriving on an in-flight handler is ignored.
            if (_disposed) return;

            var shouldBeIsolated = _sitting.Phase != OfflineSittingPhase.NotHeld;
            // Each switch runs only on a transition, so repeated Changed events do not isolate or
            // release twice.
            if (shouldBeIsolated == _isolated) return;

            try
            {
                if (shouldBeIsolated) _cache.Isolate();
                else                  _cache.Release();
                // Set only after the switch succeeds, so a failed release leaves the next change
                // free to retry.
                _isolated = shouldBeIsolated;
            }
            catch
            {
                // Fall back to isolated: a cache that cannot be switched is kept apart
                // rather than shared. Retried on the next change.
                try { _cache.Isolate(); _isolated = true; } catch { }
            }
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            // Set under the lock so a handler running concurrently sees it and returns.
            _disposed = true;
        }

        // Unsubscribed outside the lock; a handler already running may still finish but changes
        // nothing once it sees the disposed flag.
        _sitting.Changed -= OnChanged;
    }
}
