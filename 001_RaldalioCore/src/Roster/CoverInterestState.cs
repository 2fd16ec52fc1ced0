/*
 * A worker's interest in covering a shift; the last three names alias earlier states.
 */
namespace Raldalio.Core.Roster;

public enum CoverInterestState : byte
{
    Interested = 1,
    Offered = 2,
    Declined = 3,
    Lapsed = 4,
    Filled = 5,
    Withdrawn = 6,
    Accepted = Interested,
    NoResponse = Lapsed,
    RefusedOrBusy = Declined,
}
