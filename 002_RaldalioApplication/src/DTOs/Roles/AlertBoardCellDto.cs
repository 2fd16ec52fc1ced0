using Raldalio.Core;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// One kind's cell for one position: whether the position can get it,
/// its value and its default.
/// </summary>
public class AlertBoardCellDto
{
    /// <summary>
    /// Links the cell to a position on the board by role.
    /// </summary>
    public int RoleId { get; set; }

    public bool CanGet { get; set; }

    public AlertCell Value { get; set; }

    public AlertCell Default { get; set; }

    /// <summary>
    /// Carried as given; nothing here says what sets it.
    /// </summary>
    public bool Today { get; set; }
}
