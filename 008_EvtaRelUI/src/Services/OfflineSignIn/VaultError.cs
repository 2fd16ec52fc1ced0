namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Why the key vault could not do what it was asked.</summary>
public enum VaultError
{
    None,
    Failed,
    Unavailable,
    Unsupported,
    NoTpm,
    TpmLockout,
    KeyMissing,
    KeyLost,
    KeyUnavailable,
    NotDecrypted,
    InvalidData,
    Corruption,
    BadCredential,
    WrongPin,
    PinRejected,
    CredentialLocked,
    LockedOut,
}
