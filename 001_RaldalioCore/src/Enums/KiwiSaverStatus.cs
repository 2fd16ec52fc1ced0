/*
 * Four KiwiSaver enrolment states, one to four; zero names none.
 */
namespace Raldalio.Core.Enums;

public enum KiwiSaverStatus
{
    Enrolled = 1,
    NotEnrolled = 2,
    OptedOut = 3,
    SavingsSuspension = 4
}
