/*
 * One team membership of a user: the team, when they joined, and whether it is primary.
 */
namespace Raldalio.Application.DTOs.Users;

public class UserTeamDto
{
    public int TeamId { get; set; }
    public string TeamName { get; set; } = string.Empty;
    public DateTime JoinedAt { get; set; }
    public bool IsPrimaryTeam { get; set; }
    /// <summary>
    /// Kept out of JSON so the flag serialises only once.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore] public bool IsPrimary => IsPrimaryTeam;
    public string? TeamDescription { get; set; }
}
