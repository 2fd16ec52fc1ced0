namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// Values start at 1, so 0 means no failure and is not a member.
/// </summary>
public enum SealFailure
{
    NotSealed = 1,
    UnknownVersion = 2,
    Truncated = 3,
    WrongKey = 4,
    Tampered = 5,
    Malformed = 6,
    UpgradeRefused = 7,
    AuthorisationRefused = 8,
    LockedOut = 9,
    KeyMissing = 10,
    Unavailable = 11,
    /// <summary>Written in a newer schema than this build reads; the file is left alone.</summary>
    NewerSchema = 12,
    AccountMismatch = 13,
    BadCiphertext = 14,
    BadSignature = 15,
    ComponentMismatch = 16,
    Corrupt = 17,
    FileMissing = 18,
    IdentifierMismatch = 19,
    KeyUnavailable = 20,
    MachineMismatch = 21,
    NewerFormat = 22,
    PersonNotRestorable = 23,
    ProtectedDataNotAvailable = 24,
    PurposeKeyNotHeld = 25,
    RemovedKey = 26,
    TenantMismatch = 27,
    UnknownFormat = 28,
    WrongEnvelopePath = 29,
    WrongKind = 30,
    WrongPerson = 31,
    WrongScope = 32
}
