namespace Raldalio.Core.Roster;

/// <summary>Where one care-plan item stands for one visit, judged by the arrangement.</summary>
/// <remarks>Decided by arrival, never the clock. Derived, so a correction ripples. The outcome window (midday, noon, or the plan window) shapes how these read by visit in the daily detail.</remarks>
public enum RoutineItemState : byte
{
    /// <summary>
    /// Done and NotDone are 6 and 7 here, but 1 and 2 in RoutineOutcome.
    /// </summary>
    Planned = 1,
    Due = 2,
    NotCovered = 3,
    NotRecorded = 4,
    AsNeeded = 5,
    /// <summary>Done — carries the worker's name and their note where they wrote one.</summary>
    Done = 6,
    /// <summary>Did not get to it — an honest worker's untouched Done box lands here, never done.</summary>
    NotDone = 7,
    At_Risk = NotCovered,
    Uncovered = NotCovered,
    Not_Recorded = NotRecorded,
    Unrecorded = NotRecorded,
    Prn = AsNeeded,
    Undone = Due,
}
