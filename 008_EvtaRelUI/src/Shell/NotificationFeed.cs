using Raldalio.Application.DTOs.Notifications;
using Raldalio.Client;
using Raldalio.Client.Modules;
using EvtaRel.UI.Mail;
using System.Net;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The signed-in user's notification feed as the server builds it: the
/// items, the unread count, the banner and the message rows, and the
/// actions that read, dismiss or delete them.
/// </summary>
public sealed class NotificationFeed(ModuleStampWatch? stamps = null)
{
    public IReadOnlyList<NotificationFeedItemDto> Items { get; private set; } = [];
    public int Dropped { get; private set; }
    public bool Loaded { get; private set; }

    /// False once the server reports 404 — not available; skip quietly.
    public bool Available { get; private set; } = true;
    public int Unread => Items.Count(i => !i.IsRead);

    public event Action? Changed;

    /// The notification panel is open.
    public bool PanelOpen { get; private set; }
    public void SetPanel(bool open)
    {
        if (PanelOpen == open) return;
        PanelOpen = open;
        Changed?.Invoke();
    }
    public void RequestPanel() => SetPanel(open: true);

    /// Raised when a row asks to open its route.
    public event Action<string>? Opened;
    public void Open(string route) => Opened?.Invoke(route);

    /// The banner and the message rows, each above its own floor. Rules in
    /// NotificationFeedRules.
    private long _bannerFloor, _messageFloor;
    public NotificationFeedItemDto? BannerItem => NotificationFeedRules.BannerItem(Items, _bannerFloor);
    public int BannerMore => NotificationFeedRules.BannerMore(Items, _bannerFloor);
    public IReadOnlyList<NotificationFeedItemDto> MessageRows =>
        NotificationFeedRules.MessageRows(Items, _messageFloor);

    /// Unread rows that appeared since the previous refresh.
    public event Action<IReadOnlyList<NotificationFeedItemDto>>? Arrived;

    /// Ids already seen; the first refresh only records them, so what the
    /// first load shows is never reported as arrived.
    private HashSet<long>? _knownIds;
    private readonly object _knownGate = new();

    public async Task RefreshAsync(IRaldalioApiClient api)
    {
        try
        {
            var dto = await api.GetNotificationFeedAsync();
            stamps?.SawFeed(dto.ModulesStamp);
            List<NotificationFeedItemDto>? reconciled = null;
            // The lock keeps the known ids consistent if two refreshes overlap.
            lock (_knownGate)
            {
                Items = dto.Items;
                // On the first refresh every id is seeded as known, so nothing counts as arrived.
                _knownIds ??= Items.Select(i => i.Id).ToHashSet();
                // Rows arriving unread are reported once; an id stays known afterward, even if the
                // row is marked unread again.
                reconciled = Items.Where(i => !i.IsRead && !_knownIds.Contains(i.Id)).ToList();
                _knownIds.UnionWith(Items.Select(i => i.Id));
            }
            if (reconciled is { Count: > 0 }) Arrived?.Invoke(reconciled);
            Dropped = dto.Dropped;
            Loaded = true;
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            Available = false;
        }
        catch { }
        Changed?.Invoke();
    }

    public async Task MarkReadAsync(IRaldalioApiClient api, long id)
    {
        // Marked read locally before the server call, which may fail silently, so the view updates
        // at once.
        SetRead(i => i.Id == id);
        try { await api.MarkNotificationReadAsync(id); } catch { }
    }

    public async Task MarkAllReadAsync(IRaldalioApiClient api)
    {
        SetRead(_ => true);
        // An empty feed leaves the banner floor where it was.
        _bannerFloor = Items.Count > 0 ? Items.Max(i => i.Id) : _bannerFloor;
        // The message floor never drops below the banner floor after reading all.
        _messageFloor = Math.Max(_messageFloor, _bannerFloor);
        try { await api.MarkAllNotificationsReadAsync(); } catch { }
    }

    /// Removes a row from the feed, read or not.
    public async Task DeleteAsync(IRaldalioApiClient api, long id)
    {
        Items = Items.Where(i => i.Id != id).ToList();
        Changed?.Invoke();
        try { await api.DeleteFeedNotificationAsync(id); } catch { }
    }

    public async Task PutBannerAwayAsync(IRaldalioApiClient api)
    {
        var item = BannerItem;
        if (item is null) return;
        // The floor rises to the newest id, so every row now in the feed leaves the banner, not
        // only the one shown.
        _bannerFloor = Items.Max(i => i.Id);
        await MarkReadAsync(api, item.Id);
    }

    /// Opening any message row reads every message of the same thread.
    public Task OpenMessageAsync(IRaldalioApiClient api, NotificationFeedItemDto row)
    {
        var thread = NotificationFeedRules.MessageThread(row);
        return MarkReadAsync(api, i => NotificationFeedRules.IsMessage(i)
            && NotificationFeedRules.MessageThread(i) == thread);
    }

    /// Reads every message above the previous message floor and raises the
    /// floor to the newest row.
    public Task PutMessagesAwayAsync(IRaldalioApiClient api)
    {
        // An empty feed leaves the floor unchanged.
        if (Items.Count == 0) return Task.CompletedTask;
        // The old floor is captured first; the filter uses it after the floor has been raised.
        var floor = _messageFloor;
        _messageFloor = Items.Max(i => i.Id);
        return MarkReadAsync(api, i => NotificationFeedRules.IsMessage(i) && i.Id > floor);
    }

    /// Marks the unread rows that match locally in one pass, then tells the
    /// server about each of them.
    private async Task MarkReadAsync(IRaldalioApiClient api, Func<NotificationFeedItemDto, bool> which)
    {
        var ids = Items.Where(i => !i.IsRead && which(i)).Select(i => i.Id).ToList();
        // Nothing to read still raises Changed, since a caller may have moved a floor.
        if (ids.Count == 0)
        {
            Changed?.Invoke();           // the floor moved — render it
            return;
        }

        SetRead(i => ids.Contains(i.Id));
        foreach (var id in ids)
            try { await api.MarkNotificationReadAsync(id); } catch { }
    }

    public void Clear()
    {
        Items = [];
        Dropped = 0;
        Loaded = false;
        Available = true;
        PanelOpen = false;
        // Both floors reset to zero so every row of the next load is above them.
        _bannerFloor = _messageFloor = 0;
        // Clearing the known ids makes the next refresh a first one again.
        lock (_knownGate) _knownIds = null;
        Changed?.Invoke();
    }

    private void SetRead(Func<NotificationFeedItemDto, bool> which)
    {
        foreach (var item in Items.Where(which)) item.IsRead = true;
        Changed?.Invoke();
    }
}

/// Re-reads the feed when the unread thread count moves, as
/// NotificationFeedRules.ReadsAgainForThreads decides.
public sealed class BellFollowsThreads : IDisposable
{
    private readonly MailUnread _threads;
    private readonly Func<Task> _read;
    private int? _seen;

    public BellFollowsThreads(MailUnread threads, Func<Task> read)
    {
        _threads = threads;
        _read = read;
        // Starting from the current count means subscribing alone triggers no re-read.
        _seen = threads.Count;       // the figure at subscribe time
        _threads.Changed += OnMoved;
    }

    private void OnMoved()
    {
        var was = _seen;
        _seen = _threads.Count;
        if (NotificationFeedRules.ReadsAgainForThreads(was, _seen))
            _read();
    }

    /// <summary>
    /// Unsubscribes so the thread counter no longer holds this object or calls the read.
    /// </summary>
    public void Dispose() => _threads.Changed -= OnMoved;
}
