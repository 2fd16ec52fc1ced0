using Raldalio.Core.StaffReviews;

namespace Raldalio.Core.Entities.Tenant.StaffReviews;

/// <summary>
/// A review the system expects from a staff member, due on a given date.
/// Completing a review records its outcome on this row; until one is recorded
/// it is still outstanding.
/// </summary>

public class ScheduledReview
{
	public int Id { get; set; }

	public int UserId { get; set; }

	/// <summary>
	/// The <see cref="StaffReviewTypes"/> key of this review.
	/// </summary>
	public string TypeKey { get; set; } = "";

	/// <summary>
	/// The date the review is due.
	/// </summary>
	public DateTime DueOn { get; set; }

	/// <summary>
	/// The day the probationary period ends, if the review belongs to one.
	/// </summary>
	public DateTime? ProbationEndsOn { get; set; }

	/// <summary>
	/// The form record the review was recorded as, if any.
	/// </summary>
	public int? FormRecordId { get; set; }

	/// <summary>
	/// The plain meeting notes, if the review was recorded without a form.
	/// </summary>
	public string? PaperNote { get; set; }

	/// <summary>
	/// The date the review was completed.
	/// </summary>
	public DateTime? RecordedAt { get; set; }

	/// <summary>
	/// The person who recorded the review.
	/// </summary>
	public int? RecordedBy { get; set; }

	/// <summary>
	/// The date the review was signed.
	/// </summary>
	public DateTime? SignedAt { get; set; }

	/// <summary>
	/// The key of the outcome recorded when it was completed.
	/// </summary>
	public string? OutcomeKey { get; set; }

	/// <summary> A review done on paper rather than recorded here. </summary>
	public bool DoneOnPaper { get; set; }

	/// <summary>The legacy review id when carried over from the retired planner.</summary>
	public int? LegacyId { get; set; }

	/// <summary>True when copied from the retired planner's tables.</summary>
	public bool Imported { get; set; }

	/// <summary>The legacy planner file's id when the scan was carried over.</summary>
	public int? LegacyFileId { get; set; }

	/// <summary>
	/// The signed copy kept for the review, if any.
	/// </summary>
	public Guid? SignedCopyId { get; set; }

	/// <summary>
	/// Deleted rows are kept and flagged, so the register keeps a history.
	/// </summary>
	public DateTime CreatedAt { get; set; }

	/// <summary> A related meeting date recorded with the review, optional. </summary>
	public DateTime? MeetingOn { get; set; }

	/// <summary> Removed from the register. </summary>
	public bool IsDeleted { get; set; }

	public DateTime? DeletedAt { get; set; }

	public int? DeletedBy { get; set; }

	/// <summary>Why it was removed.</summary>
	public string? RemovedReason { get; set; }

	/// <summary>Any further note recorded when the review was removed.</summary>
	public string? RemovedNote { get; set; }
}

/// <summary>
/// One signature taken at a staff review (manager or staff).
/// </summary>
public class StaffReviewSignature
{
	/// <summary>
	/// The only two values Side takes.
	/// </summary>
	public const string Manager = "manager";
	public const string Staff = "staff";

	public int Id { get; set; }

	public int StaffReviewId { get; set; }

	/// <summary><see cref="Manager"/> or <see cref="Staff"/>.</summary>
	public string Side { get; set; } = "";

	public int SignerUserId { get; set; }

	public string Name { get; set; } = "";

	public string Role { get; set; } = "";

	public DateTime SignedAt { get; set; }

	/// <summary>
	/// The drawn signature as a PNG image.
	/// </summary>
	public byte[] ImagePng { get; set; } = [];
}
public class StaffReviewSettings
{
	public int Id { get; set; }

	/// <summary>
	/// Length of the probationary period in days.
	/// </summary>
	public int ProbationDays { get; set; }

	/// <summary>
	/// How many days before probation ends the final review falls due.
	/// </summary>
	public int FinalLeadDays { get; set; }

	/// <summary>
	/// The organisation-wide period term for staff. Null until set.
	/// </summary>
	public StaffPeriodTerm? PeriodTerm { get; set; }

	public DateTime SetAt { get; set; }

	public int? SetByUserId { get; set; }
}

/// <summary>
/// The named set of staff a position is filed under.
/// </summary>
public class StaffReviewPositionSet
{
	public int RoleId { get; set; }

	/// <summary>
	/// One position set per role.
	/// </summary>
	public string SetKey { get; set; } = "";

	public DateTime SetAt { get; set; }

	public int? SetByUserId { get; set; }
}
