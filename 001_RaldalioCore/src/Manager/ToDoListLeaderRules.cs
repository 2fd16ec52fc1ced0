namespace Raldalio.Core.Manager;

/// <summary>
/// Who currently leads a team, for the Team To-Do List, walked up the team tree from the
/// subject's primary team.
///
/// <para>
/// A pure decision like <see cref="ToDoListWindowRules"/> and
/// <see cref="ToDoListSettingsRules"/>: absence, cover and whether a user can act are passed in
/// as delegates, so this can be driven without a clock or the network.
/// </para>
/// </summary>
public static class ToDoListLeaderRules
{
    /// <summary>
    /// How many teams up the tree the walk looks before giving up. A guard against a cycle among
    /// parent ids, not a prediction of how deep the tree grows.
    /// </summary>
    private const int MaxDepth = 32;

    /// <summary>
    /// The user who takes the work of the subject's team today, or <c>null</c> where nobody on the
    /// way up can.
    /// </summary>
    /// <param name="teams">
    /// Every team by id, each carrying its parent and its leader. A partial dictionary bounds the
    /// chain.
    /// </param>
    /// <param name="subjectId">
    /// <i>Whose own list this is building</i>. A team they lead themselves is passed up to its
    /// parent (<see cref="StepKind.LeadsOwnTeam"/>).
    /// </param>
    /// <param name="primaryTeamId">The team the walk starts from.</param>
    /// <param name="away">Whether a leader is away.</param>
    /// <param name="coverOf">
    /// The cover declared for a leader on one team, or <c>null</c>.
    /// </param>
    /// <param name="canAct">
    /// Whether a user can actually do this work. Defaults to true, which keeps the function usable
    /// where there is no guard to apply.
    /// </param>
    public static int? LeaderToday(
        IReadOnlyDictionary<int, Node> teams,
        int subjectId,
        int? primaryTeamId,
        Func<int, bool> away,
        Func<int, int, int?> coverOf,
        Func<int, bool>? canAct = null)
    {
        return Walk(teams, subjectId, primaryTeamId, away, coverOf, canAct).LeaderId;
    }

    /// <summary>
    /// <see cref="LeaderToday"/> with the steps that produced the answer.
    /// </summary>
    /// <remarks>
    /// <b>The cap.</b> A team whose leader cannot take the work is followed up the tree, up to
    /// <see cref="MaxDepth"/> teams, and no further, so a cycle among parent ids cannot hang the
    /// walk.
    /// </remarks>
    public static (int? LeaderId, IReadOnlyList<Step> Steps) Walk(
        IReadOnlyDictionary<int, Node> teams,
        int subjectId,
        int? primaryTeamId,
        Func<int, bool> away,
        Func<int, int, int?> coverOf,
        Func<int, bool>? canAct = null)
    {
        // Without a guard every user counts as able to act, so the cover, the found leader and the
        // fallback all depend only on absence and cover.
        canAct ??= _ => true;
        var steps = new List<Step>();

        var currentTeamId = primaryTeamId;
        // The loop ends when the depth cap is reached or when a team has no parent. A null primary
        // team means no teams are visited, and the result is null with no steps.
        for (var depth = 0; depth < MaxDepth && currentTeamId is int teamId; depth++)
        {
            // A team id missing from the dictionary ends the walk quietly, just as a missing
            // parent does. No step is recorded for it, and the fallback below still runs over what
            // was collected.
            if (!teams.TryGetValue(teamId, out var team))
            {
                break;
            }
            // A leader id of zero or less is treated as no leader.
            if (team.LeaderId is not int leaderId || leaderId <= 0)
            {
                steps.Add(new Step(StepKind.NoLeader, team.Id, null, null));
            }
            else if (leaderId == subjectId)
            {
                steps.Add(new Step(StepKind.LeadsOwnTeam, team.Id, leaderId, null));
            }
            else
            {
                // A declared cover is checked before the leader's own absence: a cover who can act
                // takes the work, and one who cannot is recorded so the walk going on up stays
                // explainable.
                if (coverOf(leaderId, team.Id) is int cover && cover > 0 && cover != subjectId)
                {
                    // The cover was already checked against zero and against the subject, so a
                    // cover who is the subject never takes their own list's work.
                    if (canAct(cover))
                    {
                        steps.Add(new Step(StepKind.AwayCovered, team.Id, leaderId, cover));
                        return (cover, steps);
                    }
                    // If the cover cannot act, the leader's own absence is not checked on this
                    // branch, so this step stands in for absence when the fallback runs.
                    steps.Add(new Step(StepKind.AwayCoverCannotAct, team.Id, leaderId, cover));
                }
                else if (away(leaderId))
                {
                    steps.Add(new Step(StepKind.AwayNoCover, team.Id, leaderId, null));
                }
                else if (canAct(leaderId))
                {
                    steps.Add(new Step(StepKind.Found, team.Id, leaderId, leaderId));
                    return (leaderId, steps);
                }
                else
                {
                    steps.Add(new Step(StepKind.CannotAct, team.Id, leaderId, null));
                }
            }

            // Every step that did not return falls through here and moves up one level. A null
            // parent ends the loop on its next check.
            currentTeamId = team.ParentId;
        }

        // Nobody on the way up could serve the task. The work then stays with the nearest leader
        // who was passed over for being away without cover, or for a cover who cannot act, as long
        // as that leader can act themselves.
        for (var i = 0; i < steps.Count; i++)
        {
            // Steps are in walk order, so the first match is the leader nearest the primary team.
            // NoLeader, LeadsOwnTeam and CannotAct steps are never picked here.
            if ((steps[i].Kind == StepKind.AwayCoverCannotAct || steps[i].Kind == StepKind.AwayNoCover)
                && steps[i].LeaderId is int held && canAct(held))
            {
                // The new step repeats the team of the passed-over step, so it is the last step,
                // even though that team appears earlier in the list.
                steps.Add(new Step(StepKind.StaysWithAway, steps[i].TeamId, held, held));
                return (held, steps);
            }
        }
        // Null comes back with the full trail of steps, so the caller can still show why nobody
        // was found.
        return (null, steps);
    }

    /// <summary>
    /// ParentId and LeaderId may be null. A null parent stops the walk, and a null leader records
    /// NoLeader.
    /// </summary>
    public readonly record struct Node(int Id, int? ParentId, int? LeaderId);

    /// <param name="Kind">What was decided at this team.</param>
    /// <param name="TeamId">The team the decision happened at.</param>
    /// <param name="LeaderId">The team's leader, or the leader the work stays with.</param>
    /// <param name="Who">Who the step points to — the cover, or the leader who takes the work.</param>
    public readonly record struct Step(StepKind Kind, int TeamId, int? LeaderId, int? Who);

    /// <summary>
    /// <see cref="AwayCovered"/>, <see cref="Found"/> and <see cref="StaysWithAway"/> end the walk
    /// with a leader; the others pass it up the tree.
    /// </summary>
    public enum StepKind
    {
        /// <summary>Nobody is assigned to lead the team.</summary>
        NoLeader,
        /// <summary>The leader is the subject whose list this is, so the parent leads it.</summary>
        LeadsOwnTeam,
        /// <summary>The leader is present but cannot act on the work.</summary>
        CannotAct,
        /// <summary>A cover is declared for the leader and can act, so the cover takes the work.</summary>
        AwayCovered,
        /// <summary>
        /// The only cover a leader has cannot act. The walk passes them over rather than impose
        /// them, and carries on a level up.
        /// </summary>
        AwayCoverCannotAct,
        /// <summary>The leader is away and nobody is declared to cover for them.</summary>
        AwayNoCover,
        /// <summary>The leader is present and can act.</summary>
        Found,
        /// <summary>
        /// Nobody up the chain could serve the task, so it stays with the nearest leader passed
        /// over for absence who can act, rather than being left with no one.
        /// </summary>
        StaysWithAway,
    }
}
