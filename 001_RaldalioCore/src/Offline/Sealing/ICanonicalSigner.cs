/*
 * A signer that also signs canonical UTF-8 bytes directly, not only a SHA-256 digest.
 */
namespace Raldalio.Core.Offline.Sealing;

public interface ICanonicalSigner : ISigner
{
    byte[] SignCanonical(ReadOnlySpan<byte> canonicalUtf8);
}
