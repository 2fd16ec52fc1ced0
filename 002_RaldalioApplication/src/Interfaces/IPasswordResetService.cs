using Raldalio.Application.DTOs.Auth;

namespace Raldalio.Application.Interfaces;

/// <summary>stages 45 and 46: a code sent to a chosen channel, then the
/// password set, and the reason for ignoring the policy on file so that
/// an exception is a thing written down.
///
/// Sessions live in one process. A restart while one is waiting loses it,
/// which costs the account one fresh request after a rare failure. OTP
/// codes are hashed and attempt-limited wherever they are kept.</summary>
public interface IPasswordResetService
{
    /// <summary>Stores the code locked to its channel and the address
    /// the server looked up itself. Refuses what it cannot send to and
    /// says when that channel is down. Throws on an unknown account.
    /// Always queues the mail channel.</summary>
    StartPasswordResetResponse Start(StartPasswordResetRequest request, string address);

    /// <summary>Sets the password. One use, merely expiring on a wrong
    /// code. The ignored doctrine reason goes on the audit trail.</summary>
    Task<FinishPasswordResetResponse> FinishAsync(FinishPasswordResetRequest request, string address);

    /// <summary>Staff-initiated reset: sends the account's code to the
    /// channel the USER chose once, when they started it, in place of the
    /// passkey or password they lost. ONE resend only per start, on any
    /// channel; a second non-email use is a permission (tasks 111, 124),
    /// asked of and granted by payroll; email always works and needs no
    /// permission. The gentle reminder fires when the last use is three or
    /// more days old (on the next use after 72h). Across users it is
    /// open-source. The user picks where the code lands, one channel only,
    /// in their own app; staff cannot. They read it to the user over the
    /// phone or in person. Logged with who sent it, which channel was
    /// used, and whether it was resent, never the code.</summary>
    Task<SendResetCodeResultDto> SendForAccountAsync(Guid accountId, PasswordResetChannel channel, string sentBy,
        CancellationToken ct = default);
}
