using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;
using Raldalio.Core.Time;

namespace Raldalio.Application.Plan;

/// <summary>
/// Decides whether a my-plan assessment can be turned into the next plan.
///
/// Everything that can make the PDF damaging — an objective shown as a real sentence
/// but carrying no words, an empty section, a goal left on hold with nothing said
/// about it — is found here, while the worker can still be shown what is missing and
/// where to fix it.
/// </summary>
public static class PlanAssessmentSubmitRules
{
    /// <summary>
    /// Everything to fix before the assessment can be submitted.
    /// </summary>
    public static List<PlanAssessmentBlockDto> GetBlocks(PlanAssessmentDto assessment)
    {
        var blocks = new List<PlanAssessmentBlockDto>();

        // Worked out once and shared, so every rule below judges against the same holds.
        var holds = PlanHoldsRules.Of(assessment);

        RequiredKindsNeedOne(assessment, holds, blocks);
        RequiredDomainsNeedRating(assessment, blocks);
        RatedDomainsNeedBothRatings(assessment, blocks);
        CarriedRatingsMustBeRecent(assessment, blocks);
        EveryDomainNeedsSomebodySupporting(assessment, blocks);
        OthersSupportingNeedDescribing(assessment, blocks);
        // The objective rules run when the plan holds any kind of record, or when the support type
        // is not overview-only and there are objectives. With neither, low ratings, the triggering
        // goal, per-objective rules and new records of unused kinds are not judged at all.
        if (holds.HoldsAny
            || (!PlanHoldsRules.IsOverviewOnly(assessment.Extras.SupportType)
                && assessment.Objectives.Count > 0))
        {
            LowRatedDomainsNeedSomethingRunning(assessment, holds, blocks);
            TriggeringGoalMustBeAddressed(assessment, blocks);
            ObjectiveRules(assessment, blocks);
            NotUsedKindsAreNotAdded(assessment, holds, blocks);
        }
        AboutMeOnComprehensive(assessment, blocks);
        WriteUpRecordsAccepted(assessment, blocks);

        return blocks;
    }


    /// <summary>
    /// Whether a goal, support need or risk added by the write-up is still waiting to
    /// be accepted.
    /// </summary>
    public static bool AwaitsAcceptance(PlanAssessmentDto assessment, string key) =>
        assessment.Extras.WriteUpDraft?.ToAccept.Contains(key) == true
        && (assessment.Objectives.Any(o => o.Key == key)
            || assessment.Risks.Any(r => r.Key == key));


    /// <summary>
    /// Every goal, support need or risk the write-up added that has not been accepted
    /// yet blocks the submit: it joins the plan only once it is accepted.
    /// </summary>
    static void WriteUpRecordsAccepted(
        PlanAssessmentDto assessment, List<PlanAssessmentBlockDto> blocks)
    {
        var draft = assessment.Extras.WriteUpDraft;
        if (draft?.ToAccept is not { Count: > 0 }) return;

        string first = FirstName(assessment);

        foreach (var o in assessment.Objectives.Where(o => draft.ToAccept.Contains(o.Key)))
            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "WRITEUP_NOT_ACCEPTED",
                Title = $"{Label(o)} was added by the write-up and is not accepted yet",
                Body = $"Check it with {first}, then accept it, change it and accept it, "
                     + $"or remove it. It joins the plan only once it is accepted.",
                Place = "domain",
                LifeDomainId = o.LifeDomainId,
                ObjectiveKey = o.Key,
            });

        foreach (var r in assessment.Risks.Where(r => draft.ToAccept.Contains(r.Key)))
        {
            string risk = r.Summary?.Trim();
            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "WRITEUP_NOT_ACCEPTED",
                Title = (string.IsNullOrEmpty(risk) ? "A risk" : $"The risk “{risk}”")
                      + " was added by the write-up and is not accepted yet",
                Body = $"Check it with {first}, then accept it, change it and accept it, "
                     + $"or remove it. It joins the plan only once it is accepted.",
                Place = "domain",
                LifeDomainId = r.LifeDomainId,
                RiskKey = r.Key,
            });
        }
    }


    /// <summary>
    /// What the worker's edits changed — the blocks found now that were not there
    /// before.
    /// </summary>
    public static List<PlanAssessmentBlockDto> AddedBy(
        PlanAssessmentDto before, PlanAssessmentDto after)
    {
        // Both sides are worked out from scratch, and only the blocks of `after` whose key is
        // absent from `before` are returned. A block that disappears is never reported.
        var had = GetBlocks(before).Select(BlockKey).ToHashSet();
        return GetBlocks(after).Where(b => !had.Contains(BlockKey(b))).ToList();
    }


    /// <summary>
    /// The key leaves out Body, ObjectiveKey and RiskKey, so two blocks with the same code, domain
    /// and title count as one. The title carries the objective's statement or the risk's summary,
    /// so editing that text makes its existing blocks count as new in AddedBy.
    /// </summary>
    static string BlockKey(PlanAssessmentBlockDto block) =>
        $"{block.Code}|{block.LifeDomainId}|{block.Title}";

    /// <summary>
    /// Whether the plan for this assessment holds any objectives or support needs.
    /// </summary>
    public static bool HoldsObjectives(PlanAssessmentDto assessment) =>
        PlanHoldsRules.Of(assessment).HoldsAny;


    /// <summary>
    /// The services the client is on, for the wording of a block.
    /// </summary>
    static string ServiceWords(PlanAssessmentDto assessment) =>
        assessment.Holds?.ServiceNames ?? "their services";


    /// <summary>
    /// A plan whose service requires a kind of record — a goal, a support need or a
    /// risk — must actually have at least one of it.
    /// </summary>
    static void RequiredKindsNeedOne(
        PlanAssessmentDto assessment, PlanHoldsRules.Holds holds,
        List<PlanAssessmentBlockDto> blocks)
    {
        var first = assessment.Domains.OrderBy(d => d.SortOrder).FirstOrDefault();

        // Only the kinds the service requires are checked. One record per kind is enough.
        foreach (var kind in PlanHoldsRules.Kinds.Where(holds.Requires))
        {
            // A record about to end, or already ended, is not one this plan requires.
            bool has = kind == PlanHoldsRules.Kind.Risk
                ? assessment.Risks.Any(r => r.Action != MyPlanAssessmentRiskAction.Drop)
                : assessment.Objectives.Any(o =>
                    PlanHoldsRules.KindOf(o.ObjectiveType) == kind
                    && !IsEnding(assessment, o) && !IsLeftEnded(assessment, o));

            if (has) continue;

            string word = PlanHoldsRules.Singular(kind);
            string needed = PlanHoldsRules.RequiredBy(assessment, kind);
            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "PLAN_KIND_REQUIRED",
                Title = $"No {word} yet",
                Body = (needed is null
                           ? $"{FirstName(assessment)}'s plan needs"
                           : $"{needed} plans need")
                     + $" at least one {word}. Add it in the domain it belongs to.",
                // With no domain to point at, the review is the place.
                Place = first is null ? "review" : "domain",
                LifeDomainId = first?.LifeDomainId,
            });
        }
    }


    /// <summary>
    /// A brand-new objective or risk of a kind this plan does not take has to be
    /// removed.
    ///
    /// Only NEW ones. An existing goal or risk is not judged here.
    /// </summary>
    static void NotUsedKindsAreNotAdded(
        PlanAssessmentDto assessment, PlanHoldsRules.Holds holds,
        List<PlanAssessmentBlockDto> blocks)
    {
        // Only records that are both flagged new and have no id count as brand new. An existing
        // record of an unused kind passes.
        foreach (var o in assessment.Objectives.Where(o =>
            o.IsNew && !o.ObjectiveId.HasValue
            && !holds.Takes(PlanHoldsRules.KindOf(o.ObjectiveType))))
        {
            string noun = PlanHoldsRules.Plural(PlanHoldsRules.KindOf(o.ObjectiveType));

            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "PLAN_KIND_NOT_USED",
                Title = $"{Label(o)} is new, and {FirstName(assessment)}'s plan takes no new {noun}",
                Body  = $"New {noun} are not added for a client on "
                      + $"{ServiceWords(assessment)}. Remove it.",
                Place = "domain",
                LifeDomainId = o.LifeDomainId,
                ObjectiveKey = o.Key,
            });
        }

        // When the plan takes risks, new risks are fine and the risk half is skipped.
        if (holds.Takes(PlanHoldsRules.Kind.Risk)) return;

        // New here means no risk id, or an id of zero or less, as in WorksIn.
        foreach (var r in assessment.Risks.Where(r => r.RiskId is null or <= 0))
        {
            string risk = r.Summary?.Trim();

            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "PLAN_KIND_NOT_USED",
                Title = (string.IsNullOrEmpty(risk) ? "A new risk" : $"The risk “{risk}”")
                      + $" is new, and {FirstName(assessment)}'s plan takes no new risks",
                Body  = $"New risks are not added for a client on {ServiceWords(assessment)}. "
                      + $"Remove it.",
                Place = "domain",
                LifeDomainId = r.LifeDomainId,
                RiskKey = r.Key,
            });
        }
    }

    // ----- Judging an objective against the DECISION recorded + the live record --

    /// <summary>
    /// Whether an objective is being ENDED — or put on hold — at this assessment.
    ///
    /// The `action` a review records decides it where there is one; otherwise the
    /// decision does, unless it only restates an ending the goal already had.
    /// </summary>
    public static bool IsEnding(PlanAssessmentDto assessment, PlanAssessmentObjectiveDto objective)
    {
        // A non-empty action always wins over the decision. An empty string counts as no action
        // (see ActionOf).
        string action = ActionOf(assessment, objective);

        // Only a review records an `action`, and it asks to END, whether for good or
        // for now.
        if (action is not null)
            return action is "end" or "hold";

        // An ending the goal already had before this assessment began is not a
        // decision made now.
        if (RestatesPastEnd(objective, assessment.DateCreated)) return false;

        // Hold counts as ending here but is missing from the list in RestatesPastEnd, so a Hold
        // decision without an action always counts as a decision made now.
        return objective.Decision is MyPlanObjectiveDecision.End
                                  or MyPlanObjectiveDecision.Complete
                                  or MyPlanObjectiveDecision.SupportROL
                                  or MyPlanObjectiveDecision.Hold
                                  or MyPlanObjectiveDecision.Permanent;
    }

    /// <summary>
    /// Whether an ending decision is the same answer the goal already had — it has
    /// ended already, before the assessment started (or with no end date recorded).
    /// </summary>
    public static bool RestatesPastEnd(PlanAssessmentObjectiveDto objective, DateTime assessmentStarted)
    {
        // An ended live record with no end date is treated as ended before the assessment, so
        // restating its end is never read as a new decision.
        bool endedThisWay = IsEndedLive(objective)
                         && (objective.LiveEndedOn is null
                             || objective.LiveEndedOn < assessmentStarted);

        return endedThisWay
            && objective.Decision is MyPlanObjectiveDecision.End
                                  or MyPlanObjectiveDecision.Complete
                                  or MyPlanObjectiveDecision.SupportROL
                                  or MyPlanObjectiveDecision.Permanent;
    }


    /// <summary>
    /// Ending it for now — putting it on hold.
    ///
    /// By the `action` a REVIEW sets, or otherwise by the decision.
    /// </summary>
    public static bool IsHolding(PlanAssessmentDto assessment, PlanAssessmentObjectiveDto objective)
    {
        string action = ActionOf(assessment, objective);

        // Unlike IsEnding, a restated past end does not matter here. Only the action, or otherwise
        // a Hold decision, decides it.
        return action is null
            ? objective.Decision == MyPlanObjectiveDecision.Hold
            : action == "hold";
    }


    /// <summary>
    /// Bringing a goal back out of hold — by the `action` a REVIEW sets, or by the
    /// decision, the same two places IsHolding is told from.
    /// </summary>
    public static bool IsResuming(PlanAssessmentDto assessment, PlanAssessmentObjectiveDto objective)
    {
        string action = ActionOf(assessment, objective);

        // With no action, a None decision reads as resuming whatever the live status is. Touched
        // therefore counts every objective left at None.
        return action is null
            ? objective.Decision == MyPlanObjectiveDecision.None
            : action == "resume";
    }


    /// <summary>
    /// Already ended on the live record — an existing objective whose live status is
    /// one of the ended ones.
    /// </summary>
    public static bool IsEndedLive(PlanAssessmentObjectiveDto objective) =>
        !objective.IsNew && objective.LiveStatus is
            MyPlanObjectiveStatus.Ended or MyPlanObjectiveStatus.EndedWithROL or
            MyPlanObjectiveStatus.Completed or MyPlanObjectiveStatus.Closed;


    /// <summary>
    /// Already ended, and this review is asking to bring it back.
    ///
    /// A review has to say WHY a record that has stopped is starting again, because
    /// the reason is recorded against the worker.
    /// </summary>
    public static bool IsReopening(
        PlanAssessmentDto assessment, PlanAssessmentObjectiveDto objective)
    {
        if (!IsEndedLive(objective)) return false;

        string action = ActionOf(assessment, objective);

        // With no action, an ended live goal whose decision is None is being brought back. Any
        // ending decision leaves it ended instead.
        return action is null
            ? objective.Decision is MyPlanObjectiveDecision.None
            : action is "reopen" or "resume";
    }


    /// <summary>
    /// Already ended, and left that way — neither reopened nor ended again.
    /// </summary>
    public static bool IsLeftEnded(
        PlanAssessmentDto assessment, PlanAssessmentObjectiveDto objective) =>
        IsEndedLive(objective)
        && !IsReopening(assessment, objective)
        && !IsEnding(assessment, objective);

    /// <summary>
    /// The worker changed this objective at this assessment.
    /// </summary>
    public static bool IsUpdated(PlanAssessmentObjectiveDto objective) =>
        objective.Decision is MyPlanObjectiveDecision.Amended or MyPlanObjectiveDecision.Revised;

    static string? ActionOf(PlanAssessmentDto assessment, PlanAssessmentObjectiveDto objective)
    {
        // An objective with no extras entry, or with an empty action, falls back to its decision.
        return assessment.Extras.ObjectiveExtras.TryGetValue(objective.Key, out var extras)
            && extras.Action is { Length: > 0 } verb
            ? verb
            : null;
    }

    // ----- Domain coverage --------------------------------------------------

    /// <summary>
    /// The domains this assessment asks about. An ongoing review only asks about the
    /// domains it works in.
    /// </summary>
    public static IEnumerable<PlanAssessmentDomainDto> AskedDomains(PlanAssessmentDto assessment)
    {
        // Domains with no coverage are never asked about. On an ongoing review, only domains the
        // review actually works in are asked about.
        return assessment.Domains.Where(d =>
            d.Coverage != PlanDomainCoverage.None
            && (assessment.AssessmentType != MyPlanAssessmentType.Ongoing
                || WorksIn(assessment, d)));
    }

    /// <summary>
    /// Whether this assessment has anything to say about a domain: it was rated, an
    /// objective in it was touched, or a risk in it is new or was acted on.
    /// </summary>
    public static bool WorksIn(PlanAssessmentDto assessment, PlanAssessmentDomainDto domain)
    {
        return domain.IsRated
            || assessment.Objectives.Any(o =>
                o.LifeDomainId == domain.LifeDomainId && Touched(assessment, o))
            || assessment.Risks.Any(r =>
                r.LifeDomainId == domain.LifeDomainId
                && (r.RiskId is null or <= 0
                    || r.Action != MyPlanAssessmentRiskAction.Unchanged));
    }

    /// <summary>
    /// Whether a domain is part of this assessment. Every domain is, except on an
    /// ongoing review, which holds only its own domains.
    /// </summary>
    public static bool InAssessment(PlanAssessmentDto assessment, int lifeDomainId)
    {
        if (assessment.AssessmentType != MyPlanAssessmentType.Ongoing)
            return true;

        // On an ongoing review, a domain is in the assessment only if it appears in Domains.
        // Objectives elsewhere are skipped by the rules that call this.
        return assessment.Domains.Any(d => d.LifeDomainId == lifeDomainId);
    }


    /// <summary>
    /// Whether an objective was looked at at all: it is new, or it is being ended,
    /// updated, resumed or reopened.
    /// </summary>
    public static bool Touched(
        PlanAssessmentDto assessment, PlanAssessmentObjectiveDto objective) =>
        objective.IsNew && !objective.ObjectiveId.HasValue ||
        IsEnding(assessment, objective) || IsUpdated(objective)
                                        || IsResuming(assessment, objective)
                                        || IsReopening(assessment, objective);

    // ----- Rating and carried ratings ----------------------------------------

    /// <summary>
    /// A domain the service requires has to be rated, whether or not anything was
    /// worth noting in it this time.
    /// </summary>
    static void RequiredDomainsNeedRating(
        PlanAssessmentDto assessment, List<PlanAssessmentBlockDto> blocks)
    {
        // Ongoing reviews have no required-domain rule. They only rate what they work in.
        if (assessment.AssessmentType == MyPlanAssessmentType.Ongoing) return;

        foreach (var d in assessment.Domains.Where(d =>
                     d.Coverage == PlanDomainCoverage.Required && !d.IsRated)
                                            .OrderBy(d => d.SortOrder))
        {
            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "DOMAIN_REQUIRED_NOT_RATED",
                Title = $"{d.Name} is required and has not been rated",
                Body = $"{FirstName(assessment)}'s service asks for {d.Name} at every assessment. Rate where it is now and what it is aiming for.",
                Place = "domain",
                LifeDomainId = d.LifeDomainId,
            });
        }
    }

    /// <summary>
    /// A rating carried from an earlier checkpoint has to be recent enough.
    /// </summary>
    static void CarriedRatingsMustBeRecent(
        PlanAssessmentDto assessment, List<PlanAssessmentBlockDto> blocks)
    {
        var carried = assessment.Domains
            .Where(d => d.IsRated && d.CarriedFrom is { Stale: true })
            .OrderBy(d => d.SortOrder);

        foreach (var d in carried)
        {
            // 0 means carrying is off entirely, so there is no age to name.
            string because = assessment.CheckpointCarryMonths is int months and > 0
                ? $"That checkpoint was done more than {PlanCycleRules.MonthsLabel(months)} before this review."
                : "Ratings no longer carry from a checkpoint.";

            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "DOMAIN_CARRIED_RATING_TOO_OLD",
                Title = $"{d.Name} still has the rating from the checkpoint of "
                      + NzStamp.ToStamp(d.CarriedFrom!.DoneOn, "d MMM yyyy"),
                Body = $"{because} Rate {d.Name} again.",
                Place = "domain",
                LifeDomainId = d.LifeDomainId,
            });
        }
    }

    /// <summary>
    /// A domain that HAS been rated has to be rated both ways — where it is now and
    /// what it is aiming for. A blank rating is not "none" on either screen; it means
    /// nothing was ever set, and one of the two is easily missed.
    ///
    /// Scoped to rated domains, so a domain left entirely unrated is not judged here.
    /// </summary>
    static void RatedDomainsNeedBothRatings(
        PlanAssessmentDto assessment, List<PlanAssessmentBlockDto> blocks)
    {
        foreach (var d in assessment.Domains.Where(d => d.IsRated).OrderBy(d => d.SortOrder))
        {
            // Only 1 to 5 counts as set. A null, a zero or anything outside that range is reported
            // as missing.
            bool hasRating    = d.NewRating is >= 1 and <= 5;
            bool hasTarget    = d.TargetRating is >= 1 and <= 5;

            if (hasRating && hasTarget) continue;

            // Both missing gives one block, not two. For example, a rating of 3 with no target
            // gives "has no target".
            var missing = !hasRating && !hasTarget ? $"{d.Name} has neither rating set"
                        : !hasRating              ? $"{d.Name} has no rating for where it is now"
                        :                           $"{d.Name} has no target";

            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "DOMAIN_RATING_INCOMPLETE",
                Title = missing,
                Body = "A domain that has been rated needs both where it is now and what it is aiming for before you can submit.",
                Place = "domain",
                LifeDomainId = d.LifeDomainId,
            });
        }
    }

    /// <summary>
    /// Who supports this person has to be chosen in every domain the assessment asks
    /// about.
    /// </summary>
    static void EveryDomainNeedsSomebodySupporting(
        PlanAssessmentDto assessment, List<PlanAssessmentBlockDto> blocks)
    {
        // Blocks come in sort order, one per domain with no supporter chosen. Ongoing reviews only
        // see the domains they work in.
        foreach (var d in AskedDomains(assessment).Where(
                     d => d.SupportSource == MyPlanDomainSupportSource.None)
                                                  .OrderBy(d => d.SortOrder))
        {
            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "DOMAIN_SUPPORT_NOT_CHOSEN",
                Title = $"Who supports me is not chosen in {d.Name}",
                Body = assessment.AssessmentType == MyPlanAssessmentType.Ongoing
                    ? "This checkpoint works in it, so it needs at least one choice before you can submit."
                    : "Every domain needs at least one choice before you can submit.",
                Place = "domain",
                LifeDomainId = d.LifeDomainId,
            });
        }
    }

    /// <summary>
    /// A rated domain in which somebody other than this service supports the person
    /// has to describe what they do.
    /// </summary>
    static void OthersSupportingNeedDescribing(
        PlanAssessmentDto assessment, List<PlanAssessmentBlockDto> blocks)
    {
        foreach (var d in assessment.Domains.Where(d => d.IsRated).OrderBy(d => d.SortOrder))
        {
            // Only the others need describing, not this service.
            var sources = d.SupportSource & ~MyPlanDomainSupportSource.VelneRex;
            if (sources == MyPlanDomainSupportSource.None) continue;
            // Whitespace alone does not count as a description.
            if (!string.IsNullOrWhiteSpace(d.SupportDetails)) continue;

            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "DOMAIN_SUPPORT_DETAILS_MISSING",
                Title = $"{d.Name} does not say how the others support {FirstName(assessment)}",
                Body = $"{SourceWords(sources)} {(IsPlural(sources) ? "were" : "was")} ticked under who else supports {FirstName(assessment)}. Describe what they do.",
                Place = "domain",
                LifeDomainId = d.LifeDomainId,
            });
        }
    }

    /// <summary>
    /// A domain this service supports, rated at one of the ratings that call for an
    /// objective, needs something in the plan that addresses it — an objective in the
    /// domain that is not being ended.
    /// </summary>
    static void LowRatedDomainsNeedSomethingRunning(
        PlanAssessmentDto assessment, PlanHoldsRules.Holds holds, List<PlanAssessmentBlockDto> blocks)
    {
        // The ratings that call for an objective.
        var compelling = assessment.ObjectiveRatings.Distinct().Order().ToList();
        // With no ratings set to call for an objective, this rule never fires.
        if (compelling.Count == 0) return;

        // Whichever records this plan can answer it with.
        string objectiveWords = PlanHoldsRules.ObjectiveWords(holds);
        // A null here means this plan holds no kind of record that can answer a rating, so the
        // rule is skipped.
        if (objectiveWords is null) return;

        foreach (var d in assessment.Domains
                                    .Where(d => d.IsRated
                                             && compelling.Contains(d.NewRating))
                                    .OrderBy(d => d.SortOrder))
        {
            // Only a domain this service is part of supporting.
            if (!d.SupportSource.HasFlag(MyPlanDomainSupportSource.VelneRex))
                continue;

            var inDomain = assessment.Objectives
                .Where(o => o.LifeDomainId == d.LifeDomainId)
                .ToList();

            // One objective in the domain that is neither ending nor left ended is enough. A goal
            // put on hold counts as ending, so holds alone do not satisfy the rule.
            if (inDomain.Any(o => !IsEnding(assessment, o) && !IsLeftEnded(assessment, o))) continue;

            blocks.Add(new PlanAssessmentBlockDto
            {
                Code = "DOMAIN_LOW_RATED_NEEDS_OBJECTIVE",
                Title = inDomain.Count == 0
                    ? $"{d.Name} is rated {d.NewRating} with nothing running"
                    : $"{d.Name} is rated {d.NewRating} and everything in it is ending",
                Body = inDomain.Count == 0
                    ? $"A domain rated {PlanCoverageRules.OrList(compelling)} needs at least {objectiveWords} that says how the rating is being addressed."
                    : $"Every goal and support need in it is being ended or put on hold this review, so nothing is left addressing the rating. Add one, or revisit the rating.",
                Place = "domain",
                LifeDomainId = d.LifeDomainId,
            });
        }
    }

    /// <summary>
    /// The goal whose alert opened this checkpoint has to be addressed — updated,
    /// resumed or ended — before the assessment can be submitted.
    ///
    /// Only when the goal is in this assessment.
    /// </summary>
    static void TriggeringGoalMustBeAddressed(
        PlanAssessmentDto assessment, List<PlanAssessmentBlockDto> blocks)
    {
        // Only a checkpoint opened by a goal's alert has a trigger.
        if (assessment.TriggerObjectiveId is not { } triggerId)
            return;

        var o = assessment.Objectives.FirstOrDefault(o => o.ObjectiveId == triggerId);
        // A trigger goal that is absent, or sits in a domain outside this assessment, is not
        // judged.
        if (o is null || !InAssessment(assessment, o.LifeDomainId)) return;
        // Reopening alone does not count as addressing it; the goal must be ending, resuming or
        // updated.
        if (IsEnding(assessment, o) || IsUpdated(o)
            || IsResuming(assessment, o)
               && (ActionOf(assessment, o) is not null || o.LiveStatus == MyPlanObjectiveStatus.Hold))
            return;

        blocks.Add(new PlanAssessmentBlockDto
        {
            Code = "ALERT_TRIGGERED_OBJECTIVE_UNADDRESSED",
            Title = $"{Label(o)} raised this checkpoint",
            Body = "Update it or end it before you submit — the goal whose alert opened this "
                 + "checkpoint cannot be carried forward unchanged.",
            Place = "domain",
            LifeDomainId = o.LifeDomainId,
            ObjectiveKey = o.Key,
        });
    }

    /// <summary>
    /// The per-objective rules.
    /// </summary>
    static void ObjectiveRules(
        PlanAssessmentDto assessment, List<PlanAssessmentBlockDto> blocks)
    {
        // Objectives in a domain that is not part of this assessment are not judged.
        foreach (var o in assessment.Objectives.Where(o => InAssessment(assessment, o.LifeDomainId)))
        {
            string what  = Label(o);
            bool ending  = IsEnding(assessment, o);
            bool leftEnded = IsLeftEnded(assessment, o);

            // Uses the same brand-new test as elsewhere: flagged new and without an id.
            if (o.IsNew && !o.ObjectiveId.HasValue && string.IsNullOrWhiteSpace(o.Statement))
            {
                blocks.Add(Block("NEW_OBJECTIVE_NO_STATEMENT",
                    $"A new {Noun(o)} has no statement",
                    $"Write what the {Noun(o)} is, or remove it.", o));
            }

            // A new goal, or one changed at this review and staying open, needs its
            // starting point.
            if (!ending && !leftEnded && (IsUpdated(o) || o.IsNew && !o.ObjectiveId.HasValue)
                && string.IsNullOrWhiteSpace(o.WhereWeAre))
            {
                blocks.Add(Block("REVISE_EMPTY_BASELINE", $"{what} has no Where we are",
                    o.IsNew
                        ? $"A new {Noun(o)} needs a Where we are to start from."
                        : $"This {Noun(o)} was changed at this review, so it needs a Where we are.",
                    o));
            }

            // The same code is used for both wordings. A hold asks for a reason, and an ending
            // asks for a closing statement.
            if (ending && string.IsNullOrWhiteSpace(o.ClosingStatement))
            {
                blocks.Add(IsHolding(assessment, o)
                    ? Block("END_EMPTY_CLOSING_STATEMENT", $"{what} has no reason for being put on hold",
                        "Say why it is being put on hold, and what has to change before it picks up again.", o)
                    : Block("END_EMPTY_CLOSING_STATEMENT", $"{what} has no closing statement",
                        "Say why it is ending: what was achieved, or why it is stopping.", o));
            }

            // A goal live on hold must be resumed or ended. Leaving it unchanged blocks the
            // submit.
            if (o.LiveStatus == MyPlanObjectiveStatus.Hold && !ending && !IsResuming(assessment, o))
            {
                blocks.Add(Block("ON_HOLD_NEEDS_DECISION", $"{what} is on hold",
                    "Resume it or end it before you submit — an on-hold goal cannot be carried forward.", o));
            }

            // A goal being brought back into use has to say why, because the reason is
            // recorded against the worker's name.
            if (IsReopening(assessment, o))
            {
                // A reopened goal with no extras entry at all is treated as having no reason.
                var extras = assessment.Extras.ObjectiveExtras
                    .GetValueOrDefault(o.Key);

                if (extras is null || !PlanReopenReasons.IsComplete(extras.ReopenReason, extras.ReopenNote))
                {
                    blocks.Add(Block("REOPEN_NO_REASON", $"{what} is being reopened without a reason",
                        "Say why it is being reopened. The reason is recorded against your name.", o));
                }
            }

            // A support need is only ever delivered THROUGH its routines. Records being
            // ended, or left ended, are exempt.
            if (o.ObjectiveType == MyPlanObjectiveType.SupportNeed
                && !ending && !leftEnded && o.Routines.Count == 0)
            {
                blocks.Add(Block("SUPPORT_NEED_NEEDS_ROUTINE",
                    $"{what} has no routines",
                    "A support need is delivered through its routines. Add at least one.", o));
            }
        }
    }

    /// <summary>
    /// A block that points at one objective in its domain.
    /// </summary>
    static PlanAssessmentBlockDto Block(
        string code, string title, string body, PlanAssessmentObjectiveDto o) =>
        new()
        {
            Code = code, Title = title, Body = body,
            Place = "domain",
            LifeDomainId = o.LifeDomainId, ObjectiveKey = o.Key,
        };

    // ----- Life history -----------------------------------------------------

    /// <summary>
    /// A comprehensive assessment should leave nothing about the person un-said: every
    /// section has to be written or ticked as unchanged.
    /// </summary>
    static void AboutMeOnComprehensive(
        PlanAssessmentDto assessment, List<PlanAssessmentBlockDto> blocks)
    {
        // Only comprehensive assessments check the about-me sections.
        if (assessment.AssessmentType != MyPlanAssessmentType.Comprehensive) return;

        // A section passes if it is ticked as unchanged by its key, or if its first matching entry
        // has non-whitespace content. Only the first entry of a section type is looked at.
        var empty = AboutMeSections
            .Where(s => !assessment.Extras.AboutMeUnchanged.Contains(s.Key))
            .Where(s => string.IsNullOrWhiteSpace(
                assessment.AboutMe.FirstOrDefault(a => a.SectionType == s.Section)?.Content))
            .Select(s => s.Label)
            .ToList();

        // All empty sections are gathered into a single block, not one block each.
        if (empty.Count == 0) return;

        blocks.Add(new PlanAssessmentBlockDto
        {
            Code = "ABOUT_ME_SECTION_EMPTY",
            Title = empty.Count == 1
                ? "About me — one section is empty"
                : $"About me — {Count(empty.Count)} sections are empty",
            Body = JoinWords(empty) + ". A comprehensive assessment needs every section written or ticked as unchanged.",
            Place = "about",
        });
    }

    // ----- Words ------------------------------------------------------------


    /// <summary>
    /// The sections a comprehensive assessment has to cover, with the words that name
    /// them.
    /// </summary>
    public static readonly IReadOnlyList<(string Key, string Label, MyPlanAboutMeSectionType Section)> AboutMeSections =
    [
        ("like",    "What people like about me",          MyPlanAboutMeSectionType.WhatPeopleLikeAboutMe),
        ("matters", "What matters to me",                 MyPlanAboutMeSectionType.WhatMattersToMe),
        ("support", "How best to support me",             MyPlanAboutMeSectionType.HowBestToSupportMe),
        ("comms",   "Communication",                      MyPlanAboutMeSectionType.Communication),
        ("culture", "Culture, faith and identity",        MyPlanAboutMeSectionType.CultureFaithIdentity),
        ("people",  "Important people",                   MyPlanAboutMeSectionType.ImportantPeople),
        ("struggle","How to know when I'm struggling",    MyPlanAboutMeSectionType.HowToKnowWhenImStruggling),
    ];

    /// <summary>
    /// The sections of the retired questionnaire, which are no longer in the list a
    /// worker is asked to cover.
    /// </summary>
    public static readonly IReadOnlyList<(string Key, string? Label)> RetiredAboutMeSections =
    [
        ("try",     "Things I'd like to try"),
        ("selfcare","What I can do for myself"),
        ("changed", "What's changed for me"),
        ("working", "How my support is working"),
    ];

    /// <summary>
    /// The first space-separated word, with runs of spaces ignored. For example, "  Ana  Lee" gives
    /// "Ana". A blank name gives "them".
    /// </summary>
    static string FirstName(PlanAssessmentDto assessment) =>
        assessment.ClientName.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                             .FirstOrDefault() ?? "them";

    static string Noun(PlanAssessmentObjectiveDto objective) =>
        objective.ObjectiveType == MyPlanObjectiveType.SupportNeed ? "support need" : "goal";

    /// <summary>
    /// Names the objective by its own words where there are some, capped at 60
    /// characters.
    /// </summary>
    static string Label(PlanAssessmentObjectiveDto objective)
    {
        string kind = Noun(objective);
        string? stated = objective.Statement?.Trim();

        if (!string.IsNullOrEmpty(stated))
        {
            // The cap is 57 characters plus an ellipsis, at most 58 shown. For example, an
            // 80-character statement shows its first 57 characters, trailing spaces trimmed, then
            // "…".
            string shown = stated.Length > 60
                ? stated[..57].TrimEnd() + "…"
                : stated;
            return $"The {kind} “{shown}”";
        }

        // A record with no statement is reported as unnamed.
        return $"An unnamed {kind}";
    }


    /// <summary>
    /// Counts every enum value other than None whose bits are set in `sources`. More than one means
    /// plural wording.
    /// </summary>
    static bool IsPlural(MyPlanDomainSupportSource sources) =>
        Enum.GetValues<MyPlanDomainSupportSource>().Count(
            f => f != MyPlanDomainSupportSource.None && sources.HasFlag(f)) > 1;

    /// <summary>
    /// Only these three supporters are named. OurService was cleared by the caller.
    /// </summary>
    static string SourceWords(MyPlanDomainSupportSource sources)
    {
        List<string> words = [];
        if (sources.HasFlag(MyPlanDomainSupportSource.AnotherProvider)) words.Add("Another service");
        if (sources.HasFlag(MyPlanDomainSupportSource.Family))      words.Add("Family");
        if (sources.HasFlag(MyPlanDomainSupportSource.SelfSufficient)) words.Add("Self managing");
        return JoinWords(words);
    }

    /// <summary>
    /// For example, ["A", "B", "C"] gives "A, B and C". An empty list gives an empty string.
    /// </summary>
    static string JoinWords(IReadOnlyList<string> words) => words.Count switch
    {
        0 => string.Empty,
        1 => words[0],
        _ => $"{string.Join(", ", words.Take(words.Count - 1))} and {words[^1]}",
    };

    /// <summary>
    /// The only caller handles one section itself, so this is used from two upward. Numbers past
    /// ten are written as digits.
    /// </summary>
    static string Count(int n) => n switch
    {
        2 => "two", 3 => "three", 4 => "four", 5 => "five",  6 => "six",
        7 => "seven", 8 => "eight", 9 => "nine", 10 => "ten", _ => n.ToString()
    };
}
