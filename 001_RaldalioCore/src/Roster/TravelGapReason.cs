/*
 * Why there is a gap in travel, numbered from 1.
 */
namespace Raldalio.Core.Roster;

public enum TravelGapReason : byte
{
    Break = 1,
    WaitingAtClient = 2,
    OfficeWork = 3,
    Other = 4,
}
