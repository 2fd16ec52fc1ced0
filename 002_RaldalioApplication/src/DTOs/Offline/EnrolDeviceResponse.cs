namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// Response payload for device enrolment, containing globally unique DeviceId and sealing key.
/// DeviceId is returned as UUID; Status is "PendingApproval" until an admin approves the enrolment.
/// </summary>
/// <param name="DeviceId">Server-assigned globally unique device identifier (UUID).</param>
/// <param name="Status">Enrolment status ("PendingApproval", "Approved", or "Revoked").</param>
/// <param name="SealingKeyPublic">Curve25519 public key in PEM format for encrypting mailbox requests.</param>
/// <param name="ServerUtc">Server UTC time at enrolment (for clock skew calculation).</param>
public sealed record EnrolDeviceResponse(
    Guid DeviceId,
    string Status,
    string SealingKeyPublic,
    DateTime ServerUtc);
