using Raldalio.Application.DTOs.Notifications;
using Raldalio.Client;
using Raldalio.Client.Alerts;
using Raldalio.Core;
using Raldalio.Core.Time;
using EvtaRel.UI.Appointments.Supervision;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Visitors;

namespace EvtaRel.UI.Services
{
    /// <summary>
    /// Tells the signed-in family, the signed-in coordinator, and the signed-in
    /// worker when something has just happened to them.
    /// </summary>
    /// <remarks>
    /// Visitor arrivals come off the notification feed, new supervisions off
    /// the coordinator's to-do list, and the rest from the alert host, which
    /// is asked on a timer. Nothing is told while viewing as someone else.
    /// </remarks>
    public sealed class PresenceAlerts : IDisposable
    {
        /// <summary>
        /// One key for the single popup that stands for all unread messages; each message key is
        /// recorded but never shown on its own.
        /// </summary>
        private const string MessagesKey = "presence:messages";

        private readonly IDesktopAlerts _desktop;
        private readonly IPcAlertStore _store;
        private readonly AuthFlow _auth;
        private readonly ViewAsState _viewAs;
        private readonly ToDoListCount _toDoList;
        private readonly NotificationFeed _feed;
        private readonly IRaldalioApiClient _api;
        private readonly IConnectionState? _connection;
        /// <summary>
        /// A press made while no tenant was signed in, kept with the listener's account so it is
        /// opened only once that account signs in.
        /// </summary>
        private (string Route, Guid AccountId)? _held;
        private Guid? _toldFor;
        private readonly object _gate = new();
        /// <summary>
        /// Every key already shown, so a later feed event, to-do change or poll never shows the
        /// same key twice.
        /// </summary>
        private readonly HashSet<string> _told = new(StringComparer.Ordinal);
        /// <summary>
        /// The subset of shown keys that came from the alert host; a key leaves it, and its popup
        /// is withdrawn, once the host stops listing it.
        /// </summary>
        private readonly HashSet<string> _toldSignedOut = new(StringComparer.Ordinal);
        /// <summary>
        /// Message key to its route, for messages the host reported and that the messages popup
        /// currently counts.
        /// </summary>
        private readonly Dictionary<string, string> _messagesShown = new(StringComparer.Ordinal);
        private readonly CancellationTokenSource _stop = new();

        public PresenceAlerts(
            IDesktopAlerts desktop,
            IPcAlertStore store,
            AuthFlow auth,
            ViewAsState viewAs,
            ToDoListCount toDoList,
            NotificationFeed feed,
            IRaldalioApiClient api,
            IConnectionState? connection = null)
        {
            _connection = connection;
            _desktop = desktop;
            _store = store;
            _auth = auth;
            _viewAs = viewAs;
            _toDoList = toDoList;
            _feed = feed;
            _api = api;

            _feed.Arrived += OnFeed;
            _toDoList.Changed += OnToDoList;
            _auth.Cleared += OnSignedOut;
            _desktop.Opened += OnPressed;
        }

        /// <summary>Begins asking the host.</summary>
        /// <remarks>
        /// Nothing is asked where there are no desktop alerts or no store to
        /// keep a listener in.
        /// </remarks>
        public void Start()
        {
            if (_desktop is NoDesktopAlerts || !_store.IsAvailable) return;

            var token = _stop.Token;

            // A do-while, so the first ask happens at once rather than after the first interval.
            _ = Task.Run(async () =>
            {
                using var timer = new PeriodicTimer(PcAlertRules.Every);

                do
                {
                    if (!Waits(_connection))
                    {
                        try
                        {
                            // A failed ask is swallowed so that one error does not end the loop.
                            await AskAsync();
                        }
                        catch
                        {
                            // The next tick asks again.
                        }
                    }
                }
                // Cancellation from Dispose ends the loop; WaitForNextTickAsync then throws inside
                // the task, which is not observed.
                while (!token.IsCancellationRequested
                       && await timer.WaitForNextTickAsync(token).ConfigureAwait(false));
            }, token);
        }

        private void OnFeed(IReadOnlyList<NotificationFeedItemDto> arrived)
        {
            if (_viewAs.IsActive)
            {
                return;
            }

            // Only unread arrivals are shown; read ones are skipped.
            foreach (var item in arrived.Where(i =>
                         VisitorArrivalRules.IsArrival(i) && !i.IsRead))
            {
                Tell(PcAlertRules.KeyOfVisitor(item.Id),
                    item.Route ?? "/visitors",
                    VisitorWords(item));
            }

            // Unread messages off the feed get no popup here. They are only marked as told, so a
            // later host poll does not pop them up again.
            var messages = arrived.Where(i => NotificationFeedRules.IsMessage(i) && !i.IsRead).ToList();

            if (messages.Count == 0)
            {
                return;
            }

            lock (_gate)
            {
                foreach (var message in messages)
                {
                    _told.Add(PcAlertRules.KeyOfMessage(message.Id));
                }

                // Records whose account the told keys belong to, which OnSignedOut compares with
                // the stored listener.
                _toldFor = _auth.UserAccountId;
            }
        }

        /// <summary>
        /// What a visitor's arrival is called off the feed.
        /// </summary>
        /// <remarks>
        /// The item's line and subject where it carries a line; otherwise the
        /// fixed words for a visitor.
        /// </remarks>
        public static (string detail, string tray) VisitorWords(NotificationFeedItemDto item)
        {
            if (!string.IsNullOrWhiteSpace(item.Line))
            {
                // Falls back to the generic arrival subject when the item has a line but no
                // subject.
                return (item.Line,
                    string.IsNullOrWhiteSpace(item.Subject)
                        ? NotificationKinds.VisitorArrivedSubject(null)
                        : item.Subject);
            }

            return PcAlertRules.Words("visitor");
        }

        private void OnToDoList()
        {
            if (_viewAs.IsActive)
            {
                return;
            }

            var now = NzClock.Now;

            // Only rows newer than PopsUpFor count, so older to-do rows do not pop up again after
            // a change. Rows with no supervision are dropped. Rows are grouped per supervision, so
            // a supervision covering three clients gives one popup naming all three.
            var supervisionsJustReceived = _toDoList.Here
                .Where(r => now - r.Since < SupervisionToDoListRows.PopsUpFor)
                .Select(r => (Row: r, By: SupervisionToDoListRows.SupervisionOf(r)))
                .Where(x => x.By is not null)
                .GroupBy(x => x.By!, x => x.Row, StringComparer.Ordinal);

            foreach (var supervision in supervisionsJustReceived)
            {
                Tell(PcAlertRules.KeyOfSupervision(supervision.Key),
                    supervision.First().Route,
                    PcAlertRules.Words("supervision",
                        PcAlertRules.JoinNames(supervision.Select(r => r.Client))));
            }
        }

        /// <summary>Records the key and shows the alert, once per key.</summary>
        private void Tell(string key, string route, (string detail, string tray) words)
        {
            lock (_gate)
            {
                // HashSet.Add returns false for a key already present, which is what makes each
                // key show only once.
                if (!_told.Add(key))
                {
                    return;
                }

                _toldFor = _auth.UserAccountId;
            }

            // Shown outside the lock, so the desktop call never runs while the lock is held.
            _desktop.Show(new DesktopAlert(key, words.detail, words.tray, route));
        }

        private void OnSignedOut()
        {
            IReadOnlyList<string> gone;

            lock (_gate)
            {
                // When the keys were told for the account that is also the stored listener, its
                // popups stay after sign-out because they belong to the listener. Otherwise
                // everything is withdrawn and forgotten.
                if (_toldFor is { } told
                    && _store.Load() is { } kept && kept.AccountId == told)
                {
                    return;
                }

                gone = _told.ToList();

                if (_messagesShown.Count > 0)
                {
                    // Message keys are never shown on their own, so the shared messages popup has
                    // to be withdrawn by its own key.
                    gone = gone.Append(MessagesKey).ToList();
                }

                _told.Clear();
                _toldSignedOut.Clear();
                _messagesShown.Clear();
                _toldFor = null;
            }

            foreach (var key in gone)
            {
                _desktop.Withdraw(key);
            }
        }

        /// <summary>
        /// Whether the host is left unasked: the connection pauses polls,
        /// unless the service itself signed the user out.
        /// </summary>
        public static bool Waits(IConnectionState? connection) =>
            connection is not null && connection.PausesPolls
            && connection.Status != ConnectionStatus.SignedOutByRaldalio;

        /// <summary>
        /// Whether there is a reason to ask the host anything at all.
        /// </summary>
        /// <remarks>
        /// Only while a listener is kept, and not while its own account is
        /// signed in to a tenant.
        /// </remarks>
        public static bool AsksNow(StoredPcAlert? kept, Guid? signedInAccount, string? tenantName) =>
            kept is not null
                && (signedInAccount != kept.AccountId || string.IsNullOrEmpty(tenantName));

        /// <summary>
        /// Asks once, and makes the shows that came down, excepting those
        /// already told.
        /// </summary>
        public async Task AskAsync()
        {
            var kept = _store.Load();

            if (!AsksNow(kept, _auth.UserAccountId, _auth.TenantName))
            {
                return;
            }

            var result = await _api.CheckPcAlertsAsync(new PcAlertCheckRequest
            {
                ListenerId = kept!.ListenerId,
                Secret = kept.Secret
            });

            // The host no longer knows this listener, so its stored credentials are dropped and
            // later polls stop asking.
            if (!result.Known)
            {
                _store.Clear();
                return;
            }

            var now = result.Alerts.Select(a => a.Key).ToHashSet(StringComparer.Ordinal);
            var messages = result.Alerts.Where(a => a.Kind == "message").ToList();
            List<PcAlertItem> told;
            List<string> retracted;
            DesktopAlert? messagesShown = null;
            var empty = false;

            // The bookkeeping is under the lock; the showing comes after it.
            lock (_gate)
            {
                // Non-message alerts not yet told; each is shown on its own and tracked for
                // withdrawal.
                told = result.Alerts.Where(a => a.Kind != "message" && !_told.Contains(a.Key)).ToList();

                foreach (var alert in told)
                {
                    _told.Add(alert.Key);
                    _toldSignedOut.Add(alert.Key);
                }

                // Host alerts belong to the listener's account, not to whoever is signed in.
                _toldFor = kept.AccountId;

                retracted = _toldSignedOut.Where(key => !now.Contains(key)).ToList();

                foreach (var key in retracted)
                {
                    _toldSignedOut.Remove(key);
                }

                // Only messages flagged Tells, and not already told (including those seen on the
                // feed), add to the popup.
                var fresh = messages.Where(m => m.Tells && !_told.Contains(m.Key)).ToList();

                foreach (var alert in fresh)
                {
                    _told.Add(alert.Key);
                    _messagesShown[alert.Key] = alert.Route;
                }

                // Taken before pruning, so that a drop from some messages to none can be told
                // apart from there never having been any.
                var anySeen = _messagesShown.Count > 0;

                foreach (var key in _messagesShown.Keys.Where(key => !now.Contains(key)).ToList())
                {
                    _messagesShown.Remove(key);
                }

                if (fresh.Count > 0)
                {
                    // An example: one thread counted passes that thread's route, while three
                    // threads pass null, leaving the route to MessageRoute.
                    messagesShown = MessagesAlert(_messagesShown.Count,
                        _messagesShown.Count == 1 ? _messagesShown.Values.First() : null);
                }
                else if (anySeen && _messagesShown.Count == 0)
                {
                    // All counted messages were cleared on the host, so the popup goes. It is
                    // withdrawn outside the lock.
                    empty = true;
                }
            }

            // Withdrawals come before shows, so a popup that was retracted does not linger beside
            // new ones.
            foreach (var key in retracted)
            {
                _desktop.Withdraw(key);
            }

            if (empty)
            {
                _desktop.Withdraw(MessagesKey);
            }

            if (messagesShown is not null)
            {
                _desktop.Show(messagesShown);
            }

            foreach (var alert in told)
            {
                var (detail, tray) = PcAlertRules.Words(alert.Kind, alert.Who, alert.Company);
                _desktop.Show(new DesktopAlert(alert.Key, detail, tray, alert.Route));
            }
        }

        /// <summary>
        /// The popup that stands for the unread messages.
        /// </summary>
        /// <remarks>
        /// One, whatever the batch was, and the same one each time, so that a
        /// later batch replaces the popup that is on the screen rather than
        /// finding room beside it.
        /// </remarks>
        public static DesktopAlert MessagesAlert(int threads, string? onlyRoute)
        {
            var (detail, tray) = PcAlertRules.MessageWords(threads);
            return new DesktopAlert(MessagesKey, detail, tray,
                PcAlertRules.MessageRoute(threads, onlyRoute))
            {
                Silent = true
            };
        }

        /// <summary>Raised with the route of a press held until its account signed in.</summary>
        public event Action<string>? HeldOpened;

        private void OnPressed(string route)
        {
            // A press is held only while no tenant is signed in. An empty route has nothing to
            // open.
            if (!string.IsNullOrEmpty(_auth.TenantName) || string.IsNullOrEmpty(route))
            {
                return;
            }

            var store = _store.Load();

            // Without a stored listener there is no account to hold the press for.
            if (store is null)
            {
                return;
            }

            lock (_gate)
            {
                _held = (route, store.AccountId);
            }
        }

        /// <summary>
        /// Goes to the held destination - once that is the one in hand.
        /// </summary>
        public bool OpenHeld(Guid? signedIn)
        {
            string? route;
            var retracted = false;

            lock (_gate)
            {
                route = HeldFor(_held, signedIn);
                // The held press is dropped whether or not it matched, so a press held for another
                // account is never opened later.
                _held = null;

                // Signed in as the listener's account: the messages popup goes.
                if (_messagesShown.Count > 0
                    && signedIn is { } seen && _store.Load() is { } kept && kept.AccountId == seen)
                {
                    _messagesShown.Clear();
                    retracted = true;
                }
            }

            if (retracted)
            {
                _desktop.Withdraw(MessagesKey);
            }

            if (route is null)
            {
                return false;
            }

            HeldOpened?.Invoke(route);
            return true;
        }

        /// <summary>
        /// The held destination, if it was held for the account signed in.
        /// </summary>
        public static string? HeldFor((string Route, Guid AccountId)? held, Guid? signedIn) =>
            held is { } kept && signedIn == kept.AccountId
                ? kept.Route
                : null;

        public void Dispose()
        {
            // Cancelling first stops the poll loop before the handlers are unhooked.
            _stop.Cancel();
            _stop.Dispose();

            _feed.Arrived -= OnFeed;
            _toDoList.Changed -= OnToDoList;
            _auth.Cleared -= OnSignedOut;
            _desktop.Opened -= OnPressed;
        }
    }
}
