/*
 * Mutable totals of freezes and slow clicks and keys that the page reports, which are added into a
 * visit's lag counts.
 */
using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>The freezes and slow presses the page counted.</summary>
public sealed class PageLagCounts
{
    public int Freezes { get; set; }
    public long FreezeMs { get; set; }
    public int FreezeLongestMs { get; set; }
    public int SlowClicks { get; set; }
    public int SlowKeys { get; set; }
    public int PressLongestMs { get; set; }
    /// <summary>
    /// Both band arrays start with one zeroed slot per ScreenLoadBands band.
    /// </summary>
    public int[] FreezeBands { get; set; } = new int[ScreenLoadBands.Count];
    public int[] PressBands { get; set; } = new int[ScreenLoadBands.Count];
}
