namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// Response payload after successfully replacing a device's PIN key.
/// Returned after PIN-based recovery to confirm the new key has been registered.
/// </summary>
/// <param name="DeviceId">The DeviceId for which the PIN key was replaced.</param>
/// <param name="Status">Confirmation status ("PinKeyReplaced").</param>
/// <param name="ServerUtc">Server UTC time at replacement (for clock skew calculation).</param>
public sealed record PinKeyReplacedResponse(
    Guid DeviceId,
    string Status,
    DateTime ServerUtc);
