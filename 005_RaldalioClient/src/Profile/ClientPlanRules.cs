using System.Globalization;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Profile;

/// <summary>
/// The rules behind the client's plan as the profile tab shows it: relative dates,
/// the badges goals and risks wear, the plan's summary, goal progress, and the
/// geometry of the trend chart and the rating wheel.
/// </summary>
public static class ClientPlanRules
{
    // The rating scale, 1 to 5.
    public const int RatingScale = 5;

    // Dates before this year are treated as not recorded.
    public const int FirstRealYear = 1990;

    // The rating wheel: a 380-unit box, petals reaching at most 175 from the centre.
    public const double BloomBox = 380;
    public const double BloomRadius = 175;

    /// <summary>
    /// How far off a day is, in words — "yesterday", "in 3 days", "2 weeks ago".
    /// </summary>
    public static string HowFarOff(DateTime date, DateTime today)
    {
        var days = (date.Date - today.Date).Days;

        // Whole-day difference: the times of day are dropped, so 23:59 yesterday against 00:01
        // today reads "yesterday". From 14 days on it switches to whole weeks, truncated: 20 days
        // reads "in 2 weeks", -20 reads "2 weeks ago".
        return days switch
        {
            0 => "today",
            1 => "tomorrow",
            -1 => "yesterday",
            > 0 and < 14 => $"in {days} days",
            >= 14 => $"in {days / 7} weeks",
            < 0 and > -14 => $"{-days} days ago",
            _ => $"{-days / 7} weeks ago",
        };
    }

    /// <summary>
    /// Where a goal stands, as a badge: New, Active, Achieved, Not achieved,
    /// Cancelled, On hold. The third part is what the review changed, when known.
    /// </summary>
    public static GoalState StateOf(MyPlanObjectiveDecision? decision, bool isNew) => (decision, isNew) switch
    {
        (_, true) => new GoalState("New", "new", null),
        (MyPlanObjectiveDecision.Revised, _) => new GoalState("Active", "info", "Updated"),
        (MyPlanObjectiveDecision.Achieved, _) => new GoalState("Achieved", "ok", null),
        (MyPlanObjectiveDecision.NotAchieved, _) => new GoalState("Not achieved", "bad", null),
        (MyPlanObjectiveDecision.Cancelled or MyPlanObjectiveDecision.Discontinued, _) => new GoalState("Cancelled", "neutral", null),
        (MyPlanObjectiveDecision.OnHold, _) => new GoalState("On hold", "warn", null),
        (null, _) => new GoalState("New", "new", null),
        (_, _) => new GoalState("Active", "info", "No change"),
    };

    /// <summary>
    /// Where a goal stood at a review. Without a review this is the goal's live
    /// state; a goal the review decided on reads that decision; a pending goal on
    /// the latest review reads "Pending"; otherwise the goal's own decision.
    /// </summary>
    public static GoalState StateAt(ClientPlanReadDto plan, PlanGoalDto goal, PlanReviewDto? review)
    {
        if (review is null)
        {
            return LiveStateOf(plan, goal);
        }

        // The review's own record for this goal takes precedence, including its IsNew flag.
        var decided = review.Goals.GetValueOrDefault(goal.ObjectiveId);
        if (decided is not null)
        {
            return StateOf(decided.Decision, decided.IsNew);
        }

        // Only the latest review can still be waiting on a pending goal; on an older review the
        // same goal falls back to its own decision instead of "Pending".
        return goal.Status == MyPlanObjectiveStatus.Pending && IsLatest(plan, review) ? Pending : StateOf(goal.Decision, false);
    }

    /// <summary>
    /// Where a goal stands right now. A closing status names its own verdict;
    /// otherwise the last review's decision counts, then a pending goal reads
    /// "Pending" (or "New" where it has no id yet), then the goal's own decision.
    /// </summary>
    public static GoalState LiveStateOf(ClientPlanReadDto plan, PlanGoalDto goal)
    {
        // A closing status wins over any review decision. ReviewToBeUpdated reads as "Not
        // achieved", and Closed shares the Cancelled badge.
        switch (goal.Status)
        {
            case MyPlanObjectiveStatus.Achieved:
                return StateOf(MyPlanObjectiveDecision.Achieved, false);
            case MyPlanObjectiveStatus.OnHold:
                return StateOf(MyPlanObjectiveDecision.OnHold, false);
            case MyPlanObjectiveStatus.Cancelled:
            case MyPlanObjectiveStatus.Closed:
                return StateOf(MyPlanObjectiveDecision.Cancelled, false);
            case MyPlanObjectiveStatus.ReviewToBeUpdated:
                return StateOf(MyPlanObjectiveDecision.NotAchieved, false);
        }

        // The initial assessment is skipped, so only a real review's decision overrides the goal's
        // own. With no such review, decided stays null and the later rules apply.
        var review = plan.History.LastOrDefault(r => !r.IsInitial);
        var decided = review?.Goals.GetValueOrDefault(goal.ObjectiveId);

        if (decided is not null)
        {
            return StateOf(decided.Decision, decided.IsNew);
        }

        if (goal.Status == MyPlanObjectiveStatus.Pending)
        {
            // A negative ObjectiveId marks a goal not yet saved, which reads "New" rather than
            // "Pending".
            return goal.ObjectiveId < 0 ? StateOf(null, true) : Pending;
        }

        // With no decision at all, a running goal reads plain "Active", without the "No change"
        // note that StateOf gives an unmatched decision.
        return goal.Decision is { } decision ? StateOf(decision, false) : Active;
    }

    /// <summary>Whether a review is the last one in the plan's history.</summary>
    public static bool IsLatest(ClientPlanReadDto plan, PlanReviewDto review) =>
        plan.History.Count > 0 && plan.History[^1].Id == review.Id;

    /// <summary>Whether the plan holds anything at all today.</summary>
    public static bool HoldsLive(ClientPlanReadDto plan) =>
        plan.Domains.Any(d => !d.IsUnassigned && d.Rating > 0) ||
        plan.Goals.Count > 0 ||
        plan.Risks.Count > 0 ||
        plan.Routines.Count > 0 ||
        plan.AboutMe.Count > 0;

    /// <summary>
    /// Whether the client has no plan — no assessment yet, and nothing live in it.
    /// </summary>
    public static bool HasNoPlan(ClientPlanReadDto plan) =>
        plan.HasNoAssessment && !HoldsLive(plan);

    /// <summary>
    /// What the tab reads beside "My plan" when there is no assessment but a draft:
    /// "Draft" for one being written, "Returned" for one sent back to be redone.
    /// Null otherwise.
    /// </summary>
    public static string? TabWord(ClientPlanReadDto plan)
    {
        // The draft's word is shown only while no assessment exists; once one exists, a draft
        // gives no tab word.
        if (plan is not { HasNoAssessment: true, Draft: { } draft })
        {
            return null;
        }

        return draft.IsReturned ? "Returned" : "Draft";
    }

    /// <summary>
    /// What the plan holds today, in one sentence — rated domains, goals, support
    /// needs, risks, routines and the About me sections. Null where it holds nothing.
    /// </summary>
    public static string? LiveSummary(ClientPlanReadDto plan)
    {
        var parts = new List<string>(6);

        var rated = plan.Domains.Count(d => !d.IsUnassigned && d.Rating > 0);
        if (rated > 0)
        {
            parts.Add($"{rated} rated domain{(rated == 1 ? "" : "s")}");
        }

        // Support needs are counted apart from goals, so a plan with 3 entries of which 1 is a
        // need reads "2 goals, 1 support need".
        var needs = plan.Goals.Values.Count(g => g.Kind == MyPlanObjectiveType.SupportNeed);
        var goals = plan.Goals.Count - needs;
        if (goals > 0)
        {
            parts.Add($"{goals} goal{(goals == 1 ? "" : "s")}");
        }

        if (needs > 0)
        {
            parts.Add($"{needs} support need{(needs == 1 ? "" : "s")}");
        }

        if (plan.Risks.Count > 0)
        {
            parts.Add($"{plan.Risks.Count} risk{(plan.Risks.Count == 1 ? "" : "s")}");
        }

        if (plan.Routines.Count > 0)
        {
            parts.Add($"{plan.Routines.Count} routine{(plan.Routines.Count == 1 ? "" : "s")}");
        }

        if (plan.AboutMe.Count > 0)
        {
            parts.Add($"an About me in {plan.AboutMe.Count} section{(plan.AboutMe.Count == 1 ? "" : "s")}");
        }

        // The last part joins with "and", the rest with commas: "2 rated domains, 1 goal and 3
        // risks".
        return parts.Count switch
        {
            0 => null,
            1 => parts[0],
            _ => string.Join(", ", parts.Take(parts.Count - 1)) + " and " + parts[^1],
        };
    }

    /// <summary>
    /// Where the ladder and the milestones stand, as the work bar on a goal's page:
    /// the rung the client is on against the whole ladder, and the milestones done.
    ///
    /// A goal with neither gets words instead of a number, and one that is achieved
    /// reads full. The two parts are averaged with equal weight.
    /// </summary>
    public static GoalProgress ProgressOf(
        IReadOnlyList<PlanLadderDto> ladders,
        IReadOnlyList<PlanMilestoneDto> milestones,
        GoalState state)
    {
        var parts = new List<double>(2);
        var readouts = new List<string>(2);

        var ladder = ladders.Count > 0 ? ladders[0] : null;
        // Stage is zero-based, so stage 0 on a four-rung ladder counts as rung 1 of 4, that is
        // 0.25. A negative stage leaves the ladder out of the average.
        if (ladder?.Rungs is { Count: > 0 } rungs && ladder.Stage >= 0)
        {
            var rung = ladder.Stage + 1;

            // Only the first ladder counts toward progress.
            parts.Add((double)rung / rungs.Count);
            readouts.Add($"rung {rung} of {rungs.Count}" + (string.IsNullOrEmpty(ladder.Rate) ? string.Empty : " · " + ladder.Rate));
        }

        if (milestones.Count > 0)
        {
            var done = milestones.Count(m => m.IsCompleted);

            parts.Add((double)done / milestones.Count);
            readouts.Add($"{done} of {milestones.Count} milestones");
        }

        // An achieved goal reads full whatever its ladder or milestones say; the parts are still
        // built above but are then dropped.
        if (state.Label == "Achieved")
        {
            return new GoalProgress(1, "Achieved", true);
        }

        // Both parts weigh alike: rung 2 of 4 (0.5) with 3 of 4 milestones (0.75) gives 0.625.
        return parts.Count == 0
            ? new GoalProgress(null, "No markers or milestones", false)
            : new GoalProgress(parts.Average(), string.Join(" · ", readouts), true);
    }

    /// <summary>
    /// A fraction as a percentage rounded to the nearest five-per-cent step, 0 to 100.
    /// </summary>
    public static int WidthStep(double fraction) => (int)Math.Round(Math.Clamp(fraction, 0, 1) * 20) * 5;

    /// <summary>
    /// Where a rating sits in the trend chart, as a percentage from the top:
    /// 5 at the top, 1 at the bottom.
    /// </summary>
    public static double ChartY(int rating) => (RatingScale - Math.Clamp(rating, 1, RatingScale)) / (RatingScale - 1d) * 100;

    /// <summary>Where an index sits along the chart, as a percentage of its width at the middle of its slot; 50 where there are none.</summary>
    public static double ChartX(int index, int count) => count <= 0 ? 50 : (index + 0.5) / count * 100;

    /// <summary>
    /// One polyline's points for each unbroken run of ratings — an unrated entry
    /// breaks the line.
    /// </summary>
    public static List<string> ChartRuns(IReadOnlyList<int> ratings)
    {
        // Coordinates print in the invariant culture, with at most two decimals.
        string Round(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        var runs = new List<string>();
        var current = new List<string>();

        // Each point's X uses the full count, unrated entries included, so a gap keeps its slot on
        // the chart and the runs stay aligned.
        for (var k = 0; k < ratings.Count; k++)
        {
            // A rating of 0 or less counts as unrated: it closes the current run, and consecutive
            // gaps add no empty runs.
            if (ratings[k] > 0)
            {
                current.Add(Round(ChartX(k, ratings.Count)) + "," + Round(ChartY(ratings[k])));
            }
            else if (current.Count > 0)
            {
                runs.Add(string.Join(" ", current));
                current = new List<string>();
            }
        }

        // The final run has no trailing gap to close it, so it is flushed here.
        if (current.Count > 0)
        {
            runs.Add(string.Join(" ", current));
        }

        return runs;
    }

    /// <summary>
    /// How a rating compares with the one that came before it, naming the previous
    /// date where one is given. With no earlier rating it reads "First rating".
    /// </summary>
    public static string Movement(int rating, int? previous, string? previousLabel)
    {
        // A previous rating of 0 means unrated, and reads the same as having none.
        if (previous is not { } before || before == 0)
        {
            return "First rating";
        }

        // With a label the text reads, for example, "Up from 2 in 3 Mar 2024"; with none it stops
        // after the number.
        var since = string.IsNullOrEmpty(previousLabel) ? string.Empty : " in " + previousLabel;

        return rating > before ? $"Up from {before}{since}"
            : rating < before ? $"Down from {before}{since}"
            : $"Unchanged from {before}{since}";
    }

    /// <summary>
    /// What a review recorded for a risk; where it recorded nothing, "Resolved" for
    /// a resolved risk and "No change" otherwise.
    /// </summary>
    public static string RiskAction(PlanReviewDto review, PlanRiskDto risk) =>
        review.Risks.GetValueOrDefault(risk.Id)?.ActionDisplay is { Length: > 0 } action
            ? action
            : risk.IsResolved ? "Resolved" : "No change";

    /// <summary>The tint a risk's action reads by — "No change" carries none.</summary>
    public static string? RiskActionTone(string action) => action switch
    {
        "New" => "new",
        "Updated" => "info",
        "Resolved" => "ok",
        _ => null,
    };

    /// <summary>
    /// A risk's badge: "Resolved" once resolved, otherwise its level, or "Open"
    /// where it carries none.
    /// </summary>
    public static string LiveRiskWord(PlanRiskDto risk) => risk.IsResolved ? "Resolved" : risk.Level is { Length: > 0 } level ? level : "Open";

    /// <summary>The tint a risk's own state reads by — High bad, Medium warn, resolved ok, anything else none.</summary>
    public static string? LiveRiskTone(PlanRiskDto risk) => risk.IsResolved ? "ok" : risk.Level switch
    {
        "High" => "bad",
        "Medium" => "warn",
        _ => null,
    };

    /// <summary>
    /// A date, or null where there is none or it falls before <see cref="FirstRealYear"/>.
    /// </summary>
    public static DateTime? RealDate(DateTime? value) => value is { } d && d.Year >= FirstRealYear ? d : null;

    /// <summary>
    /// What one milestone's note reads: when and by whom it was done, as far as
    /// either is known, or "Under review" for an open one under review.
    /// </summary>
    public static string? MilestoneNote(PlanMilestoneDto milestone)
    {
        // An open milestone never gets a date or a name, even if the record holds them.
        if (!milestone.IsCompleted)
        {
            return milestone.UnderReview ? "Under review" : null;
        }

        // Completion dates before FirstRealYear are dropped, so a placeholder date reads like no
        // date.
        var at = RealDate(milestone.CompletedOn);
        var who = milestone.CompletedBy;

        return at is { } d && !string.IsNullOrEmpty(who) ? "Done " + Day(d) + " by " + who
            : at is { } known ? "Done " + Day(known)
            : !string.IsNullOrEmpty(who) ? "Done by " + who
            : null;
    }

    /// <summary>
    /// How the goal's actual frequency compares with its target: the frequency,
    /// the hit rate's words, and either "on target" or the percentage reached.
    /// Null where the goal has no hit rate.
    /// </summary>
    public static string? HitRateLine(PlanGoalDto goal)
    {
        if (goal.HitRate is not { } rate)
        {
            return null;
        }

        // The frequency's own name leads where there is one.
        var lead = string.IsNullOrEmpty(goal.Frequency) ? string.Empty : goal.Frequency + ": ";

        // Percent is shown only when the target is missed; a met target reads "on target" instead.
        return lead + rate.Words + ", " + (rate.OnTarget ? "on target" : rate.Percent + "% of the target");
    }

    /// <summary>
    /// When the goal was last reviewed, and by whom where known. Null where no
    /// real date is recorded.
    /// </summary>
    public static string? LastReviewedLine(DateTime? on, string? by)
    {
        if (RealDate(on) is not { } date)
        {
            return null;
        }

        return string.IsNullOrEmpty(by)
            ? "Last reviewed " + Day(date)
            : "Last reviewed " + Day(date) + " by " + by;
    }

    /// <summary>A date as "d MMM yyyy" in the New Zealand culture.</summary>
    private static string Day(DateTime value) => value.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>
    /// What a domain's stage is called at a rating, by the domain's own names.
    /// </summary>
    public static string? StageWord(PlanDomainDto domain, int rating) =>
        rating >= 1 && rating <= domain.Stages.Count ? domain.Stages[rating - 1] : null;

    // — The voice record —————————————————————————————————————————————

    /// <summary>
    /// The questions a voice record asks for an assessment type, in order.
    /// </summary>
    public static IReadOnlyList<VoiceQuestion> VoiceQuestions(MyPlanAssessmentType type) => type switch
    {
        MyPlanAssessmentType.InPersonSupportPlanReview =>
        [
            new(VoiceField.OwnWords, "In their words, about this checkpoint"),
        ],

        MyPlanAssessmentType.AnnualChecklistForSupport =>
        [
            new(VoiceField.OwnWords, "Own words, right now"),
            new(VoiceField.Reflection, "Reflection on the year"),
            new(VoiceField.SatisfactionWithSupport, "Satisfaction with support"),
            new(VoiceField.SatisfactionWithPlan, "Satisfaction with the plan"),
        ],

        _ =>
        [
            new(VoiceField.OwnWords, "Own words"),
            new(VoiceField.WhatMatters, "What matters most"),
        ],
    };

    /// <summary>One record's answer to a question, or null where it holds none.</summary>
    public static string? Read(this PlanVoiceDto voice, VoiceField field) => field switch
    {
        VoiceField.OwnWords => voice.OwnWords,
        VoiceField.WhatMatters => voice.WhatMatters,
        VoiceField.Reflection => voice.Reflection,
        VoiceField.SatisfactionWithSupport => voice.SatisfactionWithSupport,
        VoiceField.SatisfactionWithPlan => voice.SatisfactionWithPlan,
        _ => null,
    };

    /// <summary>
    /// The rating wheel's five reference rings, drawn at 35, 70, 105, 140, 175.
    /// </summary>
    public static IReadOnlyList<double> GuideRings => [ 35, 70, 105, 140, BloomRadius ];

    /// <summary>
    /// One petal of the rating wheel: its angle, domain key, whether it is unrated,
    /// its path, the path of its target where that differs from the rating, and
    /// where its digit sits. Angles run clockwise from straight up.
    /// </summary>
    public static BloomPetal Petal(int index, int rating, int? target, int scaleMax = RatingScale, int count = 8)
    {
        // Eight petals fall 45 degrees apart, index 0 pointing straight up. A count of zero or
        // less puts every petal at 0 rather than dividing by zero.
        var angle = count <= 0 ? 0 : index * (360.0 / count);
        // A scale below 1 is lifted to 1 to avoid a zero divisor.
        var scale = Math.Max(1, scaleMax);

        var scored = rating > 0;

        // A rated petal reaches its share of the radius; an unrated one a stub.
        var length = scored ? BloomRadius * Math.Clamp(rating, 0, scale) / scale : BloomRadius * 0.3;

        // The target is drawn only for a rated petal whose target differs from its rating.
        double? into = target is > 0 and var goal && scored && goal != rating ? BloomRadius * Math.Clamp(goal, 0, scale) / scale : null;

        // The digit sits 12 units beyond the petal's tip along the same angle.
        var (x, y) = Polar(angle, length + DigitOffset);

        return new BloomPetal(
            angle,
            index >= 0 && index < DomainKeys.Length ? DomainKeys[index] : "home",
            !scored,
            PetalPath(angle, length),
            into is { } tipAt ? PetalPath(angle, tipAt) : null,
            Math.Round(x, 2),
            Math.Round(y, 2));
    }

    private const double DigitOffset = 12;

    /// <summary>The domain keys in wheel order.</summary>
    private static readonly string[] DomainKeys =
    [ "home", "phys", "emo", "rel", "comm", "choice", "fin", "live" ];

    /// <summary>
    /// A petal's outline, rising from the centre to its tip at the given length and
    /// falling back, as an SVG path rotated to its angle.
    /// </summary>
    public static string PetalPath(double angleDeg, double length)
    {
        // The petal's width is 40 % of its length, so short petals stay in proportion.
        var w = length * 0.4;
        var (cos, sin) = degrees(angleDeg);

        string at(double x, double y)
        {
            // Points are built with the tip along negative y and are then rotated by the angle and
            // shifted to the box centre (190, 190). In SVG y grows downward, so angle 0 points up
            // and angles increase clockwise, which matches Polar.
            var (px, py) = ((x * cos) - (y * sin) + BloomBox / 2, (x * sin) + (y * cos) + BloomBox / 2);
            return FormatPoint((px, py));
        }

        // Two cubic curves, mirror images of each other, rise from the centre to the tip and come
        // back to the centre, then the path closes.
        return $"M{at(0, 0)} " +
            $"C{at(-w * 0.55, -length * 0.25)} {at(-w * 0.45, -length * 0.75)} {at(0, -length)} " +
            $"C{at(w * 0.45, -length * 0.75)} {at(w * 0.55, -length * 0.25)} {at(0, 0)} Z";
    }

    /// <summary>
    /// Where each ring label sits, as a percentage of the wheel, for directions
    /// N, NE, E, SE, S, SW, W, NW; the centre for any other index.
    /// </summary>
    public static (double X, double Y) RingLabel(int index) => index switch
    {
        0 => (50, -1),
        1 => (91, 9),
        2 => (104, 50),
        3 => (91, 91),
        4 => (50, 101),
        5 => (9, 91),
        6 => (-4, 50),
        7 => (9, 9),
        _ => (50, 50),
    };

    /// <summary>Whether a label reads out to the side — E (2) and W (6).</summary>
    public static bool IsEastWest(int index) => index is 2 or 6;

    /// <summary>
    /// The badge a goal wears while it waits for its review's verdict.
    /// </summary>
    public static GoalState Pending { get; } = new("Pending", "new", null);

    /// <summary>
    /// The badge a running goal wears when no decision has been recorded for it.
    /// </summary>
    public static GoalState Active { get; } = new("Active", "info", null);

    private static (double Cos, double Sin) degrees(double angleDeg)
    {
        // Converts degrees to radians for Math.Cos and Math.Sin.
        var rad = angleDeg * Math.PI / 180;
        return (Math.Cos(rad), Math.Sin(rad));
    }

    private static (double X, double Y) Polar(double angleDeg, double radius)
    {
        var (cos, sin) = degrees(angleDeg);
        // Sine drives x and cosine drives y, with y subtracted, so 0 degrees points up and 90
        // points right, the same frame PetalPath uses.
        return (BloomBox / 2 + (radius * sin), BloomBox / 2 - (radius * cos));
    }

    // SVG numbers print in the invariant culture.
    internal static string FormatPoint((double X, double Y) p) =>
        p.X.ToString("0.##", CultureInfo.InvariantCulture) + "," + p.Y.ToString("0.##", CultureInfo.InvariantCulture);
}
