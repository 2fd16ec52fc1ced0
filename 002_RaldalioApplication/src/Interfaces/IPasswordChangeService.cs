using Raldalio.Application.DTOs.Auth;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Changing a password on the account, and moving the gate the offline copy
/// answers to. The offline copy of any
/// computer answers to the password an hour later, a stolen computer for a
/// week, so the password can be changed wherever and whatever is doing the
/// work. The server is asked about nothing here; it keeps a count of the
/// changes (dbo.PasswordChangeStamp) so a change made on another computer
/// reaches this one next time it syncs.
/// </summary>
public interface IPasswordChangeService
{
    /// <summary>
    /// Takes no session or cancellation token, unlike the passkey calls. Whatever identifies the
    /// account has to come from the request or from the service's own context.
    /// </summary>
    Task<ChangePasswordResponse> ChangePasswordAsync(ChangePasswordRequest request);
}
