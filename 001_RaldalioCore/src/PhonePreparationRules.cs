using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core;

/// <summary>
/// Preparing one phone for one person: the code that says which phone it
/// is, the private token the preparation is reached by, and the six-digit
/// key emailed to the person.
///
/// Every constant and sentence both sides of the screen have to agree on is
/// named here once.
/// </summary>
public static class PhonePreparationRules
{
    /// <summary>How long a preparation lasts.</summary>
    public static readonly TimeSpan Life = TimeSpan.FromDays(7);

    /// The text inside the QR code, before the code itself.
    public const string QrPrefix = "RALDALIO-PREPARE:";

    /// <summary>A key is six digits.</summary>
    public const int KeyLength = 6;

    /// <summary>
    /// KeyTries and KeySends are limits that code outside this file has to enforce.
    /// </summary>
    public const int KeyTries = 5;

    public const int KeySends = 6;

    /// <summary>How long a key works for.</summary>
    public static readonly TimeSpan KeyLife = TimeSpan.FromMinutes(15);

    public const string CodeNotValid = "That code does not prepare a phone. Ask for a new one.";
    public const string Gone = "This phone is no longer prepared for anyone. Hand it back to whoever gave it to you.";
    public const string NoPersonalEmail = "There is no personal email on your record to send your key to. Ask your manager to add it, then try again.";
    /// <summary>
    /// This sentence assumes each new send replaces the key before it.
    /// </summary>
    public const string KeyWrong = "That key is not right. Use the key in the newest email: sending again replaces the one before.";
    public const string KeyUsedUp = "That key no longer works. Send a new one.";
    public const string EmailHasAccount = "That email already has an Raldalio account. Ask your manager to correct the personal email on your record.";
    public const string TooManySends = "Too many keys have been sent. Ask your manager to prepare this phone again.";
    public const string Unavailable = "Raldalio cannot be reached. Check the phone has signal, then try again.";
    public const string NotYourEmail = "Not your email? Ask your manager to correct it on your record, then send the key again.";

    /// <summary>A code, in the same form as every set-up code.</summary>
    public static string MakeCode() => PhoneSetupCodeRules.Make();

    /// <summary>
    /// The code the person typed, in the one form it is kept in, or null.
    ///
    /// The QR code is a <see cref="QrPrefix"/> and a code. The person may type
    /// the code itself, or the whole text with its prefix.
    /// </summary>
    public static string? Normalise(string? typed)
    {
        // A null input becomes empty text, which PhoneSetupCodeRules.Normalise then rejects with
        // null.
        var s = typed?.Trim() ?? string.Empty;

        // This strips the preparation prefix. PhoneSetupCodeRules.Normalise strips only its own
        // prefix, so a preparation QR text depends on this step.
        if (s.StartsWith(QrPrefix, StringComparison.OrdinalIgnoreCase))
        {
            s = s[QrPrefix.Length..];
        }

        return PhoneSetupCodeRules.Normalise(s);
    }

    /// <summary>The text encoded in the QR code.</summary>
    public static string QrText(string code) => QrPrefix + code;

    /// <summary>
    /// A token for the private address of a preparation: 32 random bytes,
    /// base64url without padding.
    /// </summary>
    public static string MakeToken()
    {
        // 32 bytes encode as 44 base64 characters, including one '='. Trimming it and swapping '+'
        // and '/' gives a 43-character token that can sit in a URL path unescaped.
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    /// <summary>
    /// The token's SHA-256 hash, as lower-case hex.
    /// </summary>
    public static string HashToken(string token)
    {
        // The same token always gives the same hash, so the stored hash can be looked up directly
        // without keeping the token itself.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant();
    }

    /// <summary>
    /// A new key: six random digits.
    /// </summary>
    public static string MakeKey()
    {
        // GetInt32 excludes its upper bound, so keys run from 000000 to 999999. D6 pads with
        // zeros, so 42 becomes "000042".
        return RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
    }

    /// <summary>
    /// The key the person typed, reduced to its digits, or null unless that
    /// leaves exactly <see cref="KeyLength"/> of them.
    /// </summary>
    public static string? NormaliseKey(string? typed)
    {
        // Every non-digit is dropped, so "123 456" and "123-456" both become "123456". Only ASCII
        // digits count, so full-width digits are dropped as well.
        var key = new string((typed ?? string.Empty).Where(char.IsAsciiDigit).ToArray());

        return key.Length == KeyLength ? key : null;
    }

    /// The one sentence the success screen sets out from.
    public static string ReadyFor(string name) => "This phone is ready for " + name;

    /// The screen after the key goes out: which address, and for how long.
    public static string KeySentTo(string masked) => "We sent a 6-digit key to " + masked + ". It works for 15 minutes.";
}
