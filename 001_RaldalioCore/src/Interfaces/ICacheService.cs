/*
 * A string-keyed cache contract: typed reads and writes with an optional lifetime, and removal by
 * key, by pattern or all at once.
 */
namespace Raldalio.Core.Interfaces;

public interface ICacheService
{
    T? Get<T>(string key);
    bool TryGet<T>(string key, out T? value);
    void Set<T>(string key, T value, TimeSpan? ttl = null);
    void Remove(string key);
    void RemoveByPattern(string pattern);
    void Clear();
    CacheStatistics GetStatistics();
}
