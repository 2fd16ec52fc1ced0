using Raldalio.Application.DTOs.Plan;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Goals as the client speaks of them — the live plan, not the place-keeping one.
/// The outcome is the end of the line (never a percentage); the steps are the way
/// part-way there.
/// </summary>
public static class ClientGoals
{
    /// <summary>The goals shown on the main row. The rest are one tap away.</summary>
    public const int Shown = 5;

    /// <summary>Long-term goals that have a statement; cancelled ones are left out, achieved ones go last.</summary>
    public static IReadOnlyList<Row> Rows(ClientPlanReadDto plan)
    {
        // ToDictionary throws on a duplicate LifeDomainId. A goal whose domain is missing gets a
        // null name and sorts after every known domain.
        var domains = plan.Domains.ToDictionary(d => d.LifeDomainId);
        return plan.Goals.Values
            .Where(g => g.Kind == MyPlanObjectiveType.Goal && !string.IsNullOrWhiteSpace(g.Statement))
            .Select(g =>
            {
                // The state is worked out once per goal and then used twice, for the row's state
                // and for its progress, so both read the same answer.
                var state = ClientPlanRules.LiveStateOf(plan, g);
                // The goal is carried next to its row so the later sort can still reach its
                // LifeDomainId.
                return (g, row: new Row(g.ObjectiveId,
                    g.Statement.Trim(),
                    domains.GetValueOrDefault(g.LifeDomainId)?.Name,
                    state,
                    ClientPlanRules.ProgressOf(g.Ladders, g.Milestones, state),
                    g.Milestones.Count(m => m.IsCompleted),
                    g.Milestones.Count));
            })
            .Where(x => x.row.State.Label != "Cancelled")
            // Achieved are kept, but go last: the plan reads "what's left here,
            // what's working, where you've been", not a board of finished work
            // standing ahead of the two goals anyone is actually working on.
            .OrderBy(x => x.row.IsAchieved)
            .ThenBy(x => domains.GetValueOrDefault(x.g.LifeDomainId)?.SortOrder ?? int.MaxValue)
            .Select(x => x.row)
            .ToList();
    }

    /// <summary>"2 goals · 1 achieved · 5 of 8 steps done" — no bars.</summary>
    public static string Caption(IReadOnlyList<Row> rows)
    {
        // Only rows with steps count: a goal with no milestones adds 0 to both sums, so 5 of 8
        // stays true. With no steps at all, the steps part is dropped rather than saying "0 of 0".
        var steps = rows.Sum(r => r.Steps);
        var head = $"{rows.Count} goal{(rows.Count == 1 ? "" : "s")} · {rows.Count(r => r.IsAchieved)} achieved";
        return steps == 0 ? head : $"{head} · {rows.Sum(r => r.StepsDone)} of {steps} steps done";
    }

    /// <summary>
    /// Steps is every milestone and StepsDone is the completed ones, so StepsDone is at most Steps.
    /// </summary>
    public sealed record Row(int Id, string Statement, string? DomainName, GoalState State, GoalProgress Progress,
        int StepsDone, int Steps)
    {
        /// <summary>
        /// This matches the label text exactly. A state worded any other way is never counted as
        /// achieved, and it never counts toward the caption's "achieved" figure.
        /// </summary>
        public bool IsAchieved => State.Label == "Achieved";
    }
}
