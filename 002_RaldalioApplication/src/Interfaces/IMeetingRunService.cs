using Raldalio.Application.DTOs.Meetings;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Running a meeting — the session it is tried with, the sheet and the tap.
///
/// A meeting is run, it is not emailed around: each attendance is a session, and each answer
/// is one. That is why the read and the write do not share a shape — the read of a sheet is
/// the tap screen and carries every answer, while what one tap tells the system carries one.
/// </summary>
public interface IMeetingRunService
{
    /// <summary>
    /// Start running a meeting — the head table's step before the person face exists.
    ///
    /// There is no meeting-scoped DSL entrypoint to key the tree on, and nothing in this run
    /// service registers one: the tree id lives on the meeting (the model: "the code is the
    /// look-up into it"), so running the meeting IS what opens the tree — resolving the paired
    /// setting-out sheet (minting it if the meeting is not yet out for signing) and applying the
    /// one-to-one placements to that shared tree in its memory.
    /// </summary>
    Task<MeetingDeskStateDto> OpenAsync(int meetingId);

    /// <summary>
    /// What the desk shows at the top of a sitting: the people on the tables, the model, the
    /// method and the reason — and how many names are still waiting. Computed, because the
    /// desk's head row is a register for the moment rather than a fact about the meeting.
    /// </summary>
    Task<MeetingDeskStateDto> DeskAsync(int meetingId);

    /// <summary>Play the meeting — "RUN THE MEETING NOW".</summary>
    Task<MeetingDeskStateDto> RunAsync(int meetingId, MeetingRunRequest request);

    /// <summary>The sitting, as each reader sees it.</summary>
    Task<MeetingScreenStateDto> ScreenAsync(int meetingId);

    /// <summary>
    /// A reader swipes its card and the meeting anchors an anonymous session.
    ///
    /// Name and any identifying field the middleware sends are DISCARDED and not stored.
    /// One lookup, one action — never a list.
    /// </summary>
    Task<JoinMeetingResponse> JoinAsync(JoinMeetingRequest request);

    /// <summary>The other side of a join: the token is the phone's whole identity.</summary>
    Task<MeetingPlayStateDto> PlayStateAsync(string token);

    /// <summary>
    /// A reader's tap.
    ///
    /// One tap carries three things and nothing else:
    ///   * CAN SEE   — required (1) or not (0)
    ///   * CAN PLAY  — required (1) or not (0)
    ///   * WHAT CAN  — the tubes this attender must carry, as a bit choice
    ///
    /// The sub-option swipes that used to answer EQUIPMENT, ASSISTANCE and
    /// INTERPRETER are gone in full (rules 16 and 20) — those are employee
    /// profile data and never belong on a meeting row.
    /// </summary>
    Task<MeetingPlayStateDto> AnswerAsync(MeetingAnswerRequest request);

    /// <summary>
    /// The attender's request for more time, identified by the token alone; the phone has no other
    /// identity to offer.
    /// </summary>
    Task<MeetingPlayStateDto> AskMoreTimeAsync(MeetingTokenRequest request);

    /// <summary>
    /// Ask the manager to look at the table. The request is remembered here and the chair chooses.
    /// </summary>
    Task<MeetingPlayStateDto> PickTableAsync(MeetingPickTableRequest request);

    /// <summary>
    /// The phone's own tick on ASK A QUESTION — records the request against the room's past
    /// tense and sounds the desk's bell. The mechanics of a tick on any other term: nothing
    /// to say, nothing to see, and the question's answer still required once it is made.
    /// The return is the phone's too — see <see cref="ReachedAsync"/> for what it means.
    /// </summary>
    Task<MeetingPlayStateDto> AskAsync(MeetingAskRequest request);

    /// <summary>
    /// The attender has come back to their own table — the desk's "RETURN TO" register.
    ///
    /// This is the one backward move a person owns. It undoes the period's own
    /// assignment — the place its visit drew, wherever it drew — and the same period
    /// questions the whole station again, so each act answers itself: a second go onto the
    /// same one is allowed, a second ask is not (model book 2026-07-03: return is a REDO,
    /// not undo).
    /// </summary>
    Task<MeetingPlayStateDto> ReachedAsync(MeetingTokenRequest request);
}
