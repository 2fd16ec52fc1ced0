namespace Raldalio.Client.Teams;

/// What to draw as a chart: the team the chart is about, the teams above
/// it, and how many cards are drawn.
public sealed record ChartPlan(
    ChartCard? Here,
    IReadOnlyList<ChartCrumb> Crumbs,
    int Drawn,
    int? FocusId);

/// Decides what the chart view shows. The view never picks a team - it
/// draws the id this returns, or nothing if that comes back null.
public static class TeamChartLayout
{
    /// How many levels deep the chart goes under the team in focus.
    public const int Levels = 3;

    public static ChartPlan Build(IReadOnlyList<TeamNode> all,
        int? focusId, int? selectedId)
    {
        // ToDictionary throws on a repeated Id, so every row in the list must carry a distinct Id.
        var byId = all.ToDictionary(r => r.Id);

        // Roots: no parent, or a parent this person cannot see. A grant can
        // hand someone a deep team whose parent they hold no row for.
        bool Root(TeamNode r) =>
            r.ParentId is not int p || !byId.ContainsKey(p);

        // A cycle among visible parents leaves no root, which is why the first row at all is the
        // last fallback.
        var roots = all.Where(Root).ToList();

        // The team in focus: one that is still there, else the selected
        // team, else the first team down, else the first at all.
        var chosen = selectedId is int s && byId.ContainsKey(s) ? s
            : roots.FirstOrDefault()?.Id
            ?? all.FirstOrDefault()?.Id;
        // A focus id that no longer names a visible team falls back to the chosen one, so a stale
        // focus from before a grant changed never empties the chart.
        var fid = focusId is int f && byId.ContainsKey(f) ? f : (int?)chosen;

        // Only an empty list reaches here, and then the plan draws nothing, shows no crumbs and
        // reports no focus.
        if (fid is not int id || !byId.TryGetValue(id, out var focus))
            return new ChartPlan(null, Array.Empty<ChartCrumb>(), 0, null);

        // Only the children one level down, never the whole subtree.
        List<TeamNode> Under(int parentId) =>
            all.Where(r => r.ParentId == parentId).ToList();

        // On the deepest level drawn, a note on how much more lies below.
        string? MoreNote(int parentId)
        {
            // This counts only direct children, so a note reading "↓ 2" can sit above many more
            // teams further down.
            var under = Under(parentId).Count;
            return under > 0
                ? $"↓ {under}"
                  + (under == 1 ? " more team under this" : " more teams under this")
                : null;
        }

        // Depth 0 is the focus, so cards go down to depth 2 and only those deepest cards carry a
        // note, counting children that are not drawn.
        ChartCard Card(TeamNode t, int depth, bool isFocus) => new(
            t.Id,
            t.Name,
            t.Abbr,
            t.LeaderName is null ? "No leader recorded" : $"Led by {t.LeaderName}",
            t.Total.ToString(),
            t.Split,
            t.ShowSystemTag ? "system"
                : t.IsCoordination ? "coordination" : "reporting",
            t.ShowSystemTag ? "System"
                : t.IsCoordination ? "Coordination" : null,
            t.YourTag,
            isFocus,
            depth == 2 ? MoreNote(t.Id) : null,
            // Three levels, nothing more.
            depth >= 2
                ? Array.Empty<ChartCard>()
                : Under(t.Id)
                      .Select(k => Card(k, depth + 1, false))
                      .ToList());

        var here = Card(focus, 0, true);

        // The route down from a root to the team above the one in focus -
        // one crumb per step, the team in focus itself left out.
        var trail = new List<ChartCrumb>();
        var seen = new HashSet<int> { focus.Id };
        // The walk stops at the first parent this person cannot see, so the trail begins at the
        // same root the Root test picks.
        for (var step = focus.ParentId is int p1 && byId.TryGetValue(p1, out var p)
                ? p : (TeamNode?)null;
             step is not null && seen.Add(step.Id);
             step = step.ParentId is int p2 && byId.TryGetValue(p2, out var up)
                ? up : null)
            trail.Insert(0, new ChartCrumb(step.Id, step.Name));

        // With one child per level the count is at most 1 + 1 + 1 = 3, while a wide tree has no
        // upper bound.
        var drawn = Count(here);

        return new ChartPlan(here, trail, drawn, fid);

        static int Count(ChartCard p) =>
            1 + p.Children.Sum(Count);
    }

    // The lines the page prints, next to the drawing.

    public static string HeadLine(int visibleCount, int rank) =>
        $"{Plural(visibleCount, "team", "teams")} you can see, " +
        (rank >= 2
            ? "the whole organisation"
            : "your branch and anything granted to you");

    /// <summary>
    /// With no crumbs the team in focus is a root, so the name goes unused.
    /// </summary>
    public static string CrumbNote(string? hereName, bool hasCrumbs) =>
        hasCrumbs
            ? $"Showing {hereName} and what sits under it. "
              + "Step back up the branch on the left."
            : "The top of your organisation.";

    public static string LeafNote(string? hereName, int members) =>
        $"{hereName} is the end of this branch. Its "
        + $"{Plural(members, "member", "members")} are on the team itself.";

    /// <summary>
    /// Once there is more than one card the wording names three levels, even when the branch stops
    /// sooner.
    /// </summary>
    public static string FootLine(int drawn, string? hereName) =>
        drawn == 1
            ? "1 team drawn"
            : $"{drawn} teams drawn, three levels from {hereName}";

    public static string FootNote(int rank) =>
        rank >= 2
            ? "Click a team to select it. Archived teams are not drawn."
            : "Click a team to select it. Teams outside your branch are "
              + "not drawn unless a grant reaches them.";

    static string Plural(int n, string one, string many) =>
        $"{n} {(n == 1 ? one : many)}";
}
