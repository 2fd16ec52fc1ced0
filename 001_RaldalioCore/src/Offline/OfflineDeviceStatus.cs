namespace Raldalio.Core.Offline;

/// <summary>
/// Where a desktop-offline device is, as the organisation means it (built on
/// main version 13). The centre stores no status — it
/// derives this from what the device holds, the organisation's key, and the
/// holder. A device is Pending (waiting for approval), Active (holds a credential
/// now), Suspended (held right now, able to come back with a new key), Withdrawn
/// (turned off — by the administrator, or by the user with no remaining
/// credential), or Barred (refused outright — a lost or stolen phone).
/// </summary>
public enum OfflineDeviceStatus
{
    /// <summary>Signed up and waiting for approval.</summary>
    Pending = 0,

    /// <summary>Holds a key credential now. Active keys are required to equal this.</summary>
    Active = 1,

    /// <summary>Held, with no credential held now — a device sign-out, no one's doing. Able to come back with a new key.</summary>
    Suspended = 2,

    /// <summary>Withdrawn: turned off by the administrator, or by the user with no remaining credential. The software on the disk still runs where it can see the centre, and locked copies still open with the key.</summary>
    Withdrawn = 3,

    /// <summary>Refused outright: a lost or stolen phone, withdrawn by the administrator and not wanted back. Ends the organisation's accounts on it (activation refuses); locked copies on the disk still open with the key.</summary>
    Barred = 4,
    Registered = Active,
    SyncSucceeded = 5,

    /// <summary>The device's key was moved to another holder: the next sign-in starts over.</summary>
    ReAssociated = 6,

    /// <summary>Approved, and still making its first offline copy.</summary>
    Installing = 7,
    Ready = Active,
    Approved = Active,
    AwaitingApproval = Pending,
    EnrollmentRequested = Pending,
    TurnedOff = Withdrawn,
    Revoked = Withdrawn,
    Retired = Withdrawn,
    Terminated = Withdrawn,
    Rejected = Barred
}
