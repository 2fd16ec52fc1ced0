/*
 * Declares fifteen choice values, numbered from zero in the order written, and one alias.
 */
namespace Raldalio.Client.Appointments;

/// <summary>The detail choice values its users name.</summary>
public enum DetailChoice
{
    EndedEarly,
    LeftEarly,
    NotHome,
    Refused,
    DidNotAttend,
    Completed,
    Sick,
    Cancelled,
    NoMileage,
    ClockTime,
    PhoneCalled,
    ManualEntry,
    NoAttendance,
    EarlyFinish,
    Other,
    /// <summary>
    /// ClientCancelled has the same value as Cancelled, so the two names compare equal.
    /// </summary>
    ClientCancelled = Cancelled,
}
