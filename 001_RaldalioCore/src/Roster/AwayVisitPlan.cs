/*
 * Byte-backed plans for a visit, numbered 1 to 7.
 */
namespace Raldalio.Core.Roster;

public enum AwayVisitPlan : byte
{
    CancelWithNotice = 1,
    CancelShortNotice = 2,
    InsideCutoff = 3,
    OpenSeat = 4,
    Happened = 5,
    NotGoing = 6,
    NotYours = 7,
}
