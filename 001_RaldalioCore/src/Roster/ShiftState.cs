namespace Raldalio.Core.Roster;

/// <summary>
/// A resolved per-instance shift state (2C's C_ShiftsByResource_N_state — a cached column 2D
/// recomputes; NS survives only as RosterDecider's unlocked-phone answer).
/// </summary>
public enum ShiftState : byte
{
    /// <summary>
    /// This starts at 1, so 0 names no state.
    /// </summary>
    Planned = 1,
    Approved = 2,
    Removed = 3,
    Added = 4,
    Cancelled = Removed,
    Deleted = Removed,
    Completed = Approved,
    Confirmed = Approved,
    Delivered = Approved,
    Done = Approved,
    Worked = Approved,
    Scheduled = Planned,
    Upcoming = Planned,
    Disputed = 5,
    /// <summary>Offered to a worker who has not yet taken it.</summary>
    Proposed = 6,
}
