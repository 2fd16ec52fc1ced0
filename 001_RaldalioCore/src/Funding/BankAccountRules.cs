namespace Raldalio.Core.Funding;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// What to do with the boxes asking for a bank account: where an account number
/// sits while someone is still typing it, and what to say once it is complete.
///
/// A bank, a branch, an account and a suffix all identify the account together:
/// 01-0177-0518819-000 and 01-0177-0518819-001 are two different accounts at one bank.
/// An account number is therefore 15 or 16 digits — bank (2) + branch (4) + account (7),
/// then a suffix of two or three.
/// </summary>
public static class BankAccountRules
{
    /// <summary>The most digits an account number is: bank, branch, account, suffix.</summary>
    public const int MaxDigits = 16;

    /// <summary>What a consumer sees once one is there to be looked at.</summary>
    public const string CompleteLine = "Bank, branch, account and suffix all accounted for.";

    /// <summary>
    /// Said when a stored bank account still carries a two-digit suffix.
    /// </summary>
    public const string SuffixRefusal =
        "The suffix is three digits. A two-digit suffix on a statement is the same account " +
        "with a 0 in front — 01 is 001.";

    /// <summary>
    /// The bank behind an account number's first two digits.
    /// </summary>
    private static readonly Dictionary<string, string> Banks = new()
    {
        ["01"] = "ANZ",
        ["02"] = "BNZ", ["13"] = "BNZ", ["14"] = "BNZ", ["08"] = "BNZ",
        ["03"] = "Westpac", ["17"] = "Westpac", ["18"] = "Westpac",
        ["19"] = "Westpac", ["27"] = "Westpac",
        ["09"] = "Kiwibank", ["38"] = "Kiwibank", ["88"] = "Kiwibank",
        ["20"] = "Co-operative Bank",
        ["11"] = "ASB", ["12"] = "ASB", ["21"] = "ASB", ["22"] = "ASB",
        ["23"] = "ASB", ["24"] = "ASB",
        ["04"] = "ANZ", ["06"] = "ANZ", ["25"] = "ANZ",
        ["15"] = "TSB", ["16"] = "TSB",
        ["30"] = "HSBC", ["31"] = "Citibank",
    };

    /// <summary>
    /// The bank an account number's first two digits are, or null when there is not
    /// one — a number that is not 15 or 16 digits, or a code this table does not know,
    /// gets no claim: a made-up name in front of an account number is worse than none,
    /// because it looks like it was checked.
    /// </summary>
    public static string? BankOf(string? account)
    {
        // Digits drops every non-digit, so "01-0177-0518819-001" counts as 16 and null or empty
        // counts as 0.
        var digits = Digits(account);
        // A length outside 15..16 never names a bank, even when the first two digits are in the
        // table.
        if (digits.Length is < 15 or > MaxDigits)
        {
            return null;
        }

        // Only the first two digits are looked up; branch and suffix play no part, so "01" gives
        // ANZ whatever follows.
        if (!Banks.TryGetValue(digits[..2], out var bank))
        {
            return null;
        }

        return bank;
    }

    /// <summary>
    /// "ANZ, from the bank code", for the caption under an account number — null when
    /// there is nothing to say.
    /// </summary>
    public static string? BankCaption(string? account)
    {
        var bank = BankOf(account);
        // Null passes straight through, so a caller can bind the result to a caption that hides
        // itself when empty.
        return bank == null ? null : bank + ", from the bank code";
    }

    /// <summary>
    /// Whether the digits are as many as an account number has: 15 or 16.
    /// </summary>
    public static bool LooksLikeAnAccount(string? account)
    {
        var count = Digits(account).Length;
        // Punctuation is ignored, so "01-0177-0518819-01" (15 digits) counts as an account as much
        // as the padded 16-digit form.
        return count is >= 15 and <= MaxDigits;
    }

    /// <summary>
    /// the account box's keydown rule, extracted. <paramref name="typed"/> is what the
    /// box holds once <b>this</b> character is in it.
    /// </summary>
    /// <remarks>
    /// One — the padding. A 15-digit entry that has just grown gets a 0 in front of its
    /// two-digit suffix, making it 16.
    /// Two — where the box was padded and holds those 16 digits, the next digit typed
    /// takes the place of the padding 0.
    /// Three: sixteen is the whole account, so a digit beyond is dropped. <see cref="AccountEntry.Dropped"/>
    /// says how many went missing.
    /// </remarks>
    public static AccountEntry TypeAhead(string? previous, string? typed, bool padded)
    {
        // Both strings are reduced to digits first, so a typed hyphen or space never changes the
        // counts compared below.
        var digits = Digits(typed);
        var before = Digits(previous);
        var raw = digits;

        // Padding happens only on growth to 15: deleting from 16 down to 15 leaves the digits as
        // typed, so a backspace is not undone by a new zero.
        if (digits.Length == 15 && digits.Length > before.Length)
        {
            // Inserts at index 13, just after bank, branch and account: "010177051881901" becomes
            // "0101770518819001".
            raw = digits[..13] + "0" + digits[13..];
            // Remembered so the next keystroke can take the padding zero back out.
            padded = true;
        }
        else if (padded && digits.Length == 17 && before.Length == 16
                 && digits[..16] == before)
        {
            // A typed digit landed after the padded zero, so the zero goes.
            raw = digits[..13] + digits[14..];
            padded = false;
        }
        else if (digits.Length < 16)
        {
            // Once the entry falls below 16 no padding zero can still be in it, so the flag is
            // cleared; at 16 it is kept as it was.
            padded = false;
        }

        // Anything past 16 is cut from the end, and the count cut off goes back as Dropped so
        // Problem can warn about it.
        var kept = raw.Length > 16 ? raw[..16] : raw;
        return new AccountEntry(Punctuate(kept), padded, raw.Length - kept.Length);
    }

    /// <summary>
    /// Pad a 15-digit number to 16 by putting a 0 in front of its two-digit suffix, and
    /// punctuate a 16-digit one. Anything else comes back unchanged.
    /// </summary>
    public static string? Complete(string? text)
    {
        var digits = Digits(text);
        if (digits.Length == 15)
        {
            // The same index-13 insertion as TypeAhead, so a two-digit suffix "01" is stored as
            // "001".
            digits = digits[..13] + "0" + digits[13..];
        }

        // Text that is neither 15 nor 16 digits comes back as typed, not as its digits; null comes
        // back as an empty string.
        return digits.Length == MaxDigits ? Punctuate(digits) : text ?? string.Empty;
    }

    /// <summary>
    /// What to say under the account box: where it can be wrong, or nothing at all.
    /// <paramref name="dropped"/> is how many digits the normaliser had to cut off.
    /// </summary>
    public static string? Problem(string? text, int dropped)
    {
        // Digits only, so a box holding just hyphens counts as empty and gets no message.
        var count = Digits(text).Length;
        if (count == 0)
        {
            return null;
        }

        // Short is measured against 15, the smallest valid length: 13 digits gives "2 digits
        // short".
        if (count < 15)
        {
            // The trailing underscore avoids the C# keyword "short".
            var short_ = 15 - count;
            return $"{short_} digit{(short_ == 1 ? "" : "s")} short. An account number is" +
                " 15 or 16: bank 2, branch 4, account 7, suffix 2 or 3.";
        }

        // 15 or 16 digits raise no complaint unless digits were dropped, so a complete entry with
        // nothing cut shows nothing.
        return dropped > 0
            ? $"{dropped} digit{(dropped == 1 ? " was" : "s were")} more than an account" +
              $" number holds and {(dropped == 1 ? "was" : "were")} dropped." +
              " Check this is the account you meant."
            : null;
    }

    /// <summary>
    /// Whether typed digits give the whole sixteen — bank, branch, account and a
    /// three-digit suffix.
    /// </summary>
    public static bool HasThreeDigitSuffix(string? text) => Digits(text).Length == MaxDigits;

    /// <summary>
    /// The soft punctuation a digit run is shown with — bank-branch-account-suffix.
    /// Everything after the thirteenth digit goes into the suffix.
    /// </summary>
    public static string Punctuate(string? digits)
    {
        var kept = Digits(digits);
        var result = new StringBuilder(kept.Length + 3);
        // Each slice is clamped to the length, so a partial entry is punctuated as far as it goes:
        // "0101" gives "01-01".
        result.Append(kept[..Math.Min(2, kept.Length)]);
        if (kept.Length > 2)
        {
            // Branch is digits 3 to 6.
            result.Append('-').Append(kept[2..Math.Min(6, kept.Length)]);
        }

        if (kept.Length > 6)
        {
            // Account is digits 7 to 13.
            result.Append('-').Append(kept[6..Math.Min(13, kept.Length)]);
        }

        if (kept.Length > 13)
        {
            // No upper limit here: a 17-digit input puts four digits in the suffix, so callers cut
            // to 16 first.
            result.Append('-').Append(kept[13..]);
        }

        return result.ToString();
    }

    /// <summary>The digits of a string, nothing else.</summary>
    public static string Digits(string? text) =>
        string.IsNullOrEmpty(text)
            ? string.Empty
            : new string(text.Where(char.IsDigit).ToArray());
}

/// <summary>What the boxes are left with once a keystroke has been applied.</summary>
public sealed record AccountEntry(string Text, bool Padded, int Dropped);
