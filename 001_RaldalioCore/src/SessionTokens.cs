using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core;

// What a sitting puts in the sign-in cookie, and what stays in the register.
//
// Keeping the two the same meant one did for the other. So the register keeps a hash: the first
// 16 bytes of the SHA-256 of the cookie's text, read as a GUID whose version nibble is set to 8.
// A token from NewGuid never carries that nibble, so a stored hash and a token can be told apart
// by reading it.
public static class SessionTokens
{
    // The nibble a stored hash carries. ParseExact reads the same for lower and upper case,
    // so which case a stored hash ends up in decides nothing about whether a lookup finds it.
    public const char StoredVersion = '8';

    // The value a new sitting puts on the cookie.
    public static Guid NewToken() => Guid.NewGuid();

    // The register's name for a sitting, given the cookie's value: the hash's first 16 bytes as
    // 32 hex digits, with the version nibble replaced by StoredVersion.
    public static Guid Stored(Guid token)
    {
        // SHA-256 always yields 32 bytes; only the first 16 are kept, exactly a GUID's width.
        Span<byte> hash = stackalloc byte[32];
        SHA256.HashData(
            Encoding.ASCII.GetBytes(token.ToString("D")),  // unbraced, which is the form a stored Guid round-trips through
            hash);

        // Thirty-two lower-case hex digits, the "N" form ParseExact expects below.
        var chars = Convert.ToHexStringLower(hash[..16]).ToCharArray();
        // Index 12 of the "N" form is the digit shown at index 14 of the "D" form, where IsStored
        // looks, because the "D" form adds a hyphen after digits 8 and 12.
        chars[12] = StoredVersion;
        // The same token always gives the same stored id, so a lookup by cookie can recompute it.
        return Guid.ParseExact(chars, "N");
    }

    // Whether an id is a stored hash rather than a token: the stored form always carries
    // StoredVersion where the displayed form shows the version nibble, so a reader can tell
    // the two apart - a token row still in the table when a release turned this on - by
    // reading nothing but that.
    public static bool IsStored(Guid id) => id.ToString("D")[14] is '8';

    // The register's value for a cookie value, as text. Null when the text is not a GUID at all.
    public static string? StoredText(string token) =>
        Guid.TryParse(token, out var id) ? Stored(id).ToString("D") : null;
}
