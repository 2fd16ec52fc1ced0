/*
 * Checks who may edit a plan review and what state its manager notes are in.
 */
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Application;

public class PlanReviewHoldTests
{
    [Theory]
    [InlineData(MyPlanAssessmentStatus.Finalized, 7, 7, true, false)]
    [InlineData(MyPlanAssessmentStatus.Submitted, 7, 7, true, true)]
    [InlineData(MyPlanAssessmentStatus.Submitted, 7, 8, false, false)]
    [InlineData(MyPlanAssessmentStatus.Submitted, null, 8, true, false)]
    [InlineData(MyPlanAssessmentStatus.Submitted, null, 8, false, true)]
    public void Only_the_holder_edits_a_held_review_and_nobody_a_finalised_one(
        MyPlanAssessmentStatus status, int? heldBy, int viewer, bool viewerIsGm, bool may) =>
        Assert.Equal(may, PlanReviewHold.MayEdit(status, heldBy, viewer, viewerIsGm, null, 1));

    [Fact]
    public void A_reviewer_of_someone_elses_returned_draft_has_decided_it()
    {
        // In these two calls, only the third argument changes, from 1 to 5, which turns the result
        // from true to false.
        Assert.True(PlanReviewHold.DecidedIt(MyPlanAssessmentStatus.Returned, 5, 1, 5));
        Assert.False(PlanReviewHold.DecidedIt(MyPlanAssessmentStatus.Returned, 5, 5, 5));
        // An unheld Returned review is refused to GM viewer 5 when the fifth argument is also 5.
        Assert.False(PlanReviewHold.MayEdit(MyPlanAssessmentStatus.Returned, null, 5, true, 5, 1));
    }

    [Theory]
    [InlineData(MyPlanAssessmentStatus.Submitted, null, PlanGmNotes.Reviewed)]
    [InlineData(MyPlanAssessmentStatus.Draft, "2026-01-02", PlanGmNotes.Returned)]
    [InlineData(MyPlanAssessmentStatus.Draft, null, PlanGmNotes.None)]
    public void Gm_notes_state_follows_the_status(MyPlanAssessmentStatus status, string? reviewed, string state) =>
        Assert.Equal(state, PlanGmNotes.StateOf(status, reviewed is null ? null : DateTime.Parse(reviewed)));
}
