using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Plan;

// The plan's whole reading order, in one place.
//
// A plan number is a position in a shared list — milestone, group OR ladder — so re-numbering when a row is deleted means walking the list
// in order, not knowing what each group is.
public static class PlanPath
{
    public enum StepKind { Milestone, MilestoneGroup, Ladder, Group = MilestoneGroup }

    // One thing on the plan, whatever it is.
    public sealed class Step
    {
        Step(StepKind kind, PlanAssessmentMilestoneDto? milestone, PlanAssessmentMilestoneGroupDto? group, PlanAssessmentMarkerGroupDto? ladder)
        {
            Kind = kind;
            Milestone = milestone;
            Group = group;
            Ladder = ladder;
        }

        public StepKind Kind { get; }
        public PlanAssessmentMilestoneDto? Milestone { get; }
        public PlanAssessmentMilestoneGroupDto? Group { get; }
        public PlanAssessmentMarkerGroupDto? Ladder { get; }

        public static Step Of(PlanAssessmentMilestoneDto m) => new(StepKind.Milestone, m, null, null);
        public static Step Of(PlanAssessmentMilestoneGroupDto g) => new(StepKind.MilestoneGroup, null, g, null);
        public static Step Of(PlanAssessmentMarkerGroupDto l) => new(StepKind.Ladder, null, null, l);

        public int SortOrder => Kind switch
        {
            StepKind.Milestone => Milestone!.SortOrder,
            StepKind.MilestoneGroup => Group!.SortOrder,
            _ => Ladder!.SortOrder,
        };

        // Still only on the draft: new and not yet tied to a live record.
        public bool IsDraft => Kind switch
        {
            StepKind.Milestone => Milestone!.IsNew && Milestone.LiveMilestoneId is null,
            StepKind.MilestoneGroup => Group!.IsNew && Group.LiveMilestoneGroupId is null,
            _ => Ladder!.IsNew && Ladder.LiveMarkerGroupId is null,
        };

        // Well enough under way that it can no longer be moved to the top of the path.
        public bool IsUnderWay => Kind switch
        {
            StepKind.Milestone => Started(Milestone!),
            StepKind.MilestoneGroup => Group!.Milestones.Any(Started),
            _ => Ladder!.Markers.Any(Reached),
        };

        /// <summary>
        /// The underlying DTO, used as the identity that Movable, CanMove, Move and Remove search
        /// by.
        /// </summary>
        public object Row => (object?)Milestone ?? (object?)Group ?? Ladder!;
    }

    // Started — completed, or waiting on a journal's approval.
    static bool Started(PlanAssessmentMilestoneDto m) => m.IsCompleted || m.AwaitingJournalApproval;

    // Reached — a journal carries it, or the tick rules count it reached.
    static bool Reached(PlanAssessmentMarkerDto k) => k.JournalCount > 0 || PlanStepTickRules.Reached(k);

    // The whole path, in the order the milestones page draws it.
    public static List<Step> Steps(PlanAssessmentObjectiveDto o) =>
        o.Milestones.Select(Step.Of)
            .Concat(o.MilestoneGroups.Select(Step.Of))
            .Concat(o.MarkerGroups.Select(Step.Of))
            .OrderBy(s => s.SortOrder)
            .ToList();

    // The one shared reading every step is drawn from. Paths are the model's read, and this is folded onto it once.
    public static List<ReadStep<TMilestone, TLadder>> Read<TMilestone, TLadder>(
        IEnumerable<TMilestone> milestones, IEnumerable<TLadder> ladders)
        where TMilestone : class, IPathMilestone where TLadder : class, IPathLadder
    {
        var all = milestones.ToList();
        // The `null!` and `default!` slots are unused for that kind of step. Callers must read the
        // slot that matches which field is set.
        return all.Where(m => m.GroupId is null).Select(m => (m.Order, new ReadStep<TMilestone, TLadder>(m, null, null!, null!)))
            .Concat(all.Where(m => m.GroupId is not null).GroupBy(m => m.GroupId!.Value)
                .Select(g => (g.First().GroupOrder, new ReadStep<TMilestone, TLadder>(default!, g.First().GroupTitle, g.OrderBy(m => m.Order).ToList(), null!))))
            .Concat(ladders.Select(l => (l.Order, new ReadStep<TMilestone, TLadder>(default!, null, null!, l))))
            .OrderBy(s => s.Item1).Select(s => s.Item2).ToList();
    }

    /// <summary>
    /// Exactly one of Milestone, Group or Ladder is meaningful in each instance.
    /// </summary>
    public sealed record ReadStep<TMilestone, TLadder>(
        TMilestone Milestone,
        string? GroupTitle,
        List<TMilestone> Group,
        TLadder Ladder)
        where TMilestone : class, IPathMilestone where TLadder : class, IPathLadder;

    public sealed record Reword(
        PlanAssessmentMilestoneDto? Milestone,
        PlanAssessmentMarkerDto? Rung,
        string Label,
        bool Saved);

    // Every milestone in the plan, whatever it is grouped under.
    public static IEnumerable<PlanAssessmentMilestoneDto> AllMilestones(PlanAssessmentObjectiveDto o) =>
        o.Milestones.Concat(o.MilestoneGroups.SelectMany(g => g.Milestones));

    public static bool IsEmpty(PlanAssessmentObjectiveDto o) =>
        o.Milestones.Count == 0 && o.MilestoneGroups.Count == 0 && o.MarkerGroups.Count == 0;

    // The same lock as drag-to-reorder: a step you cannot move is one you cannot renumber either.
    public static bool Movable(PlanAssessmentObjectiveDto o, object row)
    {
        var ordered = Steps(o);
        // With nothing under way the right side is -1, so every step found is movable. A row not
        // on the path gives -1 and is not movable.
        return ordered.FindIndex(s => s.Row == row) > ordered.FindLastIndex(s => s.IsUnderWay);
    }

    public static bool CanMove(PlanAssessmentObjectiveDto o, object row, int delta)
    {
        var ordered = Steps(o);
        var at = ordered.FindIndex(s => s.Row == row);
        var to = at + delta;
        var firstFree = ordered.FindLastIndex(s => s.IsUnderWay);
        // Both the current and the target position must be past the last step under way, and the
        // target must be inside the list, so a move never jumps over or onto a locked step.
        return at > firstFree && to > firstFree && to < ordered.Count;
    }

    // Move the step one place along, then write the whole path back out from the position it now holds.
    public static void Move(PlanAssessmentObjectiveDto o, object row, int delta)
    {
        if (!CanMove(o, row, delta)) return;

        var ordered = Steps(o);
        var at = ordered.FindIndex(s => s.Row == row);
        (ordered[at], ordered[at + delta]) = (ordered[at + delta], ordered[at]);
        Number(ordered);
    }
    public static void Renumber(PlanAssessmentObjectiveDto o) => Number(Steps(o));

    /// <summary>
    /// Writes the numbers back from the given order. Steps up to the last one under way are never
    /// renumbered, so their numbers only push the counter forward. Renumbered steps start at 1,
    /// never 0, because the counter is raised to at least 1 before the first number is handed out.
    /// </summary>
    static void Number(List<Step> ordered)
    {
        // Despite the name, this is the index of the last step under way, or -1 when none is.
        // Every index above it may be renumbered.
        var firstFree = ordered.FindLastIndex(s => s.IsUnderWay);
        var next = 0;

        for (var i = 0; i < ordered.Count; i++)
        {
            var step = ordered[i];

            // Under way rows keep their place, and so does a saved step whose numbering still lies past the last number
            // handed out; everything else takes the next number.
            if (i <= firstFree || (!step.IsDraft && First(step) >= next))
            {
                // For a group this is its highest number, milestones included, so the next step
                // starts after everything the group holds.
                next = Math.Max(next, Last(step) + 1);
                continue;
            }

            next = Math.Max(next, 1);

            switch (step.Kind)
            {
                case StepKind.Milestone:
                    step.Milestone!.SortOrder = next++;
                    break;
                case StepKind.MilestoneGroup:
                    // The group takes the next number and its milestones are numbered from it: a draft group's in the
                    // order they were added, a saved group's in the order they already had.
                    step.Group!.SortOrder = next;
                    // A draft group keeps the order its milestones were typed in. A saved group is
                    // sorted so that renumbering does not reshuffle it.
                    foreach (var m in step.IsDraft ? step.Group.Milestones : step.Group.Milestones.OrderBy(m => m.SortOrder).ToList())
                        m.SortOrder = next++;
                    // A group with no milestones still uses up its own number, so the next step
                    // cannot share it.
                    if (step.Group.Milestones.Count == 0) next++;
                    break;
                default:
                    step.Ladder!.SortOrder = next++;
                    break;
            }
        }
    }

    // Where a group starts and ends in its own numbering — the milestones it holds can stand apart from the row itself.
    static int First(Step s) =>
        s.Kind == StepKind.MilestoneGroup ? s.Group!.Milestones.Select(m => m.SortOrder).Append(s.Group.SortOrder).Min() : s.SortOrder;

    static int Last(Step s) =>
        s.Kind == StepKind.MilestoneGroup ? s.Group!.Milestones.Select(m => m.SortOrder).Append(s.Group.SortOrder).Max() : s.SortOrder;

    // A new step, numbered by the single path list. Added last, so it takes the next free place.
    public static PlanAssessmentMilestoneDto AddMilestone(PlanAssessmentObjectiveDto o, string? description = null)
    {
        // int.MaxValue sorts the new row after everything else until Renumber gives it a real
        // number.
        var m = new PlanAssessmentMilestoneDto { IsNew = true, SortOrder = int.MaxValue, Description = description };
        o.Milestones.Add(m);
        Renumber(o);
        return m;
    }

    public static PlanAssessmentMilestoneGroupDto AddGroup(
        PlanAssessmentObjectiveDto o, string? title = null, IEnumerable<string>? milestones = null)
    {
        var drafts = (milestones?.Where(m => !string.IsNullOrWhiteSpace(m)).ToList() ?? new List<string>());
        // No list at all gives one blank milestone to type into. A list that holds only blanks
        // gives an empty group, which still takes a number.
        if (milestones is null) drafts.Add(string.Empty);

        var group = new PlanAssessmentMilestoneGroupDto
        {
            IsNew = true,
            SortOrder = int.MaxValue,
            GroupTitle = title,
            Milestones = drafts.Select(d => new PlanAssessmentMilestoneDto { IsNew = true, Description = d }).ToList(),
        };

        o.MilestoneGroups.Add(group);
        Renumber(o);
        return group;
    }

    // A new ladder with its rungs in the order given, one blank rung when none are given, and a weekly target
    // clamped to 1–7 (5 when none is given).
    public static PlanAssessmentMarkerGroupDto AddLadder(
        PlanAssessmentObjectiveDto o, string? title = null, IEnumerable<string>? rungs = null, int? target = null)
    {
        // Unlike a group, a ladder always gets at least one rung, even when every given rung is
        // blank.
        var drafts = rungs?.Where(r => !string.IsNullOrWhiteSpace(r)).ToList() ?? [];
        if (drafts.Count == 0) drafts.Add(string.Empty);

        var ladder = new PlanAssessmentMarkerGroupDto
        {
            IsNew = true,
            SortOrder = int.MaxValue,
            GroupTitle = title,
            ConsistencyTarget = Math.Clamp(target ?? 5, 1, 7),
            Markers = drafts.Select((r, i) => new PlanAssessmentMarkerDto { IsNew = true, SortOrder = i, Description = r }).ToList(),
        };

        o.MarkerGroups.Add(ladder);
        Renumber(o);
        return ladder;
    }

    public static void Remove(PlanAssessmentObjectiveDto o, object row)
    {
        var ordered = Steps(o);
        var at = ordered.FindIndex(s => s.Row == row);
        // Only drafts can be removed. A row not found, or one that is saved or tied to a live
        // record, is left alone.
        if (at < 0 || !ordered[at].IsDraft) return;

        var step = ordered[at];
        ordered.RemoveAt(at);

        switch (step.Kind)
        {
            case StepKind.Milestone:
                o.Milestones.Remove(step.Milestone!);
                break;
            case StepKind.MilestoneGroup:
                o.MilestoneGroups.Remove(step.Group!);
                // Ungrouping is not an undo until it keeps what was typed: the milestones come out as plain rows
                // wherever the group stood. Only what has text is kept — blank placeholders are nothing to restore,
                // and carrying them over offered a blank row back because each one counts as a row of its own.
                var kept = step.Group!.Milestones.Where(m => !string.IsNullOrWhiteSpace(m.Description)).ToList();
                o.Milestones.AddRange(kept);
                // Inserted at the group's old index, so the kept milestones take its place in the
                // path before renumbering.
                ordered.InsertRange(at, kept.Select(Step.Of));
                break;
            default:
                o.MarkerGroups.Remove(step.Ladder!);
                break;
        }

        Number(ordered);
    }

    // The label now differs from the live one, spaces at either end aside. Without a live label nothing was reworded.
    public static bool Reworded(string? now, string? live) =>
        live is not null && !string.Equals((now ?? string.Empty).Trim(), live.Trim(), StringComparison.Ordinal);

    // What this edit had to work on — the part that does not depend on any list, so the decision can be checked on its own.
    public static bool Rewordable(PlanAssessmentMilestoneDto m) => !IsNewRow(m) && !m.IsCompleted;

    /// <summary>
    /// A rung still counts as saved while it is tied to a live marker, even if it is flagged new.
    /// </summary>
    public static bool Rewordable(PlanAssessmentMarkerDto k) =>
        (!k.IsNew || k.LiveMarkerId is not null) && !PlanStepTickRules.Reached(k);

    // A saved step can be edited while something in it can still be reworded or is not yet done.
    public static bool CanEdit(Step step) =>
        !step.IsDraft && step.Kind switch
        {
            StepKind.Milestone => Rewordable(step.Milestone!),
            StepKind.MilestoneGroup => step.Group!.Milestones.Any(Rewordable)
                || (!step.Group.Milestones.All(m => m.IsCompleted) && step.Group.Milestones.Count > 0),
            _ => step.Ladder!.Markers.Any(Rewordable)
                || step.Ladder.Markers.Count == 0
                || !step.Ladder.Markers.All(PlanStepTickRules.Reached),
        };

    // A label reduced to its words in upper case, so two labels compare the same however they were spaced.
    static string Words(string text) => string.Join(' ', (text ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();

    // What a draft will add, phrased the way the consultant would read it. Nothing to add reads as null.
    public static string? Counts(IReadOnlyCollection<PlanDraftStepDto> steps)
    {
        var parts = new List<string>();
        Phrase(steps.Count(s => s.Kind == PlanDraftStepKind.Milestone), "milestone", "milestones", ref parts);
        Phrase(steps.Count(s => s.Kind == PlanDraftStepKind.MilestoneGroup), "milestone group", "milestone groups", ref parts);
        // Extensions are counted apart from new ladders because they add rungs, not a step.
        Phrase(steps.Count(s => s.Kind == PlanDraftStepKind.Ladder && s.Extends is null), "ladder", "ladders", ref parts);
        Phrase(steps.Count(s => s.Kind == PlanDraftStepKind.Ladder && s.Extends is not null), "ladder extended", "ladders extended", ref parts);
        // Example: 2 milestones, 1 ladder and 1 extension read as "2 milestones, 1 ladder and 1
        // ladder extended".
        return parts.Count switch
        {
            0 => null,
            1 => parts[0],
            _ => string.Join(", ", parts.Take(parts.Count - 1)) + " and " + parts[parts.Count - 1],
        };
    }

    static void Phrase(int n, string one, string many, ref List<string> parts)
    {
        if (n > 0) parts.Add($"{n} {(n == 1 ? one : many)}");
    }

    // What each paper will insert, line for line and in the order it will be read. Read before the whole path is written,
    // so a mistyped list is not saved first and queried afterwards.
    //   1 · Session notes
    //   2 · In any order: Anaesthetic review
    //       – Appointment listed
    //       – First review complete
    public static string? Lines(IEnumerable<PlanDraftStepDto> steps, int from = 1)
    {
        var lines = new List<string>();
        var n = from;

        foreach (var s in steps)
        {
            switch (s.Kind)
            {
                case PlanDraftStepKind.Milestone:
                    lines.Add($"{n++} · {s.Title}");
                    break;
                case PlanDraftStepKind.MilestoneGroup:
                    lines.Add($"{n++} · In any order: {Or(s.Title, "Milestone group")}");
                    lines.AddRange(s.Milestones.Select(m => "    – " + m));
                    break;
                default:
                    // An extension adds no step to the path, so it takes no number. Only its rungs
                    // are listed.
                    if (s.Extends is not null) lines.Add("Adds to the ladder " + s.Extends);
                    else lines.Add($"{n++} · Ladder: {Or(s.Title, "New ladder")} · {s.ConsistencyTarget ?? 5} a week");
                    lines.AddRange(s.Rungs.Select((r, i) => $"    {i + 1}. {r}"));
                    break;
            }
        }

        return string.Join("\n", lines);
    }

    static string Or(string value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();

    // What will go into the path from a whole pasted note. A ladder the plan already holds is extended,
    // matched by title whatever its case or surrounding spaces.
    public static void Apply(PlanAssessmentObjectiveDto o, IEnumerable<PlanDraftStepDto> steps)
    {
        foreach (var s in steps)
        {
            switch (s.Kind)
            {
                case PlanDraftStepKind.Milestone:
                    // Each Add renumbers the whole path, so steps land after everything already
                    // there, in the order given.
                    if (!string.IsNullOrWhiteSpace(s.Title)) AddMilestone(o, s.Title);
                    break;
                case PlanDraftStepKind.MilestoneGroup:
                    if (s.Milestones.Any(m => !string.IsNullOrWhiteSpace(m))) AddGroup(o, s.Title, s.Milestones);
                    break;
                case PlanDraftStepKind.Ladder:
                    if (s.Rungs.Count > 0)
                    {
                        // When the named ladder is not found, the extension is created as a new
                        // ladder titled by the name it meant to extend.
                        var held = s.Extends is not null ? HeldLadder(o, s.Extends) : null;
                        if (held is not null)
                        {
                            // New rungs continue after the highest rung number. A ladder with no
                            // rungs gets rungs from 0.
                            var at = held.Markers.Select(k => k.SortOrder).DefaultIfEmpty(-1).Max() + 1;
                            // The path is not renumbered here, because rung numbers live inside
                            // the ladder and the ladder's own place does not change.
                            held.Markers.AddRange(s.Rungs.Select((r, i) => new PlanAssessmentMarkerDto { IsNew = true, SortOrder = at + i, Description = r }));
                        }
                        else
                        {
                            AddLadder(o, s.Extends ?? s.Title, s.Rungs, s.ConsistencyTarget);
                        }
                    }
                    break;
            }
        }
    }

    // The first ladder whose title matches, ignoring case and surrounding spaces.
    public static PlanAssessmentMarkerGroupDto? HeldLadder(PlanAssessmentObjectiveDto o, string title) =>
        o.MarkerGroups.FirstOrDefault(g => string.Equals(g.GroupTitle?.Trim(), title.Trim(), StringComparison.OrdinalIgnoreCase));

    // The row a revise read's change rewords: a rung for a ladder change, else a milestone, found by its words as
    // they stand now. Null where no row still reads that way, or where that row is done.
    public static Reword? RewordTarget(PlanAssessmentObjectiveDto o, PlanDraftStepChangeDto change)
    {
        var now = Words(change.Now);
        if (now.Length == 0) return null;
        if (change.Kind == PlanDraftStepKind.Ladder)
        {
            var rung = o.MarkerGroups.SelectMany(Rungs)
                .FirstOrDefault(k => !PlanStepTickRules.Reached(k) && Words(k.Description ?? string.Empty) == now);
            return rung is null ? null : new Reword(null, rung, rung.Description ?? string.Empty, !rung.IsNew || rung.LiveMarkerId is not null);
        }
        var m = AllMilestones(o).FirstOrDefault(x => !x.IsCompleted && Words(x.Description ?? string.Empty) == now);
        return m is null ? null : new Reword(m, null, m.Description ?? string.Empty, !IsNewRow(m));
    }

    // The saved row takes the new words in place, trimmed.
    public static void ApplyReword(Reword target, string becomes)
    {
        if (target.Milestone is not null) target.Milestone.Description = becomes.Trim();
        if (target.Rung is not null) target.Rung.Description = becomes.Trim();
    }

    // New and not yet tied to a live milestone.
    static bool IsNewRow(PlanAssessmentMilestoneDto m) => m.IsNew && m.LiveMilestoneId is null;

    // A ladder is read in the order it climbs. An extension continues after the rungs already there, so the
    // consultant sees one small-to-large progression instead of two lists that happen to read as one.
    public static List<PlanAssessmentMarkerDto> Rungs(PlanAssessmentMarkerGroupDto ladder) =>
        ladder.Markers.OrderBy(k => k.SortOrder).ToList();

    // The same rule the path lets you do with ticks: a rung at or before the last one reached does not move.
    public static bool RungMovable(PlanAssessmentMarkerGroupDto ladder, PlanAssessmentMarkerDto rung)
    {
        var rungs = Rungs(ladder);
        // With nothing reached every rung is movable. A rung that is not in the ladder gives -1
        // and is not movable.
        return rungs.IndexOf(rung) > rungs.FindLastIndex(Reached);
    }

    public static bool CanMoveRung(PlanAssessmentMarkerGroupDto ladder, PlanAssessmentMarkerDto rung, int delta)
    {
        var rungs = Rungs(ladder);
        var at = rungs.IndexOf(rung);
        var to = at + delta;
        var firstFree = rungs.FindLastIndex(Reached);
        return at > firstFree && to > firstFree && to < rungs.Count;
    }

    public static void MoveRung(PlanAssessmentMarkerGroupDto ladder, PlanAssessmentMarkerDto rung, int delta)
    {
        if (!CanMoveRung(ladder, rung, delta)) return;

        var rungs = Rungs(ladder);
        var at = rungs.IndexOf(rung);
        (rungs[at], rungs[at + delta]) = (rungs[at + delta], rungs[at]);

        // Rungs up to the last one reached keep their number, and so does a saved rung whose number still lies past
        // the last one handed out; every other rung takes the next number.
        var firstFree = rungs.FindLastIndex(Reached);
        var next = 0;
        for (var i = 0; i < rungs.Count; i++)
        {
            var k = rungs[i];
            var free = k.IsNew && k.LiveMarkerId is null;
            // A rung is free only when it is new and not tied to a live marker. A saved rung keeps
            // its number while that number is not below the counter.
            if (i <= firstFree || (!free && k.SortOrder >= next))
                next = Math.Max(next, k.SortOrder + 1);
            else
            {
                next = Math.Max(next, 1);
                k.SortOrder = next++;
            }
        }

        // The ladder's list is rewritten in climbing order so that later reads by position agree
        // with the numbers.
        ladder.Markers.Clear();
        ladder.Markers.AddRange(rungs);
    }
}
