namespace Raldalio.Core.Roster;

/// <summary>
/// This starts at 1. Requested is the first state.
/// </summary>
public enum AbsenceState : byte
{
    Requested = 1,
    Approved = 2,
    Declined = 3,
    Cancelled = 4,
    /// <summary>An ordinary absence entered as it stands rather than asked for: it is in force, as an approved one is.</summary>
    Absence = Approved,
    Pending = Requested,
    Proposed = Requested,
}
