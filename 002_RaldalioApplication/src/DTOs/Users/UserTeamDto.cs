namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// One team membership; a person may hold several, and IsPrimaryTeam marks which counts as primary.
/// </summary>
public class UserTeamDto
{
    public int TeamId { get; set; }
    public string TeamName { get; set; } = string.Empty;
    public DateTime JoinedAt { get; set; }
    public bool IsPrimaryTeam { get; set; }
}
