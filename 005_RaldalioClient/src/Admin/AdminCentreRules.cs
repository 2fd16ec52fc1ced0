using Raldalio.Application.DTOs.Admin;
using Raldalio.Client.Modules;
using Raldalio.Core;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Admin;

/// <summary>One of the admin centre's tabs — its route key, its words, its icon and its sentences.</summary>
public sealed record AdminTabItem(AdminTab Key, string RouteKey, string Label, string Icon,
    string Note, string Sub = "");

/// <summary>
/// Why the admin centre shows the tabs it shows, and the words to say it in, pure so the checks do not
/// need a render. Which tab shows is a capability question: a tab shows to anyone holding one of its
/// capabilities.
/// </summary>
public static class AdminCentreRules
{
    /// <summary>The key that opens the Logins and Sessions tabs.</summary>
    public const string AccessViewKey = "ACCESS_VIEW";

    /// <summary>
    /// Every tab the person holds one of the capabilities for, in the order the centre draws them, and only
    /// those the organisation's modules switch on.
    /// </summary>
    public static IReadOnlyList<AdminTabItem> TabsFor(bool allAccess, Func<string, bool> holds,
        bool decidesRequests = false, ModuleSet? modules = null)
    {
        // A missing module set means every module is on, so only capabilities decide.
        var set = modules ?? ModuleSet.Everything;
        bool May(params string[] keys) => keys.Any(key => ModuleSurfaces.May(allAccess, holds, set, key));

        // A position that decides access requests reaches the centre to decide them, which is its one task here.
        var tabs = new List<AdminTabItem>();
        // One key opens both Logins and Sessions, so the two always show or hide together before
        // the module filter.
        if (May(AccessViewKey))
        {
            tabs.Add(new(AdminTab.Logins, "logins", "Logins", "key",
                "Who can sign in, and on what",
                "Who can sign in, on which devices, and how to get them back in when they are locked out"));
            tabs.Add(new(AdminTab.Devices, "devices", "Sessions", "phone",
                "Who is signed in, on the app and the desktop",
                "Who is signed in right now, on the app and the desktop. Nothing to set up here"));
        }

        // Deciding requests opens Positions even without the manage-roles key.
        if (May("TENANT_ADMIN_MANAGE_ROLES") || decidesRequests)
            tabs.Add(new(AdminTab.Positions, "positions", "Positions", "shield",
                "The jobs people hold, their rank, and what each one can open",
                "The jobs people hold, how senior each one is, what each can open, and who can read which notes"));

        // Any one of the reference list keys is enough to open the tab.
        if (May(ReferenceListKeys.AnyTabKey.ToArray()))
            tabs.Add(new(AdminTab.Reference, "reference", "Reference data", "list",
                "The lists people pick from on a record",
                "The choices people pick from when they fill in a record. Add, rename or retire your organisation's own values"));

        // Computers registered for offline sign-in, and the organisation's offline switches — one key, one tab.
        if (May("OFFLINE_MODE_CHANGE"))
            tabs.Add(new(AdminTab.Offline, "offline", "Offline", "database",
                "What works offline, the computers, and the switches",
                "Which positions can work offline, the computers registered for offline sign-in, and the organisation's offline switches"));

        if (May("TENANT_ADMIN_VIEW_AUDIT_LOG"))
            tabs.Add(new(AdminTab.History, "history", "History", "clock",
                "Access events and configuration changes",
                "Every password reset, lock, session and settings change, newest first"));

        // Modules needs all-access as well as the settings key; a position holding only the
        // settings key gets Settings but not Modules.
        if (allAccess && ModuleSurfaces.May(allAccess, holds, set, "TENANT_ADMIN_MANAGE_SETTINGS"))
            tabs.Add(new(AdminTab.Modules, "modules", "Modules", "layers",
                "The parts of Raldalio your organisation has",
                "The parts of Raldalio your organisation has, and what each one includes"));

        // The order of these adds is the strip's order, and the module filter below keeps it.
        if (May("TENANT_ADMIN_MANAGE_SETTINGS"))
            tabs.Add(new(AdminTab.Settings, "settings", "Settings", "settings",
                "Leave cover, record access, required records, MyPlan, staff reviews, birthdays",
                "Rules for your whole organisation: leave cover, record access, required records, MyPlan review, staff reviews, and birthdays and anniversaries"));

        // The module filter runs last, so a tab the person may reach still hides when the
        // organisation's modules switch it off.
        return tabs.Where(t => ModuleSurfaces.TabOn("admin", t.RouteKey, set)).ToList();
    }

    /// <summary>Whether the centre keeps the History tab, so the other tabs may link to it.</summary>
    public static bool LinksToHistory(IReadOnlyList<AdminTabItem> tabs) =>
        tabs.Any(t => t.Key == AdminTab.History);

    /// <summary>Whether the tab strip is drawn: only while there are two tabs to choose between.</summary>
    public static bool ShowStrip(IReadOnlyList<AdminTabItem> tabs, AdminTab selected) => tabs.Count > 1;

    /// <summary>Whether the Add position trigger is drawn: only on Positions, so the toolbar's action belongs to what the flyout creates.</summary>
    public static bool ShowAddPosition(AdminTab tab) => tab == AdminTab.Positions;

    /// <summary>
    /// Whether the Make a test person trigger is drawn. It sits on the Logins tab, but it is
    /// ACCESS_TEST_PEOPLE's control, not the tab's.
    /// </summary>
    public static bool ShowMakeTestPerson(AdminTab tab, Func<string, bool> holds) =>
        tab == AdminTab.Logins && holds("ACCESS_TEST_PEOPLE");

    /// <summary>The export button's caption, described per tab — each downloads its own sheet.</summary>
    public static string ExportTitle(AdminTab tab) => tab switch
    {
        AdminTab.Logins => "Export the logins list as it is filtered",
        AdminTab.Devices => "Export the sessions list as it is filtered",
        AdminTab.Positions => "Export the positions — one row per position, with its bundles and key count",
        AdminTab.Reference => "Export the selected list's values",
        AdminTab.Settings => "Export the leave cover settings",
        AdminTab.Offline => "Export the computers registered for offline sign-in, as the list is filtered",
        AdminTab.Modules => "Export the parts of Raldalio your organisation has, one row a part",
        _ => "Export the admin log as it is filtered",
    };

    /// <summary>The line under the strip: the tab's own sentence, or the scope held above everything.</summary>
    public static string SecondLine(AdminTabItem? tab, string? scopeLabel = null) =>
        string.IsNullOrEmpty(scopeLabel)
            ? tab?.Sub ?? string.Empty
            : scopeLabel + " · people in these teams only · counts and exports follow this scope";

    /// <summary>
    /// The line under the strip in words. With <paramref name="counts"/> and a Logins tab, the words give
    /// the login counts; otherwise they name what the tabs this position holds are for.
    /// </summary>
    public static string MetaLine(IReadOnlyList<AdminTabItem> tabs, LoginCounts? counts)
    {
        // The counts are only spoken when there is a Logins tab to own them; otherwise the line
        // falls back to naming the tabs.
        if (counts is null || tabs.All(t => t.Key != AdminTab.Logins)) return MetaLine(tabs);
        // Zero terminated says so in words, not as a number.
        var holding = counts.Terminated == 0
            ? "none terminated"
            : $"{counts.Terminated:N0} terminated, hidden by default";
        return $"{counts.Total:N0} {(counts.Total == 1 ? "login" : "logins")} · {counts.Desktop:N0} can sign in to the desktop · {holding}";
    }

    /// <summary>With no counts — what the tabs this position holds are for, in words.</summary>
    public static string MetaLine(IReadOnlyList<AdminTabItem> tabs)
    {
        // Only Logins, Positions and Reference are named; the other tabs add nothing to this line.
        var parts = new List<string>();
        if (tabs.Any(t => t.Key == AdminTab.Logins)) parts.Add("logins and devices");
        if (tabs.Any(t => t.Key == AdminTab.Positions)) parts.Add("positions");
        if (tabs.Any(t => t.Key == AdminTab.Reference)) parts.Add("your organisation's reference lists");
        // With none of the three tabs held, the line is empty, and that guards the capital letter
        // below against an empty string.
        if (parts.Count == 0) return string.Empty;

        // Two parts read "a and b"; three read "a, b and c", with no comma before "and".
        var joined = parts.Count == 1 ? parts[0]
            : string.Join(", ", parts.Take(parts.Count - 1)) + " and " + parts[^1];
        // Only the first letter is raised, so "logins and devices" starts the sentence as "Logins
        // and devices".
        return char.ToUpperInvariant(joined[0]) + joined[1..];
    }
}
