namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Why the key vault could not do what it was asked.</summary>
public enum VaultError
{
    None,
    Failed,
    Unavailable,
    Unsupported,
    NoTpm,
    KeyLost,
    KeyUnavailable,
    InvalidData,
    Corruption,
    BadCredential,
    CredentialLocked,
    WrongPin = BadCredential,
    PinRejected = BadCredential,
    TpmLockout = CredentialLocked,
    LockedOut = CredentialLocked,
    KeyMissing = KeyUnavailable,
    NotDecrypted = Corruption,
}
