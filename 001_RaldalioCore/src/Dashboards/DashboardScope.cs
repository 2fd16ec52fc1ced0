namespace Raldalio.Core.Dashboards;

/// <summary>
/// A dashboard's own filter: the teams it is limited to.
/// </summary>
public sealed record DashboardScope
{
    /// <summary>The teams a dashboard is limited to, each with the name to show for it.</summary>
    public List<DashboardScopeTeam> Teams { get; init; } = new();

    /// <summary>The user whose cards are read under this filter.</summary>
    public int? MyId { get; init; }

    /// <summary>How the filter picks whose figures the card counts.</summary>
    public DashboardScopeMode Mode { get; init; }

    /// <summary>True when someone added or moved shows on the card too.</summary>
    public bool Anywhere { get; init; } = true;

    /// <summary>The filter in words, from its teams' names.</summary>
    public string Label() => Mode == DashboardScopeMode.Person
        ? "You only"
        : DashboardScopeRules.Say([.. Teams.Select(t => t.Name)]);
}

/// <summary>One team in a dashboard's own filter, by its id, and its name so the filter can still
/// be shown when the team can no longer be found.</summary>
public sealed record DashboardScopeTeam(int Id, string Name);

/// <summary>
/// What a dashboard's own filter means, checked and changed without turning things into screens, so
/// the rules are the same for every screen that shows one.
/// </summary>
public static class DashboardScopeRules
{
    /// <summary>The most teams a filter keeps.</summary>
    public const int MaxTeams = 20;

    /// <summary>
    /// Names are cut to this many characters after trimming.
    /// </summary>
    public const int MaxNameLength = 80;

    /// <summary>The teams a filter is made of: at most twenty, in the order they were given, with those
    /// without a valid id and repeats thrown away, and names tidied; null when none are left.</summary>
    public static DashboardScope Kept(DashboardScope scope)
    {
        // The steps run in this order: invalid ids are dropped first, then repeats, where the
        // first one given wins. The cap is taken last, so it counts distinct, valid teams.
        List<DashboardScopeTeam> teams =
        [
            ..(scope?.Teams ?? [])
                .Where(t => t is not null && t.Id > 0)
                .GroupBy(t => t.Id).Select(g => g.First())
                .Select(t => t with { Name = Name(t.Name) })
                .Take(MaxTeams)
        ];
        // An empty filter comes back as null, never as a filter with no teams.
        return teams.Count != 0 ? scope with { Teams = teams } : null;
    }

    /// <summary>The filter when its teams were chosen by hand; null when it follows the viewer.</summary>
    public static DashboardScope Manual(DashboardScope scope) =>
        scope is { Mode: not DashboardScopeMode.Person } ? scope : null;

    /// <summary>True when the card shows anywhere the viewer chooses, beside the chosen teams.</summary>
    public static bool HereToo(DashboardScope scope) => scope.Mode == DashboardScopeMode.Anywhere;

    /// <summary>The filter with one team turned on or off; null when no team is left.</summary>
    public static DashboardScope Toggle(DashboardScope scope, int id, string name, bool on)
    {
        // Removing the id first means turning on a team already in the filter moves it to the end
        // instead of adding a repeat.
        var teams = (scope?.Teams ?? []).Where(t => t.Id != id).ToList();
        if (on) { teams.Add(new DashboardScopeTeam(id, name)); }
        // Passing through Kept tidies the new name and applies the limit of twenty. An id of zero
        // or less is dropped again.
        return Kept(new DashboardScope { Teams = teams });
    }

    /// <summary>A short description of a filter from its teams' names; null when there are none.</summary>
    public static string Say(IReadOnlyList<string> names)
    {
        // Blank names are left out, so they neither appear nor count toward "more". For example,
        // five names give "A, B and 3 more".
        var list = names.Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
        return list.Count switch
        {
            0 => null,
            1 => $"{list[0]} and the teams under it",
            2 => $"{list[0]} and {list[1]}, and the teams under them",
            _ => $"{list[0]}, {list[1]} and {list.Count - 2} more, and the teams under them",
        };
    }

    private static string Name(string name)
    {
        // A null, empty or blank name becomes "A team", so every kept team has something to show.
        var n = (name ?? "").Trim();
        if (n.Length == 0) { return "A team"; }
        return n.Length > MaxNameLength ? n[..MaxNameLength] : n;
    }
}
