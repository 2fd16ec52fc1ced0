namespace Raldalio.Application.DTOs.Manager;

public sealed class ToDoListSettingsDto
{
    /// <summary>
    /// Defaults to the "urgent" order when the person has saved nothing.
    /// </summary>
    public string Order { get; set; } = "urgent";            // ToDoListOrders
    public string? Tile { get; set; }                        // a ToDoListTiles value
    // How a person likes each kind to show. Blank means as it appears.
    public Dictionary<string, string> Priorities { get; set; } = new();    // ToDoListPriorities
    /// <summary>
    /// Null before the first visit, so every item counts as new.
    /// </summary>
    public DateTime? LastVisit { get; set; }                 // the new items note
}
