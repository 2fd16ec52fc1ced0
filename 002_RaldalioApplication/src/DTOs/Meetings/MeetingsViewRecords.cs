/*
 * Declares the view shapes for meeting screens: clients touched by a shift, each affected shift
 * row, attendees, people and their state, refresher questions, register rows and team progress.
 * All are plain mutable classes; id arrays default to empty arrays, and lists to empty lists.
 */
namespace Raldalio.Application.DTOs.Meetings;

public sealed class MeetingAffectedClientDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? CallName { get; set; }
    public string? CallLabel { get; set; }
    public string? Phone { get; set; }
}

/// <summary>
/// Start and End are DateTime values, while StartFrom and EndBy are nullable. Clash, Outcome and
/// State are typed by core enums.
/// </summary>
public sealed class MeetingAffectedRowDto
{
    public string Answer { get; set; } = string.Empty;
    public int Attempts { get; set; }
    public bool CanRecord { get; set; }
    public Raldalio.Core.Meetings.MeetingClash Clash { get; set; }
    public int ClearInAll { get; set; }
    public List<MeetingAffectedClientDto> Clients { get; set; } = new();
    public int DriveFromVenueMinutes { get; set; }
    public int DriveToVenueMinutes { get; set; }
    public DateTime End { get; set; }
    public DateTime? EndBy { get; set; }
    public string KindColour { get; set; } = string.Empty;
    public string KindName { get; set; } = string.Empty;
    public bool MustCover { get; set; }
    public string Note { get; set; } = string.Empty;
    public int OnRosterInAll { get; set; }
    public Raldalio.Core.Enums.MeetingCallOutcome Outcome { get; set; }
    public List<string> People { get; set; } = new();
    public int PeopleInAll { get; set; }
    public string PlaceName { get; set; } = string.Empty;
    /// <summary>
    /// ShiftKey and Version are the same-named strings that MeetingCallRequest carries.
    /// </summary>
    public string ShiftKey { get; set; } = string.Empty;
    public bool SoleCover { get; set; }
    public DateTime Start { get; set; }
    public DateTime? StartFrom { get; set; }
    public Raldalio.Core.Enums.MeetingCallState State { get; set; }
    public string? TeamName { get; set; }
    public int ToCallInAll { get; set; }
    public string Version { get; set; } = string.Empty;
    public int WorkerId { get; set; }
    /// <summary>
    /// An array, not a list, defaulting to an empty array.
    /// </summary>
    public int[] TeamIds { get; set; } = [];
    public string WorkerName { get; set; } = string.Empty;
    /// <summary>
    /// RecordedAt and RecordedByName are both nullable.
    /// </summary>
    public DateTime? RecordedAt { get; set; }
    public string? RecordedByName { get; set; }
}

public sealed class MeetingAttendeeDto
{
    public string Name { get; set; } = string.Empty;
    public bool IsGuest { get; set; }
    public DateTime JoinedAt { get; set; }
    public int Answered { get; set; }
    public string? Table { get; set; }
}

/// <summary>
/// State is typed by MeetingPersonState. UserId always holds a value, and TeamIds defaults to an
/// empty array.
/// </summary>
public sealed class MeetingPersonDto
{
    public string AwayLabel { get; set; } = string.Empty;
    public int InTheWay { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Office { get; set; } = string.Empty;
    public MeetingPersonState State { get; set; }
    public string? Table { get; set; }
    public int UserId { get; set; }
    public int[] TeamIds { get; set; } = [];
    public string? Position { get; set; }
    public string? TeamName { get; set; }
}

public sealed class MeetingRefresherDto
{
    public int AnsweredCount { get; set; }
    /// <summary>
    /// Nullable, as is RightPercent; AnsweredCount always holds a count.
    /// </summary>
    public string? RightAnswer { get; set; }
    public string Text { get; set; } = string.Empty;
    public int? RightPercent { get; set; }
    public string? Source { get; set; }
    public string? Topic { get; set; }
}

public sealed class MeetingRegisterRowDto
{
    /// <summary>
    /// Nullable, unlike MeetingPersonDto.UserId, so a register row need not name a user.
    /// </summary>
    public int? UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? TeamName { get; set; }
    public string? Table { get; set; }
    public MeetingRegisterStanding Standing { get; set; }
    public string CameWords { get; set; } = string.Empty;
    public string RosterWords { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a row can leave the answered count unset rather than zero.
    /// </summary>
    public int? Answered { get; set; }
}

/// <summary>
/// People, OnRoster, InTheWay and ToCall are separate counts per team.
/// </summary>
public sealed class MeetingTeamProgressDto
{
    public int InTheWay { get; set; }
    public int ToCall { get; set; }
    public int TeamId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? LeaderName { get; set; }
    public int People { get; set; }
    public int OnRoster { get; set; }
}
