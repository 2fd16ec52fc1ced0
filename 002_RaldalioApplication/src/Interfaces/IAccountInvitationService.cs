/*
 * Contract for one user's account invitation, keyed by user id. It reads the invitation's state,
 * sends it over a named channel (one overload also takes AppTicks), cancels it, or ensures the
 * user is invited and returns an unnamed bool and string pair. Every call can be cancelled.
 */
using System.Threading.Tasks;
using System.Threading;
using Raldalio.Application.DTOs.Access;
using Raldalio.Core.Access;

namespace Raldalio.Application.Interfaces;

public interface IAccountInvitationService
{
    Task<InvitationStateDto> StateAsync(int userId, CancellationToken ct = default);
    Task<SendInvitationResultDto> SendAsync(int userId, string channel, CancellationToken ct = default);
    Task<SendInvitationResultDto> SendAsync(int userId, string channel, AppTicks apps, CancellationToken ct = default);
    Task<bool> CancelAsync(int userId, CancellationToken ct = default);
    Task<(bool, string)> EnsureInvitedAsync(int userId, CancellationToken ct = default);
}
