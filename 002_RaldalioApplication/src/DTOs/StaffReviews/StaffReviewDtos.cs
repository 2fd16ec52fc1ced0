using Raldalio.Core.Enums;
using Raldalio.Core.StaffReviews;

namespace Raldalio.Application.DTOs.StaffReviews;

/// <summary>
/// One follow-up the manager sets while reviewing; it travels inside the review's ActionItems list.
/// </summary>
public class ActionItemDto
{
    public string Description { get; set; } = string.Empty;
    public DateTime? DueDate { get; set; }
    public bool IsCompleted { get; set; }
    public string? ResponsibleParty { get; set; }
}

/// <summary>
/// Carries only the schedule and the person; the scores and text fields come later through an
/// update.
/// </summary>
public class CreateStaffReviewRequest
{
    public int UserId { get; set; }
    public StaffReviewType ReviewType { get; set; }
    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// The manager's verdict on a review. OverallRating is a plain int with no range check here, so any
/// bound has to be enforced where this is handled.
/// </summary>
public class ReviewStaffReviewRequest
{
    public string ManagerComments { get; set; } = string.Empty;
    public string? ManagerRecommendations { get; set; }
    public int OverallRating { get; set; }
    /// <summary>
    /// Starts empty, never null, so a request body that leaves out the array still binds to a
    /// usable list.
    /// </summary>
    public List<ActionItemDto> ActionItems { get; set; } = [];
    public bool RequiresFollowUp { get; set; }
    public DateTime? FollowUpDate { get; set; }
}

/// <summary>
/// The full review as read back. The six ratings stay null until someone scores them, so a null
/// means not yet rated rather than zero.
/// </summary>
public class StaffReviewDetailDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    /// <summary>
    /// FormStateDisplay and ReviewTypeDisplay beside it are text copies of these enums, filled in
    /// when the DTO is built; renaming an enum member does not change them.
    /// </summary>
    public FormState FormState { get; set; }
    public string FormStateDisplay { get; set; } = string.Empty;
    public StaffReviewType ReviewType { get; set; }
    public string ReviewTypeDisplay { get; set; } = string.Empty;
    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public int? QualityOfWork { get; set; }
    public int? Productivity { get; set; }
    public int? Communication { get; set; }
    public int? Teamwork { get; set; }
    public int? Professionalism { get; set; }
    public int? Reliability { get; set; }
    public string? TechnicalCompetencies { get; set; }
    public string? CoreCompetencies { get; set; }
    public string? LeadershipCompetencies { get; set; }
    public string? KeyAchievements { get; set; }
    public string? AreasOfStrength { get; set; }
    public string? AreasForImprovement { get; set; }
    public string? DevelopmentNeeds { get; set; }
    public string? GoalsAchievedSinceLastReview { get; set; }
    public string? GoalsForNextPeriod { get; set; }
    public string? TrainingCompleted { get; set; }
    public string? TrainingRecommended { get; set; }
    public string? EmployeeSelfAssessment { get; set; }
    public string? EmployeeComments { get; set; }
    public int? ReviewedByManagerId { get; set; }
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ManagerComments { get; set; }
    public string? ManagerRecommendations { get; set; }
    public int? OverallRating { get; set; }
    public List<ActionItemDto> ActionItems { get; set; } = [];
    public bool RequiresFollowUp { get; set; }
    public DateTime? FollowUpDate { get; set; }
    /// <summary>
    /// DateCreated and CreatedAt are both present and are not the same field; neither stands in for
    /// the other.
    /// </summary>
    public DateTime DateCreated { get; set; }
    public DateTime? DateClosed { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
}

/// <summary>
/// From and To are the range of the evidence; PeriodWords and PeriodLine are ready-made text for
/// that range.
/// </summary>
public sealed class StaffReviewEvidenceDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }

    /// <summary>Eg "last six months · since June 2026".</summary>
    public string PeriodWords { get; set; } = "";

    /// <summary>Eg "from 1 July 2025 to 30 June 2026".</summary>
    public string PeriodLine { get; set; } = "";

    public List<StaffReviewEvidenceItemDto> Items { get; set; } = [];
}

/// <summary>
/// A trimmed copy of the detail DTO for lists. A field added to the detail does not appear here
/// unless it is added to this class too.
/// </summary>
public class StaffReviewListDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public StaffReviewType ReviewType { get; set; }
    public string ReviewTypeDisplay { get; set; } = string.Empty;
    public FormState FormState { get; set; }
    public string FormStateDisplay { get; set; } = string.Empty;
    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public int? OverallRating { get; set; }
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public DateTime DateCreated { get; set; }
    public DateTime? DateClosed { get; set; }
    public bool RequiresFollowUp { get; set; }
    public DateTime? FollowUpDate { get; set; }
}

public sealed class StaffReviewPersonDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = "";
    public string FirstName { get; set; } = "";

    /// <summary>The position shown everywhere else.</summary>
    public string? Position { get; set; }

    public string? TeamName { get; set; }
    public string? ManagerName { get; set; }
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// Free text, not an enum, so a value the client does not expect still deserialises.
    /// </summary>
    public string State { get; set; } = "";

    public string Probation { get; set; } = "";
    public string ProbationWords { get; set; } = "";
    public DateTime? ProbationEndsOn { get; set; }
    public string ProbationLine { get; set; } = "";
    public string ProbationTone { get; set; } = "";

    public List<ScheduledReviewDto> Reviews { get; set; } = [];

    /// <summary>What the period between reviews means, for the review-set settings.</summary>
    public Raldalio.Core.StaffReviews.StaffPeriodTerm PeriodTerm { get; set; }

    /// <summary>May this viewer start or open a review of this staff member?</summary>
    public bool CanWrite { get; set; }

    /// <summary>Only a facility-level viewer (an admin or above) may decide a final,
    /// where a team leader started one. A leader doing an interim may write it.</summary>
    public bool CanDecideProbation { get; set; }

    /// <summary>May this viewer write a block of this type at this person? A final under
    /// a team leader is the one case where starting may differ from writing.</summary>
    public bool MayWrite(string typeKey) => typeKey != "reviewfinal" ? CanWrite : CanDecideProbation;

    /// <summary>Whether this person is their own viewer.</summary>
    public bool IsSelf { get; set; }

    /// <summary>The review the next step (write or open) leads to, when there is one in hand.</summary>
    public int? NextReviewId { get; set; }
}

/// <summary>One review on the sheet: interim, probation review 1, probation review 2, final, or annual.</summary>
public sealed class ScheduledReviewDto
{
    public int Id { get; set; }

    /// <summary>Stable key for the set of tiles: reviewinterim, reviewprob1,
    /// reviewprob2, reviewfinal, reviewannual.</summary>
    public string TypeKey { get; set; } = "";

    /// <summary>Short label, eg "Probation review 1".</summary>
    public string Name { get; set; } = "";

    /// <summary>Label for a tile with no room, eg "Prob. 1". Admin may relabel any type.</summary>
    public string ShortName { get; set; } = "";

    /// <summary>When the review falls due.</summary>
    public DateTime DueOn { get; set; }

    public DateTime? ProbationEndsOn { get; set; }

    public string State { get; set; } = "";

    public string StateWords { get; set; } = "";

    public int? FormRecordId { get; set; }
    public DateTime? SignedAt { get; set; }

    /// <summary>Set for a probation review: Open, Extended or Terminated.</summary>
    public string? OutcomeLabel { get; set; }

    /// <summary>Eg "Signed 30 Jun 2026 at the meeting". Null until signed.</summary>
    public string? SignedLine { get; set; }

    /// <summary>
    /// Due and not signed.
    /// </summary>
    public bool Overdue { get; set; }

    /// <summary>A pre-signed self assessment staff send first, for a final or an
    /// annual. The manager reads it and may report it into the manager
    /// assessment; the pre-signature belongs to the form itself.</summary>
    public int? SelfAssessmentRecordId { get; set; }

    /// <summary>
    /// Files lists every attachment. FileId and FileName name a single file apart from that list.
    /// </summary>
    public List<StaffReviewFileDto> Files { get; set; } = [];

    public Guid? FileId { get; set; }
    public string? FileName { get; set; }
    public bool CanRemove { get; set; }

    /// <summary>Completed on paper: there is no form, the history shows why.</summary>
    public bool OnPaper { get; set; }

    public string? RecordedByName { get; set; }
    public string? Note { get; set; }

    /// <summary>May this viewer record this one as done on paper?</summary>
    public bool CanRecordOnPaper { get; set; }

    /// <summary>May this viewer add a file to this review?</summary>
    public bool CanAddFile { get; set; }
}

/// <summary>What came of opening a review.</summary>
public sealed class OpenStaffReviewResultDto
{
    /// <summary>
    /// When Ok is true and FormRecordId is null, the caller follows the workflow route instead of
    /// opening a form.
    /// </summary>
    public bool Ok { get; set; }

    /// <summary>Why, when the next reviewer was not named and so no review has started.</summary>
    public string? Message { get; set; }

    /// <summary>The form to write, or <c>null</c> when the workflow route applies.</summary>
    public int? FormRecordId { get; set; }
}

/// <summary>Everyone this viewer may write a review for, and where each one's review stands.</summary>
public sealed class StaffReviewsDueDto
{
    public StaffPeriodTerm PeriodTerm { get; set; }
    public List<StaffReviewDueRowDto> Rows { get; set; } = [];
}

/// <summary>
/// One row of the due list. Rank is a plain int used to order rows; what its values mean is not set
/// here.
/// </summary>
public sealed class StaffReviewDueRowDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = "";
    public string? Position { get; set; }
    public string? LeaderName { get; set; }
    public int? LeaderId { get; set; }
    public int? PrimaryTeamId { get; set; }
    public string? PrimaryTeamName { get; set; }
    public List<int> TeamIds { get; set; } = [];
    public bool CanOpen { get; set; }
    public int? ReviewId { get; set; }
    public string ReviewName { get; set; } = "";
    public string? SetName { get; set; }
    public string State { get; set; } = "";
    public DateTime? DueOn { get; set; }
    public string DueWord { get; set; } = "";
    public string DueLine { get; set; } = "";
    public string DueTone { get; set; } = "";
    public DateTime? ProbationEndsOn { get; set; }
    public string ProbationWord { get; set; } = "";
    public string ProbationLine { get; set; } = "";
    public string ProbationTone { get; set; } = "";
    public string LastSigned { get; set; } = "";
    public bool WithReviewer { get; set; }
    public bool Sent { get; set; }
    public int Rank { get; set; }
}

/// <summary>
/// Every step of the session: the reviewer it went to, the one who put it back,
/// who may still act, and whether the copies are signed and on file.
/// </summary>
public sealed class StaffReviewWorkflowDto
{
    public int ReviewId { get; set; }
    public int? FormRecordId { get; set; }
    /// <summary>
    /// False with a FormRecordId present means the form exists but this viewer is not shown it.
    /// </summary>
    public bool FormOpens { get; set; }
    public string Stage { get; set; } = "";
    public string Viewer { get; set; } = "";
    public string StaffName { get; set; } = "";
    public string StaffFirst { get; set; } = "";
    public int? AuthorId { get; set; }
    public string? AuthorName { get; set; }
    public int? ReviewerId { get; set; }
    public string? ReviewerName { get; set; }
    public DateTime? SavedAt { get; set; }
    public DateTime? SentAt { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public DateTime? ReturnedAt { get; set; }
    public string? ReturnNote { get; set; }
    public string? ReturnedByName { get; set; }
    public DateTime? MeetingOn { get; set; }
    public List<StaffReviewReviewerDto> Reviewers { get; set; } = [];
    public string? NoReviewerReason { get; set; }
    public bool CanSend { get; set; }
    public bool CanDiscard { get; set; }
    public bool IsFinal { get; set; }
    public string? Decision { get; set; }
    public DateTime? NewProbationEnd { get; set; }
    public DateTime? ProbationEndsOn { get; set; }
    public bool CanTakeBack { get; set; }
    public bool CanApprove { get; set; }
    public bool CanReturn { get; set; }
    public bool Lapsed { get; set; }
    public bool CanSign { get; set; }
    public bool RaisesTermination { get; set; }
    public string? TerminationNote { get; set; }
    public string? TerminationRefusal { get; set; }
    public List<StaffReviewSignatureDto> Signatures { get; set; } = [];
    public Guid? SignedCopyId { get; set; }
    public bool CanFileSignedCopy { get; set; }
}

public sealed class StaffReviewReviewerDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = "";
    public string? Position { get; set; }
    public string Basis { get; set; } = "";
}

/// <summary>A file on a review, seen where the review is.</summary>
public sealed class StaffReviewFileDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>What is sent to review: the reviewer, and the form's present meaning.</summary>
public sealed class SendStaffReviewRequest
{
    public int ReviewerUserId { get; set; }

    /// <summary>The answers on screen, which may disagree with what was saved: the
    /// members' meeting checkbox and its date. Answers with nothing above them then
    /// drift, and a strict save refuses the whole clerical deed, discarding the
    /// scores with it. Optional, so every other caller is unchanged.</summary>
    public Dictionary<string, Raldalio.Core.Forms.FormValue> Loaded { get; set; }

    /// <summary>
    /// Defaults to an empty dictionary, so leaving it out sends no answers rather than null.
    /// </summary>
    public Dictionary<string, Raldalio.Core.Forms.FormValue> Answers { get; set; } = new();
}

/// <summary>What removing a review asks for: the reason, and a note.</summary>
public sealed class RemoveStaffReviewRequest
{
    /// <summary>Why scrap it; one sentence.</summary>
    public string Reason { get; set; } = "";

    /// <summary>To staff on a file still on screen: "we had not seen your self
    /// assessment". Null when none is: either the self assessment was in hand all
    /// along, or there is no file to write. Raldalio cannot protect against a file
    /// it does not have.</summary>
    public string? Note { get; set; }
}

/// <summary>Recording a review done and kept off Raldalio.</summary>
public sealed class RecordStaffReviewOnPaperRequest
{
    /// <summary>When it was done, for a review held before Raldalio. Null means today.</summary>
    public DateTime? CompletedOn { get; set; }

    /// <summary>Where the document is, if there is anywhere on Raldalio.</summary>
    public string? Note { get; set; }
}

public sealed class StaffReviewFileResultDto
{
    public bool Ok { get; set; }
    public string? Message { get; set; }
    public StaffReviewFileDto? File { get; set; }
}

/// <summary>A final's decision: extend needs the new end date, the rest do not.</summary>
public sealed class ApproveStaffReviewRequest
{
    /// <summary>
    /// Only the decision for extending needs NewProbationEnd; for any other decision leave it null.
    /// </summary>
    public string? Decision { get; set; }
    public DateTime? NewProbationEnd { get; set; }
}

public sealed class ReturnStaffReviewRequest
{
    /// <summary>The one field on the draft, bound for every stage.</summary>
    public string Note { get; set; } = "";
}

public sealed class StaffReviewMeetingRequest
{
    public DateTime? MeetingOn { get; set; }
}

public sealed class SignStaffReviewRequest
{
    /// <summary>
    /// Nullable here but not on SendStaffReviewRequest; callers should expect null on both.
    /// </summary>
    public Dictionary<string, Raldalio.Core.Forms.FormValue>? Loaded { get; set; }
    /// <summary>
    /// Signature images as strings. An empty string is the default when a signature is not sent.
    /// </summary>
    public string ManagerPng { get; set; } = "";
    public string StaffPng { get; set; } = "";
    public DateTime? MeetingOn { get; set; }

    /// <summary>The day the employment ends, when a refused termination ends it. The
    /// termination form's own history records the same day beside the decision it
    /// signs; blank on any other form and on an accepted termination.</summary>
    public DateTime? TerminationEffectiveOn { get; set; }
    public Dictionary<string, Raldalio.Core.Forms.FormValue> Answers { get; set; } = new();
}

/// <summary>A review type and its name in the sequence.</summary>
public sealed class StaffReviewSetDto
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
}

/// <summary>Who may review a rank.</summary>
public sealed class StaffReviewPositionDto
{
    public int RoleId { get; set; }
    public string Name { get; set; } = "";
    public int Rank { get; set; }
    public int Staff { get; set; }
    /// <summary>
    /// Null when the position has no review set assigned.
    /// </summary>
    public string? SetKey { get; set; }
}

/// <summary>
/// What the review-set settings screen sends: the admin's own cadence and the
/// each-year sets. Any field may be left unchanged (zero, negative, or null),
/// so one screen and one endpoint serve all three.
/// </summary>
public sealed class UpdateStaffReviewSettingsRequest
{
    /// <summary>The probation length; zero leaves it unchanged.</summary>
    public int ProbationDays { get; set; }

    /// <summary>The final review's lead before the probation ends; zero
    /// leaves it unchanged, however the progression is reordered.</summary>
    public int FinalLeadDays { get; set; }

    /// <summary>What the period between reviews means; null leaves it unchanged.</summary>
    public StaffPeriodTerm? PeriodTerm { get; set; }

    /// <summary>Only the rows changed. Empty leaves the sets unchanged.</summary>
    public List<StaffReviewPositionChange> Positions { get; set; } = [];
}

/// <summary>One position's rows; `SetKey` is null for a fixed-rows parent.</summary>
public sealed class StaffReviewPositionChange
{
    public int RoleId { get; set; }
    /// <summary>
    /// A null SetKey here is a value in its own right, not "unchanged". To leave a position as it
    /// is, leave it out of Positions.
    /// </summary>
    public string? SetKey { get; set; }
}

public class SubmitStaffReviewRequest
{
    public string? FinalComments { get; set; }
}

public class UpdateStaffReviewRequest
{
    public StaffReviewType ReviewType { get; set; }
    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public int? QualityOfWork { get; set; }
    public int? Productivity { get; set; }
    public int? Communication { get; set; }
    public int? Teamwork { get; set; }
    public int? Professionalism { get; set; }
    public int? Reliability { get; set; }
    public string? TechnicalCompetencies { get; set; }
    public string? CoreCompetencies { get; set; }
    public string? LeadershipCompetencies { get; set; }
    public string? KeyAchievements { get; set; }
    public string? AreasOfStrength { get; set; }
    public string? AreasForImprovement { get; set; }
    public string? DevelopmentNeeds { get; set; }
    public string? GoalsAchievedSinceLastReview { get; set; }
    public string? GoalsForNextPeriod { get; set; }
    public string? TrainingCompleted { get; set; }
    public string? TrainingRecommended { get; set; }
    public string? EmployeeSelfAssessment { get; set; }
    public string? EmployeeComments { get; set; }
}
