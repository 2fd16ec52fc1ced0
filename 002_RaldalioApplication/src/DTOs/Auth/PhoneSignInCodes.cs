namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// The words a phone sign-in is refused with — what the sign-in screen decides
/// what to do next by.
/// </summary>
public static class PhoneSignInCodes
{
    /// <summary>
    /// The phone's key set-up check was not finished; ask again and make a
    /// fresh key.
    /// </summary>
    public const string CheckIncomplete = "CHECK_INCOMPLETE";

    /// <summary>The device could not be confirmed.</summary>
    public const string DeviceNotConfirmed = "DEVICE_NOT_CONFIRMED";

    /// <summary>That key keeps signing in too often.</summary>
    public const string TooOften = "TOO_OFTEN";

    /// <summary>The request could not be read.</summary>
    public const string Unreadable = "PHONE_REQUEST_UNREADABLE";

    /// <summary>The key could not be read.</summary>
    public const string KeyUnreadable = "PHONE_KEY_UNREADABLE";

    /// <summary>
    /// The PIN broke the platform's rules about what a PIN is, such as an
    /// easy run like 12345.
    /// </summary>
    public const string PinRefused = "PIN_REFUSED";

    /// <summary>
    /// Somebody is viewing as this person, so the phone sign-in is refused.
    /// </summary>
    public const string ViewingAs = "VIEWING_AS";

    /// <summary>
    /// The sign-in screen picks its next move by these exact words, so a value must never change
    /// unless the screen changes with it.
    /// </summary>
    public const string PlatformAccount = "PLATFORM_ACCOUNT";
    public const string PasswordNeeded = "PASSWORD_NEEDED";
    /// <summary>
    /// Given when the permitted number of phones is zero.
    /// </summary>
    public const string PhoneLimitZero = "PHONE_LIMIT_ZERO";
    public const string PhoneIdTaken = "PHONE_ID_TAKEN";
    public const string PhoneKeyTaken = "PHONE_KEY_TAKEN";
    public const string NotYourPhone = "NOT_YOUR_PHONE";
    public const string MembershipRemoved = "MEMBERSHIP_REMOVED";
    public const string OrganisationInactive = "ORGANISATION_INACTIVE";
    public const string NoProfile = "NO_PROFILE";
    public const string NotAPlatformAccount = "NOT_A_PLATFORM_ACCOUNT";
    public const string Deactivated = "DEACTIVATED";
    /// <summary>
    /// The screen tells its cases apart only by these exact strings, so no two members may share a
    /// value.
    /// </summary>
    public const string SignInHeld = "SIGNIN_HELD";
    public const string SetupCodeNotValid = "SETUP_CODE_NOT_VALID";
    public const string SetupCodeUnreadable = "SETUP_CODE_UNREADABLE";
    public const string SetupCodePaused = "SETUP_CODE_PAUSED";
    public const string SetupCodesOff = "SETUP_CODES_OFF";
    /// <summary>
    /// These two refuse a code that belongs to another flow, an invitation or a preparation.
    /// </summary>
    public const string SetupCodeIsInvitation = "SETUP_CODE_IS_INVITATION";
    public const string SetupCodeIsPreparation = "SETUP_CODE_IS_PREPARATION";
    /// <summary>
    /// The screen is told apart whether a carry-over is not valid, too old or could not be read, so
    /// each needs its own word.
    /// </summary>
    public const string CarryOverNotValid = "CARRY_OVER_NOT_VALID";
    public const string CarryOverTooOld = "CARRY_OVER_TOO_OLD";
    public const string CarryOverUnreadable = "CARRY_OVER_UNREADABLE";
    public const string SetUpPassExpired = "SETUP_PASS_EXPIRED";
    public const string PhonePasswordOff = "PHONE_PASSWORD_OFF";
    public const string PhoneOfflineOff = "PHONE_OFFLINE_OFF";
    /// <summary>
    /// The value is in upper snake case like the other codes here.
    /// </summary>
    public const string PhoneOfflineKeyStorage = "PHONE_OFFLINE_KEY_STORAGE";
    public const string BadNamingKey = "BAD_NAMING_KEY";
    public const string BiometricNotAllowed = "BIOMETRIC_NOT_ALLOWED";
    public const string BiometricNotSetUp = "BIOMETRIC_NOT_SET_UP";
    public const string BiometricNotConfirmed = "BIOMETRIC_NOT_CONFIRMED";
}
