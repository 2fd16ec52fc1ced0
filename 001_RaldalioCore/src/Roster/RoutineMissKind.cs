namespace Raldalio.Core.Roster;

/// <summary>
/// Which kind of miss a roll-up counts. The three were always the same thing
/// under different names, and the quieting reads them
/// together as "we don't know how much to do".
/// </summary>
public enum RoutineMissKind : byte
{
    /// <summary>Something was planned and not done.</summary>
    NotDone = 1,
    /// <summary>Want questions went unanswered.</summary>
    NotAnswered = 2,
    /// <summary>Logged in and nothing worked for.</summary>
    NoShift = 3,
    /// <summary>Someone else on the shift took the time over; the mark names who was on then.</summary>
    TookOver = 4,
    Unanswered = NotAnswered,
}
