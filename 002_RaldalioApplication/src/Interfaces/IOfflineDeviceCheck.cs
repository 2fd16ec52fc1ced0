using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Challenge/check called BEFORE there is an account.
/// The caller is an anonymous device holding a BareUserKey and nothing else: the usual gate is
/// "logged in → user_account_id set → that account's organisation live", and a device has no
/// organisation, so the service — not the controller pipeline — decides.
/// VIEW for a device, never before it (additional model): anonymous, so the controller excludes
/// this interface from the IView-applying filter on its [DeviceExchange].
/// </summary>
public interface IOfflineDeviceCheck
{
    /// <summary>
    /// Issues a challenge to a device that has no account yet; the answer feeds the signed check
    /// below.
    /// </summary>
    Task<OfflineOutcome<DeviceChallengeResponse>> ChallengeAsync(Guid deviceId, CancellationToken ct = default);

    /// <summary>
    /// The device answers the challenge with a signed request; the service, not the controller
    /// pipeline, decides the outcome because there is no organisation to gate on.
    /// </summary>
    Task<OfflineOutcome<DeviceCheckResponse>> CheckAsync(Guid deviceId, SignedDeviceRequest request, CancellationToken ct = default);
}
