/*
 * Tallies memory and responsiveness figures per hour of use by filling in the hooks of
 * ScreenCountLog, which does the keeping and sending. Each entry is filed under a key built from
 * its hour, so an entry with Hour 2 lands under "hour-2". Entries under the same key are folded
 * together by Add, which sums the counts and band tallies and keeps the larger of each maximum. A
 * closed batch carries a fixed app name and goes out through SendSittingHealthAsync.
 */
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>How much of a member's time sitting in memory cost, alongside how quickly the app answered it</summary>
/// <remarks>Tallied per hour of use.</remarks>
public sealed class SittingHealthLog
    : ScreenCountLog<SittingHealthEntry, SittingHealthBatch>
{
    /// <summary>
    /// Every argument is handed to the base unchanged; unlike ScreenLoadLog there is no app
    /// parameter, because Close fixes the app name.
    /// </summary>
    public SittingHealthLog(Func<IRaldalioApiClient> api, ISessionStorage session,
                            IScreenCountStore<SittingHealthEntry, SittingHealthBatch>? store = null,
                            TimeProvider? clock = null, Func<IConnectionState>? connection = null,
                            string? appVersion = null)
        : base(api, session, store, clock, connection, appVersion) { }

    /// <summary>What has happened to the client over a span, or in an instant</summary>
    public void Record(SittingHealthEntry entry) => Count(entry);

    // ---- the screen per hour ------------------------------------------------

    protected override string ScreenOf(SittingHealthEntry entry) => $"hour-{entry.Hour}";

    /// <summary>
    /// Merging is the same sum as Add, and since the key comes from Hour, both entries always share
    /// the hour that Add copies from the first.
    /// </summary>
    protected override SittingHealthEntry Merge(SittingHealthEntry was, SittingHealthEntry add) => Add(was, add);

    /// <summary>
    /// The app name is always "desktop"; the version comes from the base's AppVersion.
    /// </summary>
    protected override SittingHealthBatch Close(Guid batchId, DateTime fromUtc, DateTime toUtc,
                                                IReadOnlyList<SittingHealthEntry> screens)
        => new(batchId, fromUtc, toUtc, "desktop", AppVersion, screens);

    protected override DateTime ToUtcOf(SittingHealthBatch batch) => batch.ToUtc;

    protected override Task<bool> SendBatchAsync(IRaldalioApiClient api, SittingHealthBatch batch)
        => api.SendSittingHealthAsync(batch);

    // ---- What an hour comes to, built up ------------------------------------

    /// <summary>An hour with nothing in it</summary>
    public static SittingHealthEntry Empty(int hour) => new(
        Hour: hour,
        Samples: 0,
        SampledMs: 0,
        ManagedBands: new int[MemoryBands.Count],
        ManagedMaxMb: 0,
        PageSamples: 0,
        PageBands: new int[MemoryBands.Count],
        PageMaxMb: 0,
        WebViewSamples: 0,
        WebViewBands: new int[MemoryBands.Count],
        WebViewMaxMb: 0,
        Freezes: 0,
        SlowPresses: 0,
        SlowRenders: 0,
        Sittings: 0);

    /// <summary>Two assessments of the same hour, as one</summary>
    public static SittingHealthEntry Add(SittingHealthEntry a, SittingHealthEntry b) => new(
        Hour: a.Hour,
        Samples: a.Samples + b.Samples,
        SampledMs: a.SampledMs + b.SampledMs,
        ManagedBands: AddBands(a.ManagedBands, b.ManagedBands),
        ManagedMaxMb: Math.Max(a.ManagedMaxMb, b.ManagedMaxMb),
        PageSamples: a.PageSamples + b.PageSamples,
        PageBands: AddBands(a.PageBands, b.PageBands),
        PageMaxMb: Math.Max(a.PageMaxMb, b.PageMaxMb),
        WebViewSamples: a.WebViewSamples + b.WebViewSamples,
        WebViewBands: AddBands(a.WebViewBands, b.WebViewBands),
        WebViewMaxMb: Math.Max(a.WebViewMaxMb, b.WebViewMaxMb),
        Freezes: a.Freezes + b.Freezes,
        SlowPresses: a.SlowPresses + b.SlowPresses,
        SlowRenders: a.SlowRenders + b.SlowRenders,
        Sittings: a.Sittings + b.Sittings);

    /// <summary>
    /// A band array may be null or of another length: missing slots count as zero, and slots past
    /// MemoryBands.Count are dropped. With a Count of 3, [1,2] and null give [1,2,0].
    /// </summary>
    private static int[] AddBands(int[]? a, int[]? b)
    {
        // The result is always a new array, so neither input is changed by the merge.
        var bands = new int[MemoryBands.Count];
        for (var i = 0; i < bands.Length; i++)
            bands[i] = (a != null && i < a.Length ? a[i] : 0) + (b != null && i < b.Length ? b[i] : 0);
        return bands;
    }
}
