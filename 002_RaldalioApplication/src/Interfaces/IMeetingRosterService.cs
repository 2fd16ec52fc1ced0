using Raldalio.Application.DTOs.Meetings;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The sitting — a booking's people, the clear board, and the button that deals a meeting —
/// and the attendance the table is cast to (DMSV bridge).
/// </summary>
public interface IMeetingRosterService
{
    /// <summary>
    /// The full surface a sitting draws on, in one call. The clear board is not fetched here:
    /// it is NOT_CHANGED and must not answer while the board is open, so a build that put it in
    /// this read would answer the one character that failed. The
    /// board is read separately, and only while the table is filled.
    /// </summary>
    Task<MeetingRosterDto?> MeetingRosterAsync(int meetingId);

    /// <summary>
    /// MEETING-PEOPLE — read and save. Any change opens the seating board again, and a
    /// paper sheet that already agreed must not be overwritten in order to do it.
    /// </summary>
    Task<MeetingRosterResultDto> MeetingPeopleAsync(int meetingId, MeetingPeopleRequest request);

    /// <summary>
    /// MEETING-PLACE method clear — the other way off the sheet. Every place goes back to its
    /// person, and the board opens again; this is MEETING-PEOPLE's own clear taken by itself
    /// (vet 2026-07-21). <paramref name="only"/>, when it carries anything, limits the clear to
    /// those places and leaves the rest sitting where they were.
    /// </summary>
    Task<MeetingRosterResultDto> MeetingPlaceClearAsync(int meetingId, IReadOnlyCollection<int>? only = null);

    /// <summary>
    /// What an attender may mark here — a method, a reason, or both, per the stance's own
    /// switches. This is the DMSV PERSON-STATUS-READ seam meetings exist to cross: the
    /// same two reads a worker's app makes, over NO_CHANGE/INACTIVE so a client marking
    /// one attender can never blank the others.
    /// </summary>
    Task<MeetingRosterResultDto> MeetingCallAsync(int meetingId, MeetingCallRequest request);

    /// <summary>
    /// MEETING-PEOPLE method replace — moves one person off a table and opens the board.
    /// Default is non-cascading: the others do not move (vet 2026-07-21).
    /// </summary>
    Task<MeetingRosterResultDto> MeetingReplaceAsync(int meetingId, MeetingReplaceRequest request);

    /// <summary>MEETING deal — the button that runs the attendance the table drew.</summary>
    Task<MeetingRosterResultDto> MeetingDealAsync(int meetingId, MeetingDealRequest request);

    /// <summary>
    /// The base face's read for one placement — the names arranged for that shared tree's list.
    ///
    /// This is the manager's verb, not a decision step: it helps build the name list the tree is
    /// matched against (model: "The meeting places are applied IN THE MEMORY of the BASE node
    /// only"), so it reads the meeting's own drawn table and carries none of the four
    /// idempotency concerns the step verbs answer for. Refuses a bare stance — the base
    /// is what the placements build (the model: the base node influences a set).
    /// </summary>
    Task<List<MeetingForManagerDto>> MeetingsForManagerAsync();
}
