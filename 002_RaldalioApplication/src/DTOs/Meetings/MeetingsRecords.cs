namespace Raldalio.Application.DTOs.Meetings;

public sealed class ApologiesRequest
{
    public string Note { get; set; } = string.Empty;
    public bool Send { get; set; }
}

public sealed class ArisingRequest
{
    public bool Done { get; set; }
    public DateTime? NewDueOn { get; set; }
}

public sealed class DecideProposalRequest
{
    public int AfterItemId { get; set; }
    public bool Approve { get; set; }
    public string Note { get; set; } = string.Empty;
}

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
    public int? CarriedInMeetingId { get; set; }
    public DateTime DoneAt { get; set; }
    public DateTime DueOn { get; set; }
    public int Id { get; set; }
    public int? ItemId { get; set; }
    public bool MayClose { get; set; }
    public int MeetingId { get; set; }
    public int Number { get; set; }
    public List<MeetingRunnerDto> People { get; set; } = new();
    public string Ref { get; set; } = string.Empty;
    public Raldalio.Core.Enums.MeetingActionState State { get; set; }
    public string What { get; set; } = string.Empty;
    public string? ItemWords { get; set; }
    public string GivenBy { get; set; } = string.Empty;
    public string MeetingTitle { get; set; } = string.Empty;
    public DateTime MeetingStartsAt { get; set; }
}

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
}

public sealed class MeetingAskRequest
{
    public string Text { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
}

public sealed class MeetingAwardDto
{
}

public sealed class MeetingCallRequest
{
    public bool NoAnswer { get; set; }
    public string Note { get; set; } = string.Empty;
    public string Outcome { get; set; } = string.Empty;
    public bool Reopen { get; set; }
    public string ShiftKey { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
}

public sealed class MeetingDealRequest
{
    public bool Random { get; set; }
}

public sealed class MeetingDeskStateDto
{
    public List<string> Asks { get; set; } = new();
    public List<string> Items { get; set; } = new();
    public string JoinAddress { get; set; } = string.Empty;
    public string Lead { get; set; } = string.Empty;
    public string? Leader { get; set; }
    public int NotJoinedCount { get; set; }
    public string Notes { get; set; } = string.Empty;
    public int OpenAskCount { get; set; }
    public string Screen { get; set; } = string.Empty;
    public string ScreenAddress { get; set; } = string.Empty;
}

public sealed class MeetingForManagerDto
{
    public int Done { get; set; }
    public int Id { get; set; }
    public int MeetingId { get; set; }
    public int People { get; set; }
    public int ToCall { get; set; }
}

public sealed class MeetingLiveDto
{
}

public sealed class MeetingLiveQuestionDto
{
}

public sealed class MeetingNoteDto
{
    public DateTime CreatedAt { get; set; }
    public int Id { get; set; }
    public int ItemId { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public string Text { get; set; } = string.Empty;
}

public sealed class MeetingPeopleRequest
{
}

public sealed class MeetingPickTableRequest
{
    public string TableName { get; set; } = string.Empty;
    public int? TableNumber { get; set; }
    public string Token { get; set; } = string.Empty;
}

public sealed class MeetingPictureDto
{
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
    public int? ItemId { get; set; }
    public int? PlannedMinutes { get; set; }
    public bool WithSlide { get; set; }
}

public sealed class MeetingReplaceRequest
{
    public List<string> ShiftKeys { get; set; } = new();
}

public sealed class MeetingResultsDto
{
    public string Attendance { get; set; } = string.Empty;
    public List<string> Awards { get; set; } = new();
    public int AwayCount { get; set; }
    public int CameCount { get; set; }
    public int DidNotComeCount { get; set; }
    public int ExcusedCount { get; set; }
    public int FollowedCount { get; set; }
    public int GuestCount { get; set; }
    public int InvitedCount { get; set; }
    public int JoinedCount { get; set; }
    public int QuestionsAsked { get; set; }
    public List<string> Refresher { get; set; } = new();
    public List<string> Register { get; set; } = new();
    public string RightPercent { get; set; } = string.Empty;
    public List<string> Tables { get; set; } = new();
    public int WalkInCount { get; set; }
}

public sealed class MeetingRosterDto
{
    public int Attempts { get; set; }
    public bool CanChangeRosters { get; set; }
    public bool CanChoose { get; set; }
    public string Clash { get; set; } = string.Empty;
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
    public List<string> Offices { get; set; } = new();
    public int OnRosterInAll { get; set; }
    public string Outcome { get; set; } = string.Empty;
    public List<MeetingPersonDto> People { get; set; } = new();
    public int PeopleInAll { get; set; }
    public string Place { get; set; } = string.Empty;
    public string PlaceAddress { get; set; } = string.Empty;
    public int PlaceId { get; set; }
    public string PlaceName { get; set; } = string.Empty;
    public string RoomCode { get; set; } = string.Empty;
    public List<MeetingAffectedRowDto> Rows { get; set; } = new();
    public bool SoleCover { get; set; }
    public string Start { get; set; } = string.Empty;
    public string? StartFrom { get; set; }
    public DateTime StartsAt { get; set; }
    public string State { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public List<MeetingTeamProgressDto> Teams { get; set; } = new();
    public string Title { get; set; } = string.Empty;
    public int ToCallInAll { get; set; }
}

public sealed class MeetingRosterResultDto
{
}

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
    public int Number { get; set; }
}

public sealed class MeetingTokenRequest
{
    public string Token { get; set; } = string.Empty;
}

public sealed class MeetingVenueDto
{
}

public sealed class MyNotesMeetingDto
{
    public List<string> Actions { get; set; } = new();
    public int MeetingId { get; set; }
    public int NoteCount { get; set; }
    public DateTime StartsAt { get; set; }
    public string Title { get; set; } = string.Empty;
}

public sealed class ProposeItemRequest
{
    public bool Approve { get; set; }
    public int PlannedMinutes { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Why { get; set; } = string.Empty;
    public string WithSlide { get; set; } = string.Empty;
}

public sealed class ReorderRequest
{
    public List<int> Ids { get; set; } = new();
}

public sealed class SaveItemMinutesRequest
{
    public string Decision { get; set; } = string.Empty;
    public string Discussion { get; set; } = string.Empty;
}

public sealed class SaveMeetingActionRequest
{
    public DateTime DueOn { get; set; }
    public int ItemId { get; set; }
    public List<int> UserIds { get; set; } = new();
    public string What { get; set; } = string.Empty;
}

public sealed class SaveMeetingNoteRequest
{
    public int? ItemId { get; set; }
    public int MeetingId { get; set; }
    public string Text { get; set; } = string.Empty;
}

public sealed class SaveQuestionBankRequest
{
    public string Description { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
