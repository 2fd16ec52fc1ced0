
namespace Raldalio.Client.Teams;

/// <summary>
/// The pure half of the teams hierarchy page: what a node's avatar reads, what a count
/// line reads, and which rows a reader sees under a filter or a collapse.
/// </summary>
public static class TeamHierarchyRules
{
    /// <summary>The avatar for a node: its initials, with an abbreviation of its name as fallback.</summary>
    public static string Badge(string? initials, string name)
    {
        // Whitespace-only initials count as none, so the avatar never renders blank.
        if (!string.IsNullOrWhiteSpace(initials))
        {
            return initials.Trim();
        }

        return Abbr(name);
    }

    /// <summary>The two-letter abbreviation the avatar falls back to - <i>Sales North</i> -&gt; <i>SN</i>.</summary>
    public static string Abbr(string name)
    {
        // Splitting on single spaces with empty entries removed lets runs of spaces count as one
        // gap: "Sales  North" still gives two words.
        var words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length >= 2)
        {
            // Only the first two words count, so "Sales North East" reads SN.
            return string.Concat(char.ToUpperInvariant(words[0][0]), char.ToUpperInvariant(words[1][0]));
        }

        // Math.Min keeps a one-letter name from throwing; a two-letter name yields both letters.
        return name.Length > 0 ? name[..Math.Min(2, name.Length)].ToUpperInvariant() : "?";
    }

    /// <summary>The split line under a node: <i>12 staff · 2 clients</i>.</summary>
    /// <remarks>With no clients the line names the staff only.</remarks>
    public static string Split(int staff, int clients) =>
        clients <= 0 ? $"{staff} staff" : $"{staff} staff · {clients} {(clients == 1 ? "client" : "clients")}";

    /// <summary>Who a team is led by, for the row's own reader: you, when the caller holds it.</summary>
    /// <remarks>"You lead" for a team the caller leads, "You" for one she is a member of, otherwise null.</remarks>
    public static string? YourTag(int teamId, IReadOnlySet<int> led, IReadOnlySet<int> member) =>
        led.Contains(teamId) ? "You lead" : member.Contains(teamId) ? "You" : null;

    /// <summary>The meta line under the title: <i>12 teams in your organisation</i>, <i>4 teams visible to you</i>.</summary>
    public static string MetaLine(int rank, int teamCount, int ledCount)
    {
        var counted = teamCount == 1 ? "1 team" : $"{teamCount} teams";
        // Rank 2 and above read as organisation-wide, rank 1 adds the led count, and any lower
        // rank, including negatives, sees only the visible count.
        return rank switch
        {
            >= 2 => $"{counted} in your organisation",
            1    => $"{counted} visible to you · you lead {ledCount}",
            _    => $"{counted} visible to you",
        };
    }

    /// <summary>The rows a reader sees: those matching the filter, with their ancestors and descendants, minus collapsed subtrees.</summary>
    public static IReadOnlyList<VisibleTeamNode> Visible(
        IReadOnlyList<TeamNode> all, string filter, IReadOnlySet<int> collapsed)
    {
        // A filter of only whitespace trims to empty and so behaves as no filter at all, collapse
        // included.
        var needle = filter.Trim();

        bool Matches(TeamNode row) =>
            row.Name.Contains(needle, StringComparison.OrdinalIgnoreCase)
            || (row.LeaderName?.Contains(needle, StringComparison.OrdinalIgnoreCase) ?? false);

        // True if some ancestor's own text matches. The rows are depth-sorted, so each
        // ancestor is the nearest earlier row shallower than the last one found.
        bool AncestorMatches(int index)
        {
            // The walk stops at depth 0, since a root has no ancestor, or at the start of the
            // list. Each step up lowers the depth, so siblings and cousins at the same or greater
            // depth are passed over.
            for (int depth = all[index].Depth, candidate = index - 1; candidate >= 0 && depth > 0; candidate--)
            {
                if (all[candidate].Depth < depth)
                {
                    if (Matches(all[candidate]))
                    {
                        return true;
                    }

                    depth = all[candidate].Depth;
                }
            }

            return false;
        }

        var matched = new List<TeamNode>();

        for (var i = 0; i < all.Count; i++)
        {
            var row = all[i];

            if (needle.Length > 0)
            {
                // A row stays when it matches, when one of its descendants matches, or
                // when one of its ancestors does.
                var keep = Matches(row);
                if (!keep)
                {
                    // Descendants are the contiguous run of deeper rows after this one; the first
                    // row at this depth or shallower ends the subtree.
                    for (var j = i + 1; j < all.Count && all[j].Depth > row.Depth; j++)
                    {
                        if (Matches(all[j]))
                        {
                            keep = true;
                            break;
                        }
                    }
                }

                // The ancestor check runs only when neither the row nor a descendant matched,
                // because it is the costliest test.
                if (!keep && !AncestorMatches(i))
                {
                    continue;
                }
            }

            matched.Add(row);
        }

        var result = new List<TeamNode>();
        // int.MaxValue means nothing is being hidden; every depth passes.
        int hideDeeperThan = int.MaxValue;

        foreach (var row in matched)
        {
            // Rows deeper than a collapsed row are skipped until the first row back at its depth
            // or shallower. With a collapsed row at depth 1, rows at depth 2 and 3 are dropped and
            // the next depth-1 row is shown.
            if (row.Depth > hideDeeperThan)
            {
                continue;
            }

            // Any row that survives ends the hidden run, so a collapsed sibling never hides its
            // neighbours.
            hideDeeperThan = int.MaxValue;
            result.Add(row);

            // Under a filter no subtree is hidden, so a match inside a collapsed team still shows.
            if (collapsed.Contains(row.Id) && needle.Length == 0)
            {
                hideDeeperThan = row.Depth;
            }
        }

        return Connect(result, collapsed, filtering: needle.Length > 0);
    }

    /// <summary>The union-line link and expanded bits, derived from the rows themselves.</summary>
    private static IReadOnlyList<VisibleTeamNode> Connect(
        List<TeamNode> rows, IReadOnlySet<int> collapsed, bool filtering)
    {
        var connected = new List<VisibleTeamNode>(rows.Count);

        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];

            // `last` means no later visible row shares this depth before a shallower one.
            var last = true;
            // Only visible rows are compared, so a sibling removed by the filter or a collapse
            // does not keep the union line open.
            for (var j = i + 1; j < rows.Count; j++)
            {
                if (rows[j].Depth < row.Depth)
                {
                    break;
                }

                if (rows[j].Depth == row.Depth)
                {
                    last = false;
                    break;
                }
            }

            // A filter ignores collapse entirely: a match deep inside a collapsed team
            // must show, and the chevron of its collapsed parent must say so.
            var expanded = filtering || !collapsed.Contains(row.Id);
            connected.Add(new VisibleTeamNode(row, IsExpanded: expanded, IsLastChild: last));
        }

        return connected;
    }

    /// <summary>The sum of the totals of a node and every node below it.</summary>
    public static int SubtreeCount(IReadOnlyList<TeamNode> all, int teamId)
    {
        var sum = 0;
        // The seen set keeps a cycle or a repeated ID in the parent links from looping forever or
        // counting a node twice.
        var seen = new HashSet<int>();
        var pending = new Stack<int>();
        pending.Push(teamId);

        while (pending.Count > 0)
        {
            var current = pending.Pop();
            if (!seen.Add(current))
            {
                continue;
            }

            // An unknown ID adds nothing and pushes no children, so a missing teamId gives 0.
            var row = all.FirstOrDefault(r => r.Id == current);

            if (row is not null)
            {
                sum += row.Total;

                foreach (var child in all.Where(r => r.ParentId == current))
                {
                    pending.Push(child.Id);
                }
            }
        }

        return sum;
    }
}
