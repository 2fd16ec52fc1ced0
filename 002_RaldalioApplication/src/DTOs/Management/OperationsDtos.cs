namespace Raldalio.Application.DTOs.Management;

/// <summary>The eight render-time bands. Beyond 15 s land together so a fixed axis still counts them.</summary>
public static class ScreenLoadBands
{
    /// <summary>The band edges (ms) shared by the grid, the colour scale and every total.</summary>
    public static readonly IReadOnlyList<int> UpperMs = [250, 500, 1000, 2000, 4000, 8000, 15000];

    /// <summary>How many bands a reading carries.</summary>
    public static int Count => UpperMs.Count + 1;

    /// <summary>The band a render time (ms) falls into.</summary>
    public static int Of(int ms)
    {
        // Each edge is exclusive, so 250 ms falls in band 1 and 15000 ms in the last band.
        for (var i = 0; i < UpperMs.Count; i++)
            if (ms < UpperMs[i]) return i;
        // Anything at or beyond the last edge, including int.MaxValue, shares the final band, so
        // the result is always between 0 and UpperMs.Count.
        return UpperMs.Count;
    }

    /// <summary>The <paramref name="fraction"/> point of a distribution (0.95 gives the 95th) or -1 when there are no opens.</summary>
    /// <remarks>The band rather than the millisecond count, so the figure shown has no more precision than the distribution itself.</remarks>
    public static int Percentile(IReadOnlyList<int> counts, double fraction)
    {
        long total = 0;
        foreach (var c in counts) total += c;
        if (total == 0) return -1;

        // Rounding up gives the smallest count that reaches the fraction, and the floor of 1 keeps
        // a fraction of 0 on the first band that has opens: 10 opens at 0.95 give a target of 10,
        // at 0.5 a target of 5.
        var target = Math.Max(1L, (long)Math.Ceiling(fraction * total));
        long seen = 0;
        for (var i = 0; i < counts.Count; i++)
        {
            seen += counts[i];
            if (seen >= target) return i;
        }
        // Reached only when the counts add up to less than the target, as with a fraction above 1.
        return counts.Count - 1;
    }

    /// <summary>The band's name, for a tooltip or a table heading.</summary>
    public static string Label(int band)
    {
        // A negative band is what Percentile returns for a window with no opens.
        if (band < 0) return "—";
        if (band == 0) return "under " + Seconds(UpperMs[0]);
        if (band >= UpperMs.Count) return Seconds(UpperMs[^1]) + " or more";
        // The lower edge is written without its "s" so a band reads as "0.5–1s" rather than
        // repeating the unit.
        return Number(UpperMs[band - 1]) + "–" + Seconds(UpperMs[band]);
    }

    /// <summary>A band edge (ms) in seconds.</summary>
    private static string Seconds(int ms) => Number(ms) + "s";

    /// <summary>A band edge (ms) as the number of seconds it stands for.</summary>
    private static string Number(int ms) => ms % 1000 == 0 ? $"{ms / 1000}" : $"{ms / 1000d:0.##}";
}

/// <summary>
/// One report's figures for one screen: its opens, timings, and the eight buckets of how
/// long each screen took to draw.
/// </summary>
public sealed record ScreenLoadEntry(
    string Screen,
    int Opens,
    int LeftEarly,
    long TotalMs,
    long ServerMs,
    int Calls,
    int SlowestMs,
    int[] Bands);

/// <summary>One report as the platform received it.</summary>
public sealed record ScreenLoadBatch(
    Guid BatchId,
    DateTime FromUtc,
    DateTime ToUtc,
    string? App,
    string? AppVersion,
    IReadOnlyList<ScreenLoadEntry> Screens);

/// <summary>One screen's figures over the window, rebuilt from the reports.</summary>
public sealed record ScreenLoadRow(
    string Screen,
    int Opens,
    int LeftEarly,
    int Median,
    int P95,
    int SlowestMs,
    int AverageMs,
    int AverageServerMs,
    double CallsPerOpen);

/// <summary>The screen-load window: every screen over the window, with its eight-band render grid.</summary>
public sealed record ScreenLagReading(
    int Days,
    bool Ready,
    IReadOnlyList<ScreenLagRow> Screens,
    int Batches,
    DateTime? NewestUtc)
{
    /// <summary>The window with nothing in it: no reports, or telemetry not configured.</summary>
    public static ScreenLagReading NotReady(int days) =>
        new(days, false, Array.Empty<ScreenLagRow>(), 0, null);
}
