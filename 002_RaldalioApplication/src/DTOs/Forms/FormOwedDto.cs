namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// One thing the current user still owes an answer on, in a form a report renders.
///
/// Shaped for the viewer that lists a person's unfinished business. The next action rides
/// along with its own flags.
/// </summary>
public sealed record FormOwedDto
{
    /// <summary>Id of the form record still owed an answer.</summary>
    public int RecordId { get; init; }

    /// <summary>The record's display reference, when it has one.</summary>
    public string? Reference { get; init; }

    /// <summary>Display name of the form type this is filed under.</summary>
    public string TypeName { get; init; } = "";

    /// <summary>Why this is still owed.</summary>
    public FormOwedReason Reason { get; init; }

    /// <summary>Name of the step this is parked on, for a record you can still act on.</summary>
    public string? StepName { get; init; }

    /// <summary>Who handed it on, for a record you can still act on.</summary>
    public string? FromName { get; init; }

    /// <summary>What the sender may have attached, for a record you can still act on.</summary>
    public string? Note { get; init; }

    /// <summary>Id of the form's next action, or null when there is nothing left to put.</summary>
    public int? ActionId { get; init; }

    /// <summary>Name of the next action, or null when there is nothing left to put.</summary>
    public string? ActionWhat { get; init; }

    /// <summary>True when the next action is flagged must.</summary>
    public bool ActionMust { get; init; }

    /// <summary>Id of the person who started this form.</summary>
    public int AuthorId { get; init; }

    /// <summary>Display name of the person who started this form.</summary>
    public string AuthorName { get; init; } = "";

    /// <summary>Id of the person this form is about, when one is filled in.</summary>
    public int? ClientId { get; init; }

    /// <summary>Display name of the person this form is about, when one is filled in.</summary>
    public string? ClientName { get; init; }

    /// <summary>The teams this record sits under.</summary>
    public List<int> TeamIds { get; init; } = [];

    /// <summary>
    /// When this item started being owed; kept separate from DueAt, which may be absent.
    /// </summary>
    public DateTime Since { get; init; }

    /// <summary>
    /// Null when no due date is set, in which case Overdue has nothing to compare against.
    /// </summary>
    public DateTime? DueAt { get; init; }

    /// <summary>True once the due date has gone by.</summary>
    public bool Overdue { get; init; }

    /// <summary>True when the sender escalated this.</summary>
    public bool Urgent { get; init; }

    /// <summary>True when a reviewer declined this and put the record back.</summary>
    public bool Declined { get; init; }

    /// <summary>Position of the step that forwarded this to you.</summary>
    public int StepNumber { get; init; }

    /// <summary>How many steps the workflow has.</summary>
    public int StepCount { get; init; }

    /// <summary>Who this is now waiting on; null when not waiting.</summary>
    public string? WithName { get; init; }

    /// <summary>
    /// Null while there is no outcome to show.
    /// </summary>
    public string? Outcome { get; init; }
}

/// <summary>
/// Why a form record is still someone's to-do.
/// </summary>
public enum FormOwedReason
{
    AwaitingStep = 0,

    /// <summary>
    /// Pairs with Declined on the owed item, for a record a reviewer put back.
    /// </summary>
    SentBack = 1,

    PoliceReport = 2,
    Asked = 3,
    Action = 4,
    Acknowledge = 6,
}
