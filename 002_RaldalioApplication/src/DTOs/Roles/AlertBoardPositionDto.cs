namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// One position on the alert board: its role, rank and number of people.
/// </summary>
public class AlertBoardPositionDto
{
    public int RoleId { get; set; }

    public string RoleName { get; set; } = string.Empty;

    public int Rank { get; set; }

    /// <summary>
    /// The number of people who hold this role.
    /// </summary>
    public int People { get; set; }
}
