namespace Raldalio.Core.Roster;

/// <summary>The authorisation system's one power today.</summary>
public enum StaffingRestrictionKind : byte
{
    /// <summary>
    /// This is the only kind, and it starts at 1.
    /// </summary>
    ExcludeWorker = 1,
}
