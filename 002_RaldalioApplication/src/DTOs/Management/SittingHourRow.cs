namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One device's memory hour, exactly as the wire provides it:
/// per-hour scalars computed by the participant's device. No cross-device
/// arithmetic touches a median or a max here.
/// </summary>
/// <param name="Hour">The UTC hour bucket.</param>
/// <param name="Samples">Samples taken.</param>
/// <param name="SampledMinutes">Minutes of the hour during which samples were taken.</param>
/// <param name="ManagedMedian">Median managed RAM, MiB band.</param>
/// <param name="ManagedMaxMb">Managed RAM peak, whole MiB.</param>
/// <param name="PageMedian">Median whole-app-group RAM, MiB band - the figure the headroom threshold is on.</param>
/// <param name="PageMaxMb">Whole-app-group RAM peak, whole MiB.</param>
/// <param name="WebViewMedian">Median WebView2 renderer RAM, MiB band - the client renderer cap's gauge, next to the group figure.</param>
/// <param name="WebViewMaxMb">WebView2 renderer RAM peak, whole MiB.</param>
/// <param name="Freezes">MainThread-freeze events.</param>
/// <param name="FreezesPerMinute">Freezes per sampled minute, computed on the participant's device.</param>
/// <param name="SlowPresses">Slow button presses.</param>
/// <param name="SlowRenders">Screen renders that overran their frame budget.</param>
/// <param name="Sittings">Screen visits that ran this hour.</param>
public sealed record SittingHourRow(
    int Hour,
    int Samples,
    double SampledMinutes,
    int ManagedMedian,
    int ManagedMaxMb,
    int PageMedian,
    int PageMaxMb,
    int WebViewMedian,
    int WebViewMaxMb,
    int Freezes,
    double FreezesPerMinute,
    int SlowPresses,
    int SlowRenders,
    int Sittings);
