/*
 * When documentation is due; DuringApp aliases BeforeCheckOut and NotAsked aliases NotRequired.
 */
namespace Raldalio.Core.Roster;

public enum AttendanceDocumentation : byte
{
    NotRequired = 1,
    LaterAllowed = 2,
    BeforeCheckOut = 3,
    DuringApp = BeforeCheckOut,
    ForIssue = 4,
    Quiet = 5,
    NotAsked = NotRequired,
}
