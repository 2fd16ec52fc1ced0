using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;

namespace EvtaRel.Hybrid;

/// <summary>
/// Clears this computer's stored WebView2 browsing data (cookies, local storage, IndexedDB and the
/// rest) so that no sign-in survives an uninstall.
/// <para>
/// This opens a second, short-lived WebView2 environment over the same user data folder rather than
/// reaching into the live shell. The folder must not be in use by another environment when this
/// runs; if the opened environment is not over the given folder, nothing is cleared.
/// </para>
/// </summary>
internal static class BrowsingDataEraser
{
    // WS_EX_TOOLWINDOW: keeps the hidden 1x1 host window off the taskbar.
    private const int ToolWindow = 0x80;

    /// <summary>
    /// Runs the clear on its own thread with its own WebView2. Returns whether it completed within
    /// <paramref name="limit"/>.
    /// </summary>
    public static bool TryClear(string profileFolder, TimeSpan limit)
    {
        // Overrides from the environment must not redirect this environment to another folder or
        // browser.
        WebViewOverrides.Clear();
        // Written on the worker thread and read only after Join, so it counts only when the thread
        // finished in time.
        bool cleared = false;

        var thread = new Thread(() =>
        {
            // The dispatcher of the new thread, created here; everything below queues onto it
            // before Dispatcher.Run pumps it.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            _ = dispatcher.InvokeAsync(async () =>
            {
                System.Windows.Interop.HwndSource? window = null;
                CoreWebView2Controller? controller = null;
                try
                {
                    CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(
                        browserExecutableFolder: null,
                        // The same user data folder as the application's own WebView2.
                        userDataFolder: profileFolder,
                        options: new CoreWebView2EnvironmentOptions(
                            additionalBrowserArguments: null,
                            language: "en-NZ"));

                    // Only clear when the environment really is over the requested folder.
                    if (!IsTheProfile(environment.UserDataFolder, profileFolder))
                        return;

                    var parameters = new System.Windows.Interop.HwndSourceParameters("EvtaRel")
                    {
                        // No WS_VISIBLE: this window is never shown. WS_EX_TOOLWINDOW keeps it off
                        // the taskbar; 1x1 keeps it out of sight.
                        WindowStyle = 0x00000000,
                        ExtendedWindowStyle = ToolWindow,
                        Width = 1,
                        Height = 1,
                    };
                    // The controller needs a real window handle to attach to, even though nothing
                    // is ever shown.
                    window = new System.Windows.Interop.HwndSource(parameters);

                    controller = await environment.CreateCoreWebView2ControllerAsync(window.Handle);
                    // Hidden so the 1x1 host never paints browser content.
                    controller.IsVisible = false;

                    // No data kinds or time range given, so everything is cleared.
                    await controller.CoreWebView2.Profile.ClearBrowsingDataAsync();
                    // Set only after the clear completed; any failure above leaves it false.
                    cleared = true;
                }
                catch (Exception)
                {
                    // Deliberately silent: this runs while the application is being uninstalled and there
                    // is no UI. The caller waits only a bounded time.
                }
                finally
                {
                    // Closing the controller before the window it hosts on; the dispatcher is shut
                    // down last so these run first.
                    controller?.Close();
                    window?.Dispose();
                    // Ends Dispatcher.Run, letting the thread exit and Join return.
                    dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                }
            });

            // WebView2 needs a single-threaded COM apartment.
            Dispatcher.Run();
        })
        {
            // A background thread cannot keep the process alive if the clear hangs past the limit.
            IsBackground = true,
            Name = "Raldalio uninstall: browsing data",
        };
        // Must be set before Start; WebView2 and HwndSource need an STA thread.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();

        // Only as long as the caller allowed.
        bool finished = thread.Join(limit);
        // A thread still running at the limit reports false even if it clears later.
        return finished && cleared;
    }

    /// <summary>
    /// Whether <paramref name="opened"/> is the folder the clear was asked to run against, so a
    /// differently cased or spelled path for the same folder still passes.
    /// </summary>
    internal static bool IsTheProfile(string opened, string given) =>
        string.Equals(
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(opened)),
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(given)),
            StringComparison.OrdinalIgnoreCase);
}
