/*
 * How one meeting clashes with another, Clear being zero; Contains, Cut and Driven alias the three
 * clash kinds.
 */
namespace Raldalio.Core.Meetings;

public enum MeetingClash
{
    Clear = 0,
    Covers = 1,
    RunsInto = 2,
    StartsTooSoon = 3,
    Contains = Covers,
    Cut = RunsInto,
    Driven = StartsTooSoon
}
