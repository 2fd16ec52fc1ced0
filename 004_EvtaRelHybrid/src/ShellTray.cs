using System.ComponentModel;
using System.Drawing;
using System.Windows;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Updates;
using Microsoft.Extensions.DependencyInjection;
using WinForms = System.Windows.Forms;

namespace EvtaRel.Hybrid;

/// <summary>
/// The window and the tray icon are two ways onto one running copy, and
/// which of them is on screen is a separate question: the icon belongs to
/// the process, not to the window inside it.
/// </summary>
internal static class ShellTray
{
    private static WinForms.NotifyIcon? _icon;
    private static bool _toldOnce;
    private static System.Windows.Threading.DispatcherTimer? _updatePoll;

    /// <summary>
    /// Whether Close keeps the process running in the tray: only when a
    /// marker is set, and never once shutdown has started, so logging off or
    /// app.Shutdown still ends the copy.
    /// </summary>
    public static bool KeepsOnClose(bool marked, bool shuttingDown) => marked && !shuttingDown;

    /// <summary>Wires the shell's Closing to the policy and the <see cref="IPcAlertStore"/> to the icon.</summary>
    public static void Attach(Window shell)
    {
        shell.Closing += (_, e) => Closing(shell, e);
        var store = Store();
        if (store != null) store.Changed += () =>
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(() => Refresh(shell));
        shell.IsVisibleChanged += (_, _) =>
        {
            Refresh(shell);
            if (shell.IsVisible) StopUpdatePoll();
        };
        System.Windows.Application.Current.Exit += (_, _) => Remove();
        Refresh(shell);
    }

    private static IPcAlertStore? Store() => App.Services?.GetService<IPcAlertStore>();
    private static bool Marked() => Store()?.Load() != null;

    /// <summary>
    /// What a Close does. With putting away off, exactly what it always did.
    /// With it on, the window goes, and the process carries on in the tray.
    /// </summary>
    private static void Closing(Window shell, CancelEventArgs e)
    {
        // A handler that ran earlier and already cancelled the close wins; this one adds nothing
        // to a close that is not happening.
        if (e.Cancel) return;
        if (!KeepsOnClose(Marked(), System.Windows.Application.Current.Dispatcher.HasShutdownStarted)) return;

        // Cancelling keeps the window object alive, so Open can Show it again from the icon.
        e.Cancel = true;
        // Copied to a list first, since each Close changes Application.Windows while it is being
        // walked.
        foreach (var window in System.Windows.Application.Current.Windows.OfType<Window>()
                     .Where(w => !ReferenceEquals(w, shell)).ToList())
            window.Close();
        shell.Hide();
        Refresh(shell);
        // Last: by now every dialog the user was in has asked them, so
        // this one does not race a "leave?" that is sitting on screen.
        App.Services?.GetService<PutAwaySignal>()?.Raise();
        StartUpdatePoll(shell);
        // The balloon shows once per process, and only when an icon exists to show it from.
        if (_toldOnce || _icon is null) return;
        _toldOnce = true;
        _icon.ShowBalloonTip(5000, "Raldalio is still running",
            "It tells you here when someone is here for you or sends you a message. Quit it from this icon.",
            WinForms.ToolTipIcon.None);
    }

    /// <summary>
    /// Puts the copy away without closing its window, for when a run
    /// applied and there is nothing on screen to close.
    /// </summary>
    /// <returns>
    /// False if not marked: putting away is for a copy that will carry on
    /// alone.
    /// </returns>
    public static bool StartPutAway(Window shell)
    {
        if (!Marked()) return false;
        Refresh(shell);
        StartUpdatePoll(shell);
        return true;
    }

    private static void StartUpdatePoll(Window shell)
    {
        var tray = App.Services?.GetService<TrayUpdate>();
        if (tray is null) return;
        // One check at once on putting away, then the timer repeats it; a second put-away reuses
        // the running timer.
        tray.TryAsync(() => StillPutAway(shell));
        // Only one timer at a time; StopUpdatePoll nulls it so the next put-away makes a fresh
        // one.
        if (_updatePoll is not null) return;
        _updatePoll = new System.Windows.Threading.DispatcherTimer { Interval = TrayUpdate.PollInterval };
        _updatePoll.Tick += (_, _) => tray.TryAsync(() => StillPutAway(shell));
        _updatePoll.Start();
    }

    private static void StopUpdatePoll()
    {
        _updatePoll?.Stop();
        _updatePoll = null;
    }

    /// <summary>Reads on the window's thread; false once it is on screen or closed.</summary>
    private static bool StillPutAway(Window shell)
    {
        // Invoke throws once the window's dispatcher has shut down; that counts as no longer put
        // away.
        try { return shell.Dispatcher.Invoke(() => !shell.IsVisible); }
        catch { return false; }
    }

    private static void Refresh(Window shell)
    {
        // The icon stays while the marker is set, or while the window is hidden, so a hidden copy
        // is never left without a way back.
        if (Marked() || !shell.IsVisible) Ensure(shell);
        else Remove();
    }

    private static void Ensure(Window shell)
    {
        // At most one icon per process; later calls keep the existing one and its menu.
        if (_icon is not null) return;
        var menu = new WinForms.ContextMenuStrip();
        menu.Items.Add("Open Raldalio", null, (_, _) => Open(shell));
        menu.Items.Add("Quit Raldalio", null, (_, _) => System.Windows.Application.Current.Shutdown());

        _icon = new WinForms.NotifyIcon
        {
            Text = "Raldalio",
            Icon = AppIcon(),
            ContextMenuStrip = menu,
            Visible = true,
        };
        _icon.MouseClick += (_, e) => { if (e.Button == WinForms.MouseButtons.Left) Open(shell); };
    }

    private static void Remove()
    {
        if (_icon is null) return;
        // Hiding before Dispose takes the icon out of the notification area at once rather than
        // leaving it until the mouse passes over it.
        _icon.Visible = false;
        _icon.Dispose();
        _icon = null;
    }

    private static void Open(Window shell)
    {
        // Show alone leaves a minimised window on the taskbar, so the state is restored and the
        // window activated as well.
        if (!shell.IsVisible) shell.Show();
        if (shell.WindowState == WindowState.Minimized) shell.WindowState = WindowState.Normal;
        shell.Activate();
    }

    /// <summary>
    /// The running executable's own icon, the same one Explorer and the
    /// shortcut show. Falls back to the stock application icon rather than
    /// leaving the tray blank if there is none on disk, as in a test host.
    /// </summary>
    private static Icon AppIcon()
    {
        try
        {
            var path = Environment.ProcessPath;
            if (path != null)
            {
                var icon = Icon.ExtractAssociatedIcon(path);
                if (icon != null) return icon;
            }
        }
        catch
        {
            // No file, no icon to show; the stock one is the fallback.
        }
        return SystemIcons.Application;
    }
}
