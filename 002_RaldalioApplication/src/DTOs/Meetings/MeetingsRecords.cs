/*
 * Declares the request and response shapes for meetings. They cover agenda proposals and
 * decisions, actions and notes, live questions, polls and answers, the desk, roster and results
 * views, and the calls made about shifts a meeting touches. All are plain mutable classes with no
 * behaviour. Several requests carry a Token string alongside their data, and nullable ids mark
 * what a request may leave out.
 */
namespace Raldalio.Application.DTOs.Meetings;

/// <summary>
/// The Send flag travels with the note; Note defaults to empty, so a request without one still
/// carries a string.
/// </summary>
public sealed class ApologiesRequest
{
    public string Note { get; set; } = string.Empty;
    public bool Send { get; set; }
}

public sealed class ArisingRequest
{
    public bool Done { get; set; }
    /// <summary>
    /// Null when no new due date is given; this is independent of Done.
    /// </summary>
    public DateTime? NewDueOn { get; set; }
}

public sealed class DecideProposalRequest
{
    /// <summary>
    /// Nullable, so a decision can name no item to follow.
    /// </summary>
    public int? AfterItemId { get; set; }
    public bool Approve { get; set; }
    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// Attend, Code and Token are plain strings that default to empty; nothing here checks their form.
/// </summary>
public sealed class JoinMeetingRequest
{
    public string Attend { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
}

public sealed class JoinMeetingResponse
{
}

public sealed class MeetingActionDto
{
    /// <summary>
    /// CarriedInMeetingId and ItemId are nullable, while MeetingId always holds a value.
    /// </summary>
    public int? CarriedInMeetingId { get; set; }
    /// <summary>
    /// Not nullable, so an action that is not yet done still holds default(DateTime) unless set.
    /// </summary>
    public DateTime DoneAt { get; set; }
    public DateTime DueOn { get; set; }
    public int Id { get; set; }
    public int? ItemId { get; set; }
    public bool MayClose { get; set; }
    public int MeetingId { get; set; }
    public int Number { get; set; }
    public List<MeetingRunnerDto> People { get; set; } = new();
    /// <summary>
    /// Ref is text kept beside the numeric Number.
    /// </summary>
    public string Ref { get; set; } = string.Empty;
    public Raldalio.Core.Enums.MeetingActionState State { get; set; }
    public string What { get; set; } = string.Empty;
    public string? ItemWords { get; set; }
    public string GivenBy { get; set; } = string.Empty;
    public string MeetingTitle { get; set; } = string.Empty;
    public DateTime MeetingStartsAt { get; set; }
}

/// <summary>
/// Number and OptionIndex are both nullable, so one answer can carry a number, an option index,
/// both or neither; nothing here enforces which.
/// </summary>
public sealed class MeetingAnswerRequest
{
    public decimal? Number { get; set; }
    public int? OptionIndex { get; set; }
    public int QuestionId { get; set; }
    public string Token { get; set; } = string.Empty;
}

public sealed class MeetingApologyDto
{
    public string Name { get; set; } = string.Empty;
    public DateTime At { get; set; }
    public string? Note { get; set; }
}

public sealed class MeetingAskRequest
{
    public string Text { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
}

public sealed class MeetingAwardDto
{
    public string Title { get; set; } = string.Empty;
    public string Who { get; set; } = string.Empty;
    public string Line { get; set; } = string.Empty;
}

/// <summary>
/// ShiftKey and Version share their names and string type with fields on MeetingAffectedRowDto.
/// NoAnswer and Reopen are separate flags.
/// </summary>
public sealed class MeetingCallRequest
{
    public bool NoAnswer { get; set; }
    public string Note { get; set; } = string.Empty;
    public string Outcome { get; set; } = string.Empty;
    public bool Reopen { get; set; }
    public string ShiftKey { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    /// <summary>
    /// NewStart and NewEnd are nullable, so a call can record an outcome without moving the shift;
    /// nothing here checks that the end falls after the start.
    /// </summary>
    public DateTime? NewStart { get; set; }
    public DateTime? NewEnd { get; set; }
}

public sealed class MeetingDealRequest
{
    public bool Random { get; set; }
}

/// <summary>
/// Lead is a nullable id and Leader a nullable name; Screen is null when no screen state is sent.
/// </summary>
public sealed class MeetingDeskStateDto
{
    public List<MeetingAskDto> Asks { get; set; } = new();
    public List<MeetingItemDto> Items { get; set; } = new();
    public string JoinAddress { get; set; } = string.Empty;
    public int? Lead { get; set; }
    public string? Leader { get; set; }
    public int NotJoinedCount { get; set; }
    public string Notes { get; set; } = string.Empty;
    public int OpenAskCount { get; set; }
    public MeetingScreenStateDto? Screen { get; set; }
    public string ScreenAddress { get; set; } = string.Empty;
    /// <summary>
    /// One count per poll option, by position; nothing here holds the options themselves.
    /// </summary>
    public List<int> CountByOption { get; set; } = new();
}

/// <summary>
/// Carries both Id and MeetingId, two separate integer values.
/// </summary>
public sealed class MeetingForManagerDto
{
    public int Done { get; set; }
    public int Id { get; set; }
    public int MeetingId { get; set; }
    public int People { get; set; }
    public int ToCall { get; set; }
    public DateTime StartsAt { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Place { get; set; }
    public string HostName { get; set; } = string.Empty;
}

public sealed class MeetingLiveDto
{
}

/// <summary>
/// Options can stay empty for kinds of question that use none; HasRightAnswer says whether the
/// question has a right answer.
/// </summary>
public sealed class MeetingLiveQuestionDto
{
    public string Text { get; set; } = string.Empty;
    public Raldalio.Core.Enums.MeetingQuestionKind Kind { get; set; }
    public List<string> Options { get; set; } = new();
    public int Points { get; set; }
    public int Seconds { get; set; }
    public bool HasRightAnswer { get; set; }
}

public sealed class MeetingNoteDto
{
    /// <summary>
    /// CreatedAt always holds a value, while ModifiedAt is nullable.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public int Id { get; set; }
    /// <summary>
    /// Not nullable here, unlike ItemId on SaveMeetingNoteRequest.
    /// </summary>
    public int ItemId { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public string Text { get; set; } = string.Empty;
}

/// <summary>
/// Adds people by user, team or office, but removes them only by user. All four lists start empty,
/// and nothing stops one id from appearing in both AddUserIds and RemoveUserIds.
/// </summary>
public sealed class MeetingPeopleRequest
{
    public List<int> AddUserIds { get; set; } = new();
    public List<int> AddTeamIds { get; set; } = new();
    public List<int> AddOfficeIds { get; set; } = new();
    public List<int> RemoveUserIds { get; set; } = new();
}

public sealed class MeetingPickTableRequest
{
    public string TableName { get; set; } = string.Empty;
    /// <summary>
    /// A table can be named by text, by a nullable number, or both.
    /// </summary>
    public int? TableNumber { get; set; }
    public string Token { get; set; } = string.Empty;
}

public sealed class MeetingPictureDto
{
    public int Id { get; set; }
    public string ContentType { get; set; } = string.Empty;
}

public sealed class MeetingPlayStateDto
{
}

public sealed class MeetingProposalDto
{
    public string DecisionNote { get; set; } = string.Empty;
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public Raldalio.Core.Enums.MeetingProposalState State { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Why { get; set; } = string.Empty;
    public int UserId { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// ItemId and PlannedMinutes are nullable; WithSlide is a separate flag.
    /// </summary>
    public int? ItemId { get; set; }
    public int? PlannedMinutes { get; set; }
    public bool WithSlide { get; set; }
}

public sealed class MeetingReplaceRequest
{
    public List<string> ShiftKeys { get; set; } = new();
}

/// <summary>
/// Counts for attendance and answers, together with lists for awards, refresher questions, the
/// register, tables and polls; every list starts empty.
/// </summary>
public sealed class MeetingResultsDto
{
    public string Attendance { get; set; } = string.Empty;
    public List<MeetingAwardDto> Awards { get; set; } = new();
    public int AwayCount { get; set; }
    public int CameCount { get; set; }
    public int DidNotComeCount { get; set; }
    public int ExcusedCount { get; set; }
    public int FollowedCount { get; set; }
    public int GuestCount { get; set; }
    public int InvitedCount { get; set; }
    public int JoinedCount { get; set; }
    public int QuestionsAsked { get; set; }
    public List<MeetingRefresherDto> Refresher { get; set; } = new();
    public List<MeetingRegisterRowDto> Register { get; set; } = new();
    /// <summary>
    /// A whole-number percentage; nullable, so an absent figure stays distinct from zero.
    /// </summary>
    public int? RightPercent { get; set; }
    public List<MeetingTableDto> Tables { get; set; } = new();
    public int WalkInCount { get; set; }
    public List<MeetingPollResultDto> Polls { get; set; } = new();
}

/// <summary>
/// Times appear twice: Start, End, StartFrom and EndBy as display strings, and StartsAt and EndsAt
/// as DateTime values. State is text and Status is the core MeetingStatus enum, kept as separate
/// fields.
/// </summary>
public sealed class MeetingRosterDto
{
    public int Attempts { get; set; }
    public bool CanChangeRosters { get; set; }
    public bool CanChoose { get; set; }
    public string Clash { get; set; } = string.Empty;
    /// <summary>
    /// ClearInAll, OnRosterInAll, PeopleInAll and ToCallInAll are totals across the roster; the
    /// same names appear on each row.
    /// </summary>
    public int ClearInAll { get; set; }
    public List<string> Clients { get; set; } = new();
    public int DriveFromVenueMinutes { get; set; }
    public int DriveToVenueMinutes { get; set; }
    public string End { get; set; } = string.Empty;
    public string? EndBy { get; set; }
    public DateTime EndsAt { get; set; }
    public string HostName { get; set; } = string.Empty;
    public string KindName { get; set; } = string.Empty;
    public int MeetingId { get; set; }
    public List<MeetingOfficeDto> Offices { get; set; } = new();
    public int OnRosterInAll { get; set; }
    public string Outcome { get; set; } = string.Empty;
    public List<MeetingPersonDto> People { get; set; } = new();
    public int PeopleInAll { get; set; }
    public string Place { get; set; } = string.Empty;
    public string PlaceAddress { get; set; } = string.Empty;
    public int? PlaceId { get; set; }
    public string PlaceName { get; set; } = string.Empty;
    public string RoomCode { get; set; } = string.Empty;
    public List<MeetingAffectedRowDto> Rows { get; set; } = new();
    public bool SoleCover { get; set; }
    public string Start { get; set; } = string.Empty;
    public string? StartFrom { get; set; }
    public DateTime StartsAt { get; set; }
    public string State { get; set; } = string.Empty;
    public Raldalio.Core.Enums.MeetingStatus Status { get; set; }
    public List<MeetingTeamProgressDto> Teams { get; set; } = new();
    public string Title { get; set; } = string.Empty;
    public int ToCallInAll { get; set; }
}

/// <summary>An office the roster names, with its people.</summary>
public sealed class MeetingOfficeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public List<MeetingPersonDto> Members { get; set; } = new();
}

public sealed class MeetingRosterResultDto
{
    /// <summary>
    /// Roster and Problem are both nullable; LeftOut lists names as text and starts empty.
    /// </summary>
    public MeetingRosterDto? Roster { get; set; }
    public string? Problem { get; set; }
    public int Count { get; set; }
    public List<string> LeftOut { get; set; } = new();
}

/// <summary>
/// Action is free text choosing what to do. AskId is a plain int, while ItemId and TableId are
/// nullable.
/// </summary>
public sealed class MeetingRunRequest
{
    public string Action { get; set; } = string.Empty;
    public int AskId { get; set; }
    public int? ItemId { get; set; }
    public int? TableId { get; set; }
    public string Text { get; set; } = string.Empty;
}

public sealed class MeetingTableDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// Number always holds a value, while Name and Hint may be null.
    /// </summary>
    public int Number { get; set; }
    public string? Hint { get; set; }
    public int JoinedCount { get; set; }
    public int Score { get; set; }
}

public sealed class MeetingTokenRequest
{
    public string Token { get; set; } = string.Empty;
}

public sealed class MeetingVenueDto
{
    /// <summary>
    /// All three members are nullable, so a venue can carry a problem with no place or address.
    /// </summary>
    public int? PlaceId { get; set; }
    public string? Address { get; set; }
    public string? Problem { get; set; }
}

/// <summary>
/// Notes arrive two ways: grouped under each entry of Items, and as a flat Loose list. Both start
/// empty.
/// </summary>
public sealed class MyNotesMeetingDto
{
    public List<MeetingActionDto> Actions { get; set; } = new();
    public int MeetingId { get; set; }
    public int NoteCount { get; set; }
    public DateTime StartsAt { get; set; }
    public string Title { get; set; } = string.Empty;
    public List<MyNotesItemDto> Items { get; set; } = new();
    public List<MeetingNoteDto> Loose { get; set; } = new();
    public bool MinutesSent { get; set; }
}

public sealed class ProposeItemRequest
{
    /// <summary>
    /// Approve rides with the proposal itself, as it does on DecideProposalRequest.
    /// </summary>
    public bool Approve { get; set; }
    public int? PlannedMinutes { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Why { get; set; } = string.Empty;
    public bool WithSlide { get; set; }
}

public sealed class ReorderRequest
{
    /// <summary>
    /// The order of the ids in the list is the order being sent; the list starts empty.
    /// </summary>
    public List<int> Ids { get; set; } = new();
}

public sealed class SaveItemMinutesRequest
{
    public string Decision { get; set; } = string.Empty;
    public string Discussion { get; set; } = string.Empty;
}

public sealed class SaveMeetingActionRequest
{
    /// <summary>
    /// DueOn is not nullable, so an action always carries a due date, default(DateTime) if unset.
    /// </summary>
    public DateTime DueOn { get; set; }
    public int? ItemId { get; set; }
    public List<int> UserIds { get; set; } = new();
    public string What { get; set; } = string.Empty;
}

public sealed class SaveMeetingNoteRequest
{
    /// <summary>
    /// Nullable, so a note need not belong to an item.
    /// </summary>
    public int? ItemId { get; set; }
    public int MeetingId { get; set; }
    public string Text { get; set; } = string.Empty;
}

public sealed class SaveQuestionBankRequest
{
    public string Description { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

/// <summary>A poll's question with its options and the count given to each.</summary>
public sealed class MeetingPollResultDto
{
    public string Text { get; set; } = string.Empty;
    public List<string> Options { get; set; } = new();
    /// <summary>
    /// Paired with Options by index; the class itself does not keep the two lists the same length.
    /// </summary>
    public List<int> CountByOption { get; set; } = new();
}

/// <summary>One item of a meeting with the notes the reader took on it.</summary>
public sealed class MyNotesItemDto
{
    public int ItemId { get; set; }
    /// <summary>
    /// Ordinal is kept beside ItemId, so a position and an id travel together.
    /// </summary>
    public int Ordinal { get; set; }
    public string Title { get; set; } = string.Empty;
    public Raldalio.Core.Enums.MeetingItemKind Kind { get; set; }
    public List<MeetingNoteDto> Notes { get; set; } = new();
}
