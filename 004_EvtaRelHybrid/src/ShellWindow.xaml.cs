using System.IO;
using System.Windows;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.WindowsForms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;

namespace EvtaRel.Hybrid;

/// <summary>
/// The shell window. It hosts the shared UI in-process via a hosted
/// BlazorWebView (Routes/_Imports are generic Blazor over EvtaRel.UI).
/// </summary>
public partial class ShellWindow : Window, IWindowHost
{
    public ShellWindow()
    {
        InitializeComponent();

        // RootComponents aren't in XAML markup — register the app root programmatically.
        Host.RootComponents.Add(new RootComponent("#app", typeof(Routes), null));

        WindowFramePaint.Attach(this, Host);
        WindowContextMenu.Attach(this, Host);
        BrowserKeys.Attach(Host);
        BrowserLaunch.Attach(Host, Log);
        SpellingLanguage.Attach(Host);
        WebViewProfile.Attach(Host);
        FormAutofill.Attach(Host);
        WebViewMemory.Attach(Host);
        // Added before LeaveGuardHook attaches, so other windows' unsaved forms are asked about
        // first.
        Closing += AskOtherWindowsFirst;
        LeaveGuardHook.Attach(this, Host);
        StartTrace();

        Host.BlazorWebViewInitialized += (_, e) =>
        {
            // No DevTools for users; the page may mark its own title-bar regions.
            var settings = e.WebView.CoreWebView2.Settings;
            settings.AreDevToolsEnabled = false;
            settings.IsNonClientRegionSupportEnabled = true;

            // Failed responses go to the trace log.
            e.WebView.CoreWebView2.WebResourceResponseReceived += (_, args) =>
            {
                // Only 400 and above are logged; redirects and successes stay out of the trace.
                if (args.Response.StatusCode >= 400)
                    Log($"{args.Response.StatusCode}  {WithoutQuery(args.Request.Uri)}");
            };
            e.WebView.CoreWebView2.ProcessFailed += (_, args) =>
                Log($"PROCESS FAILED: {args.ProcessFailedKind}");
            // The page's viewport and the window's scale, once a page has loaded.
            e.WebView.CoreWebView2.NavigationCompleted += async (_, _) =>
            {
                try
                {
                    var raw = await e.WebView.CoreWebView2.ExecuteScriptAsync(
                        "JSON.stringify({dpr:devicePixelRatio,css:[innerWidth,innerHeight],screen:[screen.width,screen.height]})");
                    // Zero stands for no presentation source yet, as when the window has not been
                    // shown.
                    var scale = System.Windows.PresentationSource.FromVisual(this)
                        ?.CompositionTarget?.TransformToDevice.M11 ?? 0.0;
                    Log($"VIEWPORT {raw}  wpfScale={scale}");
                }
                catch (Exception ex)
                {
                    Log("viewport probe failed: " + ex.Message);
                }
            };
        };
    }

    /// <summary>This shell can move, resize and close its own window.</summary>
    public bool CanControlWindow => true;

    public void Minimise() => WindowState = WindowState.Minimized;
    public void ToggleMaximise() => WindowState = WindowState == WindowState.Maximized
        ? WindowState.Normal : WindowState.Maximized;
    void IWindowHost.Close() => Close();

    void IWindowHost.RequestAttention()
        => Dispatcher.BeginInvoke(() => TaskbarAttention.Request(this));

    /// <summary>What a second launch asks of this window.</summary>
    void IWindowHost.BringForward()
        => Dispatcher.Invoke(() => WindowActivation.Bring(this));

    /// <summary>Drops the query, so the trace log keeps scheme, host and path only.</summary>
    static string WithoutQuery(string address)
        => Uri.TryCreate(address, UriKind.Absolute, out var uri)
            ? uri.GetLeftPart(UriPartial.Path) : "not an address";

    /// <summary>
    /// Without this a second window's own unsaved form can be walked past
    /// by closing the main one.
    /// </summary>
    private void AskOtherWindowsFirst(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        var guard = App.Services?.GetService<LeaveGuard>();
        if (guard is null) return;
        foreach (var other in System.Windows.Application.Current.Windows.OfType<Window>().Where(w => !ReferenceEquals(w, this)).ToList())
        {
            // Only the first other window whose guard holds is brought up; once its form is left,
            // both it and this window close.
            if (other is not IWindowHost host || !guard.Hold(host, () => Dispatcher.BeginInvoke(() => { other.Close(); Close(); })))
                continue;
            // Cancelled so this window waits for the other's answer instead of closing under it.
            e.Cancel = true;
            if (other.WindowState == WindowState.Minimized) other.WindowState = WindowState.Normal;
            other.Activate();
            return;
        }
    }

    internal static readonly string TraceLog = Path.Combine(AppContext.BaseDirectory, "webview-trace.log");

    /// <summary>
    /// Restarted at each launch, so the log holds this run only.
    /// </summary>
    private static void StartTrace()
    {
        // Overwrites rather than appends, and failures are swallowed so logging never stops a
        // launch.
        try { File.WriteAllText(TraceLog, $"--- start {DateTime.Now:HH:mm:ss} ---{Environment.NewLine}"); }
        catch { }
    }

    internal static void Log(string line)
    {
        // A log write that fails, for instance on a read-only install folder, is dropped silently.
        try { File.AppendAllText(TraceLog, line + Environment.NewLine); }
        catch { }
    }
}
