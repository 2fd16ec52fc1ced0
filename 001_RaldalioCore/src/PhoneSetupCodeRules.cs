using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core;

/// <summary>
/// The short code that lets a phone be set up for one site.
///
/// It is kept beside its site, can be put into a QR code, and lasts as many
/// hours as the site's owner has chosen from <see cref="HourChoices"/>.
/// </summary>
public static class PhoneSetupCodeRules
{
    /// <summary>No 0/O, 1/I/L: the code is read off a screen and typed.</summary>
    public const string Alphabet = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";

    /// Eight characters.
    public const int Length = 8;

    /// <summary>
    /// The text put in front of the code in a QR code, so the page can find
    /// the part that matters.
    /// </summary>
    public const string QrPrefix = "RALDALIO-PHONE:";

    /// <summary>
    /// How many hours a code lasts when nothing else has been chosen.
    /// </summary>
    public const int SeedHours = 48;

    /// The hours an owner may choose a code to last.
    public static IReadOnlyList<int> HourChoices { get; } = [1, 4, 24, 48, 72, 168, 336];

    /// <summary>How long a set-up pass lasts.</summary>
    public static readonly TimeSpan SetUpPassLife = TimeSpan.FromMinutes(30);

    /// <summary>
    /// A new code: <see cref="Length"/> characters drawn at random from
    /// <see cref="Alphabet"/>.
    /// </summary>
    public static string Make()
    {
        // This picks each of the 8 characters uniformly from 31 symbols, giving 31^8, roughly
        // 8.5e11, possible codes.
        return RandomNumberGenerator.GetString(Alphabet, Length);
    }

    /// <summary>
    /// Whatever somebody typed, reduced to exactly what was saved, or
    /// <see langword="null"/>.
    ///
    /// The <see cref="QrPrefix"/> comes off first, spaces and dashes are
    /// skipped, and letters are taken in either case.
    /// </summary>
    public static string? Normalise(string? typed)
    {
        // The length limit is checked on the raw text, before trimming, so a code padded past 64
        // characters is rejected even if it is otherwise valid.
        if (string.IsNullOrWhiteSpace(typed) || typed.Length > 64)
        {
            return null;
        }

        var s = typed.Trim();

        if (s.StartsWith(QrPrefix, StringComparison.OrdinalIgnoreCase))
        {
            s = s[QrPrefix.Length..];
        }

        var sb = new StringBuilder(Length);

        foreach (var c in s)
        {
            // Group marks a code may be typed with. None of them is in the
            // alphabet, so none of them could be part of a code.
            switch (c)
            {
                // These are the ASCII hyphen and the Unicode hyphen and dash characters from
                // U+2010 to U+2014, which keyboards and autocorrect may put in.
                case ' ' or '-' or '\u2010' or '\u2011' or '\u2012' or '\u2013' or '\u2014':
                    continue;
            }

            // Upper case, and only what the code is drawn from.
            var upper = char.ToUpperInvariant(c);

            if (Alphabet.IndexOf(upper) < 0) return null;

            sb.Append(upper);
        }

        // Input like "abcd-efgh" gives 8 characters and passes, while 7 or 9 characters are
        // rejected.
        if (sb.Length != Length)
        {
            return null;
        }

        return sb.ToString();
    }

    /// <summary>The code as it is quoted to everybody: two groups of four.</summary>
    public static string Format(string code)
    {
        // Anything that is not 8 characters long is returned unchanged instead of being split.
        if (code.Length != Length)
        {
            return code;
        }

        return code[..4] + "-" + code[4..];
    }

    /// <summary>The text a site puts into its QR code.</summary>
    public static string QrText(string code)
    {
        return QrPrefix + code;
    }

    /// <summary>
    /// Constant-time comparison of two equal-length ASCII codes, so a wrong
    /// guess is not answered one character faster than a bad start.
    ///
    /// Called only once the two are the same length, which
    /// <see cref="Normalise"/> guarantees of the one typed.
    /// </summary>
    public static bool Same(string a, string b)
    {
        // FixedTimeEquals returns false straight away when the lengths differ, so the time it
        // takes reveals a difference in length but not in content.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(a),
            Encoding.ASCII.GetBytes(b));
    }

    /// <summary>
    /// The owner's setting as it applies: a stored value that is one of
    /// <see cref="HourChoices"/>, otherwise <see cref="SeedHours"/>.
    /// </summary>
    public static int Hours(int? stored)
    {
        // Null, zero, negative and unlisted values all fall back to 48 hours.
        if (stored is { } h && HourChoices.Contains(h))
        {
            return h;
        }

        return SeedHours;
    }

    /// <summary>How long a code is good for, in words, for the sentences on the page.</summary>
    public static string Label(int hours)
    {
        // The first matching arm wins. 48, 72 and 168 fall into the later arms: 48 gives "2 days",
        // 72 gives "3 days", and 36 gives "36 hours".
        return hours switch
        {
            1 => "1 hour",
            24 => "1 day",
            168 => "1 week",
            336 => "2 weeks",
            _ when hours < 24 => $"{hours} hours",
            _ => hours % 24 == 0 ? $"{hours / 24} days" : $"{hours} hours",
        };
    }
}

/// <summary>
/// What a site's owner has chosen the set-up gates to demand.
/// </summary>
public sealed record PhoneSetupSettings(
    bool CodesOn, int CodeHours, bool CodeEmail, bool CodeText, bool CodeQr, bool CodeSelf,
    bool PasswordOn)
{
    /// <summary>
    /// What a site that has never been asked records: everything on, and
    /// codes lasting <see cref="PhoneSetupCodeRules.SeedHours"/>.
    /// </summary>
    public static PhoneSetupSettings Seed { get; } = new(
        CodesOn: true,
        CodeHours: PhoneSetupCodeRules.SeedHours,
        CodeEmail: true,
        CodeText: true,
        CodeQr: true,
        CodeSelf: true,
        PasswordOn: true);

    /// <summary>
    /// The typed form of stored values, each missing one taken from
    /// <see cref="Seed"/> and the hours through
    /// <see cref="PhoneSetupCodeRules.Hours"/>.
    /// </summary>
    public static PhoneSetupSettings From(
        bool? codesOn, int? codeHours, bool? codeEmail, bool? codeText, bool? codeQr, bool? codeSelf,
        bool? passwordOn)
    {
        // Only the hours are checked against the allowed choices. Each stored boolean is used as
        // it is, falling back to Seed only when it is null.
        return new PhoneSetupSettings(
            CodesOn: codesOn ?? Seed.CodesOn,
            CodeHours: PhoneSetupCodeRules.Hours(codeHours),
            CodeEmail: codeEmail ?? Seed.CodeEmail,
            CodeText: codeText ?? Seed.CodeText,
            CodeQr: codeQr ?? Seed.CodeQr,
            CodeSelf: codeSelf ?? Seed.CodeSelf,
            PasswordOn: passwordOn ?? Seed.PasswordOn);
    }

    /// <summary>
    /// Whether a phone can be set up at all under these: through either
    /// gate, code or password.
    /// </summary>
    public bool HasAWayIn => CodesOn || PasswordOn;
}
