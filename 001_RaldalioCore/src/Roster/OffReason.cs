namespace Raldalio.Core.Roster;

/// <summary>
/// The new roster's phone states: each
/// keeps the meaning it carried in 2C's Skywire (<see cref="Sick"/> on its own, not
/// folded into Can't make it); <see cref="ManagerMoved"/> is 2C's Skywire
/// reason 3, still there and still the only path a worker's appointments
/// reach Raldalio Skywire and ValraNix.
/// </summary>
public enum OffReason : byte
{
    /// <summary>
    /// Values 1-5 match the first five OpenReason names that share their labels: Sick has no
    /// OpenReason, and ManagerMoved differs in number.
    /// </summary>
    Sick = 1,
    CannotCome = 2,
    ManagerMoved = 3,
    ClientAsked = 4,
    StaffMeeting = 5,
    SickLeave = Sick,
    StaffCannotCome = CannotCome,
    PlainChange = ManagerMoved,
    Other = ClientAsked,
    /// <summary>On leave.</summary>
    Leave = 8,
}
