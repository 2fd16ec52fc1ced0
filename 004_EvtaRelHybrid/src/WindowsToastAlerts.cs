using System.Collections.Concurrent;
using Raldalio.Core;
using EvtaRel.UI.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace EvtaRel.Hybrid;

/// <summary>The same alert that lights the taskbar button, in Windows' own notification,
/// so it still arrives while the client is out of focus.
///
/// Telling Windows which application this is has to be done in the registry first, so
/// registering it is not a nicety.
///
/// A notification that is shown is remembered by its key, so that it can be withdrawn
/// again later.</summary>
public sealed class WindowsToastAlerts : IDesktopAlerts
{
    private ILogger<WindowsToastAlerts> _log;

    /// <summary>The name Windows knows this application by. Changing it changes the
    /// identity the registry entries are filed under.</summary>
    private const string AppId = "ValraNix.EvtaRel";

    private const string Group = "attendance";
    private const string PresenceGroup = "presence";
    private const string ThreadsGroup = "threads";


    private readonly object _gate;
    private ToastNotifier? _notifier;
    private bool _failed;

    /// <summary>The notifications this is currently showing, by the key they say the same
    /// thing under.</summary>
    private readonly ConcurrentDictionary<string, ToastNotification> _shown;

    public WindowsToastAlerts(ILogger<WindowsToastAlerts> log)
    {
        _log = log;
        _gate = new object();
        _shown = new ConcurrentDictionary<string, ToastNotification>(StringComparer.Ordinal);
    }

    /// <summary>Raised with the route a notification carried when it is activated, so the
    /// page that wanted the alert can be brought to the front; focusing the client alone
    /// would leave it on whatever it was showing.</summary>
    public event Action<string>? Opened;

    public void Show(DesktopAlert alert)
    {

        // An away-only alert is decided on the UI thread, where the window's state can be read;
        // Raise then leaves that thread.
        if (alert.WhenAway)
        {
            var app = System.Windows.Application.Current;
            // With no application there is no window to judge by, so nothing is shown.
            if (app == null) return;
            app.Dispatcher.BeginInvoke(() =>
            {
                var w = app.MainWindow;

                // A client that is in front is being looked at already, and a
                // notification telling its user something they are watching happen is not
                // an alert.

                if (w != null)
                {

                    if (IsInFront(w.IsActive, w.IsVisible, w.WindowState == System.Windows.WindowState.Minimized))
                    {
                        return;
                    }
                    TaskbarAttention.Request(w);
                }
                // Raised even when there is no main window, since nothing can then be in front.
                Task.Run(() => Raise(alert));
            });
            return;
        }

        System.Windows.Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            var w = System.Windows.Application.Current.MainWindow;
            if (w != null) TaskbarAttention.Request(w);
        });
        // Raised on the calling thread while the taskbar request is queued to the UI thread.
        Raise(alert);


    }
    /// <summary>Whether this client is the thing in front.
    ///
    /// Minimised is not: a client that nobody is looking at is exactly the use
    /// a desktop notification is for.</summary>


    public static bool IsInFront(bool active, bool visible, bool minimised) => active && visible && !minimised;

    /// <summary>The document Windows is handed for an alert. It is built by string and
    /// the words are escaped, because they are other people's text and a name containing
    /// an ampersand is enough to turn the document into nothing at all.</summary>
    public static string ToastXml(DesktopAlert alert) => string.Concat(

        "<toast launch=\"open\">",
        "<visual><binding template=\"ToastGeneric\">",
        $"<text>{System.Security.SecurityElement.Escape(alert.Title)}</text>",
        $"<text>{System.Security.SecurityElement.Escape(alert.Text)}</text>",
        "</binding></visual>",
        alert.Silent ? "<audio silent=\"true\"/>" : "<audio src=\"ms-winsoundevent:Notification.Reminder\"/>",
        "</toast>");

    private void Raise(DesktopAlert alert)
    {
        var neat = Notifier();
        if (neat == null) return;

        try
        {
            var xml = new XmlDocument();
            xml.LoadXml(ToastXml(alert));

            // Tag and group must be computed the same way here as in Withdraw, or History.Remove
            // cannot find the notification.
            var n = new ToastNotification(xml) { Tag = Tag(alert.Key), Group = GroupOf(alert.Key) };

            var route = alert.Route;
            // Activation arrives on a Windows thread, so the window is handled through the
            // dispatcher.
            n.Activated += (_, _) => System.Windows.Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                var w = System.Windows.Application.Current.MainWindow;
                if (w != null)
                {
                    // Shown, restored and activated in that order; activating a hidden or
                    // minimised window alone would not bring it forward.
                    if (!w.IsVisible) w.Show();
                    if (w.WindowState == System.Windows.WindowState.Minimized)
                        w.WindowState = System.Windows.WindowState.Normal;
                    w.Activate();
                }
                Opened?.Invoke(route);
            });

            // A newer alert under the same key replaces the remembered one.
            _shown[alert.Key] = n;
            neat.Show(n);
        }
        catch (Exception ex)
        {
            // The taskbar mark is what still carries the alert.
            _log.LogWarning(

                "A Windows notification could not be shown ({Kind}).",
                    ex.GetType().Name);
        }
    }

    public void Withdraw(string key)
    {
        // Forgotten locally even when Windows notifications are unavailable, so the map never
        // keeps keys it cannot withdraw.
        _shown.TryRemove(key, out _);

        if (Notifier() == null) return;
        // Failure is ignored: the notification may already be gone from the history.
        try { ToastNotificationManager.History.Remove(Tag(key), GroupOf(key), AppId); }
        catch (Exception) { }
    }

    public void Clear()
    {
        // Presence notifications are left in place; only alerts and threads are cleared.
        foreach (var k in _shown.Keys.Where(k => !PcAlertRules.IsPresence(k)).ToList()) _shown.TryRemove(k, out _);

        if (Notifier() == null) return;
        // The presence group is left out, matching the keys kept in the map above.
        foreach (var group in new[] { Group, ThreadsGroup })
        {
            try { ToastNotificationManager.History.RemoveGroup(group, AppId); }
            catch (Exception) { }
        }
    }

    /// <summary>The Windows group a notification is filed under. A key that means nothing
    /// here is filed among the alerts, which is where anything unexpected belongs.</summary>


    public static string GroupOf(string key) => key switch
    {
        _ when PcAlertRules.IsPresence(key) => PresenceGroup,
        ThreadsGroup => ThreadsGroup,
        _ => Group
    };

    /// <summary>The tag Windows keeps for a notification is limited in length, so a long
    /// key keeps only its last 64 characters.</summary>
    private static string Tag(string key) => key.Length <= 64 ? key : key[^64..];

    private ToastNotifier? Notifier()
    {
        lock (_gate)
        {
            // A failure is remembered, so registration and creation are tried once and not on
            // every alert.
            if (_notifier != null || _failed) return _notifier;
            try
            {
                // The registry entry must exist before the notifier is created for this AppId.
                Register();
                _notifier = ToastNotificationManager.CreateToastNotifier(AppId);
            }
            catch (Exception e)
            {
                _failed = true;
                _log.LogWarning(

                    "Windows notifications are not available here ({Kind}); the taskbar button is lit instead.",
                        e.GetType().Name);
            }
            return _notifier;
        }
    }

    /// <summary>Where Windows is told this application's name and icon - under this
    /// account rather than the machine's, so no administrator is asked for it.</summary>
    private static void Register()
    {
        using var key = Registry.CurrentUser.CreateSubKey($@"Software\Classes\AppUserModelId\{AppId}");
        key.SetValue("DisplayName", "Raldalio");

        // A file rather than the executable because Windows reads this icon outside the
        // client's own process. It is kept where the client keeps the rest of what it writes.
        var icon = IconFile();
        if (icon != null) key.SetValue("IconUri", icon);
    }

    /// <summary>The icon the client draws its window with, written out once so Windows can be
    /// pointed at a file.</summary>
    private static string? IconFile()
    {
        try
        {
            var path = Path.Combine(LocalDataFolder.Root, "notification.ico");
            // An existing file is reused, so the icon is written only once.
            if (File.Exists(path)) return path;

            var stream = System.Windows.Application.GetResourceStream(
                new Uri("pack://application:,,,/Assets/Icons/evtarel.ico"));
            if (stream == null) return null;

            Directory.CreateDirectory(LocalDataFolder.Root);
            // File.Create overwrites; a partly written icon from an earlier failed copy would be
            // kept as is.
            using var f = File.Create(path);
            stream.Stream.CopyTo(f);
            return path;
        }
        catch (Exception) { return null; }
    }
}
