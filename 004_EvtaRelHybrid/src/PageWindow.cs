using System;
using System.Windows;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components.WebView.WindowsForms;

namespace EvtaRel.Hybrid;

/// <summary>
/// A window that holds one page pulled out of the main shell. Its placement is remembered under
/// the page's route, or under the grid when it holds one.
/// </summary>
public partial class PageWindow : Window, IWindowHost
{
    /// <summary>
    /// The route given at construction, kept as given even when the placement is remembered under a
    /// grid key.
    /// </summary>
    public string Route { get; }

    // Room the window needs beyond the grid's own width.
    private const double GridWindowSides = 56;

    public PageWindow(string route, string title, Action dock,
        string? grid = null, int gridOrdinal = 0, string? gridTab = null, int gridWidth = 0)
    {
        Route = route;
        InitializeComponent();
        WindowFramePaint.Attach(this, Host);
        WindowContextMenu.Attach(this, Host);
        BrowserKeys.Attach(Host);
        BrowserLaunch.Attach(Host, ShellWindow.Log);
        SpellingLanguage.Attach(Host);
        WebViewProfile.Attach(Host);
        FormAutofill.Attach(Host);
        LeaveGuardHook.Attach(this, Host);
        Title = title;

        // A grid is remembered apart from its page. A grid with no remembered placement yet
        // opens with room for its width, or maximised when that is wider than the screen.
        var placeKey = grid is null ? route : $"{route}#grid:{grid}";

        // When the start screen placement applies, no remembered placement is attached.
        if (!StartScreen.Apply(this))
        {
            // Sizing for the grid only when nothing is remembered under its key; once a placement
            // is saved, it wins over the grid's width.
            if (grid != null && WindowPlaces.Default.Find(placeKey) is null)
            {
                RoomForGrid(gridWidth);
            }

            // Attached after any sizing, so the remembered placement, if present, is what finally
            // applies.
            WindowPlaces.Default.Attach(this, placeKey);
        }

        Host.HostPage = App.HostPage;
        Host.Services = App.Services;
        Host.StartPath = route;

        // Ended on Closed, so components holding the lifetime learn that the window is gone.
        var lifetime = new WindowLifetime();
        Closed += (_, _) => lifetime.End();

        // The webview is disposed after the window has closed, not by the window's own teardown.
        PopoutDisposal.DisposeWhenClosed(this, Host);

        // The dock action is handed to the page, so the page can ask to go back into the shell
        // from inside the window.
        Host.RootComponents.Add(new RootComponent("#app", typeof(PageWindowRoot), new Dictionary<string, object?>
        {
            ["Router"] = typeof(Routes),
            ["Route"] = route,
            ["Title"] = title,
            ["Window"] = this,
            ["Dock"] = dock,
            ["Lifetime"] = lifetime,
            ["Grid"] = grid,
            ["GridOrdinal"] = gridOrdinal,
            ["GridTab"] = gridTab,
        }));

        // Non-client regions let the page itself act as the window frame, for example a draggable
        // title bar.
        Host.BlazorWebViewInitialized += (_, e) => e.WebView.CoreWebView2.Settings.IsNonClientRegionSupportEnabled = true;
    }

    private void RoomForGrid(int gridWidth)
    {
        var work = SystemParameters.WorkArea;
        // Height grows to 88% of the work area but never shrinks: at 1000 high, at least 880.
        Height = Math.Max(Height, Math.Round(work.Height * 0.88));

        // With no known width only the height is set, and the width stays as it was.
        if (gridWidth <= 0)
        {
            return;
        }

        // Example: a 1200 grid wants 1256; on a 1920 work area that fits (limit 1896), so the
        // width becomes at least 1256.
        var wanted = gridWidth + GridWindowSides;
        if (wanted > work.Width - 24)
        {
            WindowState = WindowState.Maximized;
        }
        else
        {
            Width = Math.Max(Width, wanted);
        }
    }

    /// <summary>Always true: the page window carries its own close and minimise.</summary>
    public bool CanControlWindow => true;

    /// <summary>Minimises only this window, never the shell.</summary>
    public void Minimise() => WindowState = WindowState.Minimized;

    /// <summary>Maximises, or restores when already maximised.</summary>
    public void ToggleMaximise()
        => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

    void IWindowHost.Close() => Close();

    /// <summary>Posted to the window's own thread, where the taskbar flash is requested.</summary>
    void IWindowHost.RequestAttention()
        => Dispatcher.BeginInvoke(() => TaskbarAttention.Request(this));

    /// <summary>Brings the window forward on its own thread.</summary>
    void IWindowHost.BringForward()
        => Dispatcher.Invoke(() => WindowActivation.Bring(this));
}

/// <summary>
/// Takes the webview away once the window it lives in has closed, so tearing the window down is
/// never what disposes of it: the teardown is posted to the dispatcher at a priority below Normal.
/// </summary>
internal static class PopoutDisposal
{
    public static void DisposeWhenClosed(Window window, HybridWebView host)
    {
        // Background priority lets the Closed handlers and pending Normal work run before the
        // webview is torn down.
        window.Closed += (_, _) => window.Dispatcher.InvokeAsync(
            () => DisposeAsync(host),
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private static async System.Threading.Tasks.Task DisposeAsync(HybridWebView host)
    {
        try
        {
            await host.DisposeAsync();
        }
        catch (Exception)
        {
            // The window is gone either way; a teardown that throws has nothing to save here.
        }
    }
}
