using Raldalio.Application.DTOs.Property;

namespace EvtaRel.UI.Property.Drawer;

/// <summary>
/// One frame of the drawer's stack.
/// </summary>
public sealed record PropFrame(
    string Mode,
    int? Item = null,
    int? Holder = null,
    int? Booking = null,
    int? KindId = null,
    bool Fresh = false,
    int? CarId = null,
    DateTime? At = null)
{
    /// <summary>
    /// Modes whose body is a sheet being filled in rather than a reading of the store.
    /// </summary>
    public static readonly HashSet<string> Flows =
    [
        "issue", "return", "returnAll", "addItem", "editItem", "editKind", "service", "odometer",
        "repair", "back", "dispose", "found", "move", "book", "pickup", "bringBack", "cancelBooking",
    ];

    /// <summary>
    /// Only the names in Flows count. A mode missing from that set is read as a screen, even if
    /// FlowTitle has a case for it.
    /// </summary>
    public bool IsFlow => Flows.Contains(Mode);

    /// <summary>
    /// The title and the eyebrow a flow's head is written in.
    /// </summary>
    public (string Title, string Eyebrow) FlowTitle => Mode switch
    {
        "issue" => ("Issue", "Hand something out"),
        "return" => ("Return", "Take it back"),
        "returnAll" => ("Return all", "Everything they hold"),
        "addItem" => ("Add item", "Something new to the store"),
        "editItem" => ("Edit item", "Property"),
        "editKind" => ("Edit this kind", "Property"),
        "service" => ("Record a service", "Vehicle"),
        "odometer" => ("Record odometer", "Vehicle"),
        "repair" => ("Send for repair", "Property"),
        "back" => ("Back from repair", "Property"),
        "dispose" => ("Dispose", "Property"),
        "found" => ("Found", "Property"),
        "move" => ("Move to another office", "Property"),
        "book" => (Booking is null ? "Book a car" : "Change booking", "Pool cars"),
        "pickup" => ("Picked up", "Pool car booking"),
        "bringBack" => ("Returned", "Pool car booking"),
        "cancelBooking" => ("Cancel booking", "Pool car booking"),
        _ => ("Property", "Property"),
    };
}
