using System.Security.Cryptography;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// HMAC-SHA256 over a purpose label and a value, under a key held in memory.
///
/// A different key is a different way of hashing, and each hasher takes only purposes of its own
/// kind of key.
/// </summary>
public abstract class KeyedHasher : IDisposable
{
	/// <summary>
	/// A key is this many bytes.
	/// </summary>
	public const int KeySize = 32;

	/// <summary>
	/// A hash is this many bytes.
	/// </summary>
	public const int HashSize = 32;

	/// <summary>
	/// The key, copied from the caller and set to zero on Dispose.
	/// </summary>
	private readonly byte[] _key;

	private bool _disposed;
	private readonly object _gate = new();

	/// <summary>
	/// Records the key and the kind of key it is.
	/// </summary>
	/// <param name="key">
	/// Must be 32 bytes.
	/// </param>
	private protected KeyedHasher(ReadOnlySpan<byte> key, HashKeyRole role)
	{
		// The length is checked before the copy, so a hasher never holds a short or long key.
		if (key.Length != KeySize)
			throw new ArgumentException($"A hash key is {KeySize} bytes.", nameof(key));

		// The key is copied so that zeroing it in Dispose touches only this hasher's own copy,
		// never the caller's buffer.
		_key = key.ToArray();
		Role = role;
	}

	/// <summary>
	/// Returns what this key is for, which the hasher checks against the purpose on each hash.
	/// </summary>
	public HashKeyRole Role { get; }

	/// <summary>
	/// Hashes a value under this key, in its own use.
	/// </summary>
	/// <returns>
	/// An HMAC-SHA256: 32 bytes.
	/// </returns>
	/// <param name="purpose">
	/// The use, and so which of the two kinds of key this hasher must hold - a never-list base under
	/// the never-list key, a name under a naming key.
	/// </param>
	public byte[] Hash(HashPurpose purpose, string value)
	{
		if (purpose.Label == null)
			throw new ArgumentException("The purpose has no label.", nameof(purpose));
		// This check keeps names and never-list bases from being made under one key, so a hash of
		// one kind can never be matched against the other.
		if (purpose.Role != Role)
			throw new ArgumentException(
				purpose.Role == HashKeyRole.NeverList
					? "A never-list base is made only under the server's never-list key, never under a naming key."
					: "A name is made only under a device's naming key, never under the never-list key.",
				nameof(purpose));
		ArgumentNullException.ThrowIfNull(value);
		// A lone surrogate has no UTF-8, so encoding it would change the bytes hashed without telling
		// anyone. Only well-formed text is hashed.
		if (!SealText.IsWellFormed(value))
			throw new ArgumentException("The value holds a lone surrogate.", nameof(value));

		// The label is validated to hold no newline, so joining the label and the value with one
		// keeps every pair of purpose and value apart.
		byte[] message = SealText.StrictUtf8.GetBytes(purpose.Label + "\n" + value);
		try
		{
			// The check and the hash happen under the same lock as Dispose, so the key cannot be
			// zeroed partway through a hash.
			lock (_gate)
			{
				ObjectDisposedException.ThrowIf(_disposed, this);
				return HMACSHA256.HashData(_key, message);
			}
		}
		finally
		{
			// The message holds the value in plain bytes, so it is zeroed whatever happens,
			// including when the hasher is disposed.
			CryptographicOperations.ZeroMemory(message);
		}
	}

	/// <summary>
	/// Returns whether a value hashes to these bytes, without leaking how many came right.
	/// </summary>
	public bool Matches(HashPurpose purpose, string value, ReadOnlySpan<byte> expected)
		=> CryptographicOperations.FixedTimeEquals(Hash(purpose, value), expected);

	/// <summary>
	/// Returns this hasher's key to zero and refuses any later hash, which throws
	/// ObjectDisposedException rather than quietly answering under a dead key.
	/// </summary>
	public void Dispose()
	{
		lock (_gate)
		{
			if (_disposed)
				return;
			_disposed = true;
			// Once zeroed, the key stays zero, and _disposed makes sure no later hash runs under
			// it.
			CryptographicOperations.ZeroMemory(_key);
		}
	}
}
