using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Meetings;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Meetings proper. The proceeding's state and its logic live here in full; what an
/// invitee does NOT do here is a social judgment either. The conducted-run machinery
/// — the three passes, rounds, chair, the live clock, every state broadcast, an administrator acting on
/// someone's behalf — arrives with the conducted slice and lives in <c>MeetingConductedService</c>;
/// conducted-only invocations on this surface say so (Notice).
/// </summary>
public interface IMeetingProperService
{
    // ---- The list ---------------------------------------------------------

    /// <summary>
    /// The caller's rows — their organised ones and the ones they're invited to — plus, for a
    /// person who can run meetings, open drafts <b>independent of having an invitation</b>: nobody is written
    /// down until they organise, and every way of starting a meeting ends here as a draft (the meeting
    /// liveness rule — an in-progress run is the list entry, never a pane).
    /// </summary>
    Task<List<MeetingRowDto>> MineAsync();

    /// <summary>
    /// One proceeding, WHOLE. A caller who is neither an invitee nor can run meetings receives <c>null</c>
    /// (hide, never greyed).
    /// </summary>
    Task<MeetingDetailDto?> GetAsync(int meetingId);

    // ---- Agenda -----------------------------------------------------------

    /// <summary>
    /// Propose an item — as an invitee's row: Step 2's door, through today, on an open or prepared
    /// proceeding. The administrator's own spot findings are Step 3.
    /// </summary>
    Task<MeetingProposalDto> ProposeAsync(int meetingId, ProposeItemRequest request);

    /// <summary>Withdraw your own proposal — the item leaves the agenda.</summary>
    Task WithdrawAsync(int meetingId, int proposalId);

    /// <summary>
    /// Decide a proposal — yes wins on either instrument wording; no, or self, in one without yes. On a
    /// proceeding still being prepared the decision spots the item straight onto the agenda.
    /// </summary>
    Task<MeetingProposalDto> DecideAsync(int meetingId, int proposalId, DecideProposalRequest request);

    // ---- An invitee's own drafts ------------------------

    /// <summary>An <b>invitee</b> writes their own row on an open or prepared sitting — a note about a minute
    /// that's theirs, or spotting their own proposal on.</summary>
    Task<MeetingItemDto> UpdateOwnItemAsync(int meetingId, int itemId, SaveMeetingItemRequest request);

    /// <summary>Record or clear the caller's apologies for a sitting.</summary>
    Task SetApologiesAsync(int meetingId, ApologiesRequest request);

    /// <summary>
    /// Notes — the document's minutes, recorded against the item. An invitee notes their own item
    /// where <see cref="UpdateOwnItemAsync"/> allows (open/prepared — notes go with the item);
    /// the case's <i>settle</i> is the participant own-slot clear. Save silently when nothing changed —
    /// no audit row per no-op save.
    /// </summary>
    Task<bool> SaveMinutesAsync(int meetingId, int itemId, SaveItemMinutesRequest request);

    // ---- Minutes — actions -----------------------------------

    /// <summary>Add an action; a <i>body</i> names who owns it, a <i>note</i> leaves it nobody's.</summary>
    Task<MeetingActionDto> AddActionAsync(int meetingId, SaveMeetingActionRequest request);

    /// <summary>Edit an action the caller owns, or any action in a sitting the caller can see — standing can edit.</summary>
    Task<MeetingActionDto> UpdateActionAsync(int meetingId, int actionId, SaveMeetingActionRequest request);

    /// <summary>Delete an action the caller opened it under, or that stands with the sitting's record.</summary>
    Task DeleteActionAsync(int meetingId, int actionId);

    /// <summary>
    /// Record that this task has arisen — stamps the current sitting's headers with the meeting's own
    /// series/number/date as the teammate area. The administrator's
    /// own one-step button is conducted-run work (<c>MeetingConductedService</c>).
    /// </summary>
    Task<MeetingActionDto> ArisingAsync(int meetingId, int actionId, ArisingRequest request);

    // ---- Minutes — archive, my tasks and my minutes -----------------------

    /// <summary>Send the minutes out — the senders' mail, stamping the time read as the bell.
    /// The administrator's own one-step button runs carry-on THEN this; this verb alone stays
    /// append-only re-sendable.</summary>
    Task SendMinutesAsync(int meetingId);

    /// <summary>Stamp the time read — the bell at Op1's page is this verb's caller.</summary>
    Task MinutesReadAsync(int meetingId);

    /// <summary>Open minutes only, oldest first; rows belonging to others are enough to show, never steer.</summary>
    Task<List<MeetingActionDto>> MyActionsAsync();

    /// <summary>Close your own action as done — or undone once done. <b>done</b> selects.</summary>
    Task<MeetingActionDto> CloseActionAsync(int actionId, bool done);

    /// <summary>The meetings you asked to be able to write down your own minutes against —
    /// scheduled or held, in progress counting as still coming. Open minutes only.</summary>
    Task<List<MyNotesMeetingDto>> MyNotesAsync();

    /// <summary>Write a note against your own thing at a sitting you have one at — that makes that
    /// sitting's minutes yours to keep. A note a sitting has already gone out with is withdrawn.</summary>
    Task<MeetingNoteDto> AddNoteAsync(SaveMeetingNoteRequest request);

    /// <summary>Change one of your own notes, from the meeting's own copy of your minutes. Tidy-equal assigns skip the write.</summary>
    Task<MeetingNoteDto> UpdateNoteAsync(int noteId, SaveMeetingNoteRequest request);

    /// <summary>Take one of your notes off. A note you wrote from the standing archive goes back there, where
    /// it already was — the direction never loses what the standing keeps.</summary>
    Task DeleteNoteAsync(int noteId);

    // ---- Starting a meeting -----------------------------------------------

    /// <summary>
    /// Open a meeting card for someone — themselves, when <paramref name="userId"/> is <c>null</c>; anyone
    /// else, when the caller can run meetings (held at point of writing: deferred locking = no
    /// documents locked while waiting). Idempotent through the meeting columns.
    /// </summary>
    Task HandNextAsync(int meetingId, int? userId);

    /// <summary>One-per-canonical administrator standing, the TypeKey+Locality set-listing shape:
    /// creates the row when missing, reactivates one left inactive.</summary>
    Task EnsureInvitedAsync(int meetingId);

    // ---- Manager dashboard --------------------------------------------------

    /// <summary>Meeting-minutes manager to-do rows. Own standing only.</summary>
    Task<List<ManagerToDoListRowDto>> ToDoListRowsAsync();
}
