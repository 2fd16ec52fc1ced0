/*
 * Kinds of attendance fact that can be recorded, from check-in and check-out to a missed check-out
 * fix.
 */
namespace Raldalio.Core.Roster;

public enum AttendanceKind : byte
{
    CheckIn = 1,
    CheckOut = 2,
    Details = 3,
    BetterFix = 4,
    Explanation = 5,
    Withdraw = 6,
    Correction = 7,
    RunningLate = 8,
    CannotCome = 9,
    MissedCheckOutFix = 10,
    /// <summary>
    /// Every name from here reuses a value above and compares equal to it, so a switch cannot list
    /// a name beside its target.
    /// </summary>
    Amendment = Details,
    BackgroundFix = MissedCheckOutFix,
    PartialLocation = BetterFix,
    Retraction = Withdraw,
    Running = RunningLate,
    Unable = CannotCome,
    // The names the visit's check form goes by.
    Late = RunningLate,
    CannotComeToWork = CannotCome,
    WithdrawAttendance = Withdraw,
}
