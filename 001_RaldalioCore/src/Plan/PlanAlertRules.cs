using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Plan;

/// <summary>
/// Alerts in My Plan are worked out from what is already recorded: a barrier
/// keeps coming back, a goal has gone quiet, nothing's been written down for a
/// while, a journal entry raises a risk concern, or a Must do routine wasn't done.
/// They are computed on demand and never stored.
///
/// A dismissal carries its own date (<see cref="PlanAlertFacts.Dismissed"/>), and
/// an alert only counts what happened after it, after the switch went on, after
/// the goal started or became active again, and after the latest review covering it.
///
/// No state, no clock, and no writes: the reviews, the progress, the journal and
/// what's been dismissed all arrive as data.
/// </summary>
public static class PlanAlertRules
{
    /// <summary>The defaults used when nothing valid is stored.</summary>
    public const int SeedBarrierThreshold = 3;
    public const int SeedStalledWeeks = 6;
    public const int SeedNoJournalsWeeks = 4;

    /// <summary>The largest barrier threshold a goal may hold as its own.</summary>
    public const int MaxOwnBarrierThreshold = 50;

    /// <summary>Likewise for the weeks.</summary>
    public const int MaxOwnWeeks = 52;

    public const int ReasonMaxLength = 500;

    /// <summary>
    /// The values offered for each setting; a stored value that isn't one of them
    /// falls back to the default.
    /// </summary>
    public static readonly IReadOnlyList<int> AllBarrierThresholds = [2, 3, 4, 5, 6];
    public static readonly IReadOnlyList<int> AllStalledWeeks = [4, 6, 8, 12];
    public static readonly IReadOnlyList<int> AllNoJournalsWeeks = [2, 3, 4, 6, 8];

    /// <inheritdoc cref="SeedBarrierThreshold"/>
    public static int BarrierThreshold(int? stored) => stored is { } t && AllBarrierThresholds.Contains(t) ? t : SeedBarrierThreshold;

    /// <inheritdoc cref="SeedStalledWeeks"/>
    public static int StalledWeeks(int? stored) => stored is { } t && AllStalledWeeks.Contains(t) ? t : SeedStalledWeeks;

    /// <inheritdoc cref="SeedNoJournalsWeeks"/>
    public static int NoJournalsWeeks(int? stored) => stored is { } t && AllNoJournalsWeeks.Contains(t) ? t : SeedNoJournalsWeeks;

    /// <summary>
    /// The goal's own value, if it has one in range; otherwise null, so the
    /// person's setting applies.
    /// </summary>
    public static int? OwnBarrierThreshold(int? own) => own is { } n && n is >= 1 and <= MaxOwnBarrierThreshold ? own : null;

    /// <inheritdoc cref="OwnBarrierThreshold"/>
    public static int? OwnWeeks(int? own) => own is { } n && n is >= 1 and <= MaxOwnWeeks ? own : null;

    /// <inheritdoc cref="MyPlanJournalEntry.ReviewStatus"/>
    public static bool Counts(int reviewStatus) => reviewStatus is 1 or 3;

    /// <summary>What's read off journals, and so what a dismissal and the switches are measured from.</summary>
    public static bool ReadsJournals(MyPlanAlertKind kind) => kind is MyPlanAlertKind.RepeatedBarriers or MyPlanAlertKind.NoJournals or MyPlanAlertKind.RiskConcern;

    /// <summary>
    /// Whether a review covers the goal. Anything other than a checkpoint does; a
    /// checkpoint does when it was triggered by or touched the goal.
    /// </summary>
    public static bool Covers(PlanAlertReview review, int objectiveId, int lifeDomainId)
    {
        if (review.Type != MyPlanAssessmentType.Checkpoint
            || review.TriggerObjectiveId == objectiveId
            || review.TouchedObjectives?.Contains(objectiveId) == true)
        {
            return true;
        }

        // A checkpoint about something else still covers the goal when it recorded
        // no rated domains, rated the goal's domain, or worked in it.
        return review.RatedDomains?.Contains(lifeDomainId) != false
            || review.WorkedDomains?.Contains(lifeDomainId) == true;
    }

    /// <summary>
    /// When a review counts: when it was submitted, and for one that was never
    /// submitted but is finished, when it was completed (or created, lacking that)
    /// — not when it was asked for. Anything still open counts for nothing.
    /// </summary>
    public static DateTime? ReviewedOn(MyPlanAssessmentStatus status, DateTime? submitted, DateTime? completed, DateTime created)
        => submitted
            ?? (status is MyPlanAssessmentStatus.Submitted or MyPlanAssessmentStatus.Reviewed or MyPlanAssessmentStatus.Finalized
                    ? completed ?? created
                    : null);

    /// <summary>
    /// When the goal was last made Active after not being, going through its
    /// status changes in order; null if it never was.
    /// </summary>
    public static DateTime? ActiveSince(IEnumerable<(DateTime At, MyPlanObjectiveStatus Status)> statusesSet)
    {
        // Starting as Active means a goal that was Active from the start and never left gets no
        // ActiveSince; only a return after another status counts.
        var was = MyPlanObjectiveStatus.Active;
        DateTime? since = null;
        foreach (var (at, status) in statusesSet)
        {
            // Active set twice in a row doesn't move the date; only a change into Active does.
            if (status == MyPlanObjectiveStatus.Active && was != MyPlanObjectiveStatus.Active)
            {
                since = at;
            }
            // The order of statuses matters: they have to be passed in the order they were set.
            was = status;
        }
        return since;
    }

    /// <summary>
    /// What's alerting about one plan objective. Nothing for one that isn't active
    /// or when every switch is off. Barriers, Stalled and NoJournals are raised for
    /// goals only; risk concerns and missed routines for any objective.
    /// </summary>
    public static IReadOnlyList<PlanAlert> For(PlanAlertObjective objective, PlanAlertFacts facts, PlanAlertSwitches switches, DateTime today)
    {
        // An inactive objective never raises anything, whatever dismissals or reviews say.
        if (objective.Status != MyPlanObjectiveStatus.Active || !switches.AnyOn)
        {
            return [];
        }

        var alerts = new List<PlanAlert>();
        var goal = objective.Type == MyPlanObjectiveType.Goal;
        // Only entries with a counting review status are kept, sorted oldest first, so the indexes
        // below pick out the earliest entries.
        var journals = facts.Journals.Where(j => Counts(j.ReviewStatus)).OrderBy(j => j.At).ToList();

        // The latest review covering this objective; alerts count only what came after it.
        var reviewed = facts.Reviews
            .Where(r => Covers(r, objective.ObjectiveId, objective.LifeDomainId))
            .Select(r => (DateTime?)r.On).Max();

        if (goal)
        {
            // The goal's own threshold where it set one, the person's setting where it didn't.
            if (objective.BarrierOn && switches.BarriersOn is { } barriersOn)
            {
                // Only barriers from the counting start are counted, so a dismissal or a covering
                // review sets the tally back to zero.
                var from = Since(kind: MyPlanAlertKind.RepeatedBarriers, objective, reviewed, facts, barriersOn);
                var threshold = OwnBarrierThreshold(objective.BarrierThreshold) ?? BarrierThreshold(switches.BarrierThreshold);
                var barriers = journals.Where(j => j.Type == MyPlanJournalEntryType.Barrier && j.At >= from).ToList();
                if (barriers.Count >= threshold)
                {
                    // The alert's date is the day the threshold was reached, not the first
                    // barrier: with a threshold of 3 and barriers on the 2nd, 5th and 9th, it is
                    // the 9th.
                    alerts.Add(new PlanAlert(objective.ObjectiveId, MyPlanAlertKind.RepeatedBarriers,
                        barriers[threshold - 1].At.Date, barriers[0].At, barriers.Count,
                        TriggerFor(MyPlanAlertKind.RepeatedBarriers), MyPlanCheckpointPriority.Medium,
                        barriers.Count == 1
                            ? "Barrier entry on " + Day(barriers[0].At)
                            : $"{barriers.Count} barrier entries since {Day(barriers[0].At)}"));
                }
            }

            // Quiet, not wrong: a goal with nothing met in weeks is going slowly.
            if (objective.StalledOn && switches.StalledOn is { } stalledOn)
            {
                var since = Since(kind: MyPlanAlertKind.Stalled, objective, reviewed, facts, stalledOn);
                var weeks = OwnWeeks(objective.StalledWeeks) ?? StalledWeeks(switches.StalledWeeks);
                // The counting start stands in for the last progress when nothing comes after it,
                // so a goal with no progress at all is quiet from when counting began rather than
                // from forever.
                var last = Latest(since, facts.Progress.Where(p => p >= since).Max(p => (DateTime?)p));
                if (Lapsed(last, weeks, today) is { } quietSince)
                {
                    alerts.Add(new PlanAlert(objective.ObjectiveId, MyPlanAlertKind.Stalled,
                        quietSince, last, WeeksSince(last, today),
                        TriggerFor(MyPlanAlertKind.Stalled), MyPlanCheckpointPriority.Medium,
                        "No step ticked or milestone completed since " + Day(last)));
                }
            }

            if (objective.NoJournalsOn && switches.NoJournalsOn is { } noJournalsOn)
            {
                var since = Since(kind: MyPlanAlertKind.NoJournals, objective, reviewed, facts, noJournalsOn);
                var weeks = OwnWeeks(objective.NoJournalsWeeks) ?? NoJournalsWeeks(switches.NoJournalsWeeks);
                // LastWritten is weighed too, so writing anywhere after the counting start keeps
                // this goal from being flagged even when that writing isn't one of its own
                // journals.
                var last = Latest(since,
                    journals.Where(j => j.At >= since).Max(j => (DateTime?)j.At),
                    facts.LastWritten);
                if (Lapsed(last, weeks, today) is { } quietSince)
                {
                    alerts.Add(new PlanAlert(objective.ObjectiveId, MyPlanAlertKind.NoJournals,
                        quietSince, last, WeeksSince(last, today),
                        TriggerFor(MyPlanAlertKind.NoJournals), MyPlanCheckpointPriority.Low,
                        "No journal entries since " + Day(last)));
                }
            }
        }

        if (objective.RiskConcernOn && switches.RiskConcernOn is { } riskConcernOn)
        {
            var since = Since(kind: MyPlanAlertKind.RiskConcern, objective, reviewed, facts, riskConcernOn);
            var concerns = journals
                .Where(j => j.At >= since &&
                    (j.Type == MyPlanJournalEntryType.RiskConcern ||
                     (goal && facts.LinkedToOpenRisk && j.Type == MyPlanJournalEntryType.Barrier)))
                .ToList();
            if (concerns.Count > 0)
            {
                alerts.Add(new PlanAlert(objective.ObjectiveId, MyPlanAlertKind.RiskConcern,
                    concerns[0].At.Date, concerns[0].At, concerns.Count,
                    TriggerFor(MyPlanAlertKind.RiskConcern), MyPlanCheckpointPriority.High,
                    RiskWords(concerns)));
            }
        }

        // There's no per-objective switch for routines; only the person's switch controls them.
        if (switches.RoutinesOn is { } routines)
        {
            var since = Since(kind: MyPlanAlertKind.RoutineNotDone, objective, reviewed, facts, routines);
            // Misses that leave no need unmet don't count, and a null list is treated as empty.
            var missed = (facts.RoutineMisses ?? [])
                .Where(m => m.At >= since && RoutineOutcomes.LeavesNeedUnmet(m.Reason))
                .OrderBy(m => m.At).ToList();
            if (missed.Count > 0)
            {
                // One alert carrying the count, not one per missed day.
                alerts.Add(new PlanAlert(objective.ObjectiveId, MyPlanAlertKind.RoutineNotDone,
                    missed[0].At.Date, missed[0].At, missed.Count,
                    TriggerFor(MyPlanAlertKind.RoutineNotDone), MyPlanCheckpointPriority.Medium,
                    RoutineWords(missed)));
            }
        }

        return alerts;
    }

    /// <summary>The trigger recorded against an alert's offer, so findings can be grouped to it.</summary>
    public static MyPlanCheckpointTrigger TriggerFor(MyPlanAlertKind kind) => kind switch
    {
        MyPlanAlertKind.RepeatedBarriers => MyPlanCheckpointTrigger.RepeatedBarrier,
        MyPlanAlertKind.Stalled => MyPlanCheckpointTrigger.GoalStalled,
        MyPlanAlertKind.RiskConcern => MyPlanCheckpointTrigger.RiskConcern,
        MyPlanAlertKind.RoutineNotDone => MyPlanCheckpointTrigger.SupportNotWorking,
        _ => MyPlanCheckpointTrigger.Other,
    };

    /// <summary>What gets put on the task, where that's the kind's to say.</summary>
    public static string Title(MyPlanAlertKind kind) => kind switch
    {
        MyPlanAlertKind.RepeatedBarriers => "Repeated barriers",
        MyPlanAlertKind.Stalled => "Goal stalled",
        MyPlanAlertKind.NoJournals => "No journal entries",
        MyPlanAlertKind.RiskConcern => "Risk concern",
        MyPlanAlertKind.RoutineNotDone => "Must do routine not done",
        _ => "Plan alert",
    };

    /// <summary>
    /// Where an alert starts counting from: the latest of when its switch went on,
    /// when the objective started, when it last became active, the latest covering
    /// review, and when this kind was last dismissed.
    /// </summary>
    private static DateTime Since(MyPlanAlertKind kind, PlanAlertObjective objective, DateTime? reviewed, PlanAlertFacts facts, DateTime switchedOn)
        => Latest(switchedOn,
            objective.Started,
            objective.ActiveSince,
            reviewed,
            facts.Dismissed.TryGetValue(kind, out var dismissed) ? (DateTime?)dismissed : null);

    private static DateTime? Lapsed(DateTime since, int weeks, DateTime today)
    {
        // Weeks are whole calendar days, so a value of 6 needs 42 days; with the last entry on 1
        // March, the alert's date is 12 April and it appears from that day on.
        var needed = 7L * weeks;
        // Time of day is dropped on both sides, so an entry late on the day still counts the whole
        // day as quiet.
        return (today.Date - since.Date).TotalDays >= needed ? since.Date.AddDays(needed) : null;
    }

    /// <summary>
    /// Whole weeks only, rounded down: 20 days gives 2. Never below zero, even when the last entry
    /// is dated after today.
    /// </summary>
    private static int WeeksSince(DateTime since, DateTime today) => Math.Max(0, (today.Date - since.Date).Days / 7);

    private static DateTime Latest(DateTime first, params DateTime?[] rest)
    {
        var latest = first;
        foreach (var d in rest)
        {
            if (d is { } dd && dd > latest)
            {
                latest = dd;
            }
        }
        return latest;
    }

    /// <summary>What the alert says, so no-one still needs to open it to know.</summary>
    private static string RiskWords(IReadOnlyList<PlanAlertJournal> concerns)
    {
        var risks = concerns.Count(j => j.Type == MyPlanJournalEntryType.RiskConcern);
        var barriers = concerns.Count - risks;
        if (barriers == 0)
        {
            return risks == 1
                ? "Risk concern entry on " + Day(concerns[0].At)
                : $"{risks} risk concern entries since {Day(concerns[0].At)}";
        }
        var words = barriers == 1 ? "a barrier entry" : $"{barriers} barrier entries";
        // Capitalised by hand because the phrase opens the sentence only when there are no risk
        // entries.
        return risks == 0
            ? $"{char.ToUpperInvariant(words[0])}{words[1..]} on a goal linked to a risk, since {Day(concerns[0].At)}"
            : $"{risks} risk concern {(risks == 1 ? "entry" : "entries")} and {words} on a goal linked to a risk, since {Day(concerns[0].At)}";
    }

    private static string RoutineWords(IReadOnlyList<PlanAlertRoutineMiss> misses)
    {
        if (misses.Count > 1)
        {
            return $"{misses.Count} Must do routines not done since {Day(misses[0].At)}";
        }
        // Reached only with exactly one miss; the caller never passes an empty list.
        var r = misses[0];
        // With a reason recorded, its wording is added after the date.
        return r.Reason is { } reason
            ? $"{r.Routine} not done on {Day(r.At)}: {RoutineCheckOut.ReasonWords(reason)}"
            : $"{r.Routine} not done on {Day(r.At)}";
    }

    /// <summary>
    /// Dates are always written in the NZ culture, whatever the thread's culture is, so the wording
    /// is the same for everyone.
    /// </summary>
    private static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);
}
