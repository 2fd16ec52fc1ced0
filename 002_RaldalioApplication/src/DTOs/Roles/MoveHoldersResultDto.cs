/*
 * Reports one move of holders between roles: how many moved, plus each role's id and name.
 */
namespace Raldalio.Application.DTOs.Roles;

public class MoveHoldersResultDto
{
    public int Moved { get; set; }

    public int FromRoleId { get; set; }

    public int ToRoleId { get; set; }

    public string FromRoleName { get; set; } = string.Empty;

    public string ToRoleName { get; set; } = string.Empty;
}
