namespace Raldalio.Core.Roster;

/// <summary>
/// The role of a worker's booking line on one appointment instance.
/// <see cref="Buddy"/> stands in for 2C's TraineeClinician.
/// </summary>
public enum BookingRole : byte
{
    /// <summary>
    /// Lead is 1, so ordering by value puts the lead first.
    /// </summary>
    Lead = 1,
    Second = 2,
    /// <summary>Working with me, no facilitation — no Lead/Second obligation, no Assignment wall check.</summary>
    Buddy = 3,
    Primary = Lead,
    Support = Second,
    Break = 4,
    Carry = 5,
    Staff = 6,
    Supervisor = 7,
}
