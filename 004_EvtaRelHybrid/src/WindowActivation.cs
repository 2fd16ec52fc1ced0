using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace EvtaRel.Hybrid;

/// <summary>
/// Brings the application window forward in response to a second launch. A window may be
/// activated only from the thread that owns it, so the work runs on the application's
/// dispatcher, with a time bound.
/// </summary>
internal static class WindowActivation {
    private const int SwRestore = 9;

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool ShowWindow(nint window, int command);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetForegroundWindow(nint window);

    public static Func<bool> For(System.Windows.Application app) => () => {
        try {
            // A shut-down dispatcher refuses the work; the bound covers work that is
            // queued behind other work.
            return app.Dispatcher.Invoke(() => BringForward(app), DispatcherPriority.Send, CancellationToken.None, TimeSpan.FromSeconds(1.5));
        }
        catch (Exception) {
            return false;
        }
    };

    private static bool BringForward(System.Windows.Application app) {
        if (app.Dispatcher.HasShutdownStarted) {
            return false;
        }
        // A put-away shell window may be brought back here, which is why the window is not simply
        // the main window.
        var window = ShellPutAway.BringForward(app.MainWindow, ShellPutAway.Open(app));
        if (window is null) {
            // No window to bring forward yet.
            return false;
        }
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == nint.Zero) {
            return false;
        }
        if (window.WindowState == WindowState.Minimized) {
            // Activate alone does not restore a minimized window, so it is restored first.
            ShowWindow(handle, SwRestore);
        }
        window.Activate();
        // Activate only works within the application; SetForegroundWindow is what takes the
        // foreground, using the permission the requester granted.
        SetForegroundWindow(handle);
        return true;
    }

    /// <summary>
    /// Restores a minimized window and activates it, without asking for the foreground.
    /// </summary>
    internal static void Bring(Window window) {
        try {
            var handle = new WindowInteropHelper(window).Handle;
            if (handle == nint.Zero) {
                return;
            }
            if (window.WindowState == WindowState.Minimized) {
                ShowWindow(handle, SwRestore);
            }
            window.Activate();
        }
        catch (Exception) {
            // The window may already be closing.
        }
    }
}
