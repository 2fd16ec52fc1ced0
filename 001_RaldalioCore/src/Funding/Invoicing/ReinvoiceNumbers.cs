using System.Text.RegularExpressions;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// The numbers a re-invoice is given.
///
/// A re-invoice for an authorisation already billed takes the base number
/// and the first letter of <see cref="Letters"/> that the chain has not
/// used yet: `5481a`, then `5481b`. A suffix such as `-02` is kept.
/// </summary>
public static class ReinvoiceNumbers
{
    private const string Alphabet = "abcdfghijklmnopqrstuvwxyz";

    /// <summary>
    /// Digits, at most one letter, then anything from a hyphen on. "5481a-02" gives base 5481,
    /// letter a, suffix -02.
    /// </summary>
    private static readonly Regex Shape = new(
        """^(?<base>\d+)(?<letter>[A-Za-z])?(?<suffix>-.+)?$""",
        RegexOptions.CultureInvariant);

    /// <summary>The letters the numbering uses, in the order it hands them out.</summary>
    public static readonly char[] Letters = Alphabet.ToCharArray();

    /// <summary>
    /// Takes a signalled invoice number apart into its base and its letter.
    /// </summary>
    public static (string Base, char? Letter, string Suffix)? Parse(string? number)
    {
        if (string.IsNullOrWhiteSpace(number)) return null;
        var m = Shape.Match(number.Trim());
        if (!m.Success) return null;
        // The letter is lowercased, so "5481A" and "5481a" use the same letter.
        return (m.Groups["base"].Value,
                m.Groups["letter"].Success ? char.ToLowerInvariant(m.Groups["letter"].Value[0]) : null,
                m.Groups["suffix"].Success ? m.Groups["suffix"].Value : string.Empty);
    }

    /// <summary>
    /// The next number in the chain under a signalled one, given the numbers
    /// already taken within it.
    ///
    /// `5481` under `{ 5481, 5481a }` is `5481b` — the first letter nothing
    /// in the chain has used. `null` when the root is not a number this
    /// recognises, or the chain has run out of letters.
    /// </summary>
    public static string? Next(string? original, IEnumerable<string> taken)
    {
        if (Parse(original) is not { } root) return null;

        // Only numbers sharing the base and carrying a letter count as used. The suffix is not
        // compared, so "5481a-02" uses a for "5481-03" too.
        var used = taken.Select(Parse)
            .Where(p => p is { } q && q.Base == root.Base && q.Letter is not null)
            .Select(p => p!.Value.Letter!.Value)
            .ToHashSet();

        // Letters go out in Letters order and gaps are filled first: with a and c used, b comes
        // next.
        foreach (var letter in Letters)
        {
            if (!used.Contains(letter))
                return $"{root.Base}{letter}{root.Suffix}";
        }
        // Every letter in the chain has been used.
        return null;
    }
}
