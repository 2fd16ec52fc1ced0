using Raldalio.Core.Modules;

namespace Raldalio.Client.Residential;

/// <summary>The Shell rail's extra verbs: the launcher-only Admin Portal
/// buttons. The banked myDay rail is this same shape — its admin button reads the same "viewas"
/// query the Shell rail's <c>CentresFor</c> adds on top of the centres the signed-in person
/// already holds — so the committed default is bank-identical while a browser pointed anywhere
/// else gets the verbs it advertises.</summary>
public static class TerminalRailRules
{
    /// <summary>A person's own house — the MY group's door into their assigned residential site
    /// — its verbs live on the house's own page, the banked client's tabs being those pages.</summary>
    public const string House = "house";

    /// <summary>A person's own profile — the default pane, the person's
    /// self-face — presented as "My profile" in the My group, the one page every person opens on.</summary>
    public const string MyProfile = "my-profile";

    /// <summary>The MY group's title — a named section, not the person's name.</summary>
    public const string HouseSection = "House";

    /// <summary>The MY group's title — the named section for the person's own pages.</summary>
    public const string MeSection = "Me";

    public const string ViewAs = "view-as";
    public const string AdminSection = "Admin";

    private const string Residential = "residential";
    private const string SiteSegment = "site";

    /// <summary>Whether <paramref name="route"/> is somewhere in Residential a person is already
    /// looking at their house's surface — the house's overview and its one room, a site list and
    /// its one room: exactly what the local/remote seam's "house" button does when it is current.
    /// Every other route is somewhere else, where that button opens the
    /// house instead. Judged on the route's own path, not the live page: the rail is built off
    /// the page before it, so the page's own route is what "current" means there.</summary>
    public static bool IsHouseOrSitePage(string? route)
    {
        if (string.IsNullOrEmpty(route)) return false;
        // Query and fragment are dropped before the segments are read, so "residential/4?x=1"
        // still counts as the house page.
        var path = route.Split('?', '#')[0].Trim('/');
        var seg = path.Split('/');
        if (seg.Length == 0 || !seg[0].Equals(Residential, StringComparison.OrdinalIgnoreCase)) return false;
        // Only "residential/{id}" and "residential/site/{id}" count; deeper or shallower paths are
        // elsewhere.
        return seg.Length switch
        {
            2 => int.TryParse(seg[1], out _),
            3 => seg[1].Equals(SiteSegment, StringComparison.OrdinalIgnoreCase) && int.TryParse(seg[2], out _),
            _ => false,
        };
    }

    /// <summary>The MY group: the three personal pages — To-Do,
    /// Forms, Policies — that the person's centres carry, followed by My profile, which is always
    /// there.</summary>
    /// <param name="modules">Which business applications this install sells, or null for
    /// everything; handed on to the centres the pages are read from.</param>
    public static IReadOnlyList<string> PersonalFor(bool allAccess, int rank, Func<string, bool> holds,
        bool readsPolicies, ModuleSet? modules = null)
    {
        // Centres are read with every other option turned off, so only the three personal pages
        // can come from them.
        var centres = Client.Shell.ShellRailRules.CentresFor(allAccess, rank, holds, false, null, false, false,
            false, false, readsPolicies, modules, false, false);
        var list = new List<string>();
        if (centres.Contains("to-do-list")) list.Add("to-do-list");
        if (centres.Contains("forms")) list.Add("forms");
        if (centres.Contains("policies")) list.Add("policies");
        // My profile is appended unconditionally, so the list is never empty and always ends with
        // it.
        list.Add(MyProfile);
        return list;
    }

    /// <summary>Whether the person may enter THE HOUSE AT ALL: the house group
    /// must be on for this install and the person must be allowed to view residential houses.</summary>
    /// <param name="modules">Which business applications this install sells, or null for everything:
    /// a module turned off takes the whole residential group off rather than leaving a door that
    /// opens nothing.</param>
    public static bool MayEnter(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null,
        ModuleLookups? owners = null)
    {
        // A null module set means everything is on, and a null owner map falls back to the
        // catalogue.
        var off = modules ?? ModuleSet.Everything;
        var by = owners ?? ModuleMap.Catalogue;
        // Entry needs both the install switch and the houses view permission; either alone is not
        // enough.
        return EntryOff(off, by) is null
               && Client.Modules.ModuleSurfaces.May(allAccess, holds, off, "RESIDENTIAL_HOUSES_VIEW", by);
    }

    /// <summary>Why the house click is off for this install, or null when it is on: the terminal
    /// application being off comes first, then the module that owns the houses view.</summary>
    public static string? EntryOff(ModuleSet modules, ModuleLookups? owners = null)
    {
        ArgumentNullException.ThrowIfNull(modules);
        var by = owners ?? ModuleMap.Catalogue;
        // The terminal application being off is reported ahead of the houses view module, so the
        // first blocker wins.
        if (ModuleApps.OffFor(by, modules, "terminal") is { } off) return off;
        // Null means the houses view key is on; otherwise the owning module's name is returned as
        // the reason.
        return Client.Modules.ModuleSurfaces.KeyOn("RESIDENTIAL_HOUSES_VIEW", modules, by) ? null : by.ModuleOfKey("RESIDENTIAL_HOUSES_VIEW");
    }
}
