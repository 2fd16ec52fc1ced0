namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// The words a passkey sign-in is refused with — what the sign-in screen
/// decides its next move by.
/// </summary>
public static class PasskeyCodes
{
    /// <summary>Raldalio does not know this passkey.</summary>
    public const string Unknown = "PASSKEY_UNKNOWN";

    /// <summary>
    /// The set-up took too long; asking again starts over.
    /// </summary>
    public const string OptionsEnded = "PASSKEY_OPTIONS_ENDED";

    /// <summary>
    /// Raldalio could not confirm the passkey. The page lets them try again,
    /// or sign in with their password.
    /// </summary>
    public const string NotConfirmed = "PASSKEY_NOT_CONFIRMED";

    /// <summary>The account has reached its limit of passkeys.</summary>
    public const string TooMany = "PASSKEY_TOO_MANY";

    /// <summary>Passkeys are not ready on the server.</summary>
    public const string NotSetUp = "PASSKEY_NOT_SET_UP";

    /// <summary>The position does not allow passkeys.</summary>
    public const string KeyOff = "PASSKEY_KEY_OFF";
}
