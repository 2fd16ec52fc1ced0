using Raldalio.Core;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// One alert kind's row on the board, with a cell per position.
/// </summary>
public class AlertBoardKindDto
{
    public AlertList List { get; set; }

    public string Key { get; set; } = string.Empty;

    public bool OffForAll { get; set; }

    /// <summary>
    /// Defaults to true, so people can mute unless this is turned off.
    /// </summary>
    public bool PeopleCanMute { get; set; } = true;

    public AlertRoute Route { get; set; }

    /// <summary>
    /// One cell per position, matched by RoleId.
    /// </summary>
    public List<AlertBoardCellDto> Cells { get; set; } = new();
}
