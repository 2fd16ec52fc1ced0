namespace Raldalio.Core.Houses;

/// <summary>
/// Whether a room can be put to use. Held on the room, so it
/// survives who is in it — a room sits between two stays today, and a
/// room can need work done while someone is living in another one.
/// </summary>
public enum RoomAvailability : byte
{
    /// <summary>Ready to use.</summary>
    Available = 1,
    /// <summary>Work is needed on it.</summary>
    Maintenance = 2,
    /// <summary>Held for something — someone expected, or reserved for another use.</summary>
    Reserved = 3,
    Vacant = Available,
}
