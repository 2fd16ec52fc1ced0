namespace Raldalio.Core.Roster;

/// <summary>
/// What an absence is (part-2D Decisions 2D.13 and 2D.17). The left column presents two kinds, Leave and
/// Block (W29.1, points 36-38), where 2C's was two lists, Leave types and
/// Unavailability types (WB179.1) — Diag-2D-5.2 is what forced the change;
/// <see cref="Block"/> stands in for 2C's <c>Unavailability</c>.
/// </summary>
public enum AbsenceKind : byte
{
    /// <summary>
    /// Block takes 2C's Unavailability role.
    /// </summary>
    Leave = 1,
    Block = 2,
    Holiday = Leave
}
