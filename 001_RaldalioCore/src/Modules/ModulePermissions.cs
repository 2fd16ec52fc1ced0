namespace Raldalio.Core.Modules;

/// <summary>Whether keys are switched on, by the module that owns them.</summary>
public static class ModulePermissions
{
    /// <summary>Whether the module owning a key is switched on, against the given owners. A key no module owns is always on.</summary>
    public static bool IsOn(ModuleSet set, string key, ModuleLookups owners)
    {
        // Both are checked up front because a null set would otherwise surface only for keys some
        // module owns.
        ArgumentNullException.ThrowIfNull(set);
        ArgumentNullException.ThrowIfNull(owners);
        // A key with no owning module returns null, and null means core: always on, whatever the
        // set says.
        var module = owners.ModuleOfKey(key);
        return module is null || set.IsOn(module);
    }

    /// <summary>Whether the module owning a key is switched on, against the catalogue <see cref="ModuleMap"/> holds loaded. A key no module owns
    /// is always on.</summary>
    public static bool IsOn(ModuleSet set, string key) => IsOn(set, key, ModuleMap.Catalogue);

    /// <summary>Keeps the keys whose owning module is switched on.
    /// A key no module owns passes through.</summary>
    public static IEnumerable<string> On(IEnumerable<string> keys, ModuleSet set, ModuleLookups? owners = null)
    {
        // Resolved once before filtering, so every key is judged against the same catalogue even
        // if the loaded one changes mid-enumeration.
        var lookups = owners ?? ModuleMap.Catalogue;
        // Lazy: nothing is checked until the result is enumerated, and a null set throws then, not
        // here.
        return keys.Where(key => IsOn(set, key, lookups));
    }

    /// <summary>Whether no module owns a key.</summary>
    public static bool IsCore(string key) => ModuleMap.Catalogue.ModuleOfKey(key) is null;
}
