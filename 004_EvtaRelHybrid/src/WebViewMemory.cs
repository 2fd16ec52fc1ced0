using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace EvtaRel.Hybrid;

/// <summary>
/// Asks the engine to use less memory while its window is out of sight (minimised or put away
/// in the tray), and normal memory again once it is back.
/// </summary>
internal static class WebViewMemory
{
    public static void Attach(HybridWebView host)
    {
        host.BlazorWebViewInitialized += (_, e) =>
        {
            var core = e.WebView.CoreWebView2;
            void Apply()
            {
                var window = Window.GetWindow(host);
                var away = window is null || !window.IsVisible || window.WindowState == WindowState.Minimized;
                try
                {
                    core.MemoryUsageTargetLevel = away
                        ? CoreWebView2MemoryUsageTargetLevel.Low : CoreWebView2MemoryUsageTargetLevel.Normal;
                }
                catch (Exception ex) when (ex is InvalidOperationException or System.Runtime.InteropServices.COMException)
                {
                    // An engine that has closed, or one that does not take the setting.
                }
            }
            if (Window.GetWindow(host) is { } window)
            {
                window.StateChanged += (_, _) => Apply();
                window.IsVisibleChanged += (_, _) => Apply();
            }
            Apply();
        };
    }
}
