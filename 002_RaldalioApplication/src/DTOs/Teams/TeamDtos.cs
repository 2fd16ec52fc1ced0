using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Teams;

// Team DTOs for Module 1 (Staff People Management)

/// <summary>
/// Team list item - optimized for list views
/// </summary>
public class TeamListDto
{
    /// <summary>
    /// Each row carries the parent's and leader's names next to their ids, so a list view needs no
    /// lookups to show them.
    /// </summary>
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int? ParentTeamId { get; set; }
    public string? ParentTeamName { get; set; }
    public int? TeamLeaderId { get; set; }
    public string? TeamLeaderName { get; set; }
    public TeamType TeamType { get; set; }
    public bool IsSystemTeam { get; set; }
    public SystemTeamRole SystemTeamRole { get; set; }
    public int MemberCount { get; set; }
    public int ChildTeamCount { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; }
    public string? BadgeInitials { get; set; }

    /// <summary>The service the team works under, when it has one.</summary>
    public string? ServiceName { get; set; }

    // Archive info
    public DateTime? ArchivedAt { get; set; }
    public string? ArchivedByName { get; set; }
    public string? ArchiveReason { get; set; }
}

/// <summary>
/// Team detail - full team information with members
/// </summary>
public class TeamDetailDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int? ParentTeamId { get; set; }
    public string? ParentTeamName { get; set; }
    public int? TeamLeaderId { get; set; }
    public string? TeamLeaderName { get; set; }
    public TeamType TeamType { get; set; }
    public bool IsSystemTeam { get; set; }
    public SystemTeamRole SystemTeamRole { get; set; }
    public int SortOrder { get; set; }
    public string? IconId { get; set; }
    public string? BadgeInitials { get; set; }
    public string? ColorId { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Members and ChildTeams start as empty lists, never null, so callers can loop over them
    /// without checks.
    /// </summary>
    public List<TeamMemberDto> Members { get; set; } = new();
    public List<TeamListDto> ChildTeams { get; set; } = new();

    /// <summary>
    /// Names of the houses that keep this team in their own
    /// organisation.
    /// </summary>
    public List<string> KeptByHouses { get; set; } = new();
}

/// <summary>
/// Team member DTO
/// </summary>
public class TeamMemberDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? RoleName { get; set; }
    public int RoleRank { get; set; }
    public bool IsTeamLeader { get; set; }
    public DateTime JoinedAt { get; set; }
    public bool IsAutoAssigned { get; set; }
    /// <summary>
    /// TeamCount and TeamIds describe the user across all teams, not just the one this row belongs
    /// to.
    /// </summary>
    public int TeamCount { get; set; } // How many teams this user belongs to
    public List<int> TeamIds { get; set; } = new(); // Teams (for multi-assignment popup)

    // Primary team & termination
    public int? PrimaryTeamId { get; set; }
    public bool IsTerminated { get; set; }
}

/// <summary>
/// Request to create a new team
/// </summary>
public class CreateTeamRequest
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int? ParentTeamId { get; set; }
    /// <summary>
    /// TeamLeaderId is not nullable here, so a request that leaves it out carries zero rather than
    /// no leader.
    /// </summary>
    public int TeamLeaderId { get; set; }
    /// <summary>
    /// Reporting is the default, so a request that omits the type makes a reporting team.
    /// </summary>
    public TeamType TeamType { get; set; } = TeamType.Reporting;
    public int SortOrder { get; set; }
    public string? IconId { get; set; }
    public string? BadgeInitials { get; set; }
    public string? ColorId { get; set; }
}

/// <summary>
/// Request to update a team
/// </summary>
public class UpdateTeamRequest
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int? ParentTeamId { get; set; }
    /// <summary>
    /// Unlike the list and detail shapes, an update always carries a leader id, with zero when the
    /// field is left out.
    /// </summary>
    public int TeamLeaderId { get; set; }
    public TeamType TeamType { get; set; }
    public int SortOrder { get; set; }
    /// <summary>
    /// Defaults to true, so an update that omits IsActive leaves the team active rather than
    /// switching it off.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string? IconId { get; set; }
    public string? BadgeInitials { get; set; }
    public string? ColorId { get; set; }
}

/// <summary>
/// Request to add a member to a team
/// </summary>
public class AddTeamMemberRequest
{
    public int TeamId { get; set; }
    public int UserId { get; set; }
    public int? AddedByUserId { get; set; }
    /// <summary>
    /// These two flags carry the caller's choices for a user who is terminated or already has a
    /// primary team.
    /// </summary>
    public bool ReactivateTerminated { get; set; }
    public bool LeavesPrimaryTeam { get; set; }
}

/// <summary>
/// Request to remove a member from a team
/// </summary>
public class RemoveTeamMemberRequest
{
    public int TeamId { get; set; }
    public int UserId { get; set; }
    public int? RemovedByUserId { get; set; }
}

/// <summary>
/// Team tree node for hierarchical display
/// </summary>
public class TeamTreeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? LeaderName { get; set; }
    public int MemberCount { get; set; }
    public bool IsSystemTeam { get; set; }
    public SystemTeamRole SystemTeamRole { get; set; }
    public bool IsExpanded { get; set; }
    public List<TeamTreeDto> ChildTeams { get; set; } = new();
    /// <summary>
    /// Computed from the loaded children, so a node whose children were not filled in reads as a
    /// leaf.
    /// </summary>
    public bool HasChildren => ChildTeams.Any();
}

/// <summary>
/// Team statistics for dashboard
/// </summary>
public class TeamStatsDto
{
    public int TotalTeams { get; set; }
    public int ActiveTeams { get; set; }
    public int EmptyTeams { get; set; }
    public int TotalMembers { get; set; }
}

/// <summary>
/// Team column item DTO for Miller columns view - includes child counts and type info
/// </summary>
public class TeamColumnItemDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int MemberCount { get; set; }
    public int StaffCount { get; set; }
    public int ClientCount { get; set; }
    public int ChildTeamCount { get; set; }
    public string? TeamLeaderName { get; set; }
    public bool IsSystemTeam { get; set; }
    public SystemTeamRole SystemTeamRole { get; set; }
    public TeamType TeamType { get; set; }
    public string? IconId { get; set; }
    public string? BadgeInitials { get; set; }
    public string? ColorId { get; set; }

    /// <summary>
    /// True if this team has child teams (for Miller column expansion)
    /// </summary>
    public bool HasChildren => ChildTeamCount > 0;
}

/// <summary>
/// User-team relationship status
/// </summary>
public class UserTeamRelationshipDto
{
    public int TeamId { get; set; }
    public bool IsMember { get; set; }
    public bool IsObserving { get; set; }
    /// <summary>
    /// The observation fields are filled only while IsObserving is true.
    /// </summary>
    public int? ObservationId { get; set; }
    public DateTime? ObservingSince { get; set; }
    public DateTime? ObservationExpiresAt { get; set; }
    public string? ObservationReason { get; set; }
}

/// <summary>
/// Request to start observing a team
/// </summary>
public class StartObservingRequest
{
    public int TeamId { get; set; }
    /// <summary>
    /// A null ExpiresAt means the observation has no end date.
    /// </summary>
    public DateTime? ExpiresAt { get; set; }
    public string? Reason { get; set; }
}

/// <summary>
/// Team observation DTO
/// </summary>
public class TeamObservationDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int TeamId { get; set; }
    public string TeamName { get; set; } = string.Empty;
    public DateTime ObservedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public string? Reason { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>
/// Cross-visibility grant DTO
/// </summary>
public class VisibilityGrantDto
{
    public int Id { get; set; }
    public int FromTeamId { get; set; }
    public string FromTeamName { get; set; } = string.Empty;
    public int ToTeamId { get; set; }
    public string ToTeamName { get; set; } = string.Empty;
    /// <summary>
    /// When true the grant also reaches the teams below ToTeamId, not just that one team.
    /// </summary>
    public bool IncludeDescendants { get; set; }
    public string? Reason { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? CreatedByName { get; set; }
}

/// <summary>
/// Request to create a visibility grant
/// </summary>
public class CreateVisibilityGrantRequest
{
    public int FromTeamId { get; set; }
    public int ToTeamId { get; set; }
    /// <summary>
    /// Defaults to true, so a request that omits the flag grants the whole subtree below the
    /// target.
    /// </summary>
    public bool IncludeDescendants { get; set; } = true;
    public string? Reason { get; set; }
}

/// <summary>
/// Visibility grant statistics
/// </summary>
public class VisibilityGrantStatsDto
{
    public int TotalGrants { get; set; }
    public int ActiveGrants { get; set; }
    public int DescendantGrants { get; set; }
    public int DirectGrants { get; set; }
    public int TeamsWithGrants { get; set; }
}

/// <summary>
/// Request to archive a team
/// </summary>
public class ArchiveTeamRequest
{
    public string? Reason { get; set; }
}

/// <summary>
/// Personal-nav DTO: a single team the user belongs to. Powers the
/// expandable Teams entry under "Organisation" in the personal nav.
/// Optionally includes the team's icon + colour for inline rendering.
/// </summary>
public class MyTeamDto
{
    public int TeamId { get; set; }
    public string TeamName { get; set; } = string.Empty;
    /// <summary>
    /// Sent as the enum's name in a string rather than the enum itself.
    /// </summary>
    public string TeamType { get; set; } = string.Empty; // TeamType as string for client
    public string? Description { get; set; }
    public string? ParentTeamName { get; set; }
    public DateTime JoinedAt { get; set; }
    public bool IsTeamLeader { get; set; }
    public int MemberCount { get; set; }
    public string? IconId { get; set; }
    public string? ColorId { get; set; }
}

/// <summary>
/// What archiving a team would affect.
/// </summary>
public class TeamArchiveImpactDto
{
    public int TeamId { get; set; }
    public string TeamName { get; set; } = string.Empty;
    public int MemberCount { get; set; }
    public int ChildTeamCount { get; set; }
    public int GrantsCount { get; set; }
    public bool IsAncestorOfUserTeam { get; set; }
    public string? AncestorOfTeamName { get; set; }
    public List<PrimaryTeamMemberDto> PrimaryTeamMembers { get; set; } = new();
    public List<ArchiveTeamMemberDto> AllMembers { get; set; } = new();

    /// <summary>
    /// True when no member has this as their primary team and no
    /// user's team sits below it.
    /// </summary>
    public bool CanArchive => PrimaryTeamMembers.Count == 0 && !IsAncestorOfUserTeam;
}

/// <summary>
/// What restoring an archived team would affect.
/// </summary>
public class TeamRestoreImpactDto
{
    public int TeamId { get; set; }
    public string TeamName { get; set; } = string.Empty;
    public DateTime? ArchivedAt { get; set; }
    public string? ArchivedByName { get; set; }
    public string? ArchiveReason { get; set; }
    public List<TeamMemberPreviewDto> Members { get; set; } = new();
    public List<RestorePrimaryTeamCandidateDto> PrimaryTeamCandidates { get; set; } = new();
}

/// <summary>
/// Request to unarchive a team
/// </summary>
public class UnarchiveTeamRequest
{
    /// <summary>
    /// Users listed here get the restored team as their primary team; an empty list changes
    /// nobody's primary team.
    /// </summary>
    public List<int> SetAsPrimaryTeamForUserIds { get; set; } = new();
}

/// <summary>
/// Request to give a user a different primary team
/// </summary>
public class ReassignPrimaryTeamRequest
{
    public int UserId { get; set; }
    public int NewPrimaryTeamId { get; set; }
}

/// <summary>
/// Request to move a team to a different parent.
/// </summary>
public sealed class MoveTeamRequest
{
    /// <summary>
    /// A null ParentTeamId means the team moves to the top level with no parent.
    /// </summary>
    public int? ParentTeamId { get; set; }
    public string? Reason { get; set; }
}

/// <summary>
/// What moving a team to a different parent would affect.
/// </summary>
public sealed class TeamMoveImpactDto
{
    public int TeamId { get; set; }
    public string TeamName { get; set; } = "";
    public int? FromParentId { get; set; }
    public string? FromParentName { get; set; }
    public int? ToParentId { get; set; }
    public string? ToParentName { get; set; }
    /// <summary>
    /// Non-null when the move is refused; the other figures still describe what the move would have
    /// done.
    /// </summary>
    public string? Refusal { get; set; }
    /// <summary>
    /// TeamsMoving counts the team and everything under it, and PeopleMoving counts their members.
    /// </summary>
    public int TeamsMoving { get; set; }
    public int PeopleMoving { get; set; }
    public List<TeamMoveReportingChangeDto> ReportingChanges { get; set; } = new();
    /// <summary>
    /// The names of the leaders above the team before the move and after it, for side-by-side
    /// display.
    /// </summary>
    public List<string> LeadersAboveNow { get; set; } = new();
    public List<string> LeadersAboveAfter { get; set; } = new();
    public List<TeamMoveLineDto> GrantChanges { get; set; } = new();
}

/// <summary>
/// A person whose manager changes with a team move.
/// </summary>
public sealed record TeamMoveReportingChangeDto(int UserId, string Name, string FromManager, string ToManager);

/// <summary>
/// One line of a team move's summary.
/// </summary>
public sealed record TeamMoveLineDto(string Kind, string Text);
