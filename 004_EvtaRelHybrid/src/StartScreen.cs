using System.Runtime.InteropServices;
using System.Windows;

namespace EvtaRel.Hybrid;

/// <summary>
/// Puts a new copy of the application on the screen <c>EVTAREL_SCREEN</c> names, so it can be captured without taking
/// over the monitor the person works on. Off in product: the variable is not set.
/// </summary>
/// <remarks>
/// On its own monitor, three-quarters of its size and in the middle of it.
/// </remarks>
public static class StartScreen
{
    public const string Variable = "EVTAREL_SCREEN";

    /// <summary>
    /// Applies the screen name in <c>EVTAREL_SCREEN</c>, if it names a screen. Returns whether it did.
    /// </summary>
    public static bool Apply(Window window, bool maximised = false)
    {
        // If the variable is missing or names no positive number, nothing is changed and the
        // window opens as it would have.
        if (Parse(Environment.GetEnvironmentVariable(Variable)) is not { } number) return false;
        // A number with no matching monitor leaves the window alone in the same way.
        if (WorkArea(number) is not { } work) return false;

        window.WindowState = WindowState.Normal;                    // restored first: a maximised window ignores a position
        WindowPlaces.OpenAt(window, PlaceIn(work, maximised));
        return true;
    }

    /// <summary>The screen number in <c>1</c>, <c>DISPLAY2</c> or <c>\\.\DISPLAY3</c>. Null when there is none.</summary>
    public static int? Parse(string? value)
    {
        // Examples: "2", "DISPLAY2" and "\\.\DISPLAY2" each give 2; "0", "DISPLAY" and "x" give
        // null.
        var raw = value?.Trim() ?? "";
        if (raw.StartsWith(@"\\.\", StringComparison.Ordinal)) raw = raw[4..];
        // The prefix check guarantees at least 7 characters, so the slice cannot throw.
        if (raw.StartsWith("DISPLAY", StringComparison.OrdinalIgnoreCase)) raw = raw[7..];
        return int.TryParse(raw, out var number) && number > 0 ? number : null;
    }

    /// <summary>Three-quarters of the screen, in the middle of it.</summary>
    public static WindowPlaces.Place PlaceIn(WindowPlaces.Place work, bool maximised)
    {
        const int num = 3, den = 4;
        var w = work.Right - work.Left;
        var h = work.Bottom - work.Top;
        // A work area 1920 wide and 1040 high starting at 0,0 gives left 240, top 130, right 1680
        // and bottom 910.
        var left = work.Left + w / 8;                                // an eighth of the screen either side
        var top = work.Top + h / 8;
        // The maximised flag is passed through, so a maximised window still has this normal-size
        // place.
        return new WindowPlaces.Place(left, top, left + w * num / den, top + h * num / den, maximised);
    }

    /// <summary>Where <c>number</c> begins and ends, measured from the primary screen's top-left — the coordinate system the window is positioned in.</summary>
    /// <remarks>The work area, which leaves the taskbar out, converted from virtual-screen coordinates onto the primary
    /// monitor's origin.</remarks>
    private static WindowPlaces.Place? WorkArea(int number)
    {
        // If no monitor reports the primary flag, the origin stays at 0,0 and coordinates are used
        // unchanged.
        Native.RECT primary = default;
        string? device = $@"\\.\DISPLAY{number}";
        Native.RECT? found = null;
        Native.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr monitor, IntPtr _, ref Native.RECT _, IntPtr _) =>
        {
            var info = new Native.MONITORINFOEX { cbSize = Marshal.SizeOf<Native.MONITORINFOEX>() };
            // A monitor whose details cannot be read is skipped, and enumeration carries on.
            if (!Native.GetMonitorInfo(monitor, ref info)) return true;
            if ((info.dwFlags & Native.MONITORINFOF_PRIMARY) != 0) primary = info.rcWork;     // the origin, as far as the window is concerned
            if (string.Equals(info.szDevice, device, StringComparison.OrdinalIgnoreCase)) found = info.rcWork;
            return true;
        }, IntPtr.Zero);
        // A device name that no monitor reports returns null.
        return found is { } work ? new WindowPlaces.Place(
            work.Left - primary.Left, work.Top - primary.Top, work.Right - primary.Left, work.Bottom - primary.Top, false) : null;
    }

    private static class Native
    {
        public const int MONITORINFOF_PRIMARY = 0x1;

        [DllImport("user32.dll")]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr clip, MonitorEnumProc proc, IntPtr data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFOEX info);

        public delegate bool MonitorEnumProc(IntPtr monitor, IntPtr hdc, ref RECT bounds, IntPtr data);

        public struct RECT { public int Left, Top, Right, Bottom; }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
            /// <summary>
            /// The device name is a fixed 32-character buffer inside the struct, so the struct size
            /// and cbSize depend on it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;
        }
    }
}
