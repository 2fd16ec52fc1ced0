namespace Raldalio.Core.Interfaces;

/// <summary>
///     Snapshot of cache statistics.
/// </summary>
public class CacheStatistics {
    /// <summary>
    /// Hits and Misses together are what HitRate divides by; with both at zero the rate is 0, not a
    /// division by zero.
    /// </summary>
    public long Hits { get; set; }
    public long Misses { get; set; }
    public int Count { get; set; }

    /// <summary>
    ///     Hit rate as a percentage (0-100).
    /// </summary>
    public double HitRate => Hits + Misses != 0 ? (double) Hits / (Hits + Misses) * 100 : 0;
}
