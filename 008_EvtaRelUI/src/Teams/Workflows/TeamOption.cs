using Raldalio.Client.Teams;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>A team, as a kiosk row. <see cref="SubtreeMemberCount"/> is the whole
/// branch beneath this team — staff and clients, nested at any depth.</summary>
public sealed record TeamOption(int Id, string Name, string Abbr, string? LeaderName,
    int StaffCount, int ClientCount, int ChildCount, bool IsCoordination, int SubtreeMemberCount)
{
    /// <summary>
    /// Only this team's own staff and clients; the nested branch is counted in SubtreeMemberCount.
    /// </summary>
    public int MemberCount => StaffCount + ClientCount;

    /// <summary>The member counts on their own. <see cref="Meta"/> is this line
    /// with the leader after it.</summary>
    public string CountLine => TeamHierarchyRules.Split(StaffCount, ClientCount);

    /// <summary>
    /// With no leader, the line is just the counts and has no trailing separator.
    /// </summary>
    public string Meta => LeaderName is null ? CountLine : $"{CountLine} · led by {LeaderName}";

    /// <summary>
    /// Needs the full team list so the branch beneath n can be counted at every depth.
    /// </summary>
    public static TeamOption From(TeamNode n, IReadOnlyList<TeamNode> all)
        => new(n.Id, n.Name, n.Abbr, n.LeaderName, n.StaffCount, n.ClientCount, n.ChildCount,
            n.IsCoordination, TeamHierarchyRules.SubtreeCount(all, n.Id));
}
