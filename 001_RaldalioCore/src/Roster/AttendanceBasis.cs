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
    // How the times are known, as the times form offers them.
    Mine = ManagerObserved,
    Documented = ClientConfirmed,
    Recorded = WorkerPhoned,
    // How the approver knows, as the visit's decision lists it.
    Received = WorkerPhoned,
    Sms = WorkerPhoned,
    Observed = ManagerObserved,
    Sign = ClientConfirmed,
    Server = DeviceFault,
    ClockTime = DeviceFault,
    IpadScan = DeviceFault,
    QrScan = DeviceFault,
    Kiosk = DeviceFault,
    Other = NotConfirmed,
    Nothing = NotConfirmed,
}
