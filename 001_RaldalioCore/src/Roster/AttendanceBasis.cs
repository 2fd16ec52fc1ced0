namespace Raldalio.Core.Roster;

/// <summary>
/// NotConfirmed is last, after the confirming bases.
/// </summary>
public enum AttendanceBasis : byte
{
    WorkerPhoned = 1,
    ClientConfirmed = 2,
    ManagerObserved = 3,
    DeviceFault = 4,
    NotConfirmed = 5,
    Mine = 6,
    Documented = 7,
    Recorded = 8,
}
