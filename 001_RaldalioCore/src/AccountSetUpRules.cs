using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Raldalio.Core;

/// <summary>
/// Setting up an Raldalio account from an invitation an organisation sent: taking the
/// invitation, checking the email code, and deciding the name. One rule table, so a name
/// decided on a screen is the name upheld when it is saved.
/// </summary>
public static partial class AccountSetUpRules
{
    /// <summary>How many letters and numbers a setup code has.</summary>
    public const int CodeLength = 8;

    /// <summary>
    /// Shown when a work email is given where a personal one is needed.
    /// </summary>
    public const string WorkEmailRefused = "That is a work email. Your ValraNix account stays yours if you leave, so use an email of your own.";

    /// <summary>How many digits an email code has.</summary>
    public const int EmailCodeLength = 6;

    /// <summary>
    /// Wrong tries allowed on one email code before it is used up and a new one must be sent.
    /// </summary>
    public const int EmailCodeTries = 5;

    /// <summary>Re-sends are bounded independently of tries, so the code cannot be moved
    /// around an inbox faster than a person can read it.</summary>
    public const int EmailCodeSends = 6;

    //The username is the person's identity and their login, so it has to look like an
    //identifier: three to forty letters, numbers, dots or hyphens, starting and ending
    //with a letter or number. An email address is refused.
    public const int NameMin = 3;
    /// <summary>
    /// At most forty characters after trimming; Suggest and Alternatives both cut to this.
    /// </summary>
    public const int NameMax = 40;

    public const string CodeNotValid = "That code does not work. Check it against the email or text, or ask your organisation to send a new one. A code works once, for 7 days, and a newer code replaces an older one.";

    public const string CodeUnreadable = "A code is eight letters and numbers, like K7MP-4XR9.";

    public const string EmailCodeWrong = "That code is not right. Use the code in the newest email: sending again replaces the code before it.";

    public const string EmailCodeUsedUp = "That code has run out or has been tried too many times. Send a new one.";

    public const string EmailCodeSendsUsedUp = "Too many email codes have been sent for this invitation. Ask your organisation to send a new invitation.";

    public const string EmailTaken = "An Raldalio account already uses this email. If it is yours, ask your organisation to add you to that account instead.";

    public const string NameTaken = "Somebody already uses that name.";

    public const string Unavailable = "Setting up could not finish just now. Nothing was saved. Try again in a minute.";

    /// <summary>An invitation works for seven days.</summary>
    public static readonly TimeSpan InvitationLife = TimeSpan.FromDays(7);

    /// <summary>How long a code taken from an account area's QR code can be typed or
    /// tapped. Ten minutes, because it was read off a screen a moment ago rather than
    /// out of an email.</summary>
    public static readonly TimeSpan HandOffLife = TimeSpan.FromMinutes(10);

    /// <summary>A quarter of an hour to read the email and type the code. A previous mail's
    /// code is no longer honoured: the newest mail carries the only valid code.</summary>
    public static readonly TimeSpan EmailCodeLife = TimeSpan.FromMinutes(15);

    /// <summary>A new setup code.</summary>
    public static string MakeCode() => PhoneSetupCodeRules.Make();

    /// <summary>Whatever was typed or taken off a code card, in the form codes are stored
    /// and compared in.</summary>
    public static string? Normalise(string? typed) => PhoneSetupCodeRules.Normalise(typed);

    /// <summary>The code as it is shown, easy to read aloud and to write down.</summary>
    public static string? Format(string code) => PhoneSetupCodeRules.Format(code);

    /// <summary>Whether two codes are the same.</summary>
    public static bool Same(string a, string b) => PhoneSetupCodeRules.Same(a, b);

    /// <summary>
    /// Uniform over 000000 to 999999 from a cryptographic generator; "D6" keeps leading zeros, so
    /// 42 becomes "000042" and every code has six digits.
    /// </summary>
    public static string MakeEmailCode() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");

    /// <summary>The digits of a typed email code, or null when there are not exactly six.</summary>
    public static string? NormaliseEmailCode(string? typed)
    {
        // Spaces, dashes and any other characters are dropped, so "123 456" reads as "123456";
        // null is read as empty and gives null.
        var digits = new string((typed ?? string.Empty).Where(char.IsAsciiDigit).ToArray());
        return digits.Length == EmailCodeLength ? digits : null;
    }

    /// <summary>
    /// One character alone matches; longer names must start and end with a letter or number, with
    /// dots and hyphens only inside.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z0-9](?:[A-Za-z0-9.\-]*[A-Za-z0-9])?$")]
    private static partial Regex NameShape();

    /// <summary>The one naming rule: why a spelling cannot be a username, or null when it can.</summary>
    public static string? NameProblem(string? name)
    {
        // Every check runs on the trimmed name, so spaces around it neither count towards the
        // length nor fail the shape.
        var trimmed = (name ?? string.Empty).Trim();
        if (trimmed.Length < NameMin) return $"Use at least {NameMin} characters.";
        if (trimmed.Length > NameMax) return $"Use at most {NameMax} characters.";
        // Checked before the shape so an email address gets its own message rather than the
        // general one.
        if (trimmed.Contains('@')) return "Use a name, not an email address.";
        if (!NameShape().IsMatch(trimmed))
            return "Use letters, numbers, dots and hyphens, starting and ending with a letter or number.";
        // The pattern allows repeated dots or hyphens, so doubles are refused here.
        if (trimmed.Contains("..") || trimmed.Contains("--")) return "Do not put two dots or two hyphens together.";
        return null;
    }

    /// <summary>First and last name in plain letters and numbers, joined with a dot, cut to
    /// the forty a username may be; empty when that is too short to be a name.</summary>
    public static string Suggest(string first, string last)
    {
        // Accents are split off by FormD and then dropped, so "José" gives "jose".
        var a = Plain(first);
        var b = Plain(last);
        // The dot is used only when both parts are left; with one empty the other stands alone.
        var name = a.Length > 0 && b.Length > 0 ? a + "." + b : a + b;
        // Cutting can leave a dot at the end, which the name shape refuses, so it is trimmed off.
        if (name.Length > NameMax) name = name[..NameMax].TrimEnd('.');
        // Empty tells the caller there is no suggestion, such as for names with no plain letters
        // at all.
        return name.Length < NameMin ? string.Empty : name;
    }

    /// <summary>Alternatives when the obvious name is somebody else's account: the name
    /// with a number from 2 to 99 after it, cut so each still fits in forty characters.</summary>
    public static IEnumerable<string> Alternatives(string name)
    {
        // Two characters are kept free for the largest number, 99, so a 40-character name gives 38
        // characters plus "2" to "99".
        var stem = name.Length > NameMax - 2 ? name[..(NameMax - 2)] : name;
        for (var i = 2; i < 100; i++) yield return stem + i;
    }

    /// <summary>What a person is told when they have tried too many codes: how long they
    /// wait, rounded up to whole minutes and never less than one.</summary>
    public static string CodePaused(TimeSpan wait)
        => $"Too many wrong codes have been tried from here. Wait {Math.Max(1, (int)Math.Ceiling(wait.TotalMinutes))} minutes and try again.";

    /// <summary>Lower case, no spaces or full stops or dashes, no accents: only the letters
    /// a to z and the digits.</summary>
    internal static string Plain(string s) => new((s ?? string.Empty).Trim().ToLowerInvariant()
        .Normalize(NormalizationForm.FormD)
        .Where(c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
        .ToArray());
}
