namespace Raldalio.Client.Teams;

/// <summary>The org tree as the resolver reads it — just id, name and parent, because that is all
/// that counts here. Kept free of the view model's <c>OrgNode</c> so this has no dependency on it.</summary>
public sealed record VisibilityNode(int Id, string Name, int? ParentId);

/// <summary>One grant as the resolver reads it: from one team, to another, with its
/// <c>on_descendants</c> switch.</summary>
public sealed record VisibilityGrantEdge(int FromTeamId, int ToTeamId, bool IncludeDescendants);

/// <summary>One team this user can see and why it is in that set. The reason is what the person
/// on the wrong end of a check needs — without it a shrinking list reads as the product being broken.</summary>
public sealed record VisibleTeam(int Id, string Name, VisibilityReason Reason, string? Because, string? Via)
{
    /// <summary>
    /// The default arm is the under-a-grant case, the only one that uses Via.
    /// </summary>
    public string ReasonLine => Reason switch
    {
        VisibilityReason.Member => $"They are in {Because}.",
        VisibilityReason.UnderTheirTeam => $"It sits under {Because}, which they are in.",
        VisibilityReason.Granted => $"{Because} was granted sight of it.",
        VisibilityReason.Covering => $"{Because}.",
        _ => $"It sits under {Via}, which {Because} was granted sight of along with the teams under it.",
    };
    public string ReasonWord => Reason switch
    {
        VisibilityReason.Member => "Member",
        VisibilityReason.UnderTheirTeam => "Under their team",
        VisibilityReason.Granted => "Granted",
        VisibilityReason.Covering => "Covering",
        _ => "Under a grant",
    };
}

/// <summary>The same rule the client's team scope and the server's check apply, over a tree and a
/// set of grants the caller already holds rather than fetched again — so the screen is exact, not
/// a copy of the rule that could drift from it. A team under no team with no grants is visible to
/// nobody, themselves included.</summary>
public static class TeamVisibilityRules
{
    public static IReadOnlyList<VisibleTeam> Resolve(
        IReadOnlyList<VisibilityNode> tree,
        IReadOnlyList<VisibilityGrantEdge> grants,
        IReadOnlyCollection<int> memberOf,
        IReadOnlyList<(int TeamId, string Through)>? covering = null)
    {
        var byId = tree.ToDictionary(n => n.Id);
        // A team whose parent is not in the tree gets no parent here and is treated as a root.
        var children = tree.Where(n => n.ParentId is { } p && byId.ContainsKey(p))
            .GroupBy(n => n.ParentId!.Value)
            .ToDictionary(g => g.Key, g => g.Select(n => n.Id).ToList());
        var found = new Dictionary<int, VisibleTeam>();

        // TryAdd keeps the first reason found, so the order of the passes below decides which
        // reason a team shows.
        void Under(int parentId, string? because, VisibilityReason reason, string? via)
        {
            if (!children.TryGetValue(parentId, out var kids)) return;
            foreach (var id in kids)
            {
                if (!byId.TryGetValue(id, out var node)) continue;
                found.TryAdd(id, new VisibleTeam(id, node.Name, reason, because, via));
                Under(id, because, reason, via);
            }
        }

        // Membership uses the indexer and runs first, so Member always wins over any later reason.
        foreach (var id in memberOf)
            if (byId.TryGetValue(id, out var m)) found[id] = new VisibleTeam(id, m.Name, VisibilityReason.Member, m.Name, null);
        // Runs after all memberships are recorded, so a team you are in that also sits under
        // another of your teams still reads Member.
        foreach (var id in memberOf.Where(byId.ContainsKey).ToList()) Under(id, byId[id].Name, VisibilityReason.UnderTheirTeam, null);

        foreach (var g in grants.Where(g => memberOf.Contains(g.FromTeamId)))
        {
            if (!byId.TryGetValue(g.ToTeamId, out var to)) continue;
            // A grant from a team missing from the tree is still honoured, with a generic name in
            // place of one.
            var fromName = byId.TryGetValue(g.FromTeamId, out var from) ? from.Name : "a team they are in";
            found.TryAdd(g.ToTeamId, new VisibleTeam(to.Id, to.Name, VisibilityReason.Granted, fromName, null));
            // Descendants of a granted team are only added when the grant asks for them, and never
            // replace a reason already found.
            if (g.IncludeDescendants) Under(g.ToTeamId, fromName, VisibilityReason.UnderAGrant, to.Name);
        }

        // Covering rules only fill teams nothing else reached, and only teams present in the tree.
        foreach (var (id, through) in covering ?? [])
            if (!found.ContainsKey(id) && byId.TryGetValue(id, out var node))
                found[id] = new VisibleTeam(id, node.Name, VisibilityReason.Covering, through, null);

        // Ordered by name ignoring case, so "alpha" and "Beta" sort as a reader expects.
        return found.Values.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>How many teams this user reaches, as a line for the top of the box.</summary>
    public static string ReachLine(int teams) => teams switch
    {
        0 => "They are in no team, so they can see nobody but themselves.",
        1 => "1 team. Everybody in it is visible to them; nobody outside it is.",
        _ => $"{teams:N0} teams. Everybody in them is visible to them; nobody outside them is.",
    };
}
