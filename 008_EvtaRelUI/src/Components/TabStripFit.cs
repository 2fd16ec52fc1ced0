namespace EvtaRel.UI.Components;

/// <summary>
/// Decides which tab-strip item indices stay on the strip and which of them are parked in the overflow list.
/// Measuring pixels happens in the page's own script: the item widths and the available width are passed in.
/// The trailing overflow trigger, once shown, claims space too, so it is reserved for up front; and the open item
/// always stays on the strip, displacing the last visible one, so opening something parked there never leaves
/// the strip.
/// </summary>
public static class TabStripFit
{
    /// <summary>
    /// The item indices to keep on the strip, in their original order. <paramref name="widths"/> is each item's
    /// rendered width and <paramref name="gap"/> the strip's column gap, both in pixels; <paramref name="available"/>
    /// is what the strip is given and <paramref name="more"/> what the overflow trigger occupies once it shows;
    /// <paramref name="open"/> is the open item's index.
    /// </summary>
    public static IReadOnlyList<int> Shown(IReadOnlyList<double> widths, double gap,
                                           double available, double more, int open)
    {
        int count = widths.Count;
        if (count == 0)
        {
            return [];
        }

        double Run(int shown) => Enumerable.Range(0, shown).Sum(i => widths[i] + gap);

        // Prefix sums: each entry is the width of the first items, each followed by a gap.
        double[] run = new double[count + 1];
        for (int i = 0; i < count; i++)
        {
            run[i + 1] = run[i] + widths[i] + gap;
        }

        // When everything fits, the trailing gap after the last item is not counted and no room is
        // reserved for the overflow trigger. Example: widths 100 and 80 with gap 8 give run 196,
        // and 188 must fit.
        if (run[count] - gap <= available)
        {
            return Enumerable.Range(0, count).ToList();
        }

        double limit = available - more;
        int shownCount = 0;
        for (int i = 0; i < count; i++)
        {
            // i == 0 has no leading gap; i > 0 pays the gap the strip puts between items.
            if (run[i + 1] - gap > limit)
            {
                break;
            }
            shownCount = i + 1;
        }
        // At least one item always stays on the strip, even if the first is wider than the limit.
        shownCount = Math.Max(1, shownCount);

        // The open item is already visible, or the index is out of range (such as -1), so the
        // strip stays as measured.
        if (open < shownCount || open >= count)
        {
            return Enumerable.Range(0, shownCount).ToList();
        }

        // The open item must fit as well: count how many to keep when the last visible slot is given to it.
        while (shownCount > 1 && Run(shownCount - 1) + widths[open] > limit)
        {
            shownCount--;
        }
        // The open index is at least shownCount, so putting it after the kept prefix keeps the
        // original order.
        return Enumerable.Range(0, shownCount - 1).Concat([open]).ToList();
    }
}
