using System.Security.Cryptography;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// Hashes one value of a never-list field under the never-list key.
/// </summary>
/// <exception cref="ObjectDisposedException">
/// The hasher is used after Dispose, which cannot hash under a key already zeroed.
/// </exception>
public sealed class NeverListHasher : KeyedHasher
{
    /// <summary>
    /// A never-list hasher takes only labels under the never-list prefix. It has no file-name form:
    /// its callers use Hash or Matches.
    /// </summary>
    public NeverListHasher(ReadOnlySpan<byte> key) : base(key, HashKeyRole.NeverList)
    {
    }

    /// <summary>
    /// Makes a fresh random key.
    /// </summary>
    public static byte[] GenerateKey() => RandomNumberGenerator.GetBytes(KeySize);
}
