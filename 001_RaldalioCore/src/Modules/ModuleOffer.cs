using Raldalio.Core.Enums;

namespace Raldalio.Core.Modules;

/// <summary>
/// What the modules screen offers switching off (25o). Where services are off,
/// nothing that needs them is offered.
/// </summary>
public static class ModuleOffer
{
    /// <summary>
    /// The switchable modules the screen offers (25o). Without services, a
    /// module that needs them (25n) is not offered.
    /// </summary>
    public static IReadOnlyList<ModuleDefinition> Offered(bool services)
        => [.. ModuleCatalog.Switchable.Where(m => services || !NeedsServices(m, []))];

    /// <summary>Whether a module needs services, itself or through a module it needs (25n).</summary>
    private static bool NeedsServices(ModuleDefinition module, HashSet<string> seen)
    {
        // The seen set ends cycles in Needs; a module met again adds nothing, and its first visit
        // gives the answer.
        if (!seen.Add(module.Key))
        {
            return false; // already asked
        }

        // SERVICES itself and every service-type module need services.
        if (module.Key == "SERVICES" || module.Category == ModuleCategory.ServiceType)
        {
            return true;
        }

        // A module offered only with SERVICES counts as needing it.
        if (module.OfferedOnlyWith.Contains("SERVICES", StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }

        // Needs names no catalogue entry for are skipped rather than failing.
        return module.Needs.Any(n => ModuleCatalog.ByKey(n) is { } step && NeedsServices(step, seen));
    }

    /// <summary>How many of the offered modules a set has on, and how many are offered (25m).</summary>
    public static (int On, int Total) Counts(ModuleSet set)
    {
        // Whether SERVICES is on picks the offered list, so the total shrinks when it is off.
        var offered = Offered(set.IsOn("SERVICES"));
        return (offered.Count(m => set.IsOn(m.Key)), offered.Count);
    }
}
