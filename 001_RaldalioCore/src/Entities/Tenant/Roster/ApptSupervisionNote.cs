using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster;

/// <summary>
/// A note recorded in a supervision, with optional copies, an action and a quoted journal entry.
/// </summary>
public class ApptSupervisionNote
{
    public int Id { get; set; }

    public int SupervisionId { get; set; }

    public SupervisionAbout About { get; set; }
    /// <summary>
    /// About says what kind of thing AboutId points at.
    /// </summary>
    public int? AboutId { get; set; }                 // the client or staff link it is about

    public int? StaffId { get; set; }
    public string? Title { get; set; }

    public string Body { get; set; } = "";

    /// <summary>
    /// Defaults to managers only.
    /// </summary>
    public SupervisionReadBy ReadBy { get; set; } = SupervisionReadBy.Managers;

    public int? NoteTierId { get; set; }

    // The notification's category
    public int? NoteCategoryId { get; set; }

    /// <summary>
    /// Defaults to keeping the note in the supervision only.
    /// </summary>
    public SupervisionSaveAs SaveAs { get; set; } = SupervisionSaveAs.SupervisionOnly;

    // The supervision note this one was added with
    public int? CopiedNoteId { get; set; }

    public bool ToAssessment { get; set; }

    /// <summary>
    /// The goal the note is filed against, if any.
    /// </summary>
    public int? GoalId { get; set; }

    public bool ToReview { get; set; }

    public string? Competency { get; set; }

    // The action added with this record.
    public int? ActionBy { get; set; }
    /// <summary>
    /// The action fields are all nullable and are set together when an action is added.
    /// </summary>
    public DateTime? ActionDue { get; set; }
    public string? ActionWhat { get; set; }
    public SupervisionActionState? ActionState { get; set; }

    /// <summary>
    /// AnsweredInId and AnsweredAt record where and when the action was answered.
    /// </summary>
    public int? AnsweredInId { get; set; }
    public DateTime? AnsweredAt { get; set; }

    // A quoted client journal entry shown under the note.
    public string? QuoteKind { get; set; }
    /// <summary>
    /// QuoteKind, QuoteRef and QuoteLabel are set together for a quoted entry.
    /// </summary>
    public string? QuoteRef { get; set; }
    public string? QuoteLabel { get; set; }

    // When the recipients' copy was sent.
    public DateTime? SentAt { get; set; }

    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Not nullable: a note always has an author.
    /// </summary>
    public int CreatedBy { get; set; }

    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }

    /// <summary>
    /// Deletion is soft, keeping who deleted it and when.
    /// </summary>
    public bool IsDeleted { get; set; }
    public DateTime? DeletedAt { get; set; }
    public int? DeletedBy { get; set; }
}
