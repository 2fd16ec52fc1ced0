namespace Raldalio.Client.Offline;

/// <summary>The device's signature over one request — nonce, signing time and the
/// signature itself — carried unchanged in the request headers.</summary>
public sealed record DeviceRequestSignature(string Nonce, string SignedAt, string Signature);
