namespace Raldalio.Core.Roster;

/// <summary>
/// Which kind of miss a roll-up counts. The three were always the same thing
/// under different names (Diag-COST7-ROLLUP-1), and the quieting reads them
/// together as "we don't know how much to do" (cost ticket 7, note 4, H 199).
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
