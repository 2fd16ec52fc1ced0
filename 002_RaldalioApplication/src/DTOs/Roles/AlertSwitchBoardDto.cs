namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// The board of alert switches: its positions, its alert kinds, and
/// how many teams have no leader.
/// </summary>
public class AlertSwitchBoardDto
{
    public List<AlertBoardPositionDto> Positions { get; set; } = new();

    public List<AlertBoardKindDto> Kinds { get; set; } = new();

    /// <summary>
    /// Counted apart from the positions; it is not a position row.
    /// </summary>
    public int TeamsWithNoLeader { get; set; }
}
