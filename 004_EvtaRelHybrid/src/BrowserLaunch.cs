using System.Diagnostics;
using System.Reflection;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.WindowsForms;
using Microsoft.Web.WebView2.Core;

namespace EvtaRel.Hybrid;

/// <summary>
/// Answers the engine's new-window requests by passing http and https addresses on to the
/// operating system, so they open in the default browser. The webview's own
/// NewWindowRequested handler, found through its private manager field, is taken off at
/// the first navigation; where it cannot be found, requests are left to the webview.
/// </summary>
internal static class BrowserLaunch {
    internal const string ManagerField = "_webviewManager";
    internal const string OwnAnswer = "CoreWebView2_NewWindowRequested";

    /// <summary>
    /// The address as it is handed on: absolute http or https addresses with a host only,
    /// otherwise null.
    /// </summary>
    public static string? AddressFor(string raw) =>
        Uri.TryCreate(raw, UriKind.Absolute, out var target) && target.Scheme is "http" or "https" && target.Host.Length > 0
            ? target.AbsoluteUri
            : null;

    /// <summary>
    /// The scheme of an address, for the log next to a refusal.
    /// </summary>
    public static string KindOf(string raw) =>
        Uri.TryCreate(raw, UriKind.Absolute, out var target) ? target.Scheme : "not an address";

    /// <summary>
    /// The webview's own new-window handler, taken from its private manager by name, or
    /// null when the field or the method is not there.
    /// </summary>
    internal static EventHandler<CoreWebView2NewWindowRequestedEventArgs>? OwnAnswerOf(object? webview) {
        if (webview is null) {
            return null;
        }
        try {
            // The field and method names are looked up privately by name; when they are renamed
            // the lookup yields null and the webview keeps its own handling.
            var manager = webview.GetType().GetField(ManagerField, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(webview);
            var method = manager?.GetType().GetMethod(OwnAnswer, BindingFlags.NonPublic | BindingFlags.Instance);
            return method is null || manager is null
                ? null
                : Delegate.CreateDelegate(typeof(EventHandler<CoreWebView2NewWindowRequestedEventArgs>), manager, method, false)
                    as EventHandler<CoreWebView2NewWindowRequestedEventArgs>;
        }
        catch (Exception ex) when (ex is ArgumentException or MemberAccessException or System.Reflection.AmbiguousMatchException) {
            return null;
        }
    }

    public static void Attach(HybridWebView host, Action<string>? log = null) {
        host.BlazorWebViewInitialized += (_, e) => {
            var core = e.WebView.CoreWebView2;
            try {
                core.Settings.HiddenPdfToolbarItems = CoreWebView2PdfToolbarItems.Save
                    | CoreWebView2PdfToolbarItems.SaveAs;
            }
            catch (Exception ex) when (ex is NotImplementedException or InvalidCastException or System.Runtime.InteropServices.COMException) {
                // An engine that does not carry the setting: it is cosmetic, the page and
                // the launch are not held back.
                log?.Invoke("pdf toolbar: left as it is (" + ex.GetType().Name + ")");
            }
            var webview = e.WebView.Parent as BlazorWebView;
            var ours = false;
            // The webview's own handler is attached by the time the first navigation starts, so it
            // is taken off then, once.
            void Release(object? _, CoreWebView2NavigationStartingEventArgs starting) {
                core.NavigationStarting -= Release;
                try {
                    if (OwnAnswerOf(webview) is { } own) {
                        core.NewWindowRequested -= own;
                        ours = true;
                    }
                }
                catch (Exception ex) when (ex is InvalidOperationException or System.Runtime.InteropServices.COMException or ArgumentException) {
                    // The webview's own handler stays in place then.
                }
                if (!ours) {
                    log?.Invoke("new windows: left to the webview, whose own answer could not be taken off");
                }
            }
            core.NavigationStarting += Release;
            void Answer(object? _, CoreWebView2NewWindowRequestedEventArgs args) {
                // Until the webview's handler is off, requests are left entirely to it, so they
                // are never handled twice.
                if (!ours) {
                    return;
                }
                // Handled is set even for refused addresses, so no new engine window opens for
                // them.
                args.Handled = true;
                if (AddressFor(args.Uri) is not { } address) {
                    log?.Invoke("new window refused: " + KindOf(args.Uri));
                    return;
                }
                try {
                    // Shell execution hands the address to the operating system's default browser.
                    Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
                }
                catch (Exception ex) {
                    log?.Invoke("browser launch failed: " + ex.GetType().Name);
                }
            }
            core.NewWindowRequested += Answer;
        };
    }
}
