using Raldalio.Core.Enums;

namespace Raldalio.Application.Plan;

/// <summary>
/// Who may hold, edit, decide and hand back an assessment that is under review.
/// </summary>
public static class PlanReviewHold
{
    /// <summary>
    /// Who holds it, if anyone does: the holder only counts while the
    /// assessment is under review.
    /// </summary>
    public static int? HolderOf(MyPlanAssessmentStatus status, int? gmHeldById)
        => status == MyPlanAssessmentStatus.UnderReview ? gmHeldById : null;

    /// <summary>
    /// Whether this person may write into the assessment. A finalised plan may
    /// not be changed.
    /// </summary>
    public static bool MayEdit(MyPlanAssessmentStatus status, int? gmHeldById, int viewerId, bool viewerIsGm, int? reviewedById, int authorId)
    {
        // A finalised plan is locked for everyone, even for whoever holds it.
        if (status == MyPlanAssessmentStatus.Finalised)
        {
            return false;
        }

        // While someone holds it, the holder alone may edit, whether or not they are a team
        // leader.
        if (HolderOf(status, gmHeldById) is int holder)
        {
            return holder == viewerId;
        }

        // Under review but not yet held: only someone who is not a team leader may edit.
        if (status == MyPlanAssessmentStatus.UnderReview)
        {
            // Any viewer who is not a team leader may edit here, so team leaders must take it up
            // before writing.
            return !viewerIsGm;
        }

        // In any other state, a person who reviewed someone else's work may not edit it. A person
        // who reviewed their own may.
        return !DecidedIt(status, reviewedById, authorId, viewerId);
    }

    /// <summary>Whether the viewer reviewed this saved assessment without having written it.</summary>
    public static bool DecidedIt(MyPlanAssessmentStatus status, int? reviewedById, int authorId, int viewerId)
    {
        // This is true only for a reviewer who is not the author, so an author reviewing their own
        // draft never counts as having decided it.
        return status is MyPlanAssessmentStatus.Draft
            or MyPlanAssessmentStatus.Rejected
            or MyPlanAssessmentStatus.Drifted
            && reviewedById == viewerId
            && authorId != viewerId;
    }

    /// <summary>
    /// Whether a team leader may take up an assessment under review that she
    /// does not already hold.
    /// </summary>
    public static bool MayStartReview(MyPlanAssessmentStatus status, int? gmHeldById, int viewerId, bool viewerIsGm)
        => status == MyPlanAssessmentStatus.UnderReview
           && viewerIsGm
           && gmHeldById != viewerId;

    /// <summary>
    /// Whether someone may put the assessment back down: only its holder.
    /// </summary>
    public static bool MayHandBack(MyPlanAssessmentStatus status, int? gmHeldById, int viewerId)
        => HolderOf(status, gmHeldById) == viewerId;

    /// <summary>
    /// Whether someone may decide what a held plan result shows: the holder.
    /// </summary>
    public static bool MayDecide(MyPlanAssessmentStatus status, int? gmHeldById, int viewerId)
        => HolderOf(status, gmHeldById) == viewerId;

    /// <summary>
    /// Whether the assessment is in one of the two drafting states.
    /// </summary>
    public static bool IsManagersDraft(MyPlanAssessmentStatus status)
        => status == MyPlanAssessmentStatus.Draft
           || status == MyPlanAssessmentStatus.Drifted;

    /// <summary>
    /// Whether a draft may be discarded. Only one nobody has marked as seen.
    /// </summary>
    public static bool MayDiscard(MyPlanAssessmentStatus status, int? reviewedById, DateTime? reviewedDate)
        => status == MyPlanAssessmentStatus.Draft && reviewedById is null && reviewedDate is null;

    /// <summary>
    /// Whether writing into the record at all is naming someone as the team
    /// leader involved. Only the person holding the plan.
    /// </summary>
    public static bool WritesGmNotes(MyPlanAssessmentStatus status, int? gmHeldById, int viewerId)
        => HolderOf(status, gmHeldById) == viewerId;
}
