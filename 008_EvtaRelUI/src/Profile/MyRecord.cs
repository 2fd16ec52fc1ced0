using Raldalio.Client;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Profile;

/// <summary>MODULE-MY-RECORD: the rail's own sub-navigation while the viewer is on their record.</summary>
public sealed class MyRecord
{
    public const string Section = "My record";

    /// <summary>
    /// Whose record the rail reflects, or nothing while none is set. Held here rather than read back out of
    /// the reflection, which would answer nothing while the fetch is still running.
    /// </summary>
    public int? UserId { get; private set; }
    /// <summary>
    /// Starts empty rather than null, so the rail can always enumerate it.
    /// </summary>
    public IReadOnlyList<DsShellRail.RailItem> Items { get; private set; } = Array.Empty<DsShellRail.RailItem>();

    /// <summary>Whether the items are the tabs rather than the profile link.</summary>
    public bool TabsOnRail { get; private set; }

    public event Action? Changed;

    /// <summary>
    /// Refreshes the tabs from the viewer's profile, when the rail already shows that viewer's tabs.
    /// </summary>
    public void Set(int userId, ProfileModel model)
    {
        // Only refreshes a rail already showing this same viewer's tabs; a link-only rail or
        // another viewer's rail is left alone.
        if (TabsOnRail && UserId == userId)
        {
            Set(userId, ItemsFor(model.Tabs, model.IsTabLocked), tabs: true);
        }
    }

    /// <param name="items">The profile link, or the tab set.</param>
    /// <param name="tabs">Whether <paramref name="items"/> is the tab set rather than the bare link.</param>
    void Set(int userId, IReadOnlyList<DsShellRail.RailItem> items, bool tabs)
    {
        // No change means no Changed event, so listeners do not redraw for a refresh that gives
        // the same items.
        if (UserId == userId && TabsOnRail == tabs && Items.SequenceEqual(items))
        {
            return;
        }

        UserId = userId;
        Items = items;
        TabsOnRail = tabs;
        Changed?.Invoke();
    }

    public void Clear()
    {
        // Already clear, so no event is raised.
        if (UserId is null && Items.Count == 0)
        {
            return;
        }

        UserId = null;
        Items = Array.Empty<DsShellRail.RailItem>();
        TabsOnRail = false;
        Changed?.Invoke();
    }

    /// <summary>
    /// Puts the viewer's record on the rail: the profile link alone, or every tab of their profile.
    /// A profile that fails to load leaves the rail as it was.
    /// </summary>
    public async Task LoadAsync(IRaldalioApiClient api, int userId, bool tabs, ScreenBundle? screen = null)
    {
        // The bare link needs no fetch and is set at once.
        if (!tabs)
        {
            Set(userId, [ProfileItem], tabs: false);
            return;
        }

        try
        {
            // Rail items change only after the load succeeds; if it throws, the catch below leaves
            // the previous items in place.
            var model = await ProfileModel.LoadAsync(api, userId, screen, null);
            Set(userId, ItemsFor(model.Tabs, model.IsTabLocked), tabs: true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The item that opens the viewer's profile, shown when the tabs are not on the rail.
    /// </summary>
    public static readonly DsShellRail.RailItem ProfileItem
        = new("me", "My profile", "person");

    /// <summary>
    /// Every tab of <paramref name="tabs"/> as a rail entry under the shared heading, except Dashboard.
    /// </summary>
    public static IReadOnlyList<DsShellRail.RailItem> ItemsFor(IReadOnlyList<ProfileTab> tabs, Func<string, bool> locked) =>
        tabs.Where(t => t.Key != "dashboard")
            .Select(t => new DsShellRail.RailItem($"me/{t.Key}", t.Label,
                locked(t.Key) ? "lock" : ProfileTab.GlyphFor(t.Key) ?? "document",
                Section: Section))
            .ToList();

    /// <summary>
    /// Where the viewer's own profile opens on <paramref name="tab"/>, keeping the rest of the query but its tab.
    /// </summary>
    public static string RouteFor(string? tab, string? query)
    {
        // Drops every tab= pair whatever its case, so the tab argument alone decides the tab.
        // Other pairs keep their order. For example, "?tab=notes&x=1" with tab "plans" gives
        // "/me/plans?x=1".
        var rest = string.Join('&', (query ?? string.Empty).TrimStart('?')
            .Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Where(p => !p.StartsWith("tab=", StringComparison.OrdinalIgnoreCase)));
        // An empty or blank tab opens the profile's default at "/me".
        var path = string.IsNullOrWhiteSpace(tab) ? "/me" : "/me/" + Uri.EscapeDataString(tab);
        return rest.Length == 0 ? path : path + "?" + rest;
    }

    public static bool IsOwnRoute(string absolutePath)
    {
        // Leading and trailing slashes are ignored, so "/me/" and "me" both count; "/meeting" does
        // not.
        var path = absolutePath.Trim('/');
        return path == "me" || path.StartsWith("me/", StringComparison.OrdinalIgnoreCase);
    }
}
