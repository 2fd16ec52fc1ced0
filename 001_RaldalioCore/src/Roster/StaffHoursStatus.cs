namespace Raldalio.Core.Roster;

/// <summary>
/// Where a person's rostered hours stand against their target over the period (D12.3 stage 2F):
/// the exact D200.29.5 grades (Head L 58170), the cost screen's vocabulary (85272-85273).
/// </summary>
public enum StaffHoursStatus : byte
{
    /// <summary>Under, and not within the quarter of it (Notes23 57-61 names the boundary).</summary>
    Under = 1,
    /// <summary>Worked within one quarter either side (D200.29.5, 200.54) — flagged, but not over.</summary>
    OnTarget = 2,
    /// <summary>
    /// Values run Under, OnTarget, Over, so sorting by value follows the hours.
    /// </summary>
    Over = 3,
    UnderRosteredBoth = 4,
}
