using Raldalio.Core.Plan;

namespace EvtaRel.UI.Manager;

/// <summary>
/// One row on the team to-do list: a piece of work somebody on the team has to do, and the client
/// it is about. The team is everyone you supervise — yourself included — so your own outstanding
/// consents and assessments land here too, with no one worth naming in <see cref="Who"/>. The
/// table is <i>what</i> against <i>who</i>.
/// </summary>
public sealed record ToDoListRow(
    string Key, string What, int ClientId, string Client, string Team, int[] TeamIds,
    string Record, string RecordSub, string Who, DateTime Since, string SinceLabel,
    string Why, int AgeDays, string AgeLabel, bool Urgent, string Route,
    int? ExitDocumentId = null, int? ExitServiceLineId = null, string AboutKind = "Client",
    IReadOnlyList<ToDoListPermissionKey>? Keys = null, bool Dated = true, DateTime? AddedOn = null,
    int? PaymentInformationId = null,
    // A survey send behind the row — set only when the row is a question that was never sent,
    // carrying the send's ID.
    int? SurveySendId = null,
    // An objective's alert kind and its ID, behind the rows built from objective alerts.
    int? AlertObjectiveId = null, int? AlertKind = null,
    // The rota visit a "take an outcome" or "did we get feedback?" row stands for, with the
    // expiry it counts down to; and the visit a structured-feedback row aims the form at.
    // All null off their rows.
    string? VisitKey = null, DateTime? ExpiresAt = null, string? FeedbackVisitKey = null,
    // The stage a reassessment assignment row re-opens, and the day it came due.
    AssessmentStage? AssessmentStage = null, DateTime? AssessmentDueOn = null,
    // The waiting-list reason an admin row sits in, and the instant a family's hold lapses,
    // for the row that counts down to it.
    string? Queue = null, DateTime? Expires = null,
    // A collapsed stack's members, in the order they were folded. Null on every row that
    // never stacks.
    IReadOnlyList<ToDoListRow>? Members = null,
    // The staff structured-feedback form a feedback-due row aims at, carried so the drawer
    // can open it directly.
    string? FormType = null,
    // A follow-up-queue row's arrangement, and the job's ID within its kind.
    // Null off the follow-up queues.
    string? FollowUpKind = null, string? FollowUpRef = null,
    // The task-trail action descriptions; null for a row with none.
    IReadOnlyList<string>? Lines = null,
    // The worker a row waits on, the end of a visit-report's visit, the form record a planning
    // row targets, and the invoice an invoice row settles. Null off those rows.
    int? WorkerId = null, DateTime? VisitEnd = null, int? FormRecordId = null, int? OwnInvoiceId = null,
    // The visit report's free-text summary, for the account's recent-visit rows.
    string? Summary = null)
{
    /// <summary>When it was added to the to-do list. Falls back to the date the thing
    /// is about when none is stamped.</summary>
    public DateTime Added => AddedOn ?? Since;

    /// <summary>The urgent summary the row was raised with, kept to tell a dismissed row from a changed one.</summary>
    public string? DismissToken { get; init; }
}
