/*
 * Checks PlanPath.RewordTarget, which finds the milestone or rung that a draft reword step refers
 * to by its current words. It reports in Saved whether the item it found was already saved. When
 * no item matches, it returns null.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;

namespace Raldalio.Tests.UI.Assessment;

public class PlanPathTests
{
    /// <summary>
    /// Builds a reword step of the given kind whose current words are now. The new words are the
    /// same in every test.
    /// </summary>
    private static PlanDraftStepChangeDto Change(PlanDraftStepKind kind, string now) => new() { Kind = kind, Now = now, Becomes = "Walks there alone" };

    [Fact]
    public void A_reword_finds_the_milestone_by_its_words_and_skips_one_done()
    {
        var o = new PlanAssessmentObjectiveDto();
        // Both milestones read "walk to the shop" once case and spacing are set aside. The first
        // is completed and is skipped, so the second, which has a live id, is the one found, with
        // Saved true.
        o.Milestones.Add(new PlanAssessmentMilestoneDto { Description = "Walk  to the shop", IsCompleted = true, LiveMilestoneId = 3 });
        o.Milestones.Add(new PlanAssessmentMilestoneDto { Description = "Walk to the shop ", LiveMilestoneId = 4 });

        var target = PlanPath.RewordTarget(o, Change(PlanDraftStepKind.Milestone, "walk to the SHOP"));

        Assert.Same(o.Milestones[1], target!.Milestone);
        Assert.True(target.Saved);
        // Words that match no milestone give null.
        Assert.Null(PlanPath.RewordTarget(o, Change(PlanDraftStepKind.Milestone, "Catch the bus")));
    }

    [Fact]
    public void A_rung_change_rewords_a_rung_not_a_milestone_of_the_same_words()
    {
        var o = new PlanAssessmentObjectiveDto();
        o.Milestones.Add(new PlanAssessmentMilestoneDto { Description = "With a prompt", LiveMilestoneId = 1 });
        var ladder = new PlanAssessmentMarkerGroupDto();
        // The rung has the same words as the milestone, but a Rung step looks only at rungs. The
        // rung is IsNew, so Saved is false.
        ladder.Markers.Add(new PlanAssessmentMarkerDto { Description = "With a prompt", IsNew = true });
        o.MarkerGroups.Add(ladder);

        var target = PlanPath.RewordTarget(o, Change(PlanDraftStepKind.Rung, "With a prompt"));

        Assert.Same(ladder.Markers[0], target!.Rung);
        Assert.False(target.Saved);
    }
}
