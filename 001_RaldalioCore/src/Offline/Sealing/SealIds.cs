/*
 * Names keys by fixed-length bytes kept as lower-case hex, so two ids match by ordinal string
 * comparison. A value is built only through FromBytes, which checks the length and hex-encodes, or
 * through TryParse and Parse, which pass text through HexId. Any non-empty value therefore holds
 * exactly twice Size lower-case hex characters, and the default value holds null and names no key.
 * SealText supplies the strict UTF-8 encoding that sealed and hashed texts go through, and
 * HexId.IsLowerHex backs both parsers.
 */
namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// Names a key by 16 bytes, written as 32 lower-case hex characters. The default value names none.
/// </summary>
public readonly struct SealKeyId : IEquatable<SealKeyId>
{
    /// <summary>
    /// 16 bytes, so the parsed and printed forms are 32 characters.
    /// </summary>
    public const int Size = 16;

    /// <summary>
    /// Null only in the default value; otherwise always Size * 2 lower-case hex, since only
    /// FromBytes and TryParse set it.
    /// </summary>
    private readonly string? _hex;

    private SealKeyId(string? hex) => _hex = hex;

    public bool IsEmpty => _hex is null;

    public static SealKeyId FromBytes(ReadOnlySpan<byte> bytes)
    {
        if (bytes.Length != Size)
            throw new ArgumentException($"A key id is {Size} bytes.", nameof(bytes));

        // Lower-case output matches what TryParse accepts, so an id made from bytes equals the
        // same id parsed from text.
        return new SealKeyId(Convert.ToHexStringLower(bytes));
    }

    public static SealKeyId Parse(string? hex)
    {
        if (!TryParse(hex, out var id))
            throw new FormatException($"A key id is {Size * 2} lower-case hex characters.");

        return id;
    }

    public static bool TryParse(string? hex, out SealKeyId id)
    {
        id = default;

        // Upper-case hex is rejected rather than folded, which keeps one spelling per key and lets
        // Equals compare ordinally.
        if (!HexId.IsLowerHex(hex, Size)) return false;

        id = new SealKeyId(hex);
        return true;
    }

    public void WriteTo(Span<byte> destination)
    {
        if (_hex is null)
            throw new InvalidOperationException("An empty key id names no key.");

        if (destination.Length < Size)
            throw new ArgumentException($"A key id needs {Size} bytes.", nameof(destination));

        // Decodes the hex on each call and writes exactly Size bytes at the start, leaving any
        // further bytes of a larger destination untouched.
        Convert.FromHexString(_hex).CopyTo(destination);
    }

    /// <summary>
    /// Two default values compare equal, since both hold null.
    /// </summary>
    public bool Equals(SealKeyId other) => string.Equals(_hex, other._hex, StringComparison.Ordinal);
    public override bool Equals(object? obj) => obj is SealKeyId id && Equals(id);
    public override int GetHashCode() => _hex is null ? 0 : StringComparer.Ordinal.GetHashCode(_hex);
    /// <summary>
    /// An empty id prints as an empty string, which no valid id can produce.
    /// </summary>
    public override string ToString() => _hex ?? string.Empty;

    public static bool operator ==(SealKeyId left, SealKeyId right) => left.Equals(right);
    public static bool operator !=(SealKeyId left, SealKeyId right) => !left.Equals(right);
}

/// <summary>
/// Names a public key by 32 bytes, written as 64 lower-case hex characters. The default value names none.
/// </summary>
public readonly struct PublicKeyId : IEquatable<PublicKeyId>
{
    /// <summary>
    /// 32 bytes, 64 characters, and otherwise the same rules as SealKeyId.
    /// </summary>
    public const int Size = 32;

    private readonly string? _hex;

    private PublicKeyId(string? hex) => _hex = hex;

    public bool IsEmpty => _hex is null;

    public static PublicKeyId FromBytes(ReadOnlySpan<byte> bytes)
    {
        if (bytes.Length != Size)
            throw new ArgumentException($"A public key id is {Size} bytes.", nameof(bytes));

        return new PublicKeyId(Convert.ToHexStringLower(bytes));
    }

    public static PublicKeyId Parse(string? hex)
    {
        if (!TryParse(hex, out var id))
            throw new FormatException($"A public key id is {Size * 2} lower-case hex characters.");

        return id;
    }

    public static bool TryParse(string? hex, out PublicKeyId id)
    {
        id = default;

        if (!HexId.IsLowerHex(hex, Size)) return false;

        id = new PublicKeyId(hex);
        return true;
    }

    public void WriteTo(Span<byte> destination)
    {
        if (_hex is null)
            throw new InvalidOperationException("An empty public key id names no key.");

        if (destination.Length < Size)
            throw new ArgumentException($"A public key id needs {Size} bytes.", nameof(destination));

        Convert.FromHexString(_hex).CopyTo(destination);
    }

    public bool Equals(PublicKeyId other) => string.Equals(_hex, other._hex, StringComparison.Ordinal);
    public override bool Equals(object? obj) => obj is PublicKeyId id && Equals(id);
    public override int GetHashCode() => _hex is null ? 0 : StringComparer.Ordinal.GetHashCode(_hex);
    public override string ToString() => _hex ?? string.Empty;

    public static bool operator ==(PublicKeyId left, PublicKeyId right) => left.Equals(right);
    public static bool operator !=(PublicKeyId left, PublicKeyId right) => !left.Equals(right);
}

/// <summary>
/// Holds the encoding that CopyHashes uses to turn signed texts into bytes before hashing.
/// </summary>
internal static class SealText
{
    /// <summary>
    /// UTF-8 without a byte order mark that throws on text it cannot encode instead of substituting.
    /// </summary>
    public static readonly System.Text.UTF8Encoding StrictUtf8 = new(false, throwOnInvalidBytes: true);

    /// <summary>Whether the text can be sealed at all.</summary>
    public static bool IsWellFormed(string? text)
    {
        try
        {
            _ = StrictUtf8.GetByteCount(text);
            return true;
        }
        catch (System.Text.EncoderFallbackException)
        {
            return false;
        }
    }
}

/// <summary>Checks text for lower-case hex of a given byte length.</summary>
internal static class HexId
{
    public static bool IsLowerHex(string? text, int bytes)
    {
        // Checks the length first, so for 16 bytes anything but 32 characters fails before any
        // character is read.
        if (text is null || text.Length != bytes * 2) return false;

        foreach (var c in text)
            if (c is not (>= '0' and <= '9' or >= 'a' and <= 'f')) return false;

        return true;
    }
}
