/*
 * Decrypts ciphertext with the key that PublicKeyId names.
 */
namespace Raldalio.Core.Offline.Sealing;

public interface IKeyUnwrapper
{
    PublicKeyId PublicKeyId { get; }
    byte[] Decrypt(ReadOnlySpan<byte> ciphertext);
}
