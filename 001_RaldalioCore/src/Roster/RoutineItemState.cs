namespace Raldalio.Core.Roster;

/// <summary>Where one care-plan item stands for one visit, judged by the arrangement (Part 3-A, replay-3 parts K and L D90.7).</summary>
/// <remarks>Decided by arrival, never the clock (the plan table the cost-7 note's Diag-COST7-RESUME-1 settled; H ch 10, page 200 amended). Derived, so a correction ripples (D90.1). The outcome window (midday, noon, or the plan window) shapes how these read by visit in the daily detail (D90.7.2's end; part-4 V23.10.3 5H4, replay-3 parts K and L).</remarks>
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
    /// <summary>Done (cost ticket 7 note 4, H 204; part-4 V23.10.3 replay-3 parts K and L, D90.7) — carries the worker's name and their note where they wrote one.</summary>
    Done = 6,
    /// <summary>Did not get to it (closed note 4, H 204; part-4 V23.10.3 replay-3 parts K and L, D90.7) — an honest worker's untouched Done box lands here, never done.</summary>
    NotDone = 7,
    At_Risk = NotCovered,
    Uncovered = NotCovered,
    Not_Recorded = NotRecorded,
    Unrecorded = NotRecorded,
    Prn = AsNeeded,
    Undone = Due,
}
