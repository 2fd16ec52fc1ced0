/*
 * Tests how GridRules.Lines folds rows that share a key into a fold line. It covers member lines,
 * a More line once a fold passes its cap, and a plain Row line for a key with a single row.
 */
using EvtaRel.UI.Components;

namespace Raldalio.Tests.UI;

public class GridRulesTests
{
    /// <summary>
    /// Rows are keyed by their first character. Only the "a" group is in the open set when open is
    /// true, the second set is always empty, and the fold builder simply returns the key.
    /// </summary>
    private static List<GridLine<string>> Fold(string[] rows, bool open, int cap) =>
        GridRules.Lines<string>(rows, r => r[..1], (k, m) => k, open ? new HashSet<string> { "a" } : [], new HashSet<string>(), cap);

    [Fact]
    public void An_open_fold_past_its_cap_ends_with_a_more_line_counting_the_rest()
    {
        // Trace: a1, a2 and a3 fold under "a". Cap 1 lets a1 through as a Member, and the
        // remaining two become one More line. b1 is alone under "b" and stays a plain Row.
        var lines = Fold(["a1", "a2", "a3", "b1"], open: true, cap: 1);
        Assert.Equal([GridLineKind.Fold, GridLineKind.Member, GridLineKind.More, GridLineKind.Row], lines.Select(l => l.Kind));
        // Count on the More line is the number of members left unshown: three members minus the
        // one shown under cap 1.
        Assert.Equal(2, lines[2].Count);
    }

    [Fact]
    public void A_closed_fold_lists_no_members()
        => Assert.Equal([GridLineKind.Fold, GridLineKind.Row], Fold(["a1", "a2", "b1"], open: false, cap: 5).Select(l => l.Kind));
}
