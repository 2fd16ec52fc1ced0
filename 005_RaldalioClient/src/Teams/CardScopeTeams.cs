using Raldalio.Application.DTOs.Teams;
using Raldalio.Core.Dashboards;

namespace Raldalio.Client.Teams;

/// <summary>
/// The teams a dashboard card's scope names, resolved against what the viewer
/// can see: the ids of the named teams and everything under them, the names of
/// the named teams still there, and the names of those that are gone.
/// </summary>
public sealed record CardScopeTeamsNow(
    IReadOnlySet<int> Ids,
    IReadOnlyList<string> Names,
    IReadOnlyList<string> Gone);

/// <summary>
/// The teams a dashboard card's scope names filled in out of what the viewer can
/// see, and the words a page puts with its counts - the one place both the rule
/// and the words live.
/// </summary>
public static class CardScopeTeams
{
    /// <summary>
    /// What a scope names that the viewer can see, as the ids of each live named
    /// team and every live team beneath it, the names those teams have now - and
    /// the names that are gone, so a caller can leave them out rather than send
    /// a stale selection.
    /// </summary>
    public static CardScopeTeamsNow Resolve(DashboardScope scope, IReadOnlyList<TeamListDto> visible)
    {
        // ToDictionary throws if two visible teams share an id, so the visible list must hold each
        // team once.
        var live = visible.Where(t => t.IsActive)
                          .ToDictionary(t => t.Id);
        var ladder = live.Values.Where(t => t.ParentTeamId != null)
                         .ToLookup(t => t.ParentTeamId!.Value, t => t.Id);

        var ids = new HashSet<int>();
        var names = new List<string>();
        var gone = new List<string>();
        foreach (var team in scope.Teams)
        {
            if (!live.TryGetValue(team.Id, out var found))
            {
                // The scope's stored name is kept, since there is no live team to take a current
                // name from.
                gone.Add(team.Name);
                continue;
            }

            names.Add(found.Name);
            // This is a depth-first walk over live teams only. A child that is inactive never
            // enters the ladder, so neither it nor anything under it gets counted.
            var stack = new Stack<int>([found.Id]);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                // A team reached twice is skipped, whether it comes from overlapping scope entries
                // or a cycle in the parent links. Ids stays a set, and the walk always ends.
                if (!ids.Add(current))
                {
                    continue;
                }

                foreach (var below in ladder[current])
                {
                    stack.Push(below);
                }
            }
        }

        return new CardScopeTeamsNow(ids, names, gone);
    }

    /// <summary>
    /// The team's place in the hierarchy, top first, ending with its own. The
    /// walk is cycle-guarded, so a team caught twice in bad data cannot loop it.
    /// </summary>
    public static IReadOnlyList<string> Path(TeamListDto team, IReadOnlyList<TeamListDto> visible)
    {
        // Unlike Resolve, inactive teams are kept here, so the path still names a parent that has
        // been retired.
        var byId = visible.ToDictionary(t => t.Id);
        var path = new List<string> { team.Name };
        var seen = new HashSet<int> { team.Id };
        var parent = team.ParentTeamId;
        while (parent is { } above)
        {
            // The walk stops at a repeat, which would be a cycle, or at a parent the viewer cannot
            // see. The path then starts at the highest visible ancestor, not the true top.
            if (!seen.Add(above) || !byId.TryGetValue(above, out var asked))
            {
                break;
            }

            path.Insert(0, asked.Name);
            parent = asked.ParentTeamId;
        }

        return path;
    }

    /// <summary>
    /// The team of the card's scope the counts for this team were taken through:
    /// the nearest team above it that the scope names. Nothing when there is no
    /// scope, or when no team above it is named in the scope. The climb is
    /// cycle-guarded the same way <see cref="Path"/> is.
    /// </summary>
    public static string? CountedWith(
        TeamListDto team,
        DashboardScope? scope,
        IReadOnlyList<TeamListDto> visible)
    {
        if (scope == null)
        {
            return null;
        }

        var byId = visible.ToDictionary(t => t.Id);
        var named = scope.Teams.Select(t => t.Id).ToHashSet();
        var seen = new HashSet<int> { team.Id };
        var parent = team.ParentTeamId;
        while (parent is { } above)
        {
            if (!seen.Add(above) || !byId.TryGetValue(above, out var asked))
            {
                break;
            }

            // Only teams above are checked, not the team itself, so a team the scope names
            // directly gets nothing back unless some ancestor is also named.
            if (named.Contains(above))
            {
                return asked.Name;
            }

            parent = asked.ParentTeamId;
        }

        return null;
    }

    /// <summary>
    /// The words over a chart's counts, naming every chosen team still there
    /// and the teams under each: named outright when there are up to three, and
    /// counted when there are more. When no chosen team is still there, it says
    /// so.
    /// </summary>
    public static string Counts(DashboardScope scope, IReadOnlyList<TeamListDto> visible)
    {
        var live = visible.Where(t => t.IsActive).ToList();

        var spoken = new List<string>();
        foreach (var chosen in scope.Teams)
        {
            var team = live.FirstOrDefault(t => t.Id == chosen.Id);
            if (team == null)
            {
                continue;
            }

            // Resolving one chosen team alone gives just its own subtree. Removing its own id
            // leaves only the teams under it, and every id in there is live, so First always finds
            // one.
            var subtree = Resolve(
                    new DashboardScope { Teams = [chosen] }, live)
                .Ids.Where(id => id != team.Id)
                .Select(id => live.First(t => t.Id == id).Name)
                .Order(StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // Take(Count - 1) plus the last item puts an 'and' before the final name: "A, B and
            // C".
            spoken.Add(subtree.Count switch
            {
                0 => team.Name,
                1 => $"{team.Name}, and the team under it: {subtree[0]}",
                <= 3 => $"{team.Name}, and the {subtree.Count} teams under it: {string.Join(", ", subtree.Take(subtree.Count - 1))} and {subtree[^1]}",
                _ => $"{team.Name}, and the {subtree.Count} teams under it",
            });
        }

        return spoken.Count > 0
            ? $"Counts {string.Join("; ", spoken)}."
            : "No team chosen is still there.";
    }
}
