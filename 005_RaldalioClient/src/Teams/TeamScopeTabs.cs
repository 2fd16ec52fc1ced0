namespace Raldalio.Client.Teams;

/// <summary>The team scope matters to a table only once the organization holds more than one team.
/// Until then the question is not worth asking — and with a hundred teams it would be a chooser
/// rather than a control, so the framework asks above a size and stays out of the way below it.</summary>
public sealed class TeamScopeTabs
{
    /// <summary>
    /// Tab names are matched exactly, so "Orders" and "orders" get separate scopes.
    /// </summary>
    private readonly Dictionary<string, TeamScopeState> _tabs = new(StringComparer.Ordinal);
    private int? _saved;
    private const string All = "*";

    public TeamScopeState Menu { get; } = new();

    /// <summary>True once the reference table has loaded and found more than one team. Until then
    /// the strip draws nothing and each tab records no scope at all.</summary>
    public bool IsLoaded => Menu.IsLoaded;

    /// <summary>Whether the reader should see the Everything choice. Admin and read-all already
    /// see beyond their teams, so the ordinary gate can stand down — and once it does, the
    /// framework asks the sight-all check rather than leaving the button with nothing to stand on.</summary>
    public bool CanSeeAll
    {
        get => Menu.CanSeeAll;
        // Pushes the new value into every tab already made, so tabs built before the change do not
        // keep the old answer.
        set { Menu.CanSeeAll = value; foreach (var t in _tabs.Values) t.CanSeeAll = value; }
    }

    public bool Together { get; private set; }

    public void Start(int? saved, bool together)
    {
        _saved = saved;
        Together = together;
        Menu.StartOnMine(saved);
        // Drops every per-tab scope so the next For rebuilds each tab from the new saved team.
        _tabs.Clear();
    }

    /// <summary>Start every tab on the same team — what following the menu does.</summary>
    public void StartAt(int teamId)
    {
        _saved = teamId;
        Menu.StartAt(teamId);
        _tabs.Clear();
    }

    public TeamScopeState For(string tab)
    {
        // When tabs move together they all share the menu's state and no per-tab entry is made.
        if (Together) return Menu;
        // A tab gets its own scope the first time it is asked for, seeded from the saved team.
        if (!_tabs.TryGetValue(tab, out var state)) _tabs[tab] = state = Menu.Fresh(_saved);
        return state;
    }

    public bool Apply(string tab, IReadOnlyList<string> keys) => For(tab).Apply(keys);
    /// <summary>
    /// An empty key list is what widens the scope.
    /// </summary>
    public void Widen(string tab) => For(tab).Apply(Array.Empty<string>());

    /// <summary>Every scope, for the report — newly opened and newly shared need no row of their
    /// own; each treatment knows what it shares. Blank once there is no choice to keep.</summary>
    public string Kept()
    {
        if (Together) return $"{All}:{string.Join(',', Menu.Selected)}";
        // Sorted by tab name so the same scopes always write the same text, e.g. "a:1,2;b:3".
        return string.Join(';', _tabs.OrderBy(t => t.Key, StringComparer.Ordinal)
            .Select(t => $"{t.Key}:{string.Join(',', t.Value.Selected)}"));
    }

    /// <summary>Puts back what <see cref="Kept"/> wrote. Keys since cut are not put back.</summary>
    public void Resume(string? kept)
    {
        if (string.IsNullOrWhiteSpace(kept)) return;
        foreach (var part in kept.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var colon = part.IndexOf(':');
            // Skips a part with no colon or with nothing before it, since there is no tab to
            // restore.
            if (colon <= 0) continue;
            var tab = part[..colon];
            var keys = part[(colon + 1)..].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(k => Menu.Keys.Contains(k)).ToList();
            // If every kept key has since been cut, the part is skipped; applying the empty list
            // would widen the tab instead. A part with nothing after the colon still applies
            // empty.
            if (keys.Count == 0 && part.Length > colon + 1) continue;
            if (Together) { Menu.Apply(keys); return; }
            else if (tab != All) For(tab).Apply(keys);
        }
    }

    /// <summary>Name and shape changes land in place; the selection and the widening state do not.</summary>
    public void Refreshed() { foreach (var t in _tabs.Values) t.Adopt(Menu); }
}
