using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One UTC hour bucket as the device computed it: RAM band histograms with the
/// max-MB peaks, the sample counts, the freeze and slow-interaction counts, and
/// how long samples were taken during the hour.
/// </summary>
/// <param name="ManagedBands">Histogram of managed RAM (MiB bands).</param>
/// <param name="PageBands">
/// Histogram of whole-app-group RAM (MiB bands) - renderer + GPU + network
/// utility, the WebView2's own group - the figure the headroom threshold is on.
/// </param>
/// <param name="WebViewBands">
/// Histogram of the WebView2 renderer's own RAM (MiB bands) - the piece the
/// client renderer cap guards, shown next to the group figure.
/// </param>
/// <param name="SampledMs">Milliseconds of the hour during which samples were taken.</param>
/// <param name="Freezes">MainThread-freeze events that landed in this hour.</param>
/// <param name="SlowPresses">Slow button presses in this hour.</param>
/// <param name="SlowRenders">Screen renders that overran their frame budget.</param>
/// <param name="Sittings">Screen visits that ran this hour.</param>
public sealed record SittingHealthEntry(
    int Hour,
    int Samples,
    long SampledMs,
    int[] ManagedBands,
    int ManagedMaxMb,
    int PageSamples,
    int[] PageBands,
    int PageMaxMb,
    int WebViewSamples,
    int[] WebViewBands,
    int WebViewMaxMb,
    int Freezes,
    int SlowPresses,
    int SlowRenders,
    int Sittings);

/// <summary>
/// One upload packet: a time range and the participant's app version, carried
/// separately from the entries because they are stamped once per batch, not
/// once per hour.
/// </summary>
public sealed record SittingHealthBatch(
    Guid BatchId,
    DateTime FromUtc,
    DateTime ToUtc,
    string App,
    string AppVersion,
    IReadOnlyList<SittingHealthEntry> Hours);
