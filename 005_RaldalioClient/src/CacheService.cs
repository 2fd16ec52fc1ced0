using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Raldalio.Client.Offline;
using Raldalio.Core.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client;

/// <summary>
/// Implementation of cache service using IMemoryCache.
/// </summary>
/// <remarks>
/// A session change clears every entry. The cache holds nothing that cannot
/// be fetched again, so clearing it is safe: the next request recovers from
/// the server.
///
/// Isolate turns storing off - every read misses and every write is dropped -
/// while an offline copy is served, and Release lets the cache work again. A
/// read can be in flight when the cache is cleared, with its write following
/// after the clear: each miss records the generation current at the read, and
/// a write whose generation has since moved on is dropped rather than stored.
/// </remarks>
public class CacheService : ICacheService, ICacheIsolation
{
    private readonly IMemoryCache _cache;
    private readonly ILogger<CacheService> _logger;
    /// <summary>
    /// Every key stored through Set, so Clear and RemoveByPattern can find entries that
    /// IMemoryCache itself cannot list.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _keys = new();

    /// <summary>
    /// The generation at which each key was last missed.
    /// </summary>
    /// <remarks>
    /// A later Set of the key takes the generation from here and drops the
    /// value if the cache has been cleared since.
    /// </remarks>
    private readonly ConcurrentDictionary<string, long> _missedIn = new();
    /// <summary>
    /// Advanced by Clear and RemoveByPattern; a miss stamped with an older value makes its later
    /// Set a drop.
    /// </summary>
    private long _generation;
    private volatile bool _noStore;
    private long _hits;
    private long _misses;

    /// <summary>
    /// The key that was last cache-missed on the current async flow, with
    /// the generation at the miss.
    /// </summary>
    /// <remarks>
    /// The first Set of that key on the flow consumes it.
    /// </remarks>
    private readonly AsyncLocal<(string Key, long Generation)?> _flowMiss = new();

    private static readonly TimeSpan DefaultTTL = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan ReferenceDataTTL = TimeSpan.FromHours(1);
    private static readonly TimeSpan TransactionalDataTTL = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Creates the service, clearing on session change when <paramref name="session"/> is given.
    /// </summary>
    public CacheService(IMemoryCache cache, ILogger<CacheService> logger, ISessionStorage? session = null)
    {
        _cache = cache;
        _logger = logger;

        if (session is not null)
            session.SessionChanged += Clear;
    }

    public T? Get<T>(string key)
    {
        // While isolated every read counts as a miss and is recorded, so the caller's following
        // Set is resolved and dropped.
        if (_noStore)
        {
            Missed(key);
            return default;
        }

        if (_cache.TryGetValue(key, out T? value))
        {
            Interlocked.Increment(ref _hits);
            _logger.LogTrace("Cache HIT: {Key}", key);
            return value;
        }

        Interlocked.Increment(ref _misses);
        _logger.LogTrace("Cache MISS: {Key}", key);
        Record(key);
        return default;
    }

    public bool TryGet<T>(string key, out T? value)
    {
        if (_noStore)
        {
            Missed(key);
            value = default;
            return false;
        }

        if (_cache.TryGetValue(key, out value))
        {
            Interlocked.Increment(ref _hits);
            _logger.LogTrace("Cache HIT: {Key}", key);
            return true;
        }

        Interlocked.Increment(ref _misses);
        _logger.LogTrace("Cache MISS: {Key}", key);
        Record(key);
        value = default;
        return false;
    }

    public void Set<T>(string key, T value, TimeSpan? ttl = null)
    {
        // Resolve the read's generation even when nothing is stored, so an
        // early return - storing off - cannot strand its key in _missedIn.
        long? missed = null;
        // Only the flow's own last miss is consumed here, so a Set for another key leaves this
        // flow's pending miss in place.
        if (_flowMiss.Value is var (flown, generation) && flown == key)
        {
            missed = generation;
            _flowMiss.Value = null;
        }
        // Always removed, even when the flow already supplied the generation, so the map does not
        // keep a key after its Set.
        if (_missedIn.TryRemove(key, out var cleared))
            missed ??= cleared;

        // Offline storing is off, or the value is marked as served by the
        // offline copy: such a value is never cached.
        if (_noStore || FromOfflineCopy(value))
        {
            _logger.LogTrace("Cache SET dropped: read in an offline sitting or built from the offline copy");
            return;
        }

        // The read that produced the value started before the cache was
        // cleared, so the value may belong to the previous context.
        if (missed is { } generationAtRead
            && generationAtRead != Interlocked.Read(ref _generation))
        {
            _logger.LogTrace("Cache SET dropped: {Key} was read before the cache was cleared", key);
            return;
        }

        var options = new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = ttl ?? DefaultTTL
        };

        // Remove from tracking when evicted, unless the entry was replaced
        // or a newer entry already holds the key.
        options.RegisterPostEvictionCallback((k, _, reason, _) =>
        {
            // A Replaced eviction means a newer Set owns the key; the TryGetValue check covers a
            // newer entry added after this one was removed.
            if (reason != EvictionReason.Replaced && !_cache.TryGetValue(k, out _))
            {
                _keys.TryRemove(k.ToString()!, out _);
            }

            _logger.LogTrace("Cache entry evicted: {Key}, Reason: {Reason}", k, reason);
        });

        _cache.Set(key, value, options);
        _keys.TryAdd(key, 0);
        _logger.LogTrace("Cache SET: {Key}, TTL: {TTL}s", key, (ttl ?? DefaultTTL).TotalSeconds);
    }

    public void Remove(string key)
    {
        _cache.Remove(key);
        _keys.TryRemove(key, out _);
        _logger.LogDebug("Cache entry removed: {Key}", key);
    }

    public void RemoveByPattern(string pattern)
    {
        // Values read before this removal must not be stored after it.
        Interlocked.Increment(ref _generation);

        // Pattern uses * as wildcard; escape the rest. Matching ignores case.
        var regexPattern = "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$";
        var regex = new Regex(regexPattern, RegexOptions.IgnoreCase);

        var keysToRemove = _keys.Keys.Where(k => regex.IsMatch(k)).ToList();
        foreach (var key in keysToRemove)
        {
            _cache.Remove(key);
            _keys.TryRemove(key, out _);
        }

        _logger.LogDebug("Cache entries removed by pattern '{Pattern}': {Count} entries", pattern, keysToRemove.Count);
    }

    public void Clear()
    {
        // Counted before the loop, so the log reports the entries present at the clear.
        var count = _keys.Count;

        // Bumped before the removals, so a read that misses during the loop is already stamped
        // with the new generation and its write still stores.
        Interlocked.Increment(ref _generation);
        foreach (var key in _keys.Keys.ToList())
        {
            _cache.Remove(key);
            _keys.TryRemove(key, out _);
        }

        // A clear begins a new scope: a service that runs for days would
        // otherwise report a hit rate over its whole life. Read the
        // statistics before clearing to keep a session's figure.
        Interlocked.Exchange(ref _hits, 0);
        Interlocked.Exchange(ref _misses, 0);

        _logger.LogInformation("Cache cleared: {Count} entries removed", count);
    }

    /// <inheritdoc />
    public bool NoStore => _noStore;

    /// <inheritdoc />
    public void Isolate()
    {
        // Storing is turned off before the clear, so no write can land between the clear and the
        // flag.
        _noStore = true;
        Clear();
    }

    /// <inheritdoc />
    public void Release()
    {
        // Cleared before storing resumes, so nothing left from the offline sitting can be read
        // once the flag is off.
        Clear();
        // Any read that missed while isolated carries the pre-clear generation, so its write is
        // still dropped after release.
        _noStore = false;
    }

    private void Missed(string key)
    {
        Interlocked.Increment(ref _misses);
        _logger.LogTrace("Cache MISS: no store in an offline sitting");
        Record(key);
    }

    private void Record(string key)
    {
        // The generation is read once, so the map and the flow record the same value for this
        // miss.
        var generation = Interlocked.Read(ref _generation);
        // Overwrites any earlier miss of the key, so a Set compares against the latest read; two
        // flows missing the same key share this one slot.
        _missedIn[key] = generation;
        _flowMiss.Value = (key, generation);
    }

    /// <summary>
    /// True when the value is taken from the offline copy - itself, or an
    /// element of a collection it holds.
    /// </summary>
    private static bool FromOfflineCopy<T>(T value)
    {
        if (value is null)
            return false;

        if (CopyProvenance.IsFromCopy(value))
            return true;

        // A string is enumerable as characters but is not a collection of rows.
        if (value is string)
            return false;

        // Only materialised collections are inspected; a lazy sequence is not enumerated, so it is
        // never run twice and is treated as not from the copy.
        IEnumerable<object?>? elements = value is System.Collections.IDictionary dictionary
            ? dictionary.Values.Cast<object?>()
            : value as IReadOnlyCollection<object?> ??
                       (value as System.Collections.ICollection)?.Cast<object?>();
        // A scalar or an unrecognised enumerable is taken as not from the offline copy.
        if (elements is null)
            return false;

        // One element from the copy is enough to keep the whole collection out of the cache.
        return elements.Any(CopyProvenance.IsFromCopy);
    }

    /// <summary>
    /// The cache's hit, miss, and entry counts since the last Clear.
    /// </summary>
    public CacheStatistics GetStatistics() => new()
    {
        Hits = Interlocked.Read(ref _hits),
        Misses = Interlocked.Read(ref _misses),
        Count = _keys.Count
    };

    /// <summary>
    /// Has no body and nothing in this class calls it.
    /// </summary>
    private void SubscribeToDataChangeEvents()
    {
    }
}
