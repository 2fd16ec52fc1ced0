/*
 * Holds the text a person is shown when a passkey sign-in is refused. There is one string for each
 * name in PasskeyCodes, plus PasswordNeeded, which has no code there.
 */
namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Short messages for why a passkey sign-in is refused.
/// </summary>
public static class PasskeyWords
{
    public const string Unknown =
        "Raldalio does not know this passkey. Sign in with your password, then add a passkey again in Settings.";

    public const string OptionsEnded =
        "That took too long. Try again.";

    public const string NotConfirmed =
        "That passkey could not be checked. Try again, or sign in with your password.";

    /// <summary>
    /// The limit of 10 is a literal in this text and not read from any setting, so changing the
    /// passkey limit means changing this message as well.
    /// </summary>
    public const string TooMany =
        "You already have 10 passkeys. Turn one off in Settings before adding another.";

    public const string NotSetUp =
        "Passkeys are not ready on this server yet. Sign in with your password.";

    public const string PasswordNeeded =
        "Sign in with your password first, then add a passkey straight away.";

    public const string KeyOff =
        "Your position cannot sign in with a passkey. Sign in with your password. An administrator can change this in Admin, Positions.";
}
