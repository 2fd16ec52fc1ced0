/*
 * How appointments are grouped; Join, ConsecutivePair and Cascade all equal JoinedShift.
 */
namespace Raldalio.Core.Roster;

public enum ApptGroupKind : byte
{
    JoinedShift = 1,
    TravelGroup = 2,
    Join = JoinedShift,
    Travel = TravelGroup,
    ConsecutivePair = JoinedShift,
    Cascade = JoinedShift,
}
