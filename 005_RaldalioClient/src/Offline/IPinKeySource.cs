using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline;

/// <summary>
/// The per-account key a signing flow pins: which one is current (the RSA
/// public half).
/// </summary>
public interface IPinKeySource
{
    /// <summary>
    /// This account's key bits, or <c>null</c> to sign with the device key
    /// alone.
    /// </summary>
    Task<RsaPublicKey?> CurrentAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}

/// <summary>
/// Never pins.
/// </summary>
public sealed class NoPinKeySource : IPinKeySource
{
    /// <summary>
    /// Null tells the signing flow to sign with the device key alone.
    /// </summary>
    public Task<RsaPublicKey?> CurrentAsync(OfflineAccount account, CancellationToken cancellationToken = default) => Task.FromResult<RsaPublicKey?>(null);
}
