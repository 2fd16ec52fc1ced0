/*
 * Team shapes: member rows for archive, primary team and preview views; batch add and remove
 * requests with their error list; membership requests with their list rows and counts; system
 * teams and their people; and the team menu. The member rows share user id, name, initials, role
 * and leader fields. The preview adds whether the person is terminated, and the restore candidate
 * adds their present primary team and whether this team was their earlier one. RequestAction and
 * RequestStatus come from Raldalio.Core.Enums.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Teams;

public sealed class ArchiveTeamMemberDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Initials { get; set; }
    public string? RoleName { get; set; }
    public bool IsLeader { get; set; }
}

public sealed class BatchUpdateMembersRequest
{
    /// <summary>
    /// Two lists of user ids, both empty by default, so a request can add only, remove only, or do
    /// both at once.
    /// </summary>
    public List<int> MembersToAdd { get; set; } = new();
    public List<int> MembersToRemove { get; set; } = new();
}

public sealed class BatchUpdateMembersResult
{
    /// <summary>
    /// Messages gathered from the batch. An empty list means none were reported.
    /// </summary>
    public List<string> Errors { get; set; } = new();
}

public sealed class CreateMembershipRequestDto
{
    public RequestAction Action { get; set; }
    public string Reason { get; set; } = string.Empty;
    public int TargetUserId { get; set; }
    public int TeamId { get; set; }
}

public sealed class MembershipRequestDetailDto
{
}

public sealed class MembershipRequestListDto
{
    public RequestAction Action { get; set; }
    /// <summary>
    /// WarningMessage defaults to an empty string, so read HasWarning to tell whether a warning
    /// applies instead of testing the text.
    /// </summary>
    public bool HasWarning { get; set; }
    public Guid Id { get; set; }
    public DateTime RequestedAt { get; set; }
    public string RequestedByName { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a request row can name no one it was routed to.
    /// </summary>
    public string? RoutedToName { get; set; }
    public RequestStatus Status { get; set; }
    public string TargetUserName { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string WarningMessage { get; set; } = string.Empty;
}

public sealed class MembershipRequestStatsDto
{
    /// <summary>How many requests wait on the caller's approval.</summary>
    public int PendingApprovals { get; set; }
}

public sealed class PrimaryTeamMemberDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Initials { get; set; }
    public string? RoleName { get; set; }
    public bool IsLeader { get; set; }
}

public sealed class RestorePrimaryTeamCandidateDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Initials { get; set; }
    public string? RoleName { get; set; }
    /// <summary>
    /// Null when the candidate has no present primary team to show.
    /// </summary>
    public string? CurrentPrimaryTeamName { get; set; }
    public bool WasPreviousPrimaryTeam { get; set; }
}

public sealed class SystemTeamDto
{
    public List<SystemTeamPersonDto> Members { get; set; } = new();
    public string Name { get; set; } = string.Empty;
    public bool Ready { get; set; }
    /// <summary>
    /// A plain int role. ApiEndpoints.SystemTeams.Members takes the same int to build the members
    /// route.
    /// </summary>
    public int Role { get; set; }
    public string Badge { get; set; } = string.Empty;
    public bool CanChange { get; set; }
    /// <summary>What the team is for, in a few words.</summary>
    public string Job { get; set; } = string.Empty;
}

public sealed class SystemTeamPersonDto
{
    public string Name { get; set; } = string.Empty;
    public int UserId { get; set; }
    public string? Position { get; set; }
}

public sealed class TeamMemberPreviewDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Initials { get; set; }
    public string? RoleName { get; set; }
    public bool IsLeader { get; set; }
    /// <summary>
    /// Only the preview row carries this flag; the other member rows have no terminated field.
    /// </summary>
    public bool IsTerminated { get; set; }
}

public sealed class TeamScopeDto
{
    /// <summary>
    /// Nullable, so the menu can come back with no entry for the caller's whole team. Teams starts
    /// empty.
    /// </summary>
    public TeamScopeEntryDto? MyTeam { get; set; }
    public List<TeamScopeEntryDto> Teams { get; set; } = new();
}

/// <summary>One entry of the team menu: a team, or the caller's whole team, with the teams it covers.</summary>
public sealed class TeamScopeEntryDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int MemberCount { get; set; }
    /// <summary>
    /// The team ids this entry covers, so a whole-team entry can list several ids while a single
    /// team lists just its own.
    /// </summary>
    public List<int> TeamIds { get; set; } = new();
}
