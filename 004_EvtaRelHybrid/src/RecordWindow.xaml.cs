using System.Windows;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components.WebView.WindowsForms;

namespace EvtaRel.Hybrid;

/// <summary>
/// A window holding one record popped out of the shell.
/// </summary>
public partial class RecordWindow : Window, IWindowHost
{
    public RecordHandle Handle { get; }

    public RecordWindow(RecordHandle handle)
    {
        Handle = handle;
        InitializeComponent();
        WindowFramePaint.Attach(this, Host);
        WindowContextMenu.Attach(this, Host);
        BrowserKeys.Attach(Host);
        BrowserLaunch.Attach(Host, ShellWindow.Log);
        SpellingLanguage.Attach(Host);
        WebViewProfile.Attach(Host);
        FormAutofill.Attach(Host);
        LeaveGuardHook.Attach(this, Host);

        // Set here for the first showing; TitleChanged keeps it current afterwards.
        Title = handle.Title;

        // A record that names its own size opens at that size, no larger than the work area.
        if (handle.Record is IRecordWindowSize size)
        {
            var work = SystemParameters.WorkArea;
            // Each side is capped on its own: 1400×1200 on a 1920×1040 work area gives 1400×1040.
            Width = Math.Min(size.Width, work.Width);
            Height = Math.Min(size.Height, work.Height);

            // A window as tall as the work area opens centred on the screen.
            if (size.Height >= work.Height)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        Host.HostPage = App.HostPage;
        Host.Services = App.Services;
        var lifetime = new WindowLifetime();
        Closed += (_, _) => lifetime.End();
        PopoutDisposal.DisposeWhenClosed(this, Host);

        Host.RootComponents.Add(new RootComponent("#app", typeof(RecordWindowRoot), new Dictionary<string, object?>
        {
            ["Handle"] = handle,
            ["Window"] = this,
            ["Lifetime"] = lifetime,

            // The window title follows the record's own title.
            ["TitleChanged"] = new Action<string>(title => Dispatcher.Invoke(() => Title = title)),
        }));
        Host.BlazorWebViewInitialized += (_, e) => e.WebView.CoreWebView2.Settings.IsNonClientRegionSupportEnabled = true;
    }

    /// <summary>A record asked for its own window, so it carries the ordinary frame.</summary>
    public bool CanControlWindow => true;

    /// <summary>Minimises only the record's own window, never the shell.</summary>
    public void Minimise() => WindowState = WindowState.Minimized;

    /// <summary>Maximises, or restores when already maximised.</summary>
    public void ToggleMaximise()
        => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

    void IWindowHost.Close() => Close();

    /// <summary>The user can always switch the flag off again from the same window.</summary>
    public bool CanStayOnTop => true;

    /// <summary>
    /// Topmost stays on only this window, never on the shell.
    /// </summary>
    public void StayOnTop(bool on) => Topmost = on;

    /// <summary>Brings the window forward on its own thread.</summary>
    void IWindowHost.BringForward()
        => Dispatcher.Invoke(() => WindowActivation.Bring(this));
}
