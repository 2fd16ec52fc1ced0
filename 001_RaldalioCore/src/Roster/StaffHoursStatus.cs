namespace Raldalio.Core.Roster;

/// <summary>
/// Where a person's rostered hours stand against their target over the period:
/// the exact grades, the cost screen's vocabulary.
/// </summary>
public enum StaffHoursStatus : byte
{
    /// <summary>Under, and not within the quarter of it.</summary>
    Under = 1,
    /// <summary>Worked within one quarter either side — flagged, but not over.</summary>
    OnTarget = 2,
    /// <summary>
    /// Values run Under, OnTarget, Over, so sorting by value follows the hours.
    /// </summary>
    Over = 3,
    UnderRosteredBoth = 4,
}
