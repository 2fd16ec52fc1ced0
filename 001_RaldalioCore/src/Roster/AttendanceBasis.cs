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
    // How the approver knows, as the visit's decision lists it.
    Received = 9,
    Server = 10,
    Observed = ManagerObserved,
    ClockTime = 11,
    IpadScan = 12,
    QrScan = 13,
    Sms = 14,
    Sign = 15,
    Kiosk = 16,
    Other = 17,
    Nothing = NotConfirmed,
}
