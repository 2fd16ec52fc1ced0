using System.Runtime.CompilerServices;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Modules;

/// <summary>Decides, on the client, whether a route or a record is one whose module is off, given which modules the organisation has switched on.</summary>
/// <remarks>
/// The rule is deliberately not about being logged in: it decides each module from the one map
/// and the one set this names.
/// </remarks>
public static class ModuleRouteGuard
{
    /// <summary>The staff people list.</summary>
    public const string People = "/people";

    /// <summary>The staff dashboard.</summary>
    public const string Dashboard = "/dashboard";

    /// <summary>Whether a route is guarded by any module at all.</summary>
    public static bool Owned(string path, ModuleLookups? owners = null)
        => (owners ?? ModuleMap.Catalogue).ModulesOfRoute(path).Count > 0;

    /// <summary>The verdict on a route: off when a module wearing it is off, wait while the modules are unread and readFailed is false, otherwise draw.</summary>
    /// <param name="path">The route, with or without a leading <c>/</c>, query or fragment.</param>
    /// <param name="set">The switched-on modules, or null while they are unread.</param>
    /// <param name="readFailed">The read gave up — see <see cref="RouteAnswer.Draw"/>.</param>
    /// <param name="owners">Which modules guard a route — null means the catalogue.</param>
    public static RouteAnswer ForRoute(
        string path, ModuleSet set, bool readFailed = false, ModuleLookups? owners = null)
        => Answer((owners ?? ModuleMap.Catalogue).ModulesOfRoute(path), set, readFailed);

    /// <summary>The verdict on a record: off when one of the modules behind its kind — or behind the page it was read on — is off.</summary>
    /// <param name="kind">The record's kind, as the API names it.</param>
    /// <param name="set">The switched-on modules, or null while they are unread.</param>
    /// <param name="readFailed">The read gave up — see <see cref="RouteAnswer.Draw"/>.</param>
    /// <param name="owners">Which modules guard a kind and a route — null means the catalogue.</param>
    /// <param name="from">The route the record was read on, or null when it does not matter.</param>
    public static RouteAnswer ForRecord(
        string kind, ModuleSet set, bool readFailed = false,
        ModuleLookups? owners = null, string? from = null)
    {
        var lookups = owners ?? ModuleMap.Catalogue;
        var fromModules = lookups.ModulesOfRoute(from);
        var ownModule = lookups.ModuleOfRecordKind(kind);
        // The record's own module is put first, ahead of the modules of the page it was read on; a
        // record is off when any of them is off.
        var modules = ownModule == null
            ? fromModules
            : [ownModule, .. fromModules];

        return Answer(modules, set, readFailed);
    }

    /// <summary>The surface a person is taken to when the one shown is off.</summary>
    /// <remarks>
    /// The dashboard when there is no people list, or on the small screen when the dashboard is
    /// on offer; the people list otherwise. Null when that landing is itself off.
    /// </remarks>
    public static string? Landing(bool phone, bool hasPeople, bool hasDashboard, ModuleSet set, ModuleLookups? owners = null)
    {
        ArgumentNullException.ThrowIfNull(set);
        // Example: a phone, with the people list and the dashboard both on offer, gets the
        // dashboard; a desktop in the same state gets /people.
        var landing = !hasPeople || (phone && hasDashboard) ? Dashboard : People;
        // A landing that is off itself gives null, so a person is never sent from one off surface
        // to another.
        return ForRoute(landing, set, owners: owners) == RouteAnswer.Off ? null : landing;
    }

    /// <summary>Whether two paths are the same page in this app: the same route, disregarding case, a leading <c>/</c>, trailing slashes, a query and a fragment.</summary>
    /// <remarks>
    /// Both paths go through <see cref="ModuleMap.NormalisePath"/>. A null on either side is never
    /// the same page.
    /// </remarks>
    public static bool SamePage(string? path, string? other)
        => path != null && other != null && string.Equals(
            ModuleMap.NormalisePath(path), ModuleMap.NormalisePath(other), StringComparison.OrdinalIgnoreCase);

    /// <summary>The rule everything here shares: no owner draws, unread modules wait (or draw once the read gave up), and an owner that is off makes it off.</summary>
    private static RouteAnswer Answer(
        IReadOnlyList<string> owners, ModuleSet? set, bool readFailed)
    {
        // A route no module owns is always drawn, even before the modules have been read.
        if (owners.Count == 0) return RouteAnswer.Draw;
        // Once the read has given up, the page is drawn rather than left waiting for ever.
        if (set is null) return readFailed ? RouteAnswer.Draw : RouteAnswer.Wait;
        return set.AreOn(owners) ? RouteAnswer.Draw : RouteAnswer.Off;
    }
}
