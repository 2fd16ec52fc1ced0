using System.Text.Json;

namespace Raldalio.Core.Dashboards;

/// <summary>
/// The rules for a login's tabs: how they are kept, made, and numbered, as pure functions. A list can hold up to
/// [MaxTabs].
/// </summary>
public static class DashboardTabRules
{
    /// <summary>The most tabs a login can have.</summary>
    public const int MaxTabs = 8;

    /// <summary>The longest a tab name can be — long enough to say what is on it, short enough for a tab.</summary>
    public const int MaxNameLength = 30;

    /// <summary>The id of the first tab.</summary>
    public const string FirstId = "main";

    /// <summary>The longest a tab id can be.</summary>
    public const int MaxIdLength = 16;

    /// <summary>The most tabs one login can share.</summary>
    public const int MaxShared = 1;

    /// <summary>The id prefix a tab given to someone else has ("from-&lt;tab id&gt;"), so it cannot be mistaken for one of their own.</summary>
    public const string GivenPrefix = "from-";

    /// <summary>The tabs with sharing kept to what is allowed: none when [mayShare] is false, else only the first
    /// <see cref="MaxShared"/> shared tabs.</summary>
    public static DashboardTabs ShareOnly(DashboardTabs tabs, bool mayShare)
    {
        // This counts shared tabs seen so far. The post-increment lets the first MaxShared through
        // and unshares every later one, keeping list order.
        var shared = 0;
        return tabs with
        {
            Tabs = [.. tabs.Tabs.Select(t => !t.Shared ? t : !mayShare || shared++ >= MaxShared ? t with { Shared = false } : t)]
        };
    }

    /// <summary>
    /// The tabs with one shared or not. [on] shares it, and turns sharing off on every other tab.
    /// </summary>
    public static DashboardTabs Share(DashboardTabs tabs, string id, bool on)
    {
        // This counts other shared tabs. The pre-increment leaves MaxShared - 1 of them, so
        // together with the chosen tab the total stays at MaxShared; with MaxShared = 1, every
        // other tab is unshared.
        var others = 0;
        return tabs with
        {
            Tabs = [.. tabs.Tabs.Select(t => t.Id == id ? t with { Shared = on }
                : on && t.Shared && ++others >= MaxShared ? t with { Shared = false } : t)]
        };
    }

    /// <summary>
    /// The tabs someone has shared, as given to another: at most <see cref="MaxShared"/>, each with who it came from.
    /// </summary>
    public static List<GivenTab> Given(DashboardTabs? manager, string from, int fromUserId) =>
        manager?.Tabs.Where(t => t.Shared).Take(MaxShared).Select(t => new GivenTab(from, fromUserId, t)).ToList() ?? [];

    /// <summary>
    /// Whether two are the same: the same square setting and the same tabs, serialized alike.
    /// </summary>
    public static bool Same(DashboardTabs a, DashboardTabs b)
        => a.Square == b.Square && JsonSerializer.Serialize(a.Tabs) == JsonSerializer.Serialize(b.Tabs);

    /// <summary>One tab, as a login's dashboard opens with none saved.</summary>
    public static DashboardTabs BuiltIn(PersonalDashboard? role, bool client = false)
        => new() { Tabs = [AsItCame(FirstId, role, client)] };

    /// <summary>
    /// Kept tidy on the way in: ids made safe and unique, names trimmed and shortened, at most <see cref="MaxTabs"/>,
    /// and never none.
    /// </summary>
    public static DashboardTabs Clean(DashboardTabs tabs)
    {
        // Ids are checked against this list rather than the input, so the first of two duplicate
        // ids keeps it and the later one is renumbered.
        var kept = new List<DashboardTab>();
        foreach (var t in tabs?.Tabs ?? [])
        {
            // Null entries are dropped and take no number or name slot.
            if (t is null) continue;
            var id = SafeId(t.Id);
            // An unsafe or repeated id gets a fresh "tabN". A later tab that already uses that id
            // is then renumbered in turn.
            id = id is not null && kept.All(k => k.Id != id) ? id : NewId(kept);
            var title = Name(t.Name);
            // The fallback number is the tab's place among those kept, so skipped entries leave no
            // gaps: "Tab 1", "Tab 2" and so on.
            kept.Add(new DashboardTab(id, title is null ? $"Tab {kept.Count + 1}"
                : PositionNames.Contains(title) ? "Dashboard" : title, DashboardLayoutRules.Clean(t.Layout), t.Shared));
            // Anything past the eighth kept tab is dropped silently.
            if (kept.Count == MaxTabs) break;
        }

        // An empty or null input still yields one tab, because Open indexes Tabs[0].
        if (kept.Count == 0)
            kept.Add(new DashboardTab(FirstId, "Dashboard", new DashboardLayout(), false));
        return new DashboardTabs { Tabs = kept, Square = DashboardLayoutRules.KeptSquare(tabs?.Square) };
    }

    /// <summary>Which of a login's tabs a url should open: the one it names, or its first.</summary>
    public static DashboardTab Open(DashboardTabs tabs, string id) => tabs.Tabs.FirstOrDefault(t => t.Id == id) ?? tabs.Tabs[0];

    /// <summary>The name a tab shows its cards under — its own title if it has one, else its name.</summary>
    public static string Title(DashboardTab tab) => tab.Layout.Title ?? tab.Name;

    /// <summary>A login's dashboard tab, exactly as it opens with none saved.</summary>
    private static DashboardTab AsItCame(string id, PersonalDashboard? role, bool client) =>
        new(id, "Dashboard", DashboardLayoutRules.BuiltIn(role, client) with { ShowHeader = !client });

    /// <summary>The ways a new tab can begin.</summary>
    public enum Start
    {
        Blank,
        Copy,
        AsItCame
    }

    /// <summary>Another tab, begun as [start] asks, til the <see cref="MaxTabs"/> cap — unchanged above it.</summary>
    public static (DashboardTabs Tabs, string? Id) Add(DashboardTabs tabs, DashboardTabRules.Start start, DashboardTab? from, PersonalDashboard? role, bool client = false)
    {
        // At the cap, the null id tells the caller nothing was added.
        if (tabs.Tabs.Count >= MaxTabs)
            return (tabs, null);

        var id = NewId(tabs.Tabs);
        // Copy with a null from falls through to a blank tab.
        var (name, layout) = start switch
        {
            Start.Copy when from is not null => (Name($"{from.Name} copy")!, from.Layout),
            Start.AsItCame => (AsItCame(id, role, client).Name, AsItCame(id, role, client).Layout),
            _ => ($"Tab {tabs.Tabs.Count + 1}", new DashboardLayout())
        };
        // The new tab is never shared, whatever from was.
        return (tabs with { Tabs = [.. tabs.Tabs, new DashboardTab(id, name, layout)] }, id);
    }

    /// <summary>Another tab, laid out from a preset, til the <see cref="MaxTabs"/> cap — unchanged above it.</summary>
    public static (DashboardTabs Tabs, string? Id) AddPreset(DashboardTabs tabs, DashboardPreset preset, int rows = 0)
    {
        if (tabs.Tabs.Count >= MaxTabs)
            return (tabs, null);

        var id = NewId(tabs.Tabs);
        return (tabs with { Tabs = [.. tabs.Tabs, new DashboardTab(id, $"Tab {tabs.Tabs.Count + 1}", DashboardPresets.Layout(preset, rows))] }, id);
    }

    /// <summary>Another tab with one card — at its largest size, full width, named after the card — til the <see cref="MaxTabs"/> cap; unchanged above it or for an unknown card.</summary>
    public static (DashboardTabs Tabs, string? Id) AddOneCard(DashboardTabs tabs, string card)
    {
        if (tabs.Tabs.Count >= MaxTabs)
            return (tabs, null);

        // An unknown card leaves the tabs unchanged and returns a null id, the same signal as the
        // cap.
        var def = DashboardCards.Find(card);
        if (def is null)
            return (tabs, null);

        var id = NewId(tabs.Tabs);
        // Sizes[^1] is taken as the card's largest size, which assumes Sizes is ordered smallest
        // first and is never empty.
        var layout = DashboardLayoutRules.Placed(new DashboardLayout { Cells = [new DashboardCell(def.Id, def.Sizes[^1])], ShowHeader = false });
        layout = DashboardLayoutRules.FullWidth(layout, def.Id);

        // This assumes the card title is not blank; a blank title would put a null name on the
        // tab.
        return (tabs with { Tabs = [.. tabs.Tabs, new DashboardTab(id, Name(def.Title)!, layout)] }, id);
    }

    /// <summary>The tabs with one renamed, or unchanged if it has no (printable) name.</summary>
    public static DashboardTabs Rename(DashboardTabs tabs, string id, string name) =>
        Name(name) is not { } n ? tabs : tabs with { Tabs = [.. tabs.Tabs.Select(t => t.Id != id ? t : t with { Name = n })] };

    /// <summary>The tabs with one moved [by] places along, or unchanged past either end.</summary>
    public static DashboardTabs Move(DashboardTabs tabs, string id, int by)
    {
        // The change is made on a copy, so the input record's list is left untouched.
        var all = tabs.Tabs.ToList();
        var i = all.FindIndex(t => t.Id == id);
        // This is a swap, not a shift. Moving by 2 exchanges the tab with the one two places
        // along, and the tab in between stays put.
        var to = i + by;
        if (i < 0 || to < 0 || to >= all.Count) return tabs;
        (all[i], all[to]) = (all[to], all[i]);
        return tabs with { Tabs = all };
    }

    /// <summary>The tabs without one, or unchanged — a login keeps at least one.</summary>
    public static DashboardTabs Remove(DashboardTabs tabs, string id)
        => tabs.Tabs.Count <= 1 ? tabs : tabs with { Tabs = [.. tabs.Tabs.Where(t => t.Id != id)] };

    /// <summary>The tabs with one's layout replaced.</summary>
    public static DashboardTabs Set(DashboardTabs tabs, string id, DashboardLayout layout) =>
        tabs with { Tabs = [.. tabs.Tabs.Select(t => t.Id != id ? t : t with { Layout = layout })] };

    /// <summary>An id not already in [tabs] — the first "tab<em>n</em>" from one past their count that is.</summary>
    public static string NewId(IReadOnlyList<DashboardTab> tabs)
    {
        // The search starts at count + 1 so the usual case needs one probe. For ["main", "tab3"],
        // n starts at 3, which is taken, so the result is "tab4".
        var n = tabs.Count + 1;
        while (tabs.Any(t => t.Id == $"tab{n}"))
            n++;
        return $"tab{n}";
    }

    /// <summary>
    /// Only 1 to 16 characters of lowercase a-z, 0-9 and '-' are allowed, so the id is safe as a
    /// url segment. Ids starting "from-" are refused to keep them apart from given tabs.
    /// </summary>
    private static string? SafeId(string? id) =>
        id is { Length: > 0 and <= MaxIdLength } && id.All(c => c is >= 'a' and <= 'z' or >= '0' and <= '9' or '-') && !id.StartsWith(GivenPrefix, StringComparison.Ordinal)
            ? id : null;

    /// <summary>
    /// The name is trimmed, then cut to 30 characters and trimmed again so the cut cannot leave
    /// trailing spaces. Null means blank.
    /// </summary>
    private static string? Name(string? name) => name?.Trim() is { Length: > 0 } n
        ? n.Length > MaxNameLength ? n[..MaxNameLength].TrimEnd() : n : null;

    /// <summary>The position titles a tab is not named after — such a name becomes "Dashboard".</summary>
    public static readonly IReadOnlySet<string> PositionNames = new HashSet<string>(
        ["Administration", "General manager", "Service manager", "Admin assistant"], StringComparer.Ordinal);
}
