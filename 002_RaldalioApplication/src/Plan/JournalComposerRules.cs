using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Plan;

/// <summary>
/// Pure domain rules for the Journal composer — no EF, no AppDbContext, so the
/// sequencing logic is unit-testable without a database.
/// </summary>
/// <remarks>
/// The composer shows ONE operation at a time: the first unfinished step of the
/// plan's walk. A milestone belongs to its goal's group when it has one and
/// stands alone otherwise.
/// </remarks>
public static class JournalComposerRules
{
    public sealed record Milestone(int Id, string Text, int SortOrder, int? GroupId, bool IsCompleted, bool Held);

    public sealed record MilestoneGroup(int Id, string Title, int SortOrder);

    public sealed record Rung(int Id, string Text, int SortOrder, int Count);

    public sealed record Ladder(int Id, string Title, int SortOrder, int Target, List<Rung> Rungs);

    /// <summary>
    /// The composer's single next operation, or null when every plan step is
    /// finished (the caller then asks for a new goal).
    /// </summary>
    /// <remarks>
    /// Steps are walked in sort order:
    /// <list type="number">
    ///   <item>A lone milestone — one that belongs to NO goal. It wins while it
    ///   is neither shipped nor held.</item>
    ///   <item>A goal's milestone group — wins while any of its milestones is
    ///   unfinished; its unfinished milestones are listed in sort order.</item>
    ///   <item>A ladder with rungs — wins until every rung has reached a
    ///   positive target; its rungs are listed with their counts, together
    ///   with the target.</item>
    /// </list>
    /// </remarks>
    public static JournalStepDto? ActiveStep(
        IReadOnlyList<Milestone> milestones,
        IReadOnlyList<MilestoneGroup> groups,
        IReadOnlyList<Ladder> ladders)
    {
        foreach (var step in Path(milestones, groups, ladders))
        {
            if (step is Milestone loneMilestone)
            {
                if (!Done(loneMilestone))
                {
                    return new JournalStepDto("milestone", loneMilestone.Text,
                        [new JournalStepItemDto(loneMilestone.Id, loneMilestone.Text)]);
                }
                continue;
            }

            if (step is MilestoneGroup group)
            {
                // Done treats held milestones as finished, so a group whose remaining milestones
                // are all held is skipped.
                var unfinished = milestones
                    .Where(m => m.GroupId == group.Id && !Done(m))
                    .OrderBy(m => m.SortOrder)
                    .ToList();
                if (unfinished.Count > 0)
                {
                    return new JournalStepDto("milestone", group.Title,
                        unfinished.Select(m => new JournalStepItemDto(m.Id, m.Text)).ToList());
                }
                continue;
            }

            // Path yields only Milestone, MilestoneGroup and Ladder, so once the two checks above
            // fail the step must be a Ladder.
            var ladder = (Ladder)step;
            if (!Done(ladder))
            {
                return new JournalStepDto("markers", ladder.Title,
                    ladder.Rungs.OrderBy(r => r.SortOrder)
                        .Select(r => new JournalStepItemDto(r.Id, r.Text, r.Count))
                        .ToList(),
                    ladder.Target);
            }
        }
        return null;
    }

    /// <summary>
    /// Texts of milestones that are held but not shipped, in walk order, for the
    /// day's note ("I held: …").
    /// </summary>
    public static List<string> Held(
        IReadOnlyList<Milestone> milestones,
        IReadOnlyList<MilestoneGroup> groups,
        IReadOnlyList<Ladder> ladders)
    {
        return Path(milestones, groups, ladders)
            .SelectMany<object, Milestone>(step => step switch
            {
                Milestone m => new[] { m },
                MilestoneGroup g => milestones.Where(m => m.GroupId == g.Id).OrderBy(m => m.SortOrder),
                _ => [],
            })
            .Where(m => m.Held && !m.IsCompleted)
            .Select(m => m.Text)
            .ToList();
    }

    /// <summary>A milestone is done when it is shipped or judged held.</summary>
    private static bool Done(Milestone m) => m.IsCompleted || m.Held;

    /// <summary>
    /// A ladder step is done when its target is positive, there are rungs and
    /// every one has reached the target.
    /// </summary>
    private static bool Done(Ladder l) => l.Target > 0 && l.Rungs.Count > 0 && l.Rungs.All(r => r.Count >= l.Target);

    /// <summary>
    /// Every plan step in walk order: lone milestones, goal groups that have
    /// milestones and ladders that have rungs, ordered together by sort order.
    /// </summary>
    private static IEnumerable<object> Path(
        IReadOnlyList<Milestone> milestones,
        IReadOnlyList<MilestoneGroup> groups,
        IReadOnlyList<Ladder> ladders)
    {
        // Groups with no milestones would never have anything unfinished, so they are kept out of
        // the walk altogether.
        var activeGroups = groups.Where(g => milestones.Any(m => m.GroupId == g.Id));
        // A milestone whose GroupId matches no group in the list is neither lone nor reached
        // through a group, so it never appears in the walk.
        return milestones.Where(m => m.GroupId == null).Select(m => (m.SortOrder, (object)m))
            .Concat(activeGroups.Select(g => (g.SortOrder, (object)g)))
            .Concat(ladders.Where(l => l.Rungs.Count > 0).Select(l => (l.SortOrder, (object)l)))
            .OrderBy(s => s.SortOrder)
            .Select(s => s.Item2);
    }
}
