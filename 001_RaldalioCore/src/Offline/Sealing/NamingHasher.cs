using System.Security.Cryptography;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// Names sealed files, and compares one with another.
///
/// A natural key - a person's name, an account user's name - hashes under the naming key to the
/// same bytes wherever the same key is held, so two devices give the same record the same file name.
/// </summary>
/// <exception cref="ObjectDisposedException">
/// The hasher is used after Dispose, which cannot hash under a key already zeroed.
/// </exception>
/// <exception cref="ArgumentException">
/// The purpose is not a naming use.
/// </exception>
public sealed class NamingHasher : KeyedHasher
{
	/// <summary>
	/// How many of the 32 bytes of a hash a file is named by.
	/// </summary>
	public const int FileNameBytes = 16;

	/// <summary>
	/// A naming hasher refuses never-list purposes, since the base constructor fixes its role.
	/// </summary>
	public NamingHasher(ReadOnlySpan<byte> key) : base(key, HashKeyRole.Naming)
	{
	}

	/// <summary>
	/// Makes a fresh random key.
	/// </summary>
	public static byte[] GenerateKey() => RandomNumberGenerator.GetBytes(KeySize);

	/// <summary>
	/// Names a file for a natural key. The same value, under the same key, names the same file on
	/// every device.
	/// </summary>
	/// <param name="purpose">
	/// What the name is OF, whose label is part of the hashed message so no two uses collide: a
	/// person's name, an account user's name, or a table row match-item.
	/// </param>
	/// <param name="value">
	/// The natural key itself.
	/// </param>
	/// <returns>
	/// The first FileNameBytes bytes of the hash, in lower-case hex.
	/// </returns>
	public string FileName(HashPurpose purpose, string value)
		=> Convert.ToHexStringLower(Hash(purpose, value).AsSpan(0, FileNameBytes));
}
