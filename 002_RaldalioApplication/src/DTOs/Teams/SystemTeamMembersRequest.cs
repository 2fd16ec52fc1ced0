namespace Raldalio.Application.DTOs.Teams;

/// <summary>Everyone in a system team: the list replaces the team's membership.</summary>
public sealed class SystemTeamMembersRequest
{
    public List<int> UserIds { get; set; } = new();
}
