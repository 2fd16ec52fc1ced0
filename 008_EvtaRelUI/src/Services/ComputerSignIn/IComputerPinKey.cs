/*
 * A key held on this computer that gives out its public key and signs a SHA-256 digest.
 * IsAvailable reports whether it can be used.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.UI.Services.ComputerSignIn;

public interface IComputerPinKey
{
    bool IsAvailable { get; }
    Task<byte[]> EnsurePublicKeyAsync(CancellationToken cancellationToken = default);
    Task<byte[]> SignDigestAsync(byte[] sha256Digest, CancellationToken cancellationToken = default);
}
