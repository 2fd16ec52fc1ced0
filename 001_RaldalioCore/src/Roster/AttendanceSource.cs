namespace Raldalio.Core.Roster;

/// <summary>
/// Where an attendance fact came from.
/// </summary>
public enum AttendanceSource : byte
{
    /// <summary>
    /// This starts at 1, so 0 names no source.
    /// </summary>
    Phone = 1,
    /// <summary>The manager's own end-of-day step, and the note a Nothing-owed day writes.</summary>
    ManagerEntry = 2,
    Import = 3,
    /// <summary>The Raldalio Skywire computer app.</summary>
    Computer = 4,
    Desktop = Computer,
    Backfilled = ManagerEntry,
}
