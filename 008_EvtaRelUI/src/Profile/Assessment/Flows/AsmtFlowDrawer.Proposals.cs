/*
 * Builds the wording an assessment drawer shows for drafted proposals, and the lists of Proposal
 * rows the assessor ticks. The summary properties (PathDraftLine, DraftGoalLine) count the current
 * Proposals by key prefix, Warn value or IsPathRow, so the keys and warnings given to rows decide
 * what those lines report. AboutProposals, DomainProposals and RiskProposals each read their own
 * draft field together with the record it targets, and return an empty list when either is
 * missing. Where a row would replace text already written, it carries that text through Over and
 * NowOf. The static helpers format path state, history notes, step headings and notes, routines
 * and record bodies for those rows.
 */
using System.Linq;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using EvtaRel.UI.Profile.Assessment.Domain;

namespace EvtaRel.UI.Profile.Assessment.Flows;

public partial class AsmtFlowDrawer
{
    // --- One line of proposal: what it adds up to -------------------

    /// <summary>A path is drafted onto a goal that has none yet: the whole
    /// suggested path is proposed rather than step-by-step changes.</summary>
    private bool FreshPath => PathDraft && ItemObjective is { } o && PlanPath.IsEmpty(o);

    // The goal's path as it stands: how many steps, and how far along its
    // rungs and milestones the person has got.
    private static string PathNowFact(PlanAssessmentObjectiveDto o)
    {
        // An empty path stops here with "Nothing yet", so rungs and milestones are only looked at
        // once the goal has at least one step.
        var steps = PlanPath.Steps(o);
        if (steps.Count == 0)
        {
            return "Nothing yet";
        }

        // Rungs are flattened across every marker group, so the reached count covers all ladders
        // together, judged by PlanStepTickRules.Reached.
        var rungs = o.MarkerGroups.SelectMany(g => g.Markers).ToList();
        var milestones = PlanPath.AllMilestones(o).ToList();

        // The fact starts with the step count, and a rung part and a milestone part are appended
        // after " · ", each only when there is something of that kind to count.
        var fact = Count(steps.Count, StepPrefix, "steps");
        if (rungs.Count > 0)
        {
            fact += $" · {rungs.Count(PlanStepTickRules.Reached)} of {Count(rungs.Count, "rung", "rungs")} reached";
        }

        if (milestones.Count > 0)
        {
            fact += $" · {milestones.Count(m => m.IsCompleted)} of {Count(milestones.Count, "milestone", "milestones")} done";
        }

        return fact;
    }

    // What drafting a path adds up to: for a fresh path the ladders, groups
    // and milestones it suggests; otherwise the steps it rewords and adds.
    private string PathDraftLine
    {
        get
        {
            // For a fresh path the phrase lists every ladder first, then every milestone group,
            // then the single milestones, whatever their order in the suggested path; a null draft
            // is read as an empty path and yields "nothing it could draft".
            if (FreshPath)
            {
                var steps = _draft?.SuggestedPath ?? new System.Collections.Generic.List<PlanDraftStepDto>();
                var parts = steps
                    .Where(s => s.Kind == PlanDraftStepKind.Ladder)
                    .Select(s => "a ladder of " + Count(s.Rungs.Count, "rung", "rungs"))
                    .Concat(steps
                        .Where(s => s.Kind == PlanDraftStepKind.MilestoneGroup)
                        .Select(s => "a group of " + Count(s.Milestones.Count, "milestone", "milestones")))
                    .ToList();

                // Single milestones are counted rather than described: one reads "a milestone",
                // three read "3 milestones".
                var single = steps.Count(s => s.Kind == PlanDraftStepKind.Milestone);
                if (single > 0)
                {
                    parts.Add(single == 1 ? "a milestone" : $"{single} milestones");
                }

                return parts.Count != 0 ? AndList(parts) : "nothing it could draft";
            }

            // Otherwise proposals are counted by key prefix, ChangePrefix for rewordings and
            // StepPrefix for additions, using ordinal comparison; the tuple picks the phrase, so
            // (2, 0) gives the reworded count followed by ", nothing added".
            return (Proposals.Count(p => p.Key.StartsWith(ChangePrefix, System.StringComparison.Ordinal)),
                    Proposals.Count(p => p.Key.StartsWith(StepPrefix, System.StringComparison.Ordinal))) switch
            {
                (0, 0) => "nothing to change or add",
                (0, var a) => Count(a, StepPrefix, "steps") + " added, nothing reworded",
                (var u, 0) => Count(u, "step reworded", "steps reworded") + ", nothing added",
                (var u, var a) => Count(u, "step reworded", "steps reworded") + ", " + a + " added",
            };
        }
    }

    // What a goal draft adds up to: its sections and the path, and how much
    // of that would replace something already written.
    private string DraftGoalLine
    {
        get
        {
            var all = Proposals;
            // Rows that IsPathRow accepts stand for the path as a whole, and every other row
            // counts as a section.
            var sections = all.Where(p => !IsPathRow(p)).ToList();
            var hasPath = all.Any(IsPathRow);

            // With no sections the phrase is "the path" or "nothing"; with sections, " and the
            // path" is appended only when a path row exists.
            var what = sections.Count <= 0
                ? (hasPath ? "the path" : "nothing")
                : Count(sections.Count, "section", "sections") + (hasPath ? " and the path" : "");

            List<string> written = [];
            // A section counts as already written when its Warn is Overwrites; the step part below
            // counts rows keyed with ChangePrefix, path rows included.
            var overwritten = sections.Count(p => p.Warn == Overwrites);
            if (overwritten > 0)
            {
                written.Add(Count(overwritten, "section", "sections"));
            }

            var changed = all.Count(p => p.Key.StartsWith(ChangePrefix, System.StringComparison.Ordinal));
            if (changed > 0)
            {
                written.Add(Count(changed, StepPrefix, "steps"));
            }

            // Both parts are joined by AndList; when neither applies, the line ends with "none of
            // it written yet".
            return what + " · " + (written.Count == 0 ? "none of it written yet" : AndList(written) + " already written");
        }
    }

    /// <summary>The rungs reached and milestones done on a goal's path: named
    /// when there are up to three, counted when there are more, and followed
    /// by a note that rewording keeps each one in place.</summary>
    private static List<string> HistoryLines(PlanAssessmentObjectiveDto o)
    {
        // The ladder count decides whether a rung line names its ladder: with one ladder it reads
        // "Rung 2 is reached", with several and a non-blank title it reads "Rung 2 of" plus the
        // trimmed title; rung numbers are 1-based positions within their own ladder.
        var ladders = o.MarkerGroups.Count;
        var climbed = o.MarkerGroups
            .SelectMany(g => PlanPath.Rungs(g)
                .Select((k, i) => (k, i, g)))
            .Where(x => PlanStepTickRules.Reached(x.k))
            .Select(x => ladders > 1 && !string.IsNullOrWhiteSpace(x.g.GroupTitle)
                ? $"Rung {x.i + 1} of {x.g.GroupTitle.Trim()} is reached"
                : $"Rung {x.i + 1} is reached")
            .ToList();

        // Done milestones without a description are left out here, so they are neither named nor
        // counted below; a trailing period is trimmed before " is done" is appended.
        var done = PlanPath.AllMilestones(o)
            .Where(m => m.IsCompleted && !string.IsNullOrWhiteSpace(m.Description))
            .Select(m => m.Description.Trim().TrimEnd('.') + " is done")
            .ToList();

        List<string> lines = [];
        var all = climbed.Concat(done).ToList();
        // One to three items are named, with a closing clause matched to the count; more than
        // three are only counted, and a count of zero is dropped by its "0 " prefix; with nothing
        // at all, only the note below appears.
        if (all.Count is > 0 and <= 3)
        {
            lines.Add($"{AndList(all)}. " + (all.Count switch
            {
                1 => "It is history, so it is not proposed",
                2 => "Both are history, so neither is proposed",
                _ => "All three are history, so none is proposed",
            }));
        }
        else if (all.Count > 3)
        {
            // A longer list is counted, never listed.
            lines.Add(
                AndList(
                [
                    .. new[]
                    {
                        Count(climbed.Count, "reached rung", "reached rungs"),
                        Count(done.Count, "done milestone", "done milestones"),
                    }.Where(x => !x.StartsWith("0 "))
                ])
                + " are history, so none is proposed");
        }

        // This note is always added, even when nothing on the path is history.
        lines.Add(
            "A reworded rung or milestone keeps its place and every journal written against it");
        return lines;
    }

    // A step's heading: its number and kind, or the name of the ladder it
    // extends.
    private static string StepTitle(PlanDraftStepDto s, int? number) => s.Kind switch
    {
        PlanDraftStepKind.Milestone => $"Step {number} · Milestone",
        PlanDraftStepKind.MilestoneGroup => $"Step {number} · Milestone group",
        _ => s.Extends
            ?? $"Step {number} · Ladder",
    };

    /// <summary>
    /// The creates flag picks the wording for steps that make something new. Without it, a ladder
    /// whose Extends names a ladder the goal holds (HeldLadder) reads as adding rungs after its
    /// last one, and any other ladder reads as new. Because the Extends guard comes after the
    /// creates cases, a creating ladder never reads as an extension. A missing ConsistencyTarget
    /// shows as 5 a week.
    /// </summary>
    private static string StepNote(
        PlanAssessmentObjectiveDto o, PlanDraftStepDto s, bool creates = false) =>
        (s.Kind, creates) switch
        {
            (PlanDraftStepKind.Milestone, true) => "Creates a milestone",
            (PlanDraftStepKind.MilestoneGroup, true) =>
                "Creates a group · " + Count(s.Milestones.Count, "milestone", "milestones") + " in any order",
            (PlanDraftStepKind.Ladder, true) =>
                $"Creates a ladder · {Count(s.Rungs.Count, "rung", "rungs")} · {s.ConsistencyTarget ?? 5} a week",
            (PlanDraftStepKind.Milestone, false) => "Done once",
            (PlanDraftStepKind.MilestoneGroup, false) =>
                Count(s.Milestones.Count, "milestone", "milestones") + " in any order, all before the next step",
            _ when s.Extends is not null
                                && PlanPath.HeldLadder(o, s.Extends) is not null =>
                "Adds " + Count(s.Rungs.Count, "rung", "rungs") + " after its last one",
            _ => $"New ladder · {Count(s.Rungs.Count, "rung", "rungs")} · {s.ConsistencyTarget ?? 5} a week",
        };

    // A support need's routines, one per line, each with its instructions
    // beneath it.
    private static string RoutineLines(IEnumerable<PlanDraftRoutineDto> routines) =>
        string.Join(
            "\n",
            routines.Select(r =>
            {
                // The priority lead is placed directly before the preferred-time label, with no
                // separator between them.
                var when = DomainVocab.PriorityLead(r.Priority)
                    + DomainVocab.WhenLabel(r.PreferredTime, default);
                // The head holds the task name, when and days, joined by " · ", and " · can defer"
                // is added only when the routine allows deferral.
                var head = $"{r.TaskName} · {when} · " + DomainVocab.DaysLabel(r.Days)
                    + (r.CanDefer ? " · can defer" : "");
                // Trimmed instructions go on their own line beneath the head; because routines are
                // joined by newlines, each routine's instructions sit before the next routine's
                // head.
                return string.IsNullOrWhiteSpace(r.Instructions)
                    ? head
                    : head + "\n" + r.Instructions!.Trim();
            }));

    // A proposal's body: the non-empty parts, trimmed, one per line.
    private static string RecordBody(params string?[] parts) =>
        string.Join("\n", parts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t!.Trim()));

    // --- About me: sections the person led with -----------------------

    private System.Collections.Generic.List<Proposal> AboutProposals()
    {
        // Without an about-me draft there is nothing to propose.
        if (_aboutDraft is not { } d)
        {
            return [];
        }

        // Rows follow the order of AssessmentAboutMe.All, and draft sections whose keys are not in
        // that list are dropped.
        return AssessmentAboutMe.All
            .Where(s => d.Sections.ContainsKey(s.Key))
            .Select(s =>
            {
                // Existing text decides two things: the row warns in the person's own name and
                // starts unticked, or, where nothing is written yet, starts ticked with no
                // warning.
                var existing = !string.IsNullOrWhiteSpace(Session.AboutMeText(s.Key));
                // The Where above has already confirmed that the draft holds this key.
                var his = d.Sections[s.Key];
                return new Proposal(
                    s.Key,
                    "",
                    s.Label,
                    existing ? Session.FirstName + "'s words — tick to replace them" : null,
                    null,
                    his.Text,
                    his.Source,
                    !existing,  // default on where there is nothing yet
                    his.SourceLabel,
                    NowOf(Session.AboutMeText(s.Key)));
            })
            .ToList();
    }

    // --- Domain: what it drafted -------------------------------------
    //
    // The domain's own paragraphs, then the goals, rewrites, support needs
    // and risks it would add, each a proposal the assessor ticks.

    private System.Collections.Generic.List<Proposal> DomainProposals()
    {
        // Both the domain draft and the domain being drafted are required.
        if (_domainDraft is not { } d || DraftDomain is not { } domain)
        {
            return [];
        }

        List<Proposal> list = [];
        // The domain's own paragraphs use the fixed keys "well" and "get", start ticked, and carry
        // the current text so the assessor sees what would be replaced.
        if (d.WorkingWell is { } well)
        {
            list.Add(new Proposal(
                "well", "The domain's own writing", "How they can get there",
                Over(domain.WorkingWell), null, well.Text, well.Source,
                true, well.SourceLabel, NowOf(domain.WorkingWell)));
        }

        if (d.GetThere is { } get)
        {
            list.Add(new Proposal(
                "get", "The domain's own writing", "What they are working towards",
                Over(domain.GetThere), null, get.Text, get.Source,
                true, get.SourceLabel, NowOf(domain.GetThere)));
        }

        // New goals are counted against the goals this domain already holds.
        var existing = A.Objectives.Where(o => o.LifeDomainId == domain.LifeDomainId).ToList();
        // Only objectives of this domain are counted, with goals and support needs counted
        // separately further down.
        var existingGoals = existing.Count(o => o.ObjectiveType == MyPlanObjectiveType.Goal);
        for (var i = 0; i < d.NewGoals.Count; i++)
        {
            var g = d.NewGoals[i];

            // The first new goal names the new total: with 2 existing goals the phrase is the
            // 2-goals wording followed by 3; later goals read "Another new goal". Keys run g0, g1
            // and so on.
            var noun = i == 0
                ? $"{Count(existingGoals, "goal becomes", "goals become")} {existingGoals + 1}"
                : "Another new goal";
            // A null count means the goal has no path, so the summary is just the noun.
            var counts = PathCounts(g);
            list.Add(
                new Proposal(
                    $"g{i}",
                    d.NewGoals.Count == 1 ? "A goal it would add" : "Goals it would add",
                    g.Statement,
                    null,
                    counts is not null ? noun + ", with " + counts : noun,
                    RecordBody(
                        g.WhereWeAre,
                        g.WhatStaffDo,
                        Labelled("Safeguards", g.Safeguards),
                        Labelled("Area", g.Category),
                        PathLines(g)),
                    g.Source,
                    true,
                    g.SourceLabel,
                    null));
        }

        // A rewrite whose objective Session cannot find is skipped, but the heading still depends
        // on how many rewrites the draft holds; rows are keyed "w:" plus the objective key.
        foreach (var r in d.GoalRewrites)
        {
            var goal = Session.Objective(r.Key);
            if (goal is not null)
            {
                list.Add(
                    new Proposal(
                        $"w:{r.Key}",
                        d.GoalRewrites.Count == 1
                            ? "A " + AssessmentWords.Noun(goal.ObjectiveType, false) +
                              " it would rewrite"
                            : "Goals and support needs it would rewrite",
                        Quote(goal.Statement) + " — Where we are",
                        Over(goal.WhereWeAre),
                        null,
                        r.WhereWeAre,
                        r.Source,
                        true,
                        r.SourceLabel,
                        NowOf(goal.WhereWeAre)));
            }
        }

        // New support needs are counted against the domain's support needs.
        var existingNeeds = existing.Count(o => o.ObjectiveType == MyPlanObjectiveType.SupportNeed);
        // Support needs are keyed n0, n1 and so on; a need without routines says in its summary
        // that submit will stop it, and its body has no Routines block.
        for (var i = 0; i < d.NewSupportNeeds.Count; i++)
        {
            var n = d.NewSupportNeeds[i];

            var noun = i == 0
                ? $"{Count(existingNeeds, "support need becomes", "support needs become")} {existingNeeds + 1}"
                : "Another new support need";
            list.Add(
                new Proposal(
                    $"n{i}",
                    d.NewSupportNeeds.Count == 1
                        ? "A support need it would add"
                        : "Support needs it would add",
                    n.Statement,
                    null,
                    n.Routines.Count > 0
                        ? noun + ", with " + Count(n.Routines.Count, "routine", "routines")
                        : noun + " — no routine, which submit will stop",
                    RecordBody(
                        n.WhatStaffDo,
                        n.WhereWeAre,
                        Labelled("Safeguards", n.Safeguards),
                        Labelled("Area", n.Category),
                        n.Routines.Count > 0 ? "Routines\n" + RoutineLines(n.Routines) : null),
                    n.Source,
                    true,
                    n.SourceLabel,
                    null));
        }

        // New risks.
        var existingRisksTotal = A.Risks.Count(r => r.LifeDomainId == domain.LifeDomainId);
        // Risks are counted over every risk in this domain; keys run r0, r1 and so on, and each
        // body ends with the note that likelihood and severity are left unset.
        for (var i = 0; i < d.NewRisks.Count; i++)
        {
            var k = d.NewRisks[i];
            list.Add(
                new Proposal(
                    $"r{i}",
                    d.NewRisks.Count == 1 ? "A risk it would add" : "Risks it would add",
                    k.Summary,
                    null,
                    i == 0
                        ? $"{Count(existingRisksTotal, "risk becomes", "risks become")} {existingRisksTotal + 1}"
                        : "Another new risk",
                    RecordBody(
                        k.Description,
                        Labelled("Early warning signs", k.EarlyWarningSigns),
                        Labelled("Safeguards", k.Safeguards),
                        Labelled("Category", k.Category),
                        "Likelihood and severity are left unset."),
                    k.Source,
                    true,
                    k.SourceLabel,
                    null));
        }

        return list;
    }

    /// <summary>
    /// Blank text gives null, which RecordBody then drops; otherwise the label sits on its own line
    /// above the trimmed text.
    /// </summary>
    private static string? Labelled(string label, string? text) =>
        string.IsNullOrWhiteSpace(text) ? null : $"{label}\n{text!.Trim()}";

    // A drafted goal's path: its counts for the summary line and its steps
    // in order for the body; a goal without a path has neither.
    private static string? PathCounts(PlanDomainDraftObjectiveDto g) =>
        PlanPath.Counts(g.Path);

    /// <summary>
    /// A goal without steps gives null, so its body has no path heading.
    /// </summary>
    private static string? PathLines(PlanDomainDraftObjectiveDto g)
    {
        return g.Path.Count > 0
            ? "The path, in order\n" + PlanPath.Lines(g.Path, 1)
            : null;
    }

    // --- Risk: what it drafted ---------------------------------------

    private System.Collections.Generic.List<Proposal> RiskProposals()
    {
        // Both the risk draft and the risk item being assessed are required.
        if (_riskDraft is not { } d || ItemRisk is not { } existing)
        {
            return [];
        }

        List<Proposal> list = [];

        // Each text field becomes a row only when the draft has non-blank text for it, and the row
        // carries the risk's current text so an overwrite is visible.
        if (!string.IsNullOrWhiteSpace(d.Description))
        {
            list.Add(
                new Proposal(
                    "desc",
                    "",
                    "Description",
                    Over(existing.Description),
                    null,
                    d.Description!,
                    null,
                    true,
                    null,
                    NowOf(existing.Description)));
        }

        if (!string.IsNullOrWhiteSpace(d.EarlyWarningSigns))
        {
            list.Add(
                new Proposal(
                    "signs",
                    "",
                    "Early warning signs",
                    Over(existing.EarlyWarningSigns),
                    null,
                    d.EarlyWarningSigns!,
                    null,
                    true,
                    null,
                    NowOf(existing.EarlyWarningSigns)));
        }

        if (!string.IsNullOrWhiteSpace(d.Safeguards))
        {
            list.Add(
                new Proposal(
                    "safe",
                    "",
                    "Safeguards",
                    Over(existing.Safeguards),
                    null,
                    d.Safeguards!,
                    null,
                    true,
                    null,
                    NowOf(existing.Safeguards)));
        }

        // Category is only offered where the risk has none yet; a category
        // already written is never overwritten.
        if (!string.IsNullOrWhiteSpace(d.Category) && string.IsNullOrWhiteSpace(existing.Category))
        {
            // The category row has no overwrite warning and no current text, because it is only
            // offered when the risk has no category.
            list.Add(
                new Proposal(
                    "cat",
                    "",
                    "Category",
                    null,
                    "The chip this domain offers",
                    d.Category!,
                    null,
                    true,
                    null,
                    null));
        }

        // Rows come out in the order description, early warning signs, safeguards, category.
        return list;
    }
}
