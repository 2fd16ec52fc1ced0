namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How the computer's check with the service ended.</summary>
public enum DeviceCheckEnding
{
    Answered,
    Refused,
    NotSigned,
    NoDeviceKey,
    NoSuchRoute,
    NotComplete,
    CheckFailed,
    EraseOnlyFailed,
}
