namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Where a password reset code goes.
/// </summary>
public enum PasswordResetChannel
{
    /// <summary>To the address on the account.</summary>
    Email = 0,

    /// <summary>
    /// To the mobile on the account.
    /// </summary>
    Text = 1,
}
