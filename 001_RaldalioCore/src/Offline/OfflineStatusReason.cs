namespace Raldalio.Core.Offline;

/// <summary>
/// These are explicit values 0-21. Add new reasons at the end so existing numbers keep their
/// meaning.
/// </summary>
public enum OfflineStatusReason
{
    Enrolled = 0,
    Approved = 1,
    Restored = 2,
    TurnedOffByAdministrator = 3,
    TurnedOffByHolder = 4,
    KeyRemoved = 5,
    SuspendedByAdministrator = 6,
    ResumedAtSignIn = 7,
    LostOrStolen = 8,
    BarredByAdministrator = 9,
    AccountSwitchedOff = 10,
    MembershipRemoved = 11,
    OrganisationInactive = 12,
    NoProfile = 13,
    Deactivated = 14,
    Terminated = 15,
    TerminationDatePassed = 16,
    SignInHeld = 17,
    DesktopAccessOff = 18,
    PlatformAccount = 19,
    OfflineSwitchedOff = 20,
    PhoneTakenOff = 21,
}
