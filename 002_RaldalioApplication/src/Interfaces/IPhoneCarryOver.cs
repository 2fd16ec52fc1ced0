using Raldalio.Application.DTOs.Auth;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Moving a phone that is already working onto a new one.
/// The carried password, the refusal two people in one day are told to explain,
/// and the service's details the new phone is to be shown.
/// </summary>
public interface IPhoneCarryOver
{
    /// <summary>No state. No error. Refusal is the phone answer, not a fault: the person
    /// explains it themself rather than deleting anything.</summary>
    Task<PhoneOutcome<PhoneSetupCodeResponse>> CarryOverAsync(int oldUserId, string oldDeviceId, string? address,
        CancellationToken ct = default);
}
