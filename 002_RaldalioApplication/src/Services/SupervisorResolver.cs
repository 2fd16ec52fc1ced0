namespace Raldalio.Application.Services;

/// <summary>
/// Resolves a job creator's supervisor through the team hierarchy.
///
/// <para>Port of <c>fn.get_supervisor_for_client</c>
/// (Xano <c>functions/376.md</c>). Xano stores the tree as materialised
/// paths — a slash-separated chain of team ids up to the root (<c>"3/5/9"</c>).
/// .NET replaces the path string with <see cref="TeamNode.ParentTeamId"/> and
/// an explicit walk.</para>
///
/// <para>A LEADERLESS team is not eligible but does not stop resolution:
/// <see cref="ResolveSupervisorId"/> keeps walking past an ineligible node
/// instead of stopping. The walk is bounded by <see cref="MaxWalkDepth"/>.</para>
/// </summary>
public sealed class SupervisorResolver
{
    /// <summary>
    /// This caps the upward walk at 32 teams, so a parent chain that loops back on itself still
    /// ends with null.
    /// </summary>
    private const int MaxWalkDepth = 32;

    private readonly IReadOnlyDictionary<int, TeamNode> _teams;

    /// <summary>
    /// Builds the resolver over a preloaded map of teams keyed by team id.
    /// </summary>
    public SupervisorResolver(IReadOnlyDictionary<int, TeamNode> teams)
    {
        // The dictionary is held by reference, not copied.
        _teams = teams;
    }

    /// <summary>
    /// The supervisor for a record created by <paramref name="userId"/> sitting
    /// on <paramref name="primaryTeamId"/>. Returns null when no eligible
    /// manager is found.
    ///
    /// <para><b>Manager eligibility is leadership, NOT rank.</b>
    /// <c>tblteam.leaderid</c> is the single source of truth for who manages
    /// a team; <paramref name="userRank"/> is accepted but not consulted.</para>
    /// </summary>
    public int? ResolveSupervisorId(int userId, int? primaryTeamId, int userRank)
    {
        var current = primaryTeamId;
        // Each pass moves one level up. Hitting the depth cap without finding a leader returns
        // null, the same result as reaching the root.
        for (var depth = 0; depth < MaxWalkDepth; depth++)
        {
            // A null parent or a team ID missing from the map ends the walk; it is not an error.
            if (current is null || !_teams.TryGetValue(current.Value, out var team))
                break;

            // Leaderless node, or the user leads it themselves: not eligible -
            // walk on to the parent team.
            if (team.TeamLeaderId is int leaderId && leaderId > 0 && leaderId != userId)
                return leaderId;

            current = team.ParentTeamId;
        }

        return null;
    }

    /// <summary>
    /// The clients-manager resolution shared by supervisor-scoped lists:
    /// the supervisor of the client's own primary team, or null when that
    /// supervisor is <paramref name="notUserId"/>.
    /// </summary>
    public int? ClientsManagerId(int clientId, int? clientPrimaryTeamId, int? notUserId = null)
    {
        // The client ID is passed as the user ID, so a client who leads their own team is skipped.
        // The rank 0 has no effect.
        var supervisorId = ResolveSupervisorId(clientId, clientPrimaryTeamId, 0);
        // Comparison is on nullable ints, so a null notUserId removes nothing, and a missing
        // supervisor stays null.
        return supervisorId == notUserId ? null : supervisorId;
    }

    /// <summary>
    /// True when <paramref name="userId"/> IS the team leader of their own
    /// primary team — Xano's <c>is_team_leader</c> CASE arm
    /// (<c>team_info.leaderid = $input.id</c>).
    /// </summary>
    public bool LeadsOwnPrimaryTeam(int userId, int? primaryTeamId) =>
        primaryTeamId is int id && _teams.TryGetValue(id, out var team) && team.TeamLeaderId == userId;

    /// <summary>
    /// The teams this user leads (<c>tblteam.leaderid</c>). A user may lead
    /// more than one team.
    /// </summary>
    public IReadOnlyList<int> TeamIdsLedBy(int userId)
    {
        var ledBy = new List<int>();
        // Returns an empty list when the user leads nothing. The order follows the dictionary's
        // enumeration order.
        foreach (var kv in _teams.Where(t => t.Value.TeamLeaderId == userId))
            ledBy.Add(kv.Value.Id);
        return ledBy;
    }

    /// <summary>
    /// One team in the hierarchy: its id, parent team, leader and the leader's rank.
    /// </summary>
    public readonly record struct TeamNode(int Id, int? ParentTeamId, int? TeamLeaderId, int LeaderRank);
}
