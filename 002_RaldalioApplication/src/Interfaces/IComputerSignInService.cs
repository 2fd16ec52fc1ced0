using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// A desktop computer signing in for offline use through the phone.
/// </summary>
public interface IComputerSignInService
{
    /// <summary>A challenge for this computer.</summary>
    Task<PhoneOutcome<PhoneChallengeResponse>> ChallengeAsync(Guid id, DeviceCheckSession session, CancellationToken ct = default);

    /// <summary>Sets up this computer.</summary>
    Task<PhoneOutcome<ComputerSetUpResponse>> SetUpAsync(Guid id, SignedDeviceRequest request, CancellationToken ct = default);

    /// <summary>Signs a staff member in on this computer.</summary>
    Task<PhoneOutcome<ComputerSignInResponse>> SignInAsync(Guid id, SignedDeviceRequest request, string userAgent, CancellationToken ct = default);

    /// <summary>Renews a sign-in.</summary>
    Task<PhoneOutcome<ComputerRenewedResponse>> RenewAsync(Guid id, SignedDeviceRequest request, CancellationToken ct = default);

    /// <summary>Takes a staff member off this computer.</summary>
    Task<PhoneOutcome<ComputerRemovedResponse>> RemoveAsync(Guid id, SignedDeviceRequest request, CancellationToken ct = default);
}
