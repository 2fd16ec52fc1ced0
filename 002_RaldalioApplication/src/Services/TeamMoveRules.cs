namespace Raldalio.Application.Services;

/// <summary>
/// Pure rules for moving a team, kept apart from the service so the cycle check
/// can be tested without an Employees table behind it.
/// </summary>
public static class TeamMoveRules
{
    /// <summary>The team plus its whole subtree, by id.</summary>
    public static HashSet<int> TeamAndBelow(int teamId, IReadOnlyCollection<Node> teams)
    {
        // Teams with no parent are left out of the lookup, so only real parent links are walked. A
        // missing key in the lookup yields an empty sequence, not an error.
        var childrenOf = teams
            .Where(t => t.ParentTeamId.HasValue)
            .ToLookup(t => t.ParentTeamId!.Value, t => t.Id);

        var found = new HashSet<int>();
        // The starting team is always in the result, even when it has no children or is absent
        // from the list.
        var pending = new Queue<int>([teamId]);

        while (pending.TryDequeue(out var current))
        {
            // Skipping an id already found keeps a cycle in the parent links from looping forever,
            // and a team reached twice is counted once.
            if (!found.Add(current)) continue;
            foreach (var child in childrenOf[current]) pending.Enqueue(child);
        }
        return found;
    }

    /// <summary>
    /// The ancestors of a team, nearest first. Empty when the team sits at the top.
    /// </summary>
    /// <remarks>
    /// The visited set guards against a cycle in the parent links. Without it
    /// a cycle could run the climb without end. If one is found the climb stops there
    /// rather than going round it.
    /// </remarks>
    public static List<int> ChainFrom(int? parentId, IReadOnlyDictionary<int, Node> teams)
    {
        var chain = new List<int>();
        var visited = new HashSet<int>();

        while (parentId.HasValue)
        {
            var id = parentId.Value;
            // The climb also stops at a parent id not in the dictionary, so a dangling link ends
            // the chain rather than throwing.
            if (!visited.Add(id) || !teams.TryGetValue(id, out var team)) break;
            chain.Add(id);
            parentId = team.ParentTeamId;
        }

        return chain;
    }

    /// <summary>
    /// Why a team cannot be placed at <paramref name="parentId"/>, or null when it can be done.
    /// </summary>
    public static string? Refusal(Node team, int? parentId, IReadOnlyCollection<Node> teams)
    {
        if (team.IsSystem) return $"{team.Name} is a team Raldalio uses itself, so it cannot be moved.";
        if (!team.IsActive) return $"{team.Name} is archived. An archived team is placed when it is restored.";
        // Placing a team where it already is gets its own message. Null equal to null covers a
        // team already at the top level.
        if (parentId == team.ParentTeamId)
            return parentId is null ? $"{team.Name} already sits at the top level." : $"{team.Name} already sits there.";

        // Moving to the top level cannot make a cycle, so no more checks are needed.
        if (parentId is not { } target) return null;

        if (target == team.Id) return "A team cannot sit under itself.";

        // Node is a struct, so a miss returns the default with Id 0, not null. The id comparison
        // below is what spots the miss.
        var parent = teams.FirstOrDefault(t => t.Id == target);
        if (parent.Id != target) return "The team picked to sit under no longer exists.";
        if (!parent.IsActive)
            return $"{parent.Name} is archived, so no team can be put under it.";
        // The new parent being inside the team's own subtree would turn the hierarchy into a
        // cycle.
        if (TeamAndBelow(team.Id, teams).Contains(target))
            return $"{parent.Name} sits under {team.Name}, so {team.Name} cannot be put under it.";

        return null;
    }

    public readonly record struct Node(int Id, string Name, int? ParentTeamId, bool IsActive, bool IsSystem);
}
