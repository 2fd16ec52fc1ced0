/*
 * Assessment meeting types use values zero to three plus Other at ninety-nine; every later member
 * is a second name for one of those four.
 */
namespace Raldalio.Core.Enums;

/// <summary>
/// The type of NDCA assessment meeting. Drives sensible defaults in the meeting workspace.
/// </summary>
public enum MyPlanAssessmentMeetingType
{
    InitialPlanningDiscussion = 0,
    InitialReviewDiscussion = 1,
    GoalReviewMeeting = 2,
    FinalPlanDiscussion = 3,
    Other = 99,
    InitialPlanning = InitialPlanningDiscussion,
    InitialReview = InitialReviewDiscussion,
    Review = GoalReviewMeeting,
    FinalPlanning = FinalPlanDiscussion,
    Initial = InitialPlanningDiscussion,
    Preparation = InitialReviewDiscussion,
    Objective = GoalReviewMeeting,
    Final = FinalPlanDiscussion,
    AssessmentMeeting = InitialPlanningDiscussion,
    /// <summary>
    /// Phone, PhoneCall, Video and FaceToFace reuse meeting values, so a Phone value equals
    /// InitialReviewDiscussion and cannot be told apart from it.
    /// </summary>
    Phone = InitialReviewDiscussion,
    PhoneCall = Phone,
    Video = GoalReviewMeeting,
    FaceToFace = FinalPlanDiscussion,
}
