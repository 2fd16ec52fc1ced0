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
    public List<int> MembersToAdd { get; set; } = new();
    public List<int> MembersToRemove { get; set; } = new();
}

public sealed class BatchUpdateMembersResult
{
    public List<string> Errors { get; set; } = new();
}

public sealed class CreateMembershipRequestDto
{
    public string Action { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public int TargetUserId { get; set; }
    public int TeamId { get; set; }
}

public sealed class MembershipRequestDetailDto
{
}

public sealed class MembershipRequestListDto
{
    public string Action { get; set; } = string.Empty;
    public bool HasWarning { get; set; }
    public int Id { get; set; }
    public DateTime RequestedAt { get; set; }
    public string RequestedByName { get; set; } = string.Empty;
    public string? RoutedToName { get; set; }
    public string Status { get; set; } = string.Empty;
    public string TargetUserName { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string WarningMessage { get; set; } = string.Empty;
}

public sealed class MembershipRequestStatsDto
{
    public bool PendingApprovals { get; set; }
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
    public string? CurrentPrimaryTeamName { get; set; }
    public bool WasPreviousPrimaryTeam { get; set; }
}

public sealed class SystemTeamDto
{
    public List<string> Members { get; set; } = new();
    public string Name { get; set; } = string.Empty;
    public bool Ready { get; set; }
    public bool Role { get; set; }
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
    public bool IsTerminated { get; set; }
}

public sealed class TeamScopeDto
{
    public string? MyTeam { get; set; }
    public string Teams { get; set; } = string.Empty;
}
