namespace Raldalio.Core.Roster;

/// <summary>How the row came about.</summary>
public enum StaffingRestrictionSource : byte
{
    /// <summary>
    /// This starts at 1, so 0 names no source.
    /// </summary>
    Migrated = 1,
    Manager = 2,
}
