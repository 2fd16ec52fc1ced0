/*
 * Builds a word-level, block-by-block diff between two versions of a policy, and declares records
 * for history entries. Compare matches blocks by Id, places each removed block just after the
 * nearest surviving block above it, and calls Words to get runs for changed blocks. Words fills a
 * longest-common-subsequence table over space-split words and walks it to produce merged runs.
 * Count gives the number of entries whose change is not Same.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Governance;

public static class PolicyDiff
{
    /// <summary>
    /// Words caps each side because the table in Words holds (a+1)×(b+1) ints; at 2500 words each
    /// that is 6,255,001 cells.
    /// </summary>
    private const int MaxWords = 2500;

    /// <summary>Word-level diff from <paramref name="before"/> to <paramref name="after"/>.</summary>
    public static List<PolicyDiffBlock> Compare(IReadOnlyList<PolicyBlock> before, IReadOnlyList<PolicyBlock> after, bool beforeNumbered = true, bool afterNumbered = true)
    {
        var oldNumbers = PolicyText.Numbers(before, beforeNumbered);
        var newNumbers = PolicyText.Numbers(after, afterNumbered);
        var oldRow = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var i = 0; i < before.Count; i++)
            _ = oldRow.TryAdd(before[i].Id, i);
        var kept = new HashSet<string>(after.Select(b => b.Id), StringComparer.Ordinal);

        // Removed blocks borrow the nearest key that survived above them, so they read
        // in their place instead of gathering behind the passage above.
        var removedAt = new Dictionary<string, List<int>>(StringComparer.Ordinal);
        var lost = new List<int>();
        for (var i = 0; i < before.Count; i++)
        {
            if (kept.Contains(before[i].Id))
                continue;
            // Scans from i-1 down to 0 for the first Id that still exists; for before A,B,C and
            // after A,C, B anchors to A and is listed right after A.
            var anchor = Enumerable.Range(0, i).Reverse().Select(j => before[j].Id).FirstOrDefault(kept.Contains);
            // A removed block with no surviving block above it, such as a deleted first block, has
            // nowhere to sit and goes to the front.
            if (anchor is null)
                lost.Add(i);
            else
                (removedAt.TryGetValue(anchor, out var at) ? at : removedAt[anchor] = []).Add(i);
        }
        var diff = new List<PolicyDiffBlock>();
        void emitRemoved(IEnumerable<int> at)
        {
            foreach (var j in at)
                diff.Add(new PolicyDiffBlock(PolicyChange.Removed, before[j].Kind, oldNumbers[j], oldNumbers[j],
                    [new(PolicyText.Unmarked(before[j].Text), PolicyChange.Removed)]));
        }

        emitRemoved(lost);

        for (var n = 0; n < after.Count; n++)
        {
            var b = after[n];
            var bNew = PolicyText.Unmarked(b.Text);
            if (!oldRow.TryGetValue(b.Id, out var o))
                diff.Add(new PolicyDiffBlock(PolicyChange.Added, b.Kind, newNumbers[n], null, [new(bNew, PolicyChange.Added)]));
            else
            {
                var a = before[o];
                // Compares the raw text rather than the unmarked text, so a markup-only edit still
                // counts as Changed.
                var same = a.Kind == b.Kind && string.Equals(a.Text, b.Text, StringComparison.Ordinal);
                diff.Add(new PolicyDiffBlock(same ? PolicyChange.Same : PolicyChange.Changed, b.Kind, newNumbers[n],
                    oldNumbers[o], same ? [new(bNew, PolicyChange.Same)] : Words(PolicyText.Unmarked(a.Text), bNew)));
            }
            // Removed blocks anchored here are emitted after this block's own entry, keeping them
            // in their old position.
            if (removedAt.TryGetValue(b.Id, out var leaving))
                emitRemoved(leaving);
        }
        return diff;
    }

    public static int Count(IEnumerable<PolicyDiffBlock> diff) => diff.Count(d => d.Change != PolicyChange.Same);

    /// <summary>The word-level runs between two strings.</summary>
    public static List<PolicyWordRun> Words(string before, string after)
    {
        var a = before.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var b = after.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length > MaxWords || b.Length > MaxWords)
            return [new(before, PolicyChange.Removed), new(after, PolicyChange.Added)];

        // lcs[i,j] is the LCS length of a[i..] and b[j..]; filling from the end lets each cell
        // read only cells already filled.
        var lcs = new int[a.Length + 1, b.Length + 1];
        for (var i = a.Length - 1; i >= 0; i--)
        for (var j = b.Length - 1; j >= 0; j--)
            lcs[i, j] = a[i] == b[j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

        var runs = new List<PolicyWordRun>();
        // Consecutive words with the same change merge into one run joined by single spaces, so
        // original spacing is not kept.
        static void add(List<PolicyWordRun> runs, string word, PolicyChange change)
        {
            if (runs.Count > 0 && runs[^1].Change == change)
                runs[^1] = runs[^1] with { Text = $"{runs[^1].Text} {word}" };
            else
                runs.Add(new(word, change));
        }
        var (i2, j2) = (0, 0);
        while (i2 < a.Length || j2 < b.Length)
        {
            if (i2 < a.Length && j2 < b.Length && a[i2] == b[j2])
                { add(runs, b[j2], PolicyChange.Same); i2++; j2++; }
            else if (i2 < a.Length && (j2 == b.Length || lcs[i2 + 1, j2] >= lcs[i2, j2 + 1]))
                add(runs, a[i2++], PolicyChange.Removed);
            else
                add(runs, b[j2++], PolicyChange.Added);
        }
        return runs;
    }
}

/// <summary>One entry as the history cites it.</summary>
public sealed record PolicyHistoryRow(
    [property: System.Text.Json.Serialization.JsonPropertyName("v")] string Version,
    [property: System.Text.Json.Serialization.JsonPropertyName("d")] DateTime? Date,
    [property: System.Text.Json.Serialization.JsonPropertyName("b")] string By,
    [property: System.Text.Json.Serialization.JsonPropertyName("a")] string ApprovedBy,
    [property: System.Text.Json.Serialization.JsonPropertyName("c")] string Changes);

/// <summary>The history entries that were read, with their line numbers.</summary>
public sealed record PolicyHistoryRead(IReadOnlyList<PolicyHistoryRow> Rows, IReadOnlyList<int> Lines)
{
    /// <summary>
    /// A shared empty result with no rows and no line numbers.
    /// </summary>
    public static readonly PolicyHistoryRead None = new([], []);
}

/// <summary>History entries for a revision, and whether the newest entry is this revision.</summary>
public sealed record PolicyHistoryDraft([property: System.Text.Json.Serialization.JsonPropertyName("rows")] IReadOnlyList<PolicyHistoryRow> Rows, [property: System.Text.Json.Serialization.JsonPropertyName("newest")] bool NewestIsThis);
