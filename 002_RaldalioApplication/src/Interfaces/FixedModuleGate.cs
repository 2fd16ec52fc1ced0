using Raldalio.Core.Modules;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// A gate whose answer is decided once, when it is made, and simply given back.
/// </summary>
public sealed class FixedModuleGate : IModuleGate
{
    /// <summary>Nothing is withheld.</summary>
    public static readonly FixedModuleGate AllOn = new(ModuleSet.Everything);

    public FixedModuleGate(ModuleSet set)
    {
        // A null set is refused here, so Set and Stamp never need a null check.
        Set = set ?? throw new ArgumentNullException(nameof(set));
    }

    /// <summary>
    /// Everything except the named module(s).
    /// </summary>
    public static FixedModuleGate AllOnExcept(params string[] keys)
        => new(ModuleSet.From(
            ModuleSet.Everything.Keys.Where(k => !keys.Contains(k, StringComparer.OrdinalIgnoreCase)),
            stamp: null));

    public ModuleSet Set { get; }
    public bool IsOn(string key) => Set.IsOn(key);
    public string? Stamp => Set.Stamp;
}
