/*
 * Declares the room status enum, numbered from 0 so an unset value reads as Available.
 */
namespace Raldalio.Core.Enums
{
    public enum RoomStatus { Available = 0, Occupied = 1, Maintenance = 2, Inactive = 3 }
}
