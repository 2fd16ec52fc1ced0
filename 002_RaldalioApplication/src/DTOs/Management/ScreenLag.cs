namespace Raldalio.Application.DTOs.Management;

    /// <summary>
    /// One component's share of a screen's renders: how many it did, how many
    /// of them were slow, and the slowest one in ms.
    /// </summary>
public sealed record ScreenLagPart(
    string Component,
    int Renders,
    int SlowRenders,
    int SlowestMs);

    /// <summary>
    /// One screen's slice of the tenant's screen-lag picture: how often it
    /// lags, how badly, and where the time goes. See also <see cref="ScreenLagPart"/>.
    /// </summary>
public sealed record ScreenLagEntry(
    string Screen,
    /// <summary>How many times the screen was opened.</summary>
    int Visits,
    /// <summary>How long users spent on the screen in total, in ms.</summary>
    long OnScreenMs,
    /// <summary>Times the page itself froze.</summary>
    int PageFreezes,
    long PageFreezeMs,
    /// <summary>The longest page freeze, in ms.</summary>
    int PageFreezeLongestMs,
    /// <summary>Times the host stopped responding.</summary>
    int HostFreezes,
    long HostFreezeMs,
    int HostFreezeLongestMs,
    /// <summary>The freezes broken down by length band.</summary>
    int[] FreezeBands,
    /// <summary>Slow button presses and slow Enter presses.</summary>
    int SlowClicks,
    int SlowKeys,
    /// <summary>The longest such wait, in ms.</summary>
    int SlowPressLongestMs,
    /// <summary>The slow presses broken down by length band.</summary>
    int[] PressBands,

    /// <summary>How many times the screen was rendered.</summary>
    int Renders,

    /// <summary>How many of those renders were slow.</summary>
    int SlowRenders,

    /// <summary>The longest render, in ms.</summary>
    int SlowRenderLongestMs,

    /// <summary>The per-component breakdown of this screen's renders.</summary>
    IReadOnlyList<ScreenLagPart> Parts);
