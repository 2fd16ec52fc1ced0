using Raldalio.Core.Forms;

namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// A form: one filled in, sitting in its journey.
///
/// The answers hang off it in two ways. The named ones are here in Named, the fixed parts and the
/// grid set-ups every layout has in the same named places, the client, the author, the reviewer, the
/// journal, the appeal. The rest are the Answers rows.
/// </summary>
public class FormRecord
{
    public int Id { get; set; }
    /// <summary>
    /// Issued from the kind's NextNumber, or by a form provider's own numbering.
    /// </summary>
    public string Reference { get; set; } = null!; // kind number: UPP-0001, or the filer's own numbering in a form provider
    public int FormTypeId { get; set; }
    /// <summary>
    /// Fixed when filled in, so later publishing does not change this form.
    /// </summary>
    public int FormDefinitionId { get; set; } // the version the form was filled in against
    public int AuthorUserId { get; set; }
    public int? ClientUserId { get; set; }
    /// <summary>
    /// Null except for onboarding.
    /// </summary>
    public int? SubjectUserId { get; set; } // onboarding: the person filling the form in; otherwise null, and the subject is the record's own (Entity, Id)
    /// <summary>
    /// Year and week, for example "2026-17"; one per kind, client and week.
    /// </summary>
    public string? WeekKey { get; set; } // timesheets: "2026-17", one per kind, client and week

    public FormRecordState State { get; set; }
    /// <summary>
    /// Null once the form is closed.
    /// </summary>
    public string? StageKey { get; set; } // null once closed
    public DateTime? StageEnteredAt { get; set; }
    public DateTime? StageDueAt { get; set; }
    public string? LevelKey { get; set; } // where it is being looked at
    public bool Urgent { get; set; }
    public string? OutcomeKey { get; set; }
    public FormResult? Result { get; set; }
    /// <summary>
    /// Held until the answer comes.
    /// </summary>
    public string? PendingOutcomeKey { get; set; } // what a return is decided on, held until the answer comes
    /// <summary>
    /// Set by a return and cleared by the answer.
    /// </summary>
    public string? PriorOutcomeKey { get; set; } // what to put the form back to, when the asker is the one who answers; set by a return, cleared by the answer
    /// <summary>
    /// Set with the first action and never cleared.
    /// </summary>
    public string? ActionsReturnTo { get; set; } // the stage to put them back to, set with the first of them and never cleared; the default for a further recommendation

    public int? AskedUserId { get; set; } // who it is returned to, the one who asked, set when the return is made
    public int? HandedToUserId { get; set; } // who it passed to, set on a pass; the ask underneath is theirs
    public string? DetailLine { get; set; }
    public DateTime? SubmittedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    /// <summary>
    /// The form is unseen when a change is newer than this.
    /// </summary>
    public DateTime? AuthorSeenAt { get; set; } // unseen when it is more recent than this
    public DateTime CreatedAt { get; set; }
    public DateTime ModifiedAt { get; set; }

    public int? LegacyId { get; set; } // the old form's id, for the period before the old store is retired

    /// <summary>
    /// Named answer ids by their fixed place name; everything else is in Answers.
    /// </summary>
    public Dictionary<string, int> Named { get; set; } = new();
    public List<FormAnswer> Answers { get; set; } = new();
}
