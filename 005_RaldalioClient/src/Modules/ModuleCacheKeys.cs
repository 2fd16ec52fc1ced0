using Raldalio.Core.Interfaces;

namespace Raldalio.Client.Modules;

/// <summary>The cache keys whose value rests on the switched-on set — what switching a module to and from clears.</summary>
public static class ModuleCacheKeys
{
    /// <summary>The keys depending on the modules, as cache patterns.</summary>
    public static IReadOnlyList<string> DependOnModules { get; } =
        [CacheKeys.Patterns.AllPermissions, CacheKeys.Patterns.AllRoles,
            CacheKeys.Patterns.AllModules, CacheKeys.Patterns.AllReferenceData];

    /// <summary>Clears every cached value that depends on the switched-on modules.</summary>
    public static void Clear(ICacheService cache)
    {
        // Every pattern is removed on each clear; a pattern that throws stops the loop, and the
        // caller deals with that.
        ArgumentNullException.ThrowIfNull(cache);
        foreach (var pattern in DependOnModules) cache.RemoveByPattern(pattern);
    }
}
