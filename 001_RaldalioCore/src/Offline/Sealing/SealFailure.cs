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
}
