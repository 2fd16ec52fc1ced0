using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>
/// The house-sharing address test. Two clients share a house when the
/// shorter of their physical addresses begins the longer one, word for
/// word, and carries at least three words.
///
/// The common spellings drift between records ("rd" or "road"), so the
/// ordinary street suffixes collapse to one spelling before the comparison.
/// A trailing country or four-digit postcode does not count.
/// </summary>
public static class HouseAddress
{
    /// <summary>
    /// The two addresses name the same place. Compared at house level — this
    /// is deciding whether two clients share a home, not where a client sits.
    /// </summary>
    public static bool Same(string? a, string? b)
    {
        // Both sides go through the same normalising, so "12 Smith Rd, Hamilton" and "12 smith
        // road hamilton" compare equal.
        var wa = Words(a);
        var wb = Words(b);
        // A null, empty or one-word address never matches anything, including itself.
        if (wa.Count < 2 || wb.Count < 2)
        {
            return false;
        }

        // On equal length the first address is taken as the shorter; the outcome is the same
        // either way.
        var (shorter, longer) = wa.Count <= wb.Count ? (wa, wb) : (wb, wa);
        // Three words is the minimum shared prefix, so "12 smith" alone cannot pair two homes.
        return shorter.Count >= 3
            && longer.Take(shorter.Count).SequenceEqual(shorter);
    }

    private static List<string> Words(string? address)
    {
        // Commas and full stops become spaces so "Rd." and "Rd," still split off and expand to
        // "road".
        var words = (address ?? "")
            .ToLowerInvariant()
            .Replace(",", " ")
            .Replace(".", " ")
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(w => Long.GetValueOrDefault(w, w))
            .ToList();

        // Trailing postcode and country, if supplied on the address itself.
        if (words.Count >= 2 && words[^2] == "new" && words[^1] == "zealand")
        {
            // The country is removed before the postcode, so "Hamilton 3200 New Zealand" loses
            // both.
            words.RemoveRange(words.Count - 2, 2);
        }

        // Only the last word is checked, after the country is gone.
        if (words.Count > 0 && words[^1].Length == 4 && words[^1].All(char.IsDigit))
        {
            words.RemoveAt(words.Count - 1);
        }

        return words;
    }

    private static readonly Dictionary<string, string> Long = new(StringComparer.Ordinal)
    {
        ["rd"] = "road",
        ["st"] = "street",
        ["ave"] = "avenue",
        ["av"] = "avenue",
        ["cl"] = "close",
        ["cres"] = "crescent",
        ["cr"] = "crescent",
        ["dr"] = "drive",
        ["pl"] = "place",
        ["tce"] = "terrace",
        ["ln"] = "lane",
        ["hwy"] = "highway",
        ["pde"] = "parade",
    };
}
