/*
 * Holds the text a person is shown when a computer sign-in is refused. Six names match a code in
 * ComputerSignInCodes. PasswordNeeded, ViewingAs, PinRefused and KeyUnreadable have no code of the
 * same name there.
 */
namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Short messages for why a computer sign-in is refused.
/// </summary>
public static class ComputerSignInWords
{
    public const string Unknown =
        "Raldalio does not know this sign-in. Sign in with your password.";

    /// <summary>
    /// The 30 days is written into this text and not read from anywhere, so a change to the lease
    /// length needs this message edited too.
    /// </summary>
    public const string LeaseEnded =
        "It has been 30 days since you signed in with your password on this computer. Sign in with your password, and your PIN works again.";

    public const string HelloKeyOff =
        "Your position cannot sign in with Windows Hello. Sign in with your password. An administrator can change this in Admin, Positions.";

    public const string NotYours =
        "This sign-in belongs to somebody else. Sign in with your own password.";

    public const string Unreadable =
        "That request could not be read. Try again.";

    public const string IdTaken =
        "That sign-in could not be set up. Try again.";

    public const string PasswordNeeded =
        "Sign in with your password on this computer first, then set this up straight away.";

    public const string ViewingAs =
        "This cannot be set up while you are viewing as somebody else.";

    /// <summary>
    /// The PIN rule is spelled out here as fixed words, so it has to be kept in step with whatever
    /// checks a PIN.
    /// </summary>
    public const string PinRefused =
        "A PIN is 5 digits, and not an easy run such as 12345.";

    public const string KeyUnreadable =
        "This computer's key could not be read. Sign in with your password.";
}
