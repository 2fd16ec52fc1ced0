using Raldalio.Application.DTOs.Notifications;
using Raldalio.Core;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Services;

/// <summary>
/// One device alert: its key, the channel it is shown on, its words, and the route a tap should lead to.
/// </summary>
public sealed record DeviceAlert(string Key, string Channel, string Title, string Text, string Route);

/// <summary>
/// What a device can show. The default shows nothing.
/// </summary>
public interface IDeviceAlerts
{
    void Show(DeviceAlert alert);
    void Clear() { }
    /// <summary>
    /// Both defaults do nothing, so a device without withdrawing just leaves its alerts up.
    /// </summary>
    void Withdraw(string key) { }
}

public sealed class NoDeviceAlerts : IDeviceAlerts
{
    public void Show(DeviceAlert alert) { }
}

/// <summary>
/// WHAT A DEVICE ALERT SAYS - the words, and nothing else.
/// </summary>
public static class DeviceAlertWords
{
    public const string ToDoListTitle = "New work in your To do list";
    public const string ToDoListText = "Open Raldalio to see what is waiting";

    /// <summary>
    /// The attendance wordings apply only when exactly one row is told; a null row or an unmatched
    /// one falls to supervision words, then the general to-do words.
    /// </summary>
    public static (string Title, string Text) ToDoList(ToDoListRow? only) => only?.What switch
    {
        "Check in" => ("Time to check in", "Open Raldalio to check in"),
        "Missed check-in" => ("You have not checked in", "Open Raldalio to check out or say what happened"),
        "Check-out missing" => ("You have not checked out", "Open Raldalio to tell us when you left"),
        _ => EvtaRel.UI.Appointments.Supervision.SupervisionToDoListRows.AlertWords(only) ?? (ToDoListTitle, ToDoListText),
    };

    public static string NotificationTitle(int unseen) =>
        unseen <= 1 ? "You have a new notification" : "You have new notifications";
    public static string NotificationText(int unseen) =>
        unseen <= 1 ? "Open Raldalio to read it" : "Open Raldalio to read them";
    /// <summary>
    /// A count of zero or one gets the singular words.
    /// </summary>
    public static string MessageTitle(int unseen) =>
        unseen <= 1 ? "A new message in Skywire" : "New messages in Skywire";

    /// <summary>
    /// The words for a wave of fresh notifications - a wave about messages is worded as messages
    /// (see <c>PhonePushRules.AboutOf</c>).
    /// </summary>
    public static (string Title, string Text) Notification(int unseen, IEnumerable<string> kinds) =>
        PhonePushRules.AboutOf(kinds) == "nm"
            ? (MessageTitle(unseen), NotificationText(unseen))
            : (NotificationTitle(unseen), NotificationText(unseen));
}

/// <summary>
/// THE SHARED LOGIC behind the native device alerts - what changed in the to-do list and the notification
/// feed since the last poll, worded once.
/// </summary>
public sealed class DeviceAlertBridge : IDisposable
{
    /// <summary>The channels an alert is shown on</summary>
    public const string ToDoListChannel = "to-do-list";
    /// <summary>
    /// The notifications channel name is also the key of every notification alert, so a message
    /// wave replaces, rather than adds to, a plain one.
    /// </summary>
    public const string NotificationsChannel = "notifications";

    /// <summary>Its own channel, so Skywire can be silenced apart from the rest</summary>
    public const string MessagesChannel = "skywire";

    private const string ToDoListRoute = "/to-do-list";
    private const string NotificationsRoute = "/notifications";

    private readonly ToDoListCount _toDoList;
    private readonly NotificationFeed _feed;
    private readonly IDeviceAlerts _device;
    private readonly AuthFlow _auth;
    private readonly ViewAsState _viewAs;

    // What this telling has already named, so a feed page arriving later does not tell the same notification
    // twice. Each set has its own lock: the feed's wave and the to-do list's rows reach here from whatever
    // thread read them.
    private readonly HashSet<long> _told = new();
    private readonly HashSet<string> _toldRows = new(StringComparer.Ordinal);

    public DeviceAlertBridge(ToDoListCount toDoList, NotificationFeed feed, IDeviceAlerts device, AuthFlow auth, ViewAsState viewAs)
    {
        _toDoList = toDoList;
        _feed = feed;
        _device = device;
        _auth = auth;
        _viewAs = viewAs;
        _toDoList.Arrived += OnToDoList;
        _toDoList.Changed += OnToDoListChanged;
        _feed.Arrived += OnFeed;
        _auth.Cleared += OnSittingChanged;
        _viewAs.Changed += OnSittingChanged;
    }

    /// <summary>
    /// The check uses the whole poll's rows, but the alert names only this poll's arrivals; if rows
    /// hold work yet no arrival is work, no alert is shown.
    /// </summary>
    private void OnToDoList(IReadOnlyList<ToDoListRow> rows)
    {
        // Viewing as somebody else, and anything that is not work, earns no alert.
        if (_viewAs.IsActive || !rows.Any(ToDoListRows.IsWork)) return;

        // Only the work that arrived this poll is told.
        var arrived = _toDoList.Arrivals.Where(ToDoListRows.IsWork).ToList();
        if (arrived.Count == 0) return;
        // One arrival leads straight to its own route; more, or an empty route, lead to the list.
        var route = arrived.Count == 1 ? ToDoListRows.PhoneRoute(arrived[0]) : ToDoListRoute;

        // What was told is recorded by the entry, not as a count.
        lock (_toldRows)
        {
            // The record is replaced, not added to, so withdrawing follows only the latest alert.
            _toldRows.Clear();
            _toldRows.UnionWith(arrived.Select(r => r.Key));
        }

        var (title, text) = DeviceAlertWords.ToDoList(arrived.Count == 1 ? arrived[0] : null);
        // The channel name doubles as the key, so each new to-do alert replaces the last.
        _device.Show(new DeviceAlert(ToDoListChannel, ToDoListChannel, title, text,
            string.IsNullOrEmpty(route) ? ToDoListRoute : route!));
    }

    private void OnToDoListChanged()
    {
        // Once none of the rows told about is among the arrivals any more, the alert is withdrawn.
        lock (_toldRows)
        {
            if (_toldRows.Count == 0) return;
            // Any told row still among the arrivals keeps the alert up.
            if (_toDoList.Arrivals.Select(r => r.Key).ToHashSet(StringComparer.Ordinal).Overlaps(_toldRows)) return;
            _toldRows.Clear();
        }
        _device.Withdraw(ToDoListChannel);
    }

    private void OnFeed(IReadOnlyList<NotificationFeedItemDto> items)
    {
        if (_viewAs.IsActive || items.Count == 0) return;

        int unseen;
        List<string> kinds;
        lock (_told)
        {
            _told.UnionWith(items.Select(i => i.Id));
            // The count is the larger of the arrivals and the unread ones told so far that the feed still holds.
            var wave = _feed.Items.Where(i => !i.IsRead && _told.Contains(i.Id)).ToList();
            // With 2 arrivals and 5 told unread still held, the count is 5; with 3 arrivals and 1
            // held, it is 3.
            unseen = Math.Max(items.Count, wave.Count);
            // Kinds include both sets, so an earlier message still unread can steer the wording
            // and channel.
            kinds = items.Concat(wave).Select(i => i.Kind).ToList();
        }

        // A single new notification can point straight at its own destination; a wave goes to the list
        var route = unseen == 1 ? items[0].Route : null;

        // Only a wave about messages gets the message words and the Skywire channel.
        var (title, text) = DeviceAlertWords.Notification(unseen, kinds);
        var channel = PhonePushRules.AboutOf(kinds) == "nm" ? MessagesChannel : NotificationsChannel;

        _device.Show(new DeviceAlert(NotificationsChannel, channel, title, text, string.IsNullOrEmpty(route) ? NotificationsRoute : route!));
    }

    private void OnSittingChanged()
    {
        lock (_told) _told.Clear();
        lock (_toldRows) _toldRows.Clear();
        // Both records are cleared before the device, so the next sitting starts from nothing.
        _device.Clear();
    }

    public void Dispose()
    {
        _toDoList.Arrived -= OnToDoList;
        _toDoList.Changed -= OnToDoListChanged;
        _feed.Arrived -= OnFeed;
        _auth.Cleared -= OnSittingChanged;
        _viewAs.Changed -= OnSittingChanged;
    }
}
