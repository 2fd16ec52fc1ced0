using System;
using System.Collections.Generic;
using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// The picked roster brought back by the forms list service.
/// </summary>
public sealed record FormListRowDto
{
    /// <summary>
    /// This make the form record ID.
    /// </summary>
    public required int Id { get; init; }

    /// <summary>
    /// This holds the school made reference.
    /// </summary>
    public required string Reference { get; init; }

    /// <summary>
    /// This makes the form type key.
    /// </summary>
    public string TypeKey { get; init; } = "";

    /// <summary>
    /// This holds the type display name.
    /// </summary>
    public string TypeName { get; init; } = "";

    /// <summary>
    /// This make the author employee ID; zero when born unwitnessed.
    /// </summary>
    public required int AuthorId { get; init; }

    /// <summary>
    /// This holds the author's name, readied by the controller.
    /// </summary>
    public string AuthorName { get; init; } = "";

    /// <summary>
    /// This make the linked person ID.
    /// </summary>
    public int? ClientId { get; init; }

    /// <summary>
    /// This holds the linked person's name.
    /// </summary>
    public string? ClientName { get; init; }

    /// <summary>
    /// This make the subject employee ID.
    /// </summary>
    public int? SubjectId { get; init; }

    /// <summary>
    /// This holds the subject's name.
    /// </summary>
    public string? SubjectName { get; init; }

    /// <summary>
    /// This holds the sent-to text.
    /// </summary>
    public string? SentToName { get; init; }

    /// <summary>
    /// This make the linked referral review ID.
    /// </summary>
    public int? StaffReviewId { get; init; }

    /// <summary>
    /// This holds that referral review's detail.
    /// </summary>
    public string? Detail { get; init; }

    /// <summary>
    /// This make the record's state.
    /// </summary>
    public FormRecordState State { get; init; }

    /// <summary>
    /// This holds the state's name for the list to sort and show.
    /// </summary>
    public string Status { get; init; } = "";

    /// <summary>
    /// This make the outcome once decided, otherwise null.
    /// </summary>
    public FormResult? Result { get; init; }

    /// <summary>
    /// This holds the approver's name, readied by the controller.
    /// </summary>
    public string? ApprovedBy { get; init; }

    /// <summary>
    /// This holds the waiting text.
    /// </summary>
    public string? WaitingOn { get; init; }

    /// <summary>
    /// This make the waiting timestamp.
    /// </summary>
    public DateTime? WaitingSince { get; init; }

    /// <summary>
    /// This make the due timestamp.
    /// </summary>
    public DateTime? DueAt { get; init; }

    /// <summary>
    /// This is true when the day has run out while in progress.
    /// </summary>
    public bool Overdue { get; init; }

    /// <summary>
    /// This is true when the rule calls for attention now.
    /// </summary>
    public bool Urgent { get; init; }

    /// <summary>
    /// This holds the plain word for the level.
    /// </summary>
    public string? Level { get; init; }

    /// <summary>
    /// This make the submit timestamp.
    /// </summary>
    public DateTime? SubmittedAt { get; init; }

    /// <summary>
    /// This make the closed timestamp.
    /// </summary>
    public DateTime? ClosedAt { get; init; }

    /// <summary>
    /// This make the last touched timestamp.
    /// </summary>
    public DateTime ModifiedAt { get; init; }

    /// <summary>
    /// This make the incident's or service's date.
    /// </summary>
    public DateTime? Happened { get; init; }

    /// <summary>
    /// This is true when the calling staff has a live step; readied.
    /// </summary>
    public bool OnYou { get; init; }

    /// <summary>
    /// This is true when the calling staff is the author; readied.
    /// </summary>
    public bool IsMine { get; init; }

    /// <summary>
    /// This make the teams, readied by the controller.
    /// </summary>
    public List<int> TeamIds { get; init; } = new();

    /// <summary>
    /// This make the claim total, shown only where allowed.
    /// </summary>
    public decimal? ClaimTotal { get; init; }

    /// <summary>
    /// The week a weekend form is for, otherwise null.
    /// </summary>
    public DateTime? WeekStart { get; init; }

    /// <summary>
    /// That week as the list shows it.
    /// </summary>
    public string WeekLabel { get; init; } = "";
}
