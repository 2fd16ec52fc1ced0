using System;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>One note in a feedback report's history - a comment, a change to the kind or
/// stage, a duplicate mark, or a withdrawal.</summary>
public class FeedbackNote
{
    public int Id { get; set; }

    public int ReportId { get; set; }

    public FeedbackNoteKind Kind { get; set; }

    /// <summary>What the note says. Null when the note has nothing beyond the kind and its
    /// own fields.</summary>
    public string? Words { get; set; }

    public string? Heading { get; set; }

    /// <summary>
    /// Set only on a note that changes the kind.
    /// </summary>
    public FeedbackKind? PreviousKind { get; set; }

    public FeedbackStage? Stage { get; set; }

    public string? DoneInVersion { get; set; }

    /// <summary>
    /// Set only on a duplicate mark.
    /// </summary>
    public int? DuplicateOfId { get; set; }

    /// <summary>
    /// Set only on a withdrawal.
    /// </summary>
    public FeedbackWithdrawReason? Reason { get; set; }

    /// <summary>The screen the person was on when the note was written.</summary>
    public string? Screen { get; set; }

    /// <summary>The product the person was working in.</summary>
    public string? Product { get; set; }

    public string? AppVersion { get; set; }

    public DateTime At { get; set; }

    /// <summary>Who left the note. Null only for a note written before a name was kept.</summary>
    public int? ById { get; set; }

    /// <summary>
    /// Null when the note was not tied to a send.
    /// </summary>
    public Guid? SendKey { get; set; }
}
