using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// Keeps this program's windows out of screenshots, screen recordings and screen sharing while an
/// offline sitting is open: what is shown then was read from the copy on this computer.
/// </summary>
internal sealed class WindowsCaptureExclusion : ISittingCaptureGuard
{
    private const uint DisplayAffinityNone = 0x00;
    private const uint ExcludeFromCapture = 0x11;

    public void KeepOutOfCapture(bool on)
        => Application.Current?.Dispatcher.Invoke(() =>
        {
            foreach (Window window in Application.Current.Windows)
            {
                var handle = new WindowInteropHelper(window).Handle;
                // A window with no handle yet has nothing on screen to keep out.
                if (handle != IntPtr.Zero)
                    SetWindowDisplayAffinity(handle, on ? ExcludeFromCapture : DisplayAffinityNone);
            }
        });

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowDisplayAffinity(IntPtr hwnd, uint affinity);
}
