using Raldalio.Core;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// The changes to the alert board: cell changes and kind changes.
/// </summary>
public class UpdateAlertSwitchesRequest
{
    public List<AlertCellChange> Cells { get; set; } = new();

    public List<AlertKindChange> Kinds { get; set; } = new();
}

/// <summary>
/// A change to one alert kind's settings.
/// </summary>
public class AlertKindChange
{
    public AlertList List { get; set; }

    public string Key { get; set; } = string.Empty;

    public bool OffForAll { get; set; }

    public bool PeopleCanMute { get; set; } = true;

    /// <summary>
    /// Null here means no route change, while List and Key pick out which kind to change.
    /// </summary>
    public AlertRoute? Route { get; set; }
}

/// <summary>
/// A change to one cell of the alert board.
/// </summary>
public class AlertCellChange
{
    public AlertList List { get; set; }

    public int RoleId { get; set; }

    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// A cell is picked out by List, RoleId and Key together.
    /// </summary>
    public AlertCell Value { get; set; }
}
