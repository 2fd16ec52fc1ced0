namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// The words a phone switch is refused with, kept in one place rather than
/// being read off the wire format.
/// </summary>
public static class PhoneSwitchCodes
{
    /// <summary>
    /// Bare words like this one have no prefix, so they must stay distinct from the codes used
    /// elsewhere.
    /// </summary>
    public const string AlreadyOpen = "ALREADY_OPEN";

    public const string NotPhoneSession = "NOT_PHONE_SESSION";
}
