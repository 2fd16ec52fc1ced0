namespace Raldalio.Core.Houses;

/// <summary>
/// What a room in a house's simple layout is doing at a given moment.
/// <see cref="Occupied"/> is computed from the residents' stays; the others are
/// held on the room and say what it is doing when nobody is living in it.
/// </summary>
public enum RoomState : byte
{
    /// <summary>Ready to use.</summary>
    Available = 1,
    /// <summary>Someone is living in it (derived — not held on the room).</summary>
    Occupied = 2,
    /// <summary>Work is needed on it.</summary>
    Maintenance = 3,
    /// <summary>Held for something — someone expected, or reserved for another use.</summary>
    Reserved = 4,
    Vacant = Available,
    OutOfService = Maintenance,
    OutOfUse = Maintenance,
    Cleaning = 5,
    Vacated = Available,
}
