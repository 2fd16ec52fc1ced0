namespace Raldalio.Core.Roster;

/// <summary>
/// An own-roster booking's person kind. Only
/// <see cref="Staff"/> has a writer: a family login books under its client, a
/// contractor's booking is the existing contractor invoice's lines, so the
/// Helps reach of colleague help is empty until the bookings live there.
/// </summary>
public enum OwnRosterPersonKind : byte
{
    /// <summary>
    /// This is the only kind, and it starts at 1.
    /// </summary>
    Staff = 1,
}
