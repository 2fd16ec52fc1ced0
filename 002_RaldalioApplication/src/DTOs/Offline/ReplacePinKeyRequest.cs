namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// Request payload for replacing a device's PIN key.
/// Contains only the new Curve25519 public key in PEM format.
/// </summary>
/// <param name="PinKeyPublic">Curve25519 public key in PEM format for PIN encryption.</param>
public sealed record ReplacePinKeyRequest(string PinKeyPublic);
