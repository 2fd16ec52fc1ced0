namespace Raldalio.Core.Services;

/// <summary>
/// Reading the free-text recipient fields on the services forms as e-mail addresses. A field may hold several addresses
/// separated by ';' or ',', each bare or written as a display name with the address in angle brackets. A field with any part
/// that is not one clean address is not read as addresses at all, and says which part could not be read.
/// </summary>
public static class MailRecipients
{
    public readonly record struct ParsedRecipients(IReadOnlyList<string>? Addresses, string? Unreadable, string Hint);

    /// <summary>One stored field read as its addresses, each once, in order.</summary>
    public static ParsedRecipients Parse(string? stored)
    {
        // An empty or blank field reads as no addresses and nothing unreadable, so the caller
        // treats it as empty rather than as an error.
        if (string.IsNullOrWhiteSpace(stored)) return new([], null, string.Empty);

        var addresses = new List<string>();
        foreach (var raw in Split(stored))
        {
            // Format characters are stripped before trimming, so an invisible character pasted at
            // either end does not hide surrounding spaces.
            var part = StripFormatCharacters(raw).Trim();
            // Empty parts, such as from a trailing ';' or two separators in a row, are skipped
            // rather than refused.
            if (part.Length == 0) continue;
            var address = Candidate(part);
            if (!IsAddress(address))
            {
                // One bad part refuses the whole field, so a partly valid field never sends to
                // only some of its addresses.
                return new([], part, CommaForDot(stored));
            }
            // Duplicates are compared ignoring case and the first spelling seen is kept.
            if (!addresses.Contains(address, StringComparer.OrdinalIgnoreCase)) addresses.Add(address);
        }
        return new(addresses, null, string.Empty);
    }

    /// <summary>Whether <paramref name="v"/> is exactly one plain address with a dotted host.</summary>
    public static bool IsAddress(string v) => v.Length > 0 && !v.Any(c => char.IsWhiteSpace(c) || char.IsControl(c) || "<>()[]\\,;:\"?&#%".Contains(c))
        && v.Count(c => c == '@') == 1 && System.Net.Mail.MailAddress.TryCreate(v, out var parsed) && parsed.Address == v
        && parsed.Host.Contains('.') && !parsed.Host.StartsWith('.') && !parsed.Host.EndsWith('.');

    private static IEnumerable<string> Split(string stored)
    {
        var current = new System.Text.StringBuilder();
        var inQuotes = false;
        var inAngle = false;
        foreach (var c in stored)
        {
            if (c == '"' && !inAngle) inQuotes = !inQuotes;
            else if (c == '<' && !inQuotes) inAngle = true;
            else if (c == '>' && !inQuotes) inAngle = false;
            else if (c is ';' or ',' && !inQuotes && !inAngle)
            {
                yield return current.ToString();
                current.Clear();
                continue;
            }
            current.Append(c);
        }
        yield return current.ToString();
    }

    private static string Candidate(string part)
    {
        // The last '<' is used, so a display name holding its own '<' still yields the bracketed
        // address; a missing '>' takes the rest of the part.
        var lt = part.LastIndexOf('<');
        if (lt < 0) return part;
        var rest = part[(lt + 1)..];
        var gt = rest.IndexOf('>');
        return (gt < 0 ? rest : rest[..gt]).Trim();
    }

    /// <summary>The format characters people paste along with an address, such as a zero-width space, a word joiner, a
    /// byte-order mark or a direction mark: invisible in a box, and all taken out.</summary>
    private static string StripFormatCharacters(string part) =>
        part.Any(c => char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.Format)
            ? new string(part.Where(c => char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.Format).ToArray())
            : part;

    /// <summary>
    /// Only a hint: it matches a field ending like name@host,com, where the last two to four
    /// letters follow a comma after the '@'.
    /// </summary>
    private static string CommaForDot(string stored) => System.Text.RegularExpressions.Regex.IsMatch(stored.Trim(), @"@[^\s,;@]+,[A-Za-z]{2,4}$")
        ? " (a comma may be standing where a dot should be)"
        : string.Empty;
}
