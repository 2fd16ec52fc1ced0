using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>Asks how much a member's sitting cost the machine, and books it</summary>
public sealed class SittingMeter
{
    /// <summary>The cadence samples are meant to be taken at</summary>
    public static readonly TimeSpan SampleEvery = TimeSpan.FromMinutes(5);

    /// <summary>Twice the cadence, so that normal drift passes and only a stopped timer shows</summary>
    public static readonly TimeSpan CoverAtMost = SampleEvery * 2;

    private readonly SittingHealthLog _log;
    private readonly TimeProvider _clock;
    private readonly ResponsivenessMeter? _lag;
    private readonly object _gate = new();

    private DateTimeOffset _last;
    private long _freezesAt;
    private long _pressesAt;
    private long _slowRendersAt;
    private bool _ended;

    /// <summary>What this process holds in the managed heap</summary>
    /// <remarks>A function rather than the value, so that the collector is asked when the sample is taken.</remarks>
    public Func<long> ManagedBytes { get; set; }
        = () => GC.GetTotalMemory(forceFullCollection: false);

    /// <summary>What the WebView2 renderer processes hold — null where there is no WebView2 at all</summary>
    public Func<Task<long?>>? PageBytes { get; set; }

    /// <summary>What the WebView2 main process holds, which the renderer processes do not count</summary>
    public Func<long?>? WebViewBytes { get; set; }

    /// <param name="startedAt">When the sitting began</param>
    /// <param name="lag">The gauge whose freeze and long-press counts become this sitting's share of them</param>
    public SittingMeter(SittingHealthLog log, DateTimeOffset startedAt,
                        ResponsivenessMeter? lag = null, TimeProvider? clock = null)
    {
        _log = log;
        _lag = lag;
        _clock = clock ?? TimeProvider.System;
        StartedAt = startedAt;
        _last = _clock.GetUtcNow();
        // The counters are read at construction so only what happens during this sitting is
        // counted.
        _freezesAt = lag?.FreezesSoFar ?? 0;
        _pressesAt = lag?.SlowPressesSoFar ?? 0;
        _slowRendersAt = SlowRendersSoFar();
    }

    /// <summary>When the sitting began</summary>
    public DateTimeOffset StartedAt { get; }

    /// <summary>How long the sitting has lasted</summary>
    public TimeSpan Age => _clock.GetUtcNow() - StartedAt;

    /// <summary>Takes one assessment and keeps it</summary>
    public async Task SampleAsync()
    {
        try
        {
            var managed = ManagedBytes();
            long? page = null;
            if (PageBytes is { } asked)
            {
                // A renderer that cannot be asked leaves that figure unknown rather than losing
                // the sample.
                try { page = await asked(); } catch { }
            }
            long? webView = null;
            try { webView = WebViewBytes?.Invoke(); } catch { }

            _log.Record(Take(managed, page, webView));
        }
        catch
        {
            // A sample that cannot be assessed is not data of a poor grade — it is none.
        }
    }

    /// <summary>Builds one assessment from what is known of the process at the moment</summary>
    /// <param name="pageBytes">What the WebView2 renderers hold — null or not above zero where it is not known</param>
    public SittingHealthEntry Take(long managedBytes, long? pageBytes, long? webViewBytes)
    {
        var now = _clock.GetUtcNow();
        var freezes = _lag?.FreezesSoFar ?? 0;
        var presses = _lag?.SlowPressesSoFar ?? 0;
        var slowRenders = SlowRendersSoFar();

        long coveredMs;
        int freezeDelta, presssDelta, slowRenderDelta;
        lock (_gate)
        {
            // Coverage is capped at CoverAtMost, so a 40 minute gap after sleep counts as 10
            // minutes; a backwards clock counts 0.
            coveredMs = (long)Math.Clamp((now - _last).TotalMilliseconds, 0, CoverAtMost.TotalMilliseconds);
            // A gauge that was reset gives a negative difference, which is counted as zero.
            freezeDelta = (int)Math.Max(0, freezes - _freezesAt);
            presssDelta = (int)Math.Max(0, presses - _pressesAt);
            slowRenderDelta = (int)Math.Max(0, slowRenders - _slowRendersAt);
            // The baselines move on even if the entry is never recorded, so the same counts are
            // not taken twice.
            _last = now;
            _freezesAt = freezes;
            _pressesAt = presses;
            _slowRendersAt = slowRenders;
        }

        var entry = SittingHealthLog.Empty(SittingHours.Of(now - StartedAt));

        var managedMb = Megabytes(managedBytes);
        entry.ManagedBands[MemoryBands.Of(managedMb)]++;

        // Nothing is kept for a figure that is not known.
        var pageMb = pageBytes is > 0 ? Megabytes(pageBytes.Value) : -1;
        if (pageMb >= 0) entry.PageBands[MemoryBands.Of(pageMb)]++;
        var webViewMb = webViewBytes is > 0 ? Megabytes(webViewBytes.Value) : -1;
        if (webViewMb >= 0) entry.WebViewBands[MemoryBands.Of(webViewMb)]++;

        return entry with
        {
            Samples = 1,
            SampledMs = coveredMs,
            ManagedMaxMb = managedMb,
            PageSamples = pageMb >= 0 ? 1 : 0,
            PageMaxMb = Math.Max(0, pageMb),
            WebViewSamples = webViewMb >= 0 ? 1 : 0,
            WebViewMaxMb = Math.Max(0, webViewMb),
            Freezes = freezeDelta,
            SlowPresses = presssDelta,
            SlowRenders = slowRenderDelta
        };
    }

    /// <summary>Counts the sitting as closed, once</summary>
    /// <remarks>The sitting is counted on the hour of use it ended in.</remarks>
    public void Ended()
    {
        lock (_gate)
        {
            // Checked under the lock so two callers cannot both count the sitting.
            if (_ended) return;
            _ended = true;
        }
        try { _log.Record(SittingHealthLog.Empty(SittingHours.Of(Age)) with { Sittings = 1 }); }
        catch { }
    }

    /// <summary>
    /// Whole megabytes rounded down, e.g. 157,286,399 bytes is 149; negatives count as 0.
    /// </summary>
    private static int Megabytes(long bytes) => (int)Math.Min(int.MaxValue, Math.Max(0, bytes) / (1024 * 1024));

    /// <summary>The slow render counts, summed across every part the measurer files them under</summary>
    private static long SlowRendersSoFar()
    {
        // Arrays sized to RenderAudit.Parts for Read to fill; only the slow counts are summed.
        var invocations = new long[RenderAudit.Parts];
        var slow = new long[RenderAudit.Parts];
        RenderAudit.Read(invocations, slow);

        long total = 0;
        foreach (var n in slow) total += n;
        return total;
    }
}
