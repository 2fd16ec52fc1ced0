/*
 * Checks the rules applied when a plan assessment is submitted. A goal's decision ends it unless a
 * review action overrides it, and an end the goal already had is not a new decision. A low-rated
 * domain with only an ended goal blocks the submit, and so does an alert-triggering goal that was
 * left as it was.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Application;

public class PlanAssessmentSubmitRulesTests
{
    /// <summary>
    /// Builds an assessment dated 1 March 2026 with empty extras. Given an action, it stores that
    /// action as the review action for the goal keyed "o1", the key every Goal uses.
    /// </summary>
    static PlanAssessmentDto Assessment(string? action = null)
    {
        var a = new PlanAssessmentDto { DateCreated = new DateTime(2026, 3, 1), Extras = new() };
        if (action is not null) a.Extras.ObjectiveExtras["o1"] = new PlanAssessmentObjectiveExtrasDto { Action = action };
        return a;
    }

    /// <summary>
    /// The goal is always existing rather than new. live and endedOn give the status and end date
    /// the goal already holds, apart from this assessment.
    /// </summary>
    static PlanAssessmentObjectiveDto Goal(MyPlanObjectiveDecision? decision, MyPlanObjectiveStatus? live = null, DateTime? endedOn = null) =>
        new() { Key = "o1", Decision = decision, LiveStatus = live, LiveEndedOn = endedOn, IsNew = false };

    [Theory]
    [InlineData(MyPlanObjectiveDecision.Achieved, true)]
    [InlineData(MyPlanObjectiveDecision.OnHold, true)]
    [InlineData(MyPlanObjectiveDecision.ContinueAsIs, false)]
    public void A_decision_ends_a_goal_unless_a_review_action_says_otherwise(MyPlanObjectiveDecision decision, bool ending)
    {
        Assert.Equal(ending, PlanAssessmentSubmitRules.IsEnding(Assessment(), Goal(decision)));
        // A "resume" action makes every decision non-ending, including Achieved and OnHold.
        Assert.False(PlanAssessmentSubmitRules.IsEnding(Assessment("resume"), Goal(decision)));
    }

    [Fact]
    public void Restating_an_end_the_goal_already_had_is_no_decision_now()
    {
        // The goal is already Achieved and ended on 1 January, and the decision Achieved only
        // restates that. So it is not ending now but is left ended, while ContinueAsIs on a Closed
        // goal counts as reopening it.
        var ended = Goal(MyPlanObjectiveDecision.Achieved, MyPlanObjectiveStatus.Achieved, new DateTime(2026, 1, 1));
        Assert.False(PlanAssessmentSubmitRules.IsEnding(Assessment(), ended));
        Assert.True(PlanAssessmentSubmitRules.IsLeftEnded(Assessment(), ended));
        Assert.True(PlanAssessmentSubmitRules.IsReopening(Assessment(), Goal(MyPlanObjectiveDecision.ContinueAsIs, MyPlanObjectiveStatus.Closed)));
    }

    [Fact]
    public void A_low_rated_domain_whose_only_goal_stays_ended_still_needs_something_running()
    {
        var a = Assessment();
        // Adding 1 to ObjectiveRatings, together with the domain's new rating of 1, is what makes
        // this domain need a running goal.
        a.ObjectiveRatings.Add(1);
        a.Domains.Add(new PlanAssessmentDomainDto { LifeDomainId = 3, Name = "Health", IsRated = true, NewRating = 1, SupportSource = MyPlanDomainSupportSource.VelneRex });
        var ended = Goal(MyPlanObjectiveDecision.Achieved, MyPlanObjectiveStatus.Achieved, new DateTime(2026, 1, 1));
        ended.LifeDomainId = 3;
        a.Objectives.Add(ended);
        // The domain's only goal (domain 3) stays ended, so the domain has nothing running and the
        // submit is blocked.
        Assert.Contains(PlanAssessmentSubmitRules.GetBlocks(a), b => b.Code == "DOMAIN_LOW_RATED_NEEDS_OBJECTIVE");
    }

    [Fact]
    public void A_goal_whose_alert_opened_the_checkpoint_left_as_it_was_blocks_the_submit()
    {
        var a = Assessment();
        // The goal with ObjectiveId 7 opened this checkpoint, and with no decision and an Active
        // status it has not been addressed.
        a.TriggerObjectiveId = 7;
        var goal = Goal(MyPlanObjectiveDecision.None, MyPlanObjectiveStatus.Active);
        goal.ObjectiveId = 7;
        a.Objectives.Add(goal);
        Assert.Contains(PlanAssessmentSubmitRules.GetBlocks(a), b => b.Code == "ALERT_TRIGGERED_OBJECTIVE_UNADDRESSED");

        // A "resume" action on that goal counts as addressing it, so the block goes away.
        a.Extras.ObjectiveExtras["o1"] = new PlanAssessmentObjectiveExtrasDto { Action = "resume" };
        Assert.DoesNotContain(PlanAssessmentSubmitRules.GetBlocks(a), b => b.Code == "ALERT_TRIGGERED_OBJECTIVE_UNADDRESSED");
    }
}
