/*
 * An enum of attendance steps, numbered from zero in the order declared.
 */
namespace Raldalio.Client.Appointments;

/// <summary>The attendance step values its users name.</summary>
public enum AttendanceStep
{
    None,
    Early,
    CheckIn,
    CheckOut,
    CheckOutHeld,
    TellWhenLeft,
    TimesSent,
    NotNeeded,
    NotGoing,
    Done,
    CheckOutNotYet,
    Pending,
    Late,
    AwaitingRecord,
    AwaitingBrowser,
    /// <summary>
    /// BeforeWindow and DocumentsFirst reuse the values of Early and CheckOutHeld, so each pair
    /// compares equal.
    /// </summary>
    BeforeWindow = Early,
    DocumentsFirst = CheckOutHeld,
}
