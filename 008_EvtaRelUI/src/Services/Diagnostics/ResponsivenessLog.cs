/*
 * Adapts the generic screen count log to lag entries and batches. Record hands each finished visit
 * to the base Count. The overrides tell the base how to key an entry by screen, how to merge two
 * entries of one screen, and how to build a batch with its time range, app and version. They also
 * read a batch's end time and send the batch through SendScreenLagsAsync.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Services.Diagnostics;

public sealed class ResponsivenessLog : ScreenCountLog<ScreenLagEntry, ScreenLagBatch>
{
    public ResponsivenessLog(Func<IRaldalioApiClient> api, ISessionStorage session,
        IScreenCountStore<ScreenLagEntry, ScreenLagBatch>? store = null,
        TimeProvider? clock = null, Func<IConnectionState?>? connection = null,
        string? appVersion = null, string? app = null)
        : base(api, session, store, clock, connection, appVersion, app) { }

    public void Record(ScreenLagEntry visit) => Count(visit);

    protected override string ScreenOf(ScreenLagEntry entry) => entry.Screen;
    /// <summary>
    /// Merging goes through Add, so the resulting entry keeps the earlier entry's screen name.
    /// </summary>
    protected override ScreenLagEntry Merge(ScreenLagEntry was, ScreenLagEntry add) => Add(was, add);

    protected override ScreenLagBatch Close(Guid batchId, DateTime fromUtc, DateTime toUtc,
        IReadOnlyList<ScreenLagEntry> screens)
        => new(batchId, fromUtc, toUtc, App, AppVersion, screens);
    protected override DateTime ToUtcOf(ScreenLagBatch batch) => batch.ToUtc;
    protected override Task<bool> SendBatchAsync(IRaldalioApiClient api, ScreenLagBatch batch)
        => api.SendScreenLagsAsync(batch);

    /// <summary>An entry for the screen with no visits.</summary>
    public static ScreenLagEntry Empty(string screen)
        => new(screen, 0, 0, 0, 0, 0, 0, 0, 0, new int[ScreenLoadBands.Count], 0, 0, 0,
               new int[ScreenLoadBands.Count], 0, 0, 0, []);

    /// <summary>
    /// Counts and milliseconds are summed, and each longest value takes the larger side. Parts are
    /// merged by ordinal component name and returned sorted: a Grid part of 3 renders, 1 slow and
    /// 40 ms slowest plus one of 2, 0 and 90 ms gives 5, 1 and 90 ms.
    /// </summary>
    public static ScreenLagEntry Add(ScreenLagEntry a, ScreenLagEntry b)
    {
        // Each component may appear only once in a.Parts, because ToDictionary throws on a
        // repeated key, while b's parts go in through the indexer.
        var parts = a.Parts.ToDictionary(p => p.Component, StringComparer.Ordinal);
        foreach (var p in b.Parts)
            parts[p.Component] = parts.TryGetValue(p.Component, out var was)
                ? new ScreenLagPart(p.Component, was.Renders + p.Renders, was.SlowRenders + p.SlowRenders,
                    Math.Max(was.SlowestMs, p.SlowestMs))
                : p;

        return new ScreenLagEntry(
            a.Screen, a.Visits + b.Visits, a.OnScreenMs + b.OnScreenMs,
            a.PageFreezes + b.PageFreezes, a.PageFreezeMs + b.PageFreezeMs,
            Math.Max(a.PageFreezeLongestMs, b.PageFreezeLongestMs),
            a.HostFreezes + b.HostFreezes, a.HostFreezeMs + b.HostFreezeMs,
            Math.Max(a.HostFreezeLongestMs, b.HostFreezeLongestMs),
            AddBands(a.FreezeBands, b.FreezeBands),
            a.SlowClicks + b.SlowClicks, a.SlowKeys + b.SlowKeys,
            Math.Max(a.SlowPressLongestMs, b.SlowPressLongestMs),
            AddBands(a.PressBands, b.PressBands),
            a.Renders + b.Renders, a.SlowRenders + b.SlowRenders,
            Math.Max(a.SlowRenderLongestMs, b.SlowRenderLongestMs),
            [.. parts.Values.OrderBy(p => p.Component, StringComparer.Ordinal)]);
    }

    /// <summary>
    /// The sum always has ScreenLoadBands.Count slots. A null or shorter array counts as zero there
    /// and extra slots are dropped, so with three bands [1,2] plus null gives [1,2,0].
    /// </summary>
    private static int[] AddBands(int[]? a, int[]? b)
    {
        var sum = new int[ScreenLoadBands.Count];
        for (var i = 0; i < sum.Length; i++)
            sum[i] = (a is not null && i < a.Length ? a[i] : 0)
                   + (b is not null && i < b.Length ? b[i] : 0);
        return sum;
    }
}
