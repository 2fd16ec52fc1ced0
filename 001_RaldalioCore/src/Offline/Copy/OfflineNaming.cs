using System.Security.Cryptography;
using System.Text;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Core.Offline.Copy;

/// <summary>
/// The naming key's id: the keyed file name of a fixed value under the naming-key-id purpose, 32
/// lower-case hex.
/// </summary>
public static class OfflineNamingKeys
{
    public static HashPurpose IdPurpose { get; } = new("naming-key-id");

    /// <summary>
    /// Hashing a fixed value under the key means two keys get the same id only if the key is the
    /// same, and the key itself is never shown.
    /// </summary>
    private const string IdValue = "1";

    /// <summary>
    /// A key's id as this client computes it.
    /// </summary>
    public static string Id(NamingHasher naming)
    {
        ArgumentNullException.ThrowIfNull(naming);

        return naming.FileName(IdPurpose, IdValue);
    }

    /// <summary>
    /// A key's id from the key's own 32 bytes, for a caller that loaded the raw buffer instead of a
    /// <see cref="NamingHasher"/>.
    /// </summary>
    public static string Id(ReadOnlySpan<byte> namingKey)
    {
        // The hasher is disposed as soon as the id is computed.
        using var naming = new NamingHasher(namingKey);
        return Id(naming);
    }

    /// <summary>The 32-hex format every wire field and token field uses.</summary>
    public static bool IsId(string id) => CopyPaths.IsName(id);
}

/// <summary>
/// Account-name normalisation: trim, NFKC, ToLowerInvariant, no other transformation, before the hash.
/// </summary>
/// <remarks>
/// The stored username hash is the keyed hash of these same normalised text under the account-name
/// purpose, as lower-case hex.
/// </remarks>
public static class OfflineUsername
{
    /// <summary>Normalised, or throws ArgumentException when nothing remains once trimmed.</summary>
    public static string Normalise(string username)
    {
        if (!TryNormalise(username, out var normal))
        {
            throw new ArgumentException("A username is text with at least one character that is not white space, and no lone surrogate.", nameof(username));
        }
        return normal;
    }

    /// <summary>
    /// True and <paramref name="normal"/> set when there is something to match; false (and empty) when
    /// the text is null, white space only, or has no NFKC-and-lower-cased form.
    /// </summary>
    public static bool TryNormalise(string? username, out string normal)
    {
        normal = string.Empty;
        if (string.IsNullOrWhiteSpace(username))
        {
            return false;
        }
        var trimmed = username.Trim();
        // Before NormalizationForm.FormKC: .NET raises ArgumentException on an unpaired surrogate,
        // and "nothing to match" is this method's answer for such text.
        if (!SealText.IsWellFormed(trimmed))
        {
            return false;
        }
        try
        {
            // ToLowerInvariant is applied after NFKC, so compatibility forms such as full-width
            // letters fold to the same name before the case change.
            normal = trimmed.Normalize(NormalizationForm.FormKC).ToLowerInvariant();
        }
        catch (ArgumentException)
        {
            // Any text normalisation still refuses is "nothing to match" as well.
            return false;
        }
        // Guards against text that normalises to nothing, so no empty name is ever matched.
        return normal.Length > 0;
    }

    /// <summary>
    /// The keyed username hash for storage: lower-case hex of the keyed hash of the normalised name.
    /// Throws when nothing remains once trimmed.
    /// </summary>
    public static string Hash(NamingHasher hasher, string username)
    {
        ArgumentNullException.ThrowIfNull(hasher);
        return Convert.ToHexStringLower(hasher.Hash(HashPurpose.AccountName, Normalise(username)));
    }

    /// <summary>
    /// True when the text normalises to something and its keyed hash matches <paramref name="storedHash"/>.
    /// A malformed stored hash is false, never a throw.
    /// </summary>
    public static bool Matches(NamingHasher hasher, string username, string? storedHash)
    {
        ArgumentNullException.ThrowIfNull(hasher);
        // 32 hex characters means a 16-byte stored hash, and upper case is refused as it is for
        // names.
        if (!TryNormalise(username, out var normal) || storedHash is null || !HexId.IsLowerHex(storedHash, 32))
        {
            return false;
        }
        var expected = Convert.FromHexString(storedHash);
        try
        {
            return hasher.Matches(HashPurpose.AccountName, normal, expected);
        }
        finally
        {
            // The comparison's copy of the stored hash is scrubbed.
            CryptographicOperations.ZeroMemory(expected);
        }
    }
}
