using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace EvtaRel.Hybrid;

/// <summary>
/// Flashes a window's taskbar button until the window is brought forward.
/// </summary>
/// <remarks>
/// <c>FlashWindowEx</c> with <c>FLASHW_TIMERNOFG</c> stops when the window is brought forward — which is what it is there for.
/// </remarks>
public static class TaskbarAttention
{
    private const uint FLASHW_TRAY    = 0x2;
    /// <summary>
    /// 0xC is FLASHW_TIMER together with the flag that stops the flashing when the window comes to
    /// the foreground.
    /// </summary>
    private const uint FLASHW_TIMERNOFG = 0xC;

    [StructLayout(LayoutKind.Sequential)]
    private struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }

    [DllImport("user32.dll")]
    private static extern bool FlashWindowEx(ref FLASHWINFO info);

    /// <summary>Asks for attention only when the window is not already in front.</summary>
    public static void Request(Window window)
    {
        // A window already in front is never flashed.
        if (window.IsActive) return;

        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero) return;                        // not shown yet

        // cbSize must match the struct for the call to be accepted. A count and timeout of 0 leave
        // the flash to carry on until the window comes forward.
        var info = new FLASHWINFO { cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(), hwnd = handle, dwFlags = FLASHW_TRAY | FLASHW_TIMERNOFG };
        FlashWindowEx(ref info);
    }
}
