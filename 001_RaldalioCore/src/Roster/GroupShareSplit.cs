/*
 * How a group share is split; BySet, Manual and Uneven all equal ByHand.
 */
namespace Raldalio.Core.Roster;

public enum GroupShareSplit : byte
{
    Even = 1,
    ByHours = 2,
    ByHand = 3,
    BySet = ByHand,
    Manual = ByHand,
    Uneven = ByHand,
}
