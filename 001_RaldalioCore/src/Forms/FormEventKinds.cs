/*
 * Declares the form event area enum and the fixed phrases a form's history records for each event.
 * The phrases are const strings, so their text is compiled into every caller. Changing a phrase
 * affects only entries written from then on; entries already written keep the old words. Text
 * comparisons against these values with == are ordinal and case-sensitive, so they must match
 * exactly.
 */
namespace Raldalio.Core.Forms;

/// <summary>Which area a form event belongs to.</summary>
public enum FormEventArea
{
    /// <summary>
    /// FormEventArea starts at 1, so an unset value names neither Forms nor Designs.
    /// </summary>
    Forms = 1,
    Designs = 2
}

/// <summary>The words a form's history records for each event.</summary>
public static class FormEventKinds
{
    /// <summary>
    /// Each constant's text is a readable phrase that can differ from the constant's name, so
    /// anything matching on stored history must use the constant rather than the name.
    /// </summary>
    public const string Submitted = "Submitted";
    public const string SentOn = "Sent on";
    public const string SentBack = "Sent back";
    public const string Resubmitted = "Resubmitted";
    public const string Asked = "Asked";
    public const string Replied = "Replied";
    public const string HandedBack = "Handed back";
    public const string HandedOn = "Handed on";
    public const string Approved = "Approved";
    public const string ChangesApplied = "Changes applied";
    public const string BankChecked = "Bank account checked";
    public const string Acknowledged = "Acknowledged";
    public const string TakenBack = "Taken back";
    public const string Signed = "Signed";
    public const string Declined = "Declined";
    public const string Closed = "Closed";
    public const string Withdrawn = "Withdrawn";
    public const string CancellationRequested = "Cancellation requested";
    public const string Cancelled = "Cancelled";
    public const string CancellationDeclined = "Cancellation declined";
    public const string EndEarlyRequested = "End early requested";
    public const string EndedEarly = "Ended early";
    public const string EndEarlyDeclined = "End early declined";
    public const string EndEarlyWithdrawn = "End early withdrawn";
    public const string LeaveAddedByHand = "Leave added by hand";
    /// <summary>
    /// This text, "Leave added by hand removed", begins with the whole of LeaveAddedByHand's text.
    /// A StartsWith test for LeaveAddedByHand therefore also matches this event, and telling them
    /// apart needs an exact comparison.
    /// </summary>
    public const string LeaveRemovedByHand = "Leave added by hand removed";
    public const string LeaveReplacedByShift = "Leave by hand replaced by a shift";
    public const string LeaveShiftWorked = "Shift worked during leave";
    public const string ActionAdded = "Action added";
    public const string ActionDone = "Action done";
    public const string SentBackWithActions = "Sent back with actions";
    /// <summary>
    /// GaveOut's text is "Actions given out".
    /// </summary>
    public const string GaveOut = "Actions given out";
    /// <summary>
    /// ActionsReturned's text is "Actions done", which differs from ActionDone's "Action done" only
    /// by the final s.
    /// </summary>
    public const string ActionsReturned = "Actions done";
    public const string Feedback = "Feedback";
    public const string LevelSet = "Level set";
    public const string AnswersChanged = "Answers changed";
    public const string LinkedFormRaised = "Linked form raised";
    public const string QuizAttempt = "Quiz attempt";
    public const string Exported = "Exported to PDF";
    public const string SentOutside = "Sent outside";
    public const string SentOutsideAgain = "Sent outside again";
    public const string LinkRevoked = "Link revoked";
    public const string LinkOpened = "Link opened";
    public const string CodeLocked = "Code locked";
    public const string SubmittedFromLink = "Submitted from the link";
    public const string EmploymentQuestion = "Asked about the job offer";
    public const string EmploymentAccepted = "Accepted the job offer";
    public const string MessageApproved = "Message approved";
    public const string Issued = "Issued from Property";
    public const string Returned = "Taken back to Property";
    public const string NoteAdded = "Note added to their profile";
    public const string FiledToProfile = "Filed to their profile";
    public const string Told = "Told it is done";
    public const string ToldOn = "To be told on a day";
    public const string Cleared = "Cleared from the To do list";
    public const string TypeCreated = "Form type created";
    /// <summary>
    /// The text here is "Form deleted", while the constant is named TypeDeleted.
    /// </summary>
    public const string TypeDeleted = "Form deleted";
    public const string DraftChanged = "Draft changed";
    public const string Published = "Published";
    public const string DraftDiscarded = "Draft discarded";
}
