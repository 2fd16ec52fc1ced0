/*
 * Turns arriving message notifications into one desktop alert under the fixed Key, worded by how
 * many distinct threads are waiting. It withdraws that alert when the mail screen is opened, when
 * no told message is still unread, or on a sign-out or view-as change. The handlers share _told
 * and _handed under _gate and can run on different threads.
 */
using Raldalio.Application.DTOs.Notifications;
using EvtaRel.UI.Services.OneClient;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Services.ViewAs;

namespace EvtaRel.UI.Services;

public sealed class DesktopMessageAlerts : IDisposable
{
    public const string Key = "threads";

    private readonly NotificationFeed _feed;
    private readonly IDesktopAlerts _desktop;
    private readonly AuthFlow _auth;
    private readonly ViewAsState _viewAs;
    private readonly OneClientState _oneClient;

    private readonly object _gate = new();
    /// <summary>
    /// Ids of the messages the current alert covers. It is cleared each time the alert is
    /// withdrawn.
    /// </summary>
    private readonly HashSet<long> _told = new();
    /// <summary>
    /// Set once an alert is shown. Screen and OnFeedChanged withdraw only while it is set.
    /// </summary>
    private bool _handed;

    public DesktopMessageAlerts(NotificationFeed feed, IDesktopAlerts desktop, AuthFlow auth, ViewAsState viewAs, OneClientState oneClient)
    {
        _feed = feed;
        _desktop = desktop;
        _auth = auth;
        _viewAs = viewAs;
        _oneClient = oneClient;

        _feed.Arrived += OnArrived;
        _feed.Changed += OnFeedChanged;
        _auth.Cleared += OnSittingChanged;
        _viewAs.Changed += OnSittingChanged;
    }

    private void OnArrived(IReadOnlyList<NotificationFeedItemDto> arrived)
    {
        if (_viewAs.IsActive || _oneClient.IsOn) return;

        // Only messages are told here.
        var messages = arrived.Where(NotificationFeedRules.IsMessage).ToList();
        if (messages.Count == 0) return;

        List<string> threads;
        lock (_gate)
        {
            _told.UnionWith(messages.Select(m => m.Id));
            // The count joins this wave with the unread, already told messages that the feed still
            // holds, deduplicated by thread. Two new messages in thread A plus an earlier unread
            // one in thread B give 2.
            threads = messages.Concat(_feed.Items.Where(i => NotificationFeedRules.IsMessage(i) && !i.IsRead && _told.Contains(i.Id)))
                              .Select(NotificationFeedRules.MessageThread).Distinct(StringComparer.Ordinal).ToList();
            _handed = true;
        }
        // With a single thread every message shares it, so the first arrival's route can stand for
        // all of them.
        _desktop.Show(Alert(threads.Count, threads.Count == 1 ? messages[0].Route : null));
    }

    public static DesktopAlert Alert(int threads, string? onlyRoute)
    {
        var (title, text) = DeviceAlertWords.Notification(threads, ["mailMessage"]);
        // One thread with a null or empty route falls back to "/mail", as do two or more threads.
        var route = threads == 1 && !string.IsNullOrEmpty(onlyRoute) ? onlyRoute! : "/mail";
        return new DesktopAlert(Key, title, text, route) { Silent = true, WhenAway = true };
    }

    /// <summary>Somebody opening the mail inbox sees the threads there - the alert about them is withdrawn.</summary>
    public void Screen(string relativePath)
    {
        if (!IsThreads(relativePath)) return;
        lock (_gate)
        {
            if (!_handed) return;
            _handed = false;
            _told.Clear();
        }
        _desktop.Withdraw(Key);
    }

    public static bool IsThreads(string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath)) return false;
        var path = relativePath.Trim();
        // The query and the fragment are cut first. For example, " mail/?x=1 " becomes "mail/" and
        // then "/mail", which matches, while "/mailbox" does not match.
        var cut = path.IndexOfAny(['?', '#']);
        if (cut >= 0) path = path[..cut];
        path = '/' + path.Trim('/');
        return path.Equals("/mail", StringComparison.OrdinalIgnoreCase) ||
               path.StartsWith("/mail/", StringComparison.OrdinalIgnoreCase);
    }

    private void OnFeedChanged()
    {
        lock (_gate)
        {
            if (!_handed) return;
            // A thread read here, or read on another device, is gone from the unread tally - the device follows it.
            if (_feed.Items.Any(i => NotificationFeedRules.IsMessage(i) && !i.IsRead && _told.Contains(i.Id))) return;
            _handed = false;
            _told.Clear();
        }
        _desktop.Withdraw(Key);
    }

    private void OnSittingChanged()
    {
        // Unlike the attendance alerts, only this Key is withdrawn here, not the whole desktop.
        lock (_gate) { _handed = false; _told.Clear(); }
        _desktop.Withdraw(Key);
    }

    public void Dispose()
    {
        _feed.Arrived -= OnArrived;
        _feed.Changed -= OnFeedChanged;
        _auth.Cleared -= OnSittingChanged;
        _viewAs.Changed -= OnSittingChanged;
    }
}
