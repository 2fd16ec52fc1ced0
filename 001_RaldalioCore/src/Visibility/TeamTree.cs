namespace Raldalio.Core.Visibility;

/// <summary>
/// The organisation's teams as a tree, held in memory so the reach rules can walk it without a
/// database: which teams are live, who leads which, and what lies above and below a team.
/// </summary>
public sealed class TeamTree
{
    /// <summary>One team: its parent, whether it is live (active and not deleted), and its leader.</summary>
    public sealed record Node(int Id, int? ParentId, bool Live, int? LeaderUserId);

    private readonly Dictionary<int, Node> _nodes;
    private readonly ILookup<int, int> _children;

    public TeamTree(IEnumerable<Node> teams)
    {
        _nodes = teams.ToDictionary(t => t.Id);
        _children = _nodes.Values.Where(t => t.ParentId is not null).ToLookup(t => t.ParentId!.Value, t => t.Id);
    }

    /// <summary>Whether the team exists and is live.</summary>
    public bool IsLive(int teamId) => _nodes.TryGetValue(teamId, out var t) && t.Live;

    /// <summary>The live teams the user leads.</summary>
    public IEnumerable<int> LedBy(int userId) =>
        _nodes.Values.Where(t => t.Live && t.LeaderUserId == userId).Select(t => t.Id);

    /// <summary>
    /// Adds the team and the live teams under it, down to the given number of levels (0 is the
    /// team alone), to <paramref name="reached"/>.
    /// </summary>
    public void AddBelow(int root, int levels, HashSet<int> reached)
    {
        if (!IsLive(root) || !reached.Add(root) || levels <= 0) return;
        foreach (var child in _children[root])
            AddBelow(child, levels - 1, reached);
    }

    /// <summary>The team and every live team under it.</summary>
    public HashSet<int> AllBelow(int teamId)
    {
        var reached = new HashSet<int>();
        AddBelow(teamId, int.MaxValue, reached);
        return reached;
    }

    /// <summary>The teams above the team, nearest first.</summary>
    public List<int> Ancestors(int teamId)
    {
        var above = new List<int>();
        var seen = new HashSet<int> { teamId };
        while (_nodes.TryGetValue(teamId, out var t) && t.ParentId is { } parent && seen.Add(parent))
        {
            above.Add(parent);
            teamId = parent;
        }
        return above;
    }
}
