using Raldalio.Application.DTOs.Notifications;
using Raldalio.Client;
using Raldalio.Core;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Visitors;

/// <summary>
/// Which notifications are visitor arrivals waiting to be greeted, and the labels of the greeting toast.
/// </summary>
public static partial class VisitorArrivalRules
{
    /// <summary>
    /// The arrivals to pop: unread, not already heard, one per id, oldest first.
    /// </summary>
    public static IReadOnlyList<NotificationFeedItemDto> ToPop(IEnumerable<NotificationFeedItemDto> arrived, IReadOnlySet<long> heard) =>
        arrived.Where(i => IsArrival(i) && !i.IsRead && !heard.Contains(i.Id))
               .GroupBy(i => i.Id).Select(g => g.First()).OrderBy(i => i.CreatedAt).ThenBy(i => i.Id).ToList();

    /// <summary>
    /// The entry a visitor-arrival notification's route points at, or null when the route is not an arrival.
    /// </summary>
    public static int? Entry(NotificationFeedItemDto item) => NotificationKinds.VisitorArrivedEntry(item.Route);

    /// <summary>Whether a notification is a visitor arrival: its route points at an entry.</summary>
    public static bool IsArrival(NotificationFeedItemDto item) => Entry(item) is not null;

    /// <summary>
    /// These are consts, so their values are copied into any assembly that uses them when that
    /// assembly is compiled.
    /// </summary>
    public const string ComingLabel = "On my way";
    public const string CloseLabel  = "Close";

    /// <summary>What the toast says once the greeter has answered "On my way".</summary>
    public const string ComingDone = "Done. Reception can see you are on your way.";
}

/// <summary>
/// The bell's consumer of NotificationFeed: visitor arrivals that land while not viewing as someone else are queued and
/// popped one at a time. Those that land while covered are read once uncovered; the rest are read as they land.
/// </summary>
public sealed class VisitorArrivals : IDisposable
{
    private readonly NotificationFeed _feed;
    private readonly IRaldalioApiClient _api;
    /// <summary>
    /// This is checked on each batch. While viewing as someone else, arrivals are neither queued
    /// nor marked read.
    /// </summary>
    private readonly Func<bool> _viewingAs;
    private readonly Func<bool> _covered;
    /// <summary>Ids that arrived while covered, read the first moment not.</summary>
    private readonly List<long> _unseen = new();
    /// <summary>
    /// One lock guards _heard, _waiting and _unseen, because feed events and UI calls can come from
    /// different threads.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>Every arrival already heard, so none is popped twice.</summary>
    private readonly HashSet<long> _heard = new();
    private readonly List<NotificationFeedItemDto> _waiting = new();   // front of line first

    public VisitorArrivals(NotificationFeed feed, IRaldalioApiClient api, Func<bool> viewingAs, Func<bool>? covered = null)
    {
        _feed = feed; _api = api; _viewingAs = viewingAs;
        _covered = covered ?? (() => false);
        _feed.Arrived += Heard;
    }

    /// <summary>The shell re-renders on this.</summary>
    public event Action? Changed;

    /// <summary>
    /// The toast always shows the front of the queue, and it is null when nothing is waiting.
    /// </summary>
    public NotificationFeedItemDto? Showing { get { lock (_gate) return _waiting.Count > 0 ? _waiting[0] : null; } }

    /// <summary>NotificationFeed.Arrived's handler: new arrivals in creation order.</summary>
    public void Heard(IReadOnlyList<NotificationFeedItemDto> arrived)
    {
        if (_viewingAs()) return;
        List<NotificationFeedItemDto> arrivals;
        lock (_gate)
        {
            // ToPop reads _heard, and the ids are then added to it under the same lock. This way
            // two batches that overlap can't both pop the same arrival.
            arrivals = VisitorArrivalRules.ToPop(arrived, _heard).ToList();
            foreach (var item in arrivals) { _heard.Add(item.Id); _waiting.Add(item); }
        }
        if (arrivals.Count == 0) return;
        // The mark-read calls are fire-and-forget and are not awaited. A covered arrival is only
        // marked read once Uncovered runs.
        if (_covered())
            lock (_gate) _unseen.AddRange(arrivals.Select(i => i.Id));
        else foreach (var item in arrivals) _ = _feed.MarkReadAsync(_api, item.Id);
        Changed?.Invoke();
    }

    /// <summary>The cover fell - read what arrived while covered and is still waiting.</summary>
    public void Uncovered()
    {
        List<long> unreadHere;
        lock (_gate)
        {
            // An arrival that was closed while covered is not marked read here. It stays unread.
            unreadHere = _unseen.Where(id => _waiting.Any(w => w.Id == id)).ToList();
            _unseen.Clear();
        }
        foreach (var id in unreadHere) _ = _feed.MarkReadAsync(_api, id);
    }

    /// <summary>The bell - open an arrival again, at the front of the queue unless it is already waiting. Returns false
    /// for anything that is not an arrival.</summary>
    public bool Reopen(NotificationFeedItemDto item)
    {
        if (!VisitorArrivalRules.IsArrival(item)) return false;
        // An id that is reopened counts as heard, so a later feed batch won't queue it a second
        // time. If the id is already waiting, it stays where it is.
        lock (_gate) { _heard.Add(item.Id); if (!_waiting.Any(w => w.Id == item.Id)) _waiting.Insert(0, item); }
        Changed?.Invoke();
        return true;
    }

    /// <summary>The bell's group line: reopens the known arrival with this route, if any. Returns whether the route was a
    /// visitor arrival at all - false leaves the page navigation untouched.</summary>
    public bool OpenFromAlert(string route, IEnumerable<NotificationFeedItemDto> known)
    {
        // This returns true even when no known item matches, so the caller still treats the route
        // as an arrival and doesn't navigate.
        if (NotificationKinds.VisitorArrivedEntry(route) is null) return false;
        if (known.FirstOrDefault(i => i.Route == route && VisitorArrivalRules.IsArrival(i)) is { } item) Reopen(item);
        return true;
    }

    /// <summary>"Close" on the toast - takes the arrival out of the queue.</summary>
    public void Close(long id)
    {
        lock (_gate) _waiting.RemoveAll(w => w.Id == id);
        Changed?.Invoke();
    }

    /// <summary>
    /// Clearing _heard means arrivals seen before can pop again if the feed delivers them again
    /// while unread.
    /// </summary>
    public void Clear() { lock (_gate) { _waiting.Clear(); _heard.Clear(); _unseen.Clear(); } Changed?.Invoke(); }

    /// <summary>
    /// This unhooks from the feed, so a disposed instance no longer queues or marks anything read.
    /// </summary>
    public void Dispose() => _feed.Arrived -= Heard;
}
