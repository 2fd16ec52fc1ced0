namespace Raldalio.Application.DTOs.Management;

using System.Security.Cryptography;

/// <summary>
/// The short reference a crash carries to the ticket.
///
/// Eight characters in two groups of four, the shape a person reads a code
/// off a screen in.
///
/// The alphabet leaves 0, 1, B, I, O and U out, so that characters the eye
/// will not tell apart never appear.
/// </summary>
public static class CrashReference
{
    /// <summary>Thirty characters, and only those.</summary>
    public const string Alphabet = "23456789ACDEFGHJKLMNPQRSTVWXYZ";

    /// <summary>What a reference already in the database is compared against.</summary>
    public static string? Canonical(string? input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return null;
        }

        // Strips spaces, hyphens, dashes, underscores and dots and uppercases, so "abcd efgh" and
        // "ABCD.EFGH" both come out as "ABCDEFGH".
        string key = new(input.Where(c => !char.IsWhiteSpace(c) && c is not '-' and not '–' and not '—' and not '_' and not '.')
                              .Select(char.ToUpperInvariant)
                              .ToArray());

        if (key.Length != 8)
        {
            return null;
        }

        // Lowercase input already passed through uppercasing; an excluded look-alike such as O or
        // 1 rejects the whole input rather than being mapped.
        if (key.Any(c => !Alphabet.Contains(c)))
        {
            return null;
        }

        // The stored form always has a hyphen after four characters, e.g. "ABCD-EFGH".
        return key[..4] + "-" + key[4..];
    }

    /// <summary>A new reference, from the CSPRNG — never from the clock and never from the user.</summary>
    public static string New()
    {
        Span<char> span = stackalloc char[8];
        for (int i = 0; i < span.Length; i++)
        {
            // Each character is drawn uniformly from 30, giving 30^8 possible references.
            span[i] = Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)];
        }
        return $"{span[..4].ToString()}-{span[4..].ToString()}";
    }

    /// <summary>True if the text is the shape of a reference, whether or not it is one in the database.</summary>
    public static bool LooksLikeOne(string? input) => Canonical(input) is not null;
}
