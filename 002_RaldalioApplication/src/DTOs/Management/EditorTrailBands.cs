namespace Raldalio.Application.DTOs.Management;


/// <summary>
/// How long a quote's editor sat open before it was saved.
///
/// Seconds up to the minute, and minutes after.
/// </summary>
public static class EditorTrailBands
{
    /// <summary>Milliseconds: up to fifteen seconds, to half a minute, to the minute, to two, to five, to ten, to twenty.</summary>
    public static readonly IReadOnlyList<int> UpperMs =
    [
        15_000, 30_000, 60_000, 120_000, 300_000, 600_000, 1_200_000,
    ];

    /// <summary>How many bands.</summary>
    public static int Count => UpperMs.Count + 1;

    /// <summary>Which band a duration falls in.</summary>
    public static int Of(long ms)
    {
        // Upper bounds are exclusive: exactly 15,000 ms falls in band 1, not band 0. Negative
        // durations land in band 0.
        for (int i = 0; i < UpperMs.Count; i++)
        {
            if (ms < UpperMs[i])
            {
                return i;
            }
        }
        // Anything from 1,200,000 ms up goes in the overflow band, index 7, which is why Count is
        // one more than UpperMs.
        return UpperMs.Count;
    }

    /// <summary>See <see cref="ScreenLoadBands.Percentile"/>.</summary>
    public static int Percentile(IReadOnlyList<int> counts, double fraction)
        => ScreenLoadBands.Percentile(counts, fraction);

    /// <summary>One band as a person reads it, for the label above its bar.</summary>
    public static string Label(int band)
    {
        // A negative band renders as a dash rather than throwing.
        if (band < 0)
        {
            return "—";
        }

        if (band == 0)
        {
            return "under " + Words(UpperMs[0]);
        }

        if (band >= UpperMs.Count)
        {
            return Words(UpperMs[^1]) + (" or more");
        }

        int from = UpperMs[band - 1];
        int to = UpperMs[band];
        // Under a minute the lower bound is shown in bare seconds: band 1 reads "15–30s", band 2
        // "30–1 min".
        if (from < 60_000)
        {
            return $"{from / 1000}–{Words(to)}";
        }

        // Band 3 reads "1–2 min".
        return $"{from / 60_000}–{to / 60_000} min";
    }

    private static string Words(int ms) => ms < 60_000 ? $"{ms / 1000}s" : $"{ms / 60_000} min";
}
