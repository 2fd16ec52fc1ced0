namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// The who-sees-what grid: positions down the side, areas across the top. A cell
/// gives a position's reach over that area.
/// </summary>
public sealed class WhoSeesWhatDto
{
    /// <summary>Whether the switch is on.</summary>
    public bool IsOn { get; set; }

    /// <summary>Whether the switch may be changed at all. Drives which controls are shown.</summary>
    public bool MaySwitch { get; set; }
    /// <summary>
    /// Areas are the grid's columns; their names are the keys used in each position's Depths.
    /// </summary>
    public List<WhoSeesWhatAreaDto> Areas { get; set; } = new();
    public List<WhoSeesWhatPositionDto> Positions { get; set; } = new();
}

/// <summary>
/// One position on the grid, with the number of people holding it.
/// </summary>
public sealed class WhoSeesWhatPositionDto
{
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public int Rank { get; set; }
    public int People { get; set; }

    /// <summary>Whether the position's reach is fixed rather than set on the grid.</summary>
    public bool Fixed { get; set; }

    /// <summary>Whether the position sees everyone in every area.</summary>
    public bool Everyone { get; set; }

    /// <summary>
    /// Single depth for the row, alongside the per-area Depths map.
    /// </summary>
    public int Depth { get; set; }

    /// <summary>
    /// The position's depth of reach, keyed by area. A position can reach broadly in
    /// one area and narrowly in another, so this carries the depth for each.
    /// </summary>
    public Dictionary<string, int> Depths { get; set; } = new();

    /// <summary>
    /// The keys the row fails to hold, in the order they were declared.
    /// </summary>
    public List<string> LacksKey { get; set; } = new();
}

/// <summary>
/// Every cell to be saved, in one go - no matter how many were changed.
///
/// One save rather than one for each position or area. A single broad change can move
/// dozens of cells, and the grid is refreshed once it has all been saved.
/// </summary>
public sealed class SaveWhoSeesWhatRequest
{
    /// <summary>
    /// The whole grid is sent in one list, so the refresh happens once after every cell is saved.
    /// </summary>
    public List<WhoSeesWhatCellDto> Cells { get; set; } = new();
}

/// <summary>
/// One cell as the person meant it: this position, this area, this depth.
/// </summary>
public sealed class WhoSeesWhatCellDto
{
    public int RoleId { get; set; }
    /// <summary>
    /// Nullable, so a cell may name no area; the DTO does not check it against the grid's areas.
    /// </summary>
    public string? Area { get; set; }

    /// <summary>
    /// The depth of reach this position has over the area.
    /// </summary>
    public int Depth { get; set; }
}

/// <summary>The teams a position can claim.</summary>
public sealed class WhoSeesWhatTeamDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Level is held as a plain number; no range is enforced here.
    /// </summary>
    public int Level { get; set; }
    public string? Leader { get; set; }
    public int People { get; set; }
}

/// <summary>A page of people to grant a position to, with how many there are in all.</summary>
public sealed class WhoSeesWhatPeopleDto
{
    /// <summary>
    /// Total counts everyone who matches, not just this page, so the picker can page through the
    /// rest.
    /// </summary>
    public int Total { get; set; }
    public List<WhoSeesWhatPickDto> People { get; set; } = new();
}

/// <summary>One person on the people picker: who they are, and the position they already hold.</summary>
public sealed class WhoSeesWhatPickDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Null when the person holds no position yet.
    /// </summary>
    public string? Position { get; set; }
}
