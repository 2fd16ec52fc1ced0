namespace Raldalio.Core.Roster;

/// <summary>
/// What an absence is. The left column presents two kinds, Leave and
/// Block, where 2C's was two lists, Leave types and
/// Unavailability types;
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
