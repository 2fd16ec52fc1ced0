/*
 * Signs a SHA-256 digest and reports, through PublicKeyId, which key signed it.
 */
namespace Raldalio.Core.Offline.Sealing;

public interface ISigner
{
    PublicKeyId PublicKeyId { get; }
    byte[] SignHash(ReadOnlySpan<byte> sha256Digest);
}
