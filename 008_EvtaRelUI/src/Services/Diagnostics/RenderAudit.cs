using System.Diagnostics;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>Where the renders go — counted as they happen, so the
/// cost of them can be laid against the messages that caused
/// them.</summary>
public static class RenderAudit
{
    /// <summary>How long a re-render may take, judged by the user
    /// rather than the work.</summary>
    /// <remarks>50 ms is roughly three frames at 60 fps: one that
    /// long is visible as lag.</remarks>
    public const int SlowMs = 50;

    private static volatile bool _on;

    /// <summary>How many parts there are.</summary>
    public static readonly int Parts = Enum.GetValues<RenderedPart>().Length;

    /// <summary>The parts' names, in the order the counters are
    /// reported.</summary>
    public static readonly IReadOnlyList<string> Names = [.. Enum.GetNames<RenderedPart>()];

    /// <summary>Count off by default — every message counting into
    /// it would be wasted work in an app that is not being
    /// examined.</summary>
    public static bool On
    {
        get => _on;
        set => _on = value;
    }

    /// <summary>
    /// With a 10 MHz stopwatch this is 10,000,000 × 50 / 1000 = 500,000 ticks.
    /// </summary>
    private static readonly long SlowTicks = Stopwatch.Frequency * SlowMs / 1000;

    private static readonly long[] _renders = new long[Parts];
    private static readonly long[] _slow = new long[Parts];
    private static readonly long[] _slowestTicks = new long[Parts];

    /// <summary>Count one re-render of <paramref name="part"/> — the
    /// time it took, when the caller knows when it was
    /// asked for.</summary>
    public static void Drawn(RenderedPart part, long askedAt)
    {
        var i = (int)part;
        // Every render is counted, whether or not it can be timed.
        Interlocked.Increment(ref _renders[i]);

        // Zero means no ask was marked, so there is no start to time from.
        if (askedAt == 0)
        {
            return;
        }

        var elapsed = Stopwatch.GetTimestamp() - askedAt;
        if (elapsed < SlowTicks)
        {
            return;
        }

        Interlocked.Increment(ref _slow[i]);

        // Keep the largest overrun without taking a lock.
        long prev, cmp;
        // Retries only while this run is larger than the stored one and another thread changed it
        // in between. A smaller or equal run leaves it on the first pass.
        do
        {
            prev = elapsed;
            cmp = Volatile.Read(ref _slowestTicks[i]);
        } while (prev > cmp && Interlocked.CompareExchange(ref _slowestTicks[i], elapsed, cmp) != cmp);
    }

    /// <summary>The counts so far — the render counters and the slow
    /// runs, index for index.</summary>
    public static void Read(long[] renders, long[] slow)
    {
        for (var i = 0; i < Parts; i++)
        {
            // Each counter is read on its own, so the two arrays may be a moment apart from each
            // other. Both arrays must hold at least Parts entries.
            renders[i] = Volatile.Read(ref _renders[i]);
            slow[i] = Volatile.Read(ref _slow[i]);
        }
    }

    /// <summary>The slowest overrun recorded for each part, in whole
    /// milliseconds, returning it and starting the count
    /// afresh.</summary>
    public static int[] TakeSlowest()
    {
        var ms = new int[Parts];
        for (var i = 0; i < Parts; i++)
        {
            // Ticks are read and zeroed in one exchange, so no overrun is lost between reading and
            // resetting. At 10 MHz, 750,000 ticks gives 75 ms.
            ms[i] = (int)Math.Min(int.MaxValue,
                Interlocked.Exchange(ref _slowestTicks[i], 0) * 1000L / Stopwatch.Frequency);
        }

        return ms;
    }
}
