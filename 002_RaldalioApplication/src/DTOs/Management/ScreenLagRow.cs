namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One screen's lag summary.
/// </summary>
/// <param name="Screen">The screen key.</param>
/// <param name="Visits">How many entries to the screen.</param>
/// <param name="OnScreenMs">Total time spent on the screen.</param>
/// <param name="Freezes">Freeze events detected on the screen.</param>
/// <param name="PageFreezes">Of <paramref name="Freezes"/>, caused by page work.</param>
/// <param name="HostFreezes">Of <paramref name="Freezes"/>, caused by the client host.</param>
/// <param name="FreezeMs">Accumulated freeze time.</param>
/// <param name="FreezeLongestMs">The worst single freeze.</param>
/// <param name="FreezeP95">95th-percentile freeze length.</param>
/// <param name="FreezesPerHour">Freeze rate, normalised to one hour on screen.</param>
/// <param name="SlowPresses">Slow pointer/keyboard interactions on the screen.</param>
/// <param name="SlowClicks">Of <paramref name="SlowPresses"/>, clicks.</param>
/// <param name="SlowKeys">Of <paramref name="SlowPresses"/>, keystrokes.</param>
/// <param name="SlowPressLongestMs">The slowest single interaction.</param>
/// <param name="Renders">Component render passes detected on the screen.</param>
/// <param name="RendersPerMinute">Render rate over the visit.</param>
/// <param name="SlowRenders">Slow renders on the screen.</param>
/// <param name="SlowRenderLongestMs">The slowest single render.</param>
/// <param name="Parts">Per-component breakdown.</param>
public sealed record ScreenLagRow(
    string Screen,
    int Visits,
    long OnScreenMs,
    int Freezes,
    int PageFreezes,
    int HostFreezes,
    long FreezeMs,
    int FreezeLongestMs,
    int FreezeP95,
    double FreezesPerHour,
    int SlowPresses,
    int SlowClicks,
    int SlowKeys,
    int SlowPressLongestMs,
    int Renders,
    double RendersPerMinute,
    int SlowRenders,
    int SlowRenderLongestMs,
    IReadOnlyList<ScreenLagPartRow> Parts);
