namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// The words a computer sign-in is refused with — what the sign-in screen
/// decides the next move by.
/// </summary>
public static class ComputerSignInCodes
{
    /// <summary>Raldalio does not know this sign-in.</summary>
    public const string Unknown = "COMPUTER_SIGN_IN_UNKNOWN";

    /// <summary>The sign-in has been withdrawn.</summary>
    public const string Withdrawn = "COMPUTER_SIGN_IN_WITHDRAWN";

    /// <summary>30 days since this computer signed in with a password.</summary>
    public const string LeaseEnded = "COMPUTER_PIN_LEASE_ENDED";

    /// <summary>The position does not sign in this way.</summary>
    public const string HelloKeyOff = "WINDOWS_HELLO_KEY_OFF";

    /// <summary>The sign-in is somebody else's.</summary>
    public const string NotYours = "NOT_YOUR_SIGN_IN";

    /// <summary>The request could not be read.</summary>
    public const string Unreadable = "COMPUTER_REQUEST_UNREADABLE";

    /// <summary>The sign-in could not be set up.</summary>
    public const string IdTaken = "COMPUTER_SIGN_IN_ID_TAKEN";
}
