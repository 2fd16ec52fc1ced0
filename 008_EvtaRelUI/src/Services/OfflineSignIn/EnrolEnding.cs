namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How setting up offline sign-in on this computer went.</summary>
public enum EnrolEnding
{
    Enrolled,
    AlreadyEnrolled,
    Off,
    NotSignedIn,
    ViewingAs,
    PinNotSet,
    NoDeviceKey,
    Refused,
    NotComplete,
    NotKept,
    CouldNotRead,
}
