namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// Request payload for device enrolment with public keys and posture snapshot.
/// Contains the device's Ed25519 signing key (PEM), PIN key (PEM), machine name, hardware posture, and client version.
/// Server responds with assigned DeviceId and sealing key for mailbox encryption.
/// </summary>
/// <param name="DeviceSigningKey">Ed25519 signing public key in PEM format.</param>
/// <param name="PinKeyPublic">Curve25519 public key in PEM format for PIN encryption.</param>
/// <param name="MachineName">Windows machine hostname.</param>
/// <param name="Posture">Hardware/OS security posture snapshot.</param>
/// <param name="ClientVersion">Agent version (e.g., "0.2.0").</param>
/// <param name="NamingKey">Optional key for HIM to decrypt the naming-residual field of QA review requests.</param>
public sealed record EnrolDeviceRequest(
    string DeviceSigningKey,
    string PinKeyPublic,
    string MachineName,
    OfflinePostureDto Posture,
    string ClientVersion,
    string? NamingKey = null);
