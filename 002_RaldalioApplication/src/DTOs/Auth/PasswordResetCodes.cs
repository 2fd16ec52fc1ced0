namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// The words a password reset is refused with — what the page decides how
/// to say it by.
/// </summary>
public static class PasswordResetCodes
{
    /// <summary>Too many tries; the reset is held back for a while.</summary>
    public const string Paused = "RESET_PAUSED";

    /// <summary>The code is not the right one.</summary>
    public const string WrongCode = "RESET_WRONG_CODE";

    /// <summary>The reset has to be started again.</summary>
    public const string StartAgain = "RESET_START_AGAIN";
}
