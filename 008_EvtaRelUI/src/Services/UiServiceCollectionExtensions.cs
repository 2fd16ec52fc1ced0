using Raldalio.Client;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Services.OneClient;
using EvtaRel.UI.Services.ActingFor;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.OfflineSignIn;
using EvtaRel.UI.Services.Offline;
using EvtaRel.UI.Services.ComputerSignIn;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Forms.Surveys;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Comms;
using EvtaRel.UI.Mail;
using EvtaRel.UI.People;
using EvtaRel.UI.Residential;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using EvtaRel.UI.ValraNix;
using EvtaRel.UI.Visitors;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Platform;

namespace EvtaRel.UI.Services;

/// <summary>
/// Registers the server session state: the sign-in flow, the "view as another person" state, and the session trail.
/// </summary>
public static class UiServiceCollectionExtensions
{
    /// <summary>
    /// Registers the shared state and shared operations. The lifetime is singleton in a hosted app
    /// but must be circuit-scoped once the server and web apps share one process.
    /// </summary>
    public static IServiceCollection AddEvtaRelUi(
        this IServiceCollection services, ServiceLifetime lifetime = ServiceLifetime.Singleton)
    {
        // Almost every factory below resolves AuthFlow and adds a handler to its Cleared event. A
        // handler is added only when its service is first resolved. A service nobody has asked for
        // yet is not wiped on sign-out, because it has nothing to wipe.
        services.Add(new ServiceDescriptor(typeof(AuthFlow), typeof(AuthFlow), lifetime));
        services.Add(new ServiceDescriptor(typeof(ViewAsState), sp =>
        {
            // Built through ActivatorUtilities so the container fills its constructor, then Forget
            // is tied to sign-out. Signing out therefore also ends any view-as.
            var state = ActivatorUtilities.CreateInstance<ViewAsState>(sp);
            // Because ViewAsState forgets on Cleared, it can raise its own Changed during
            // sign-out. Services listening to both events may then be cleared twice on one
            // sign-out, so their Clear has to tolerate being run again.
            sp.GetRequiredService<AuthFlow>().Cleared += state.Forget;
            return state;
        }, lifetime));
        // The one-client scope is on this tablet's login for good or ill and is not the session being viewed.
        services.Add(new ServiceDescriptor(typeof(OneClientState), typeof(OneClientState), lifetime));
        // The shift open on the tablet, and its clocking-in hour. Opening a shift holds up nothing the worker reads on.
        services.Add(new ServiceDescriptor(typeof(OneClientShiftStart), typeof(OneClientShiftStart), lifetime));
        // The worker this tablet has said it is working on behalf of. It is the person reading, not the one the
        // editor is open on, and it changes only on a deliberate act.
        services.Add(new ServiceDescriptor(typeof(ActingForState), typeof(ActingForState), lifetime));
        // SessionTrail resolves ViewAsState. Building the trail therefore also builds ViewAsState
        // and attaches it to AuthFlow.
        services.Add(new ServiceDescriptor(typeof(SessionTrail), sp =>
        {
            var trail = new SessionTrail();
            var viewAs = sp.GetRequiredService<ViewAsState>();
            // The coach follows the acting-on-someone-else view, not just an explicit view - whose data was loaded is what matters.
            viewAs.Changed += () => trail.FollowView(viewAs.IsActive);
            sp.GetRequiredService<AuthFlow>().Cleared += trail.Clear;
            return trail;
        }, lifetime));
        // The whole work dock's record of where the user is and what is open. Registered per head alongside the rest so
        // the one shell reads it from whichever host it runs under; the server host's wiring that closed a document instead
        // of remembering it stops on its own once the dock's own tracker is in place.
        services.Add(new ServiceDescriptor(typeof(NavigationTracker), typeof(NavigationTracker), lifetime));
        services.Add(new ServiceDescriptor(typeof(RecordPopoutHub), sp =>
        {
            var hub = new RecordPopoutHub();
            // Each head's own service instance; the head supplies how a record is shown once it has arrived.
            sp.GetRequiredService<AuthFlow>().Cleared += hub.ClearPending;
            return hub;
        }, lifetime));
        // The round in hand, handed from a screen to the one on that opens next; held in memory and
        // never written to the phone, so it cannot outwait the person it was for.
        // A singleton carries a round between the head's two worlds, which the one circuit a user has
        // keeps separate, so the state is reset when the session leaves.
        services.Add(new ServiceDescriptor(typeof(ReferralFileHandoff), sp =>
        {
            var hand = new ReferralFileHandoff();
            sp.GetRequiredService<AuthFlow>().Cleared += hand.Clear;
            return hand;
        }, lifetime));
        // The pipeline a join job is building up: the pipeline every one of the people or
        // measures in its spreadsheet goes through, and the spreadsheet's columns work out
        // against what the record can take. Both held until the job is made, so a version
        // pushed while the four steps are still being walked through cannot reach the result,
        // and so the name you typed last time is there when you open a blank table again. One
        // instance per person on the head, emptied when the session leaves.
        // Reset whenever the session leaves, so a workbook patterned and read during one visit cannot still be driving
        // the next.
        services.Add(new ServiceDescriptor(typeof(BulkImportSession), sp =>
        {
            var session = new BulkImportSession();
            sp.GetRequiredService<AuthFlow>().Cleared += session.Clear;
            // Cleared on both sign-out and view change. A bulk import started for one person
            // cannot be finished under another.
            sp.GetRequiredService<ViewAsState>().Changed += session.Clear;
            return session;
        }, lifetime));
        // The group session a worker is putting through for a whole register: the action
        // on a file, the date, who is taking which office, and the individuals to leave
        // off, held until it is confirmed, and valid for as long as the referral stays
        // open. One instance per head, read by the register and the file alike, and
        // never carried into another session.
        services.Add(new ServiceDescriptor(typeof(BulkClaimSession), sp =>
        {
            var session = new BulkClaimSession();
            sp.GetRequiredService<AuthFlow>().Cleared += session.Clear;
            // Same two resets as the bulk import session, for the same reason.
            sp.GetRequiredService<ViewAsState>().Changed += session.Clear;
            return session;
        }, lifetime));
        // How each owned grid is being read - this one shows columns to tick - shared by the session so that
        // the same list looked at again is put back exactly as it was last time, and not the old way again.
        // Held with the one circuit this session lives on, so one person's choice of how they read a list is not
        // open to the next. A per-person setting you keep across sessions cannot qualify: the web
        // head has no isolated scope to write it to - cookies are written by the response, which the user has
        // adjusted the grid after - so every grid would go back to its default each session instead.
        // Making it survive a visit needs that storage to be worked out first.
        // Reset when a different worker is looked at, and when the session leaves, so one's way of reading a
        // list is not put can by another.
        services.Add(new ServiceDescriptor(typeof(GridViewStates), sp =>
        {
            var states = new GridViewStates();
            // Cleared on sign-out and on view change. GridViewLibrary below is cleared only on
            // sign-out, so saved views survive a view change while the current grid states do not.
            sp.GetRequiredService<AuthFlow>().Cleared += () => states.Clear();
            sp.GetRequiredService<ViewAsState>().Changed += () => states.Clear();
            return states;
        }, lifetime));
        // The views that were written to share or as the place a grid opens to from now on,
        // held where the state and the session storage are one instance per visit.
        // Filtered for this person on a shared tablet: a view is one person's own way of
        // reading a grid, and has to be shown to no one else.
        services.Add(new ServiceDescriptor(typeof(GridViewLibrary), sp =>
        {
            // Takes the head's ISessionStorage. A head that registers none makes this factory
            // throw on first use.
            var library = new GridViewLibrary(sp.GetRequiredService<ISessionStorage>());
            // Each head's own session storage: which cookies it can say to the browser.
            sp.GetRequiredService<AuthFlow>().Cleared += library.Clear;
            return library;
        }, lifetime));
        // What an update does next, and whether another tab of the app already has the question open
        // This one is deliberately shared: a singleton is right here, since the whole application in
        // the process is one installation whichever circuit some operation is begun on, so the prompt cannot be
        // answered once per circuit. It is a piece of the process rather than of any one user's session, though,
        // so when the heads are joined in one process it needs a per-circuit placement, the same as ProcessMetrics
        // and SessionLockStore, and the sign-in wiring is the larger half.
        services.Add(new ServiceDescriptor(typeof(UI.Updates.WhatsNewHub), typeof(UI.Updates.WhatsNewHub), lifetime));
        services.Add(new ServiceDescriptor(typeof(LastRead), sp =>
        {
            // The copy each head keeps apart from the others rather than the fixed place one process shared it.
            var cache = sp.GetService<ICacheIsolation>() ?? NoCacheIsolation.Instance;
            var lastRead = new LastRead(cache);
            var auth = sp.GetRequiredService<AuthFlow>();
            var viewAs = sp.GetRequiredService<ViewAsState>();
            // Cleared on sign-out and on view change, like the other per-person read state.
            auth.Cleared += lastRead.Clear;
            // A different person's data is not the same screens as your own.
            viewAs.Changed += lastRead.Clear;
            return lastRead;
        }, lifetime));
        // Scoped whatever the lifetime argument is, so each scope gets its own KeptScreens. When
        // AuthFlow and ViewAsState are singletons they outlive that scope, so the handlers added
        // here stay attached until Unhook runs. Whatever disposes the scope has to call Unhook, or
        // each new scope adds another set of handlers to the same events.
        services.AddScoped<KeptScreens>(sp =>
        {
            var auth = sp.GetRequiredService<AuthFlow>();
            var viewAs = sp.GetRequiredService<ViewAsState>();
            // GetService, not GetRequiredService: a head without OneClientState still gets
            // KeptScreens, with null passed into the identity function.
            var oneClient = sp.GetService<OneClientState>();
            var writes = sp.GetRequiredService<KeptWrites>();
            // The identity is passed as a function, so it is worked out at each use rather than
            // fixed at construction. A later sign-in or view change is picked up without building
            // a new KeptScreens. OneClientState is resolved with GetService, so IdentityOf can
            // receive null here.
            var kept = new KeptScreens(() => KeptScreens.IdentityOf(auth, viewAs, oneClient), sp.GetService<ICacheIsolation>());
            // A screen stored while saveChanges was not on holds a copy that is stale the moment the
            // save goes through, and as a screen left on rather than one the user came away from, nothing
            // sweeps that copy out for the next visit. The identity is what keeps one
            // person's write from clearing another's, and the matching identity is how the tablet can
            // clear its copy even though the write failed. Held to what the write applied to, so a write
            // that fails leaves the copy in place and the same record stays offline-capable.
            System.Action<string> wrote = kept.Invalidate;
            auth.Cleared += kept.Clear;
            viewAs.Changed += kept.Clear;
            // And the other KeptScreens(), which warms in the same process when the web
            // and phone heads are remoted together, hears each write the other's user
            // makes too.
            writes.Wrote += wrote;
            // Unhook removes exactly the three handlers added above: Cleared, Changed and the
            // write handler. The write handler is kept in the local "wrote" so the same delegate
            // is removed.
            kept.Unhook = () =>
            {
                // The order of these removals does not matter. Each one only takes this instance's
                // handler off one event.
                auth.Cleared -= kept.Clear;
                viewAs.Changed -= kept.Clear;
                writes.Wrote -= wrote;
            };
            return kept;
        });
        // Placed rather than only registered: the centre has to exist before the screens AS it built,
        // or a screen's back to it is always blank.
        services.Add(new ServiceDescriptor(typeof(CentreWarmup), typeof(CentreWarmup), lifetime));
        // Counts like this one are cleared on both events. Otherwise a badge could show the
        // previous person's number until the next refresh.
        services.Add(new ServiceDescriptor(typeof(ToDoListCount), sp =>
        {
            var count = new ToDoListCount();
            sp.GetRequiredService<AuthFlow>().Cleared += count.Clear;
            // A different person's to do list is not the same one.
            sp.GetRequiredService<ViewAsState>().Changed += count.Clear;
            return count;
        }, lifetime));
        services.Add(new ServiceDescriptor(typeof(AreaCardReads), sp =>
        {
            var reads = new AreaCardReads();
            sp.GetRequiredService<AuthFlow>().Cleared += reads.Clear;
            // Another person's unread counts are not yours - and standing in for someone
            // would otherwise carry the absence a care worker learnt on to the clients they
            // stood in for.
            sp.GetRequiredService<ViewAsState>().Changed += reads.Clear;
            return reads;
        }, lifetime));
        // The signed-in account and how it grants use is resolved once per session here,
        // rather than being asked for again by each user control that needs it.
        services.Add(new ServiceDescriptor(typeof(MyRecord), sp =>
        {
            // Cleared on view change as well as sign-out. The record is resolved again for whoever
            // is being viewed rather than kept from the signed-in account.
            var record = new MyRecord();
            sp.GetRequiredService<AuthFlow>().Cleared += record.Clear;
            // The account actually worked under. Under remote control that is another
            // circuit's account, so this reads the target rather than this head's own
            // account, which is what would make it reattach the host's alerts to the
            // container rather than to the controlled session.
            sp.GetRequiredService<ViewAsState>().Changed += record.Clear;
            return record;
        }, lifetime));
        // Cleared only on sign-out: this state is kept across a view change.
        services.Add(new ServiceDescriptor(typeof(RailArrangement), sp =>
        {
            var rail = new RailArrangement();
            sp.GetRequiredService<AuthFlow>().Cleared += rail.Clear;
            return rail;
        }, lifetime));
        // Cleared only on sign-out, not on a view change.
        services.Add(new ServiceDescriptor(typeof(ValraNixState), sp =>
        {
            var state = new ValraNixState();
            sp.GetRequiredService<AuthFlow>().Cleared += state.Clear;
            return state;
        }, lifetime));
        // Cleared only on sign-out, not on a view change.
        services.Add(new ServiceDescriptor(typeof(FormsOwed), sp =>
        {
            var owed = new FormsOwed();
            sp.GetRequiredService<AuthFlow>().Cleared += owed.Clear;
            return owed;
        }, lifetime));
        // A Hospital Referrals worker's week-ahead pharmacy work the pharmacy has not taken up, with the
        // worker a transfer could be let back to where one is: data this whole session reads,
        // so gone with the session rather than kept across them.
        services.Add(new ServiceDescriptor(typeof(PharmacyRequestsWaiting), sp =>
        {
            // Cleared only on sign-out, not on a view change.
            var waiting = new PharmacyRequestsWaiting();
            sp.GetRequiredService<AuthFlow>().Cleared += waiting.Clear;
            return waiting;
        }, lifetime));
        // Cleared only on sign-out.
        services.Add(new ServiceDescriptor(typeof(MailUnread), sp =>
        {
            var unread = new MailUnread();
            sp.GetRequiredService<AuthFlow>().Cleared += unread.Clear;
            return unread;
        }, lifetime));
        // One per open window: the forms that inject it register what they still hold.
        services.TryAddScoped<EditorRegistry>();
        services.Add(new ServiceDescriptor(typeof(MailDrafts), sp =>
        {
            var drafts = new MailDrafts();
            var auth = sp.GetRequiredService<AuthFlow>();
            auth.Cleared += drafts.Clear;
            // EditorRegistry is optional. Where none is registered, drafts.Unkept is never
            // tracked, and MailDrafts still works but reports no unkept drafts to anything.
            var registry = sp.GetService<EditorRegistry>();
            registry?.Track(drafts.Unkept);
            return drafts;
        }, lifetime));
        services.Add(new ServiceDescriptor(typeof(NotificationFeed), sp =>
        {
            // ModuleStampWatch is optional, so the feed may be built with null.
            var feed = new NotificationFeed(sp.GetService<Raldalio.Client.Modules.ModuleStampWatch>());
            var auth = sp.GetRequiredService<AuthFlow>();
            var viewAs = sp.GetRequiredService<ViewAsState>();
            auth.Cleared += feed.Clear;
            // The feed is wiped on a view change. VisitorArrivals, FeedbackAnswers and
            // MailReplyPanel all hold this same feed instance, so they see it empty as well.
            viewAs.Changed += feed.Clear;
            return feed;
        }, lifetime));
        // The week's clients the clock box could be point at, watched for the arrivals coming up.
        // One for the open session on this head, and dropped with it: the rows it
        // books rest on what this head's view is and which guard today is kept on, which is not
        // something another one of these can share.
        services.Add(new ServiceDescriptor(typeof(VisitorArrivals), sp =>
        {
            var viewAs = sp.GetRequiredService<UI.Services.ViewAs.ViewAsState>();
            var locks = sp.GetRequiredService<UI.Session.SessionLockMonitor>();
            var feed = sp.GetRequiredService<NotificationFeed>();
            // The arm and hold functions are evaluated by VisitorArrivals whenever it asks. They
            // always reflect the current view and lock state rather than the state at
            // construction.
            var arrivals = new VisitorArrivals(
                feed,
                sp.GetRequiredService<IRaldalioApiClient>(),
                viewingAs: () => viewAs.IsActive,
                // Off while the register is open too, which is when it writes: what the confirmation
                // closes down is the only picture this desk has of those timetables
                covered: () => locks.IsCovered);
            // Uncovered is called each time the lock monitor changes and the register is no longer
            // covered, which can be more than once per unlock.
            locks.Changed += () =>
            {
                if (!locks.IsCovered) arrivals.Uncovered();
            };
            var auth = sp.GetRequiredService<AuthFlow>();
            // Cleared on sign-out and on view change, since the rows depend on the current view.
            auth.Cleared += arrivals.Clear;
            viewAs.Changed += arrivals.Clear;
            return arrivals;
        }, lifetime));
        services.Add(new ServiceDescriptor(typeof(FeedbackAnswers), sp =>
        {
            var oneClient = sp.GetService<OneClientState>();
            // oneClient may be null when OneClientState is not registered. The function then
            // returns false, not an error.
            var answers = new FeedbackAnswers(() => oneClient?.IsOn == true);
            var auth = sp.GetRequiredService<AuthFlow>();
            var viewAs = sp.GetRequiredService<ViewAsState>();
            var feed = sp.GetRequiredService<NotificationFeed>();
            auth.Cleared += answers.Clear;
            viewAs.Changed += answers.Clear;
            // Answers follow the feed's Arrived event. They are cleared on the same two events as
            // the feed, so the two stay in step.
            feed.Arrived += answers.Heard;
            return answers;
        }, lifetime));
        // Per head: web has no alerting code at all, so its DesktopAlerts (the one container-only service)
        // and AppAlerts read this no-op; startup wires a device's own real alerting on the app.
        // PresenceAlerts (alerting while the worker's desktop session is locked)
        // drives DesktopAlerts rather than DeviceAlerts, so it reaches every AnywhereOS device; the SSE-muted
        // web heads register none of either. Try*, not Add*, so a caller may choose this instead.
        services.TryAddSingleton<IDeviceAlerts, NoDeviceAlerts>();
        // Same: a singleton default that is kept only if nothing was registered before.
        services.TryAddSingleton<IWebAlertsSignOut, NoWebAlertsSignOut>();
        // Same: a singleton default that is kept only if nothing was registered before.
        services.TryAddSingleton<IHostPlaces, EveryPlace>();
        // The one path by which a message reaches every device this person's account is signed in to, and its
        // own theme, whichever device set it last. A head hosting a running session fires into it
        // (NotificationPresenter, to every signed-in phone and tablet - the locked-screen alert) and
        // subscribes to push a reachable device's own through (the startup wiring).
        services.Add(new ServiceDescriptor(typeof(DeviceAlertBridge), typeof(DeviceAlertBridge), lifetime));
        // Per worker, with the rest of this session's state rather than one process's: each session
        // carries its own alert state, pulse and badge, where this host used one for the whole process.
        services.TryAddSingleton<IDesktopAlerts, NoDesktopAlerts>();
        // Registered with the lifetime argument. Only the IDesktopAlerts default above is fixed as
        // a singleton.
        services.Add(new ServiceDescriptor(typeof(DesktopAttendanceAlerts), typeof(DesktopAttendanceAlerts), lifetime));
        services.Add(new ServiceDescriptor(typeof(DesktopMessageAlerts), typeof(DesktopMessageAlerts), lifetime));
        // A singleton default, used only when the head has not already registered a store.
        services.TryAddSingleton<IPcAlertStore, NoPcAlertStore>();
        services.Add(new ServiceDescriptor(typeof(PresenceAlerts), typeof(PresenceAlerts), lifetime));
        services.Add(new ServiceDescriptor(typeof(ReminderList), sp =>
        {
            var reminders = new ReminderList();
            // Cleared only on sign-out. MailReplyPanel takes this list as optional.
            sp.GetRequiredService<AuthFlow>().Cleared += reminders.Clear;
            return reminders;
        }, lifetime));
        // Per session, and a title held for one session cannot be shown on the desktop of
        // the next one.
        services.Add(new ServiceDescriptor(typeof(BroadcastFeed), sp =>
        {
            var feed = new BroadcastFeed();
            sp.GetRequiredService<AuthFlow>().Cleared += feed.Clear;
            // A different person's broadcasts are not the same stream.
            sp.GetRequiredService<ViewAsState>().Changed += feed.Clear;
            return feed;
        }, lifetime));
        services.Add(new ServiceDescriptor(typeof(SurveyInvites), sp =>
        {
            var invites = new SurveyInvites();
            sp.GetRequiredService<AuthFlow>().Cleared += invites.Clear;
            // The forms on offer here are one person's: worn from a shift is the one to do, and
            // "already done" counts against who is here - so standing in for anyone else is a view
            // of them, not of whoever is at the desk.
            sp.GetRequiredService<ViewAsState>().Changed += invites.Clear;
            return invites;
        }, lifetime));
        services.Add(new ServiceDescriptor(typeof(UpNextPins), sp =>
        {
            var pins = new UpNextPins();
            // Cleared only on sign-out.
            sp.GetRequiredService<AuthFlow>().Cleared += pins.Clear;
            return pins;
        }, lifetime));
        // Live count of open system events for the top bar, and the feed of them for the
        // shell's slide-out panel to subscribe to rather than poll.
        services.Add(new ServiceDescriptor(typeof(FaultLiveCount), sp =>
        {
            var count = new FaultLiveCount();
            // Cleared only on sign-out; the count is not tied to whose view it is.
            sp.GetRequiredService<AuthFlow>().Cleared += count.Clear;
            return count;
        }, lifetime));
        // Try*, like AddConnectionState and the offline services: with no file able to hold the
        // cache the feed never opens one, so a head without one only has bells to carry.
        services.TryAdd(new ServiceDescriptor(typeof(IFaultFeedFile), typeof(NoFaultFeedFile), lifetime));
        // Add, not TryAdd: a second call to this method would register a second FaultFeed. The
        // last registration wins for single resolution.
        services.Add(new ServiceDescriptor(typeof(FaultFeed), typeof(FaultFeed), lifetime));
        // The new version the server is running and the tablet wants, so its bar can say
        // so.
        services.Add(new ServiceDescriptor(typeof(EvtaRel.UI.Updates.UpdateWatch), typeof(EvtaRel.UI.Updates.UpdateWatch), lifetime));
        // The update check that tells a running web head it is behind, which reports on the head's
        // own daily timer.
        services.Add(new ServiceDescriptor(typeof(EvtaRel.UI.Updates.TrayUpdate), typeof(EvtaRel.UI.Updates.TrayUpdate), lifetime));
        // The put-for-now signal between this one and the desktop application, which the
        // desktop is what listens to. Standing down asks for a "promise" that the host
        // has used the tray before suppressing the window close, or a tablet that never
        // opened it would just vanish when its booking went to sleep.
        services.Add(new ServiceDescriptor(typeof(UI.Shell.PutAwaySignal), typeof(UI.Shell.PutAwaySignal), lifetime));
        // Light or dark, chosen on each device rather than for the person. One of these
        // is the only copy of the wrapper classes the theme runs under, which is why there is no way
        // to register something else in its place without also shipping those classes.
        services.Add(new ServiceDescriptor(typeof(ThemeState), typeof(ThemeState), lifetime));
        // Per session, like the other preference layers: under remote control this shows the target
        // session's preferences and settings, so the RCSI operator works in the target's regional
        // style and theme rather than their own.
        services.Add(new ServiceDescriptor(typeof(PersonalPreferences), sp =>
        {
            // Built through ActivatorUtilities so its dependencies come from the container, then
            // ForgetPerson is tied to sign-out.
            var personal = ActivatorUtilities.CreateInstance<PersonalPreferences>(sp);
            sp.GetRequiredService<AuthFlow>().Cleared += personal.ForgetPerson;
            return personal;
        }, lifetime));
        // View stacking charts as columns or bars, by this person's choice; the database-side fix the
        // pixel-ratio rasterisation was masking for the column view.
        services.Add(new ServiceDescriptor(typeof(ChartColours), typeof(ChartColours), lifetime));
        // One per Blazor component tree, so scoped rather than registered per host.
        // Bound where its buttons are put in place rather than in the layout, where
        // the centre it asks is not placed yet.
        services.AddScoped<ShellActions>();
        // One per Blazor tree, so a screen that opens has its own state, and never a
        // process singleton.
        services.AddScoped<UI.Services.SaveStatus.SaveStatusState>(_ => new UI.Services.SaveStatus.SaveStatusState());
        // And knows when you have been here before, and what you were last looking at
        // and doing there, which is a statement about one person at one screen.
        services.AddScoped<PageHistory>(sp =>
        {
            // NavigationManager is a per-circuit service in Blazor, which is why PageHistory is
            // registered with AddScoped rather than with the lifetime argument.
            var pages = new PageHistory(sp.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>());
            var auth = sp.GetRequiredService<AuthFlow>();
            var viewAs = sp.GetRequiredService<ViewAsState>();
            auth.Cleared += pages.Clear;
            viewAs.Changed += pages.Clear;
            // per circuit, so it has to be undone with it, or signing in again adds a second
            pages.Unhook = () =>
            {
                auth.Cleared -= pages.Clear;
                viewAs.Changed -= pages.Clear;
            };
            return pages;
        });
        // Per circuit, like ShellActions, for the same reason.
        services.Add(new ServiceDescriptor(typeof(LeaveGuard), typeof(LeaveGuard), lifetime));
        // Servicing is scheduled centrally, so there is one of these across the farm
        // and one user's navigation does not ask another's.
        services.Add(new ServiceDescriptor(typeof(UI.Maintenance.MaintenanceMonitor), typeof(UI.Maintenance.MaintenanceMonitor), lifetime));
        // Same for "is this database safe to put through", which otherwise went
        // back to the server on every page in the session.
        services.Add(new ServiceDescriptor(typeof(UI.Session.SessionLockMonitor), typeof(UI.Session.SessionLockMonitor), lifetime));
        // Registers the connection state that HeldFormAnswers below resolves. HeldFormAnswers
        // takes it with GetService, so it still builds if none is there.
        services.AddConnectionState();
        // The head that can hold a crash across a switch (AppHeads.Android) registers a
        // different one instead - there are two because one of the two halves of the Blazor page cannot
        // keep a record at all, let alone across a restart.
        services.Add(new ServiceDescriptor(typeof(UI.Services.Diagnostics.ICrashReporter), sp => new UI.Services.Diagnostics.CrashReporter(
            () => sp.GetRequiredService<IRaldalioApiClient>(), sp.GetRequiredService<UI.Services.Diagnostics.IProblemStore>(),
            sp.GetService<Microsoft.Extensions.Logging.ILogger<UI.Services.Diagnostics.CrashReporter>>()), lifetime));
        // TryAdd: a head that registered its own problem store earlier keeps it.
        services.TryAdd(new ServiceDescriptor(typeof(UI.Services.Diagnostics.IProblemStore), typeof(UI.Services.Diagnostics.MemoryProblemStore), lifetime));
        // TryAdd: a head that registered its own diagnostics sink earlier keeps it.
        services.TryAdd(new ServiceDescriptor(typeof(IApiDiagnosticsSink), typeof(UI.Services.Diagnostics.CrashReporterDiagnosticsSink), lifetime));
        // So the assistance person is given a trail of what was actually done on
        // the request that failed, rather than asked to reconstruct it.
        services.Add(new ServiceDescriptor(typeof(UI.AppFeedback.RecentSteps), typeof(UI.AppFeedback.RecentSteps), lifetime));
        // Registered with the lifetime argument and never cleared here.
        services.Add(new ServiceDescriptor(typeof(UI.Help.HelpState), typeof(UI.Help.HelpState), lifetime));
        // What was just written, so a screen that still holds the copy of that record that it
        // read before it knows that copy is stale. A writer of its own rather than a reader,
        // so nothing registers it as one of the singletons it is there to leave out.
        services.Add(new ServiceDescriptor(typeof(KeptWrites), typeof(KeptWrites), lifetime));
        // Both trails, not one in place of the other. The app's own trail is what a
        // shareholder reads from one place, both heads, both tenants and the tablet. A controlling
        // session's overrides its, because there the app's own may belong to a different installation
        // entirely, and what each one is told about is not the whole picture.
        services.Add(new ServiceDescriptor(typeof(IRequestSteps),
            sp => new RequestStepsFanOut(sp.GetRequiredService<UI.AppFeedback.RecentSteps>(), sp.GetRequiredService<KeptWrites>()), lifetime));
        // TryAdd with an inert default, so a head with a real screen picture registers it first.
        services.TryAdd(new ServiceDescriptor(typeof(IScreenPicture), typeof(NoScreenPicture), lifetime));
        // Not cleared on sign-out. MailStartPanel reads it optionally.
        services.Add(new ServiceDescriptor(typeof(OpenRecords), typeof(OpenRecords), lifetime));
        // The global drafts inventory. A draft's bytes live one process-wide, just like the
        // editing gate's index, so this is a writer of its own rather than a reader: nothing
        // registers it as one of the singletons IEnumerable would hand every editor. Where the
        // bytes are written is the head's choice; the hosted one keeps them in memory until a
        // server-side filing is confirmed, and the phone head will use its app-owned folder.
        services.Add(new ServiceDescriptor(typeof(DraftStore), typeof(DraftStore), lifetime));
        // Forwards to the DraftStore registration, so IDraftStore, IDraftInventory and DraftStore
        // resolve to the same instance within one lifetime.
        services.Add(new ServiceDescriptor(typeof(IDraftStore),
            sp => sp.GetRequiredService<DraftStore>(), lifetime));
        // The inventory only. A head with nothing to file from - the device switch, where this page
        // keeps and shows the offline drafts itself - injects this instead, so it does
        // not record changes it cannot act on.
        services.Add(new ServiceDescriptor(typeof(IDraftInventory),
            sp => sp.GetRequiredService<DraftStore>(), lifetime));
        // Try* so a host with real file storage registers it instead
        services.TryAdd(new ServiceDescriptor(typeof(IDraftFile), typeof(MemoryDraftFile), lifetime));
        // Client-side answers held offline, so they carry across a sign-out without filing,
        // with no slot when offline storage is not registered and with them
        // now wanting to be filed. After the connection state it listens to.
        // Built with its dependencies spelled out rather than left to the container to count:
        // a head must be able to register this itself ahead of the defaults, which it cannot do
        // if the container has to find every one of them.
        services.Add(new ServiceDescriptor(typeof(HeldFormAnswers), sp => new HeldFormAnswers(
            sp.GetRequiredService<IDraftStore>(),
            sp.GetRequiredService<IRaldalioApiClient>(),
            sp.GetRequiredService<ISessionStorage>(),
            sp.GetService<IConnectionState>(),
            sp.GetService<Microsoft.Extensions.Logging.ILogger<HeldFormAnswers>>(),
            paused: () => sp.GetService<UI.Services.ViewAs.ViewAsState>()?.IsActive == true), lifetime));
        // Extension registrations whose lifetimes are their own, not the lifetime argument.
        services.AddOfflineSignIn();
        services.AddOfflineUi();
        // Kept in host-process memory, the machine-only store a computer-only sign-in uses;
        // the platform heads that can replace it do so before calling this.
        services.TryAddSingleton<IComputerSignInRecords, NoComputerSignInRecords>();
        // Also unregistered in a hosted head, which is what makes "Use this computer"
        // wait out docking there; the face auth that does the quick
        // unlock gets a passkey device before it gets this. The platform
        // heads register one of each when they can.
        services.TryAddSingleton<IHelloKeys, NoHelloKeys>();
        // Protected with the sign-in's own link rather than a key of their own, so the Android
        // head's record can stand against its own platform key; unregistered where
        // there is nothing to protect one with.
        services.TryAddSingleton<IComputerPinKey, NoComputerPinKey>();
        // TryAddSingleton: the computer sign-in flow stays a singleton even when the lifetime
        // argument is scoped.
        services.TryAddSingleton<ComputerSignInFlow, ComputerSignInFlow>();
        // The browser all of this runs in cannot make a passkey at all, so a page that can raise a
        // native prompt has to be found and asked. Added only where there is one, which is what makes
        // the choice point fall away: Native.Net's pages run inside its PasskeyActivity, and on a
        // phone that prompt is the phone's own rather than anything inside the page.
        services.TryAdd(new ServiceDescriptor(typeof(IPasskeyBrowser), typeof(NoPasskeyBrowser), lifetime));
        // Placed kept so each circuit has its own flow state, with the same unwiring as the rest.
        services.TryAdd(new ServiceDescriptor(typeof(PasskeyFlow), typeof(PasskeyFlow), lifetime));

        // Host-specific behaviour with an inert default, so shared components inject an
        // abstraction and never branch on where they run. A Java Web Start head
        // that has no popout runs without one; whatever a head that has one could reach is
        // wired at startup by the caller that backs it.
        services.TryAdd(new ServiceDescriptor(typeof(IRecordPopout), typeof(NoRecordPopout), lifetime));
        // FormFactor's own default is Phone, which is how client-side assumption code tells
        // an unregistered host (the unit tests) apart from a browser head that wants the
        // breadcrumb back (IsRestrictedEnvironment). Registered explicitly, all
        // three hosts' heads inherit that default through AddWebHead, and it meant the web
        // was treated as locked down exactly where it is not - so this workspace ended up
        // with no breadcrumb at all.
        services.TryAdd(new ServiceDescriptor(typeof(FormFactor), FormFactor.Desktop));
        // How mail goes out of the app: Mailto for the browser, Outlook for the desktop, Native for the phone.
        services.TryAdd(new ServiceDescriptor(typeof(IMailDrafter), typeof(NoMailDrafter), lifetime));
        // The JWS head's direct Outlook providers, registered before the shared Mail panel.
        services.TryAdd(new ServiceDescriptor(typeof(IOutlookMail), typeof(NoOutlookMail), lifetime));
        // TryAdd default, kept only when the head has not supplied a mailbox.
        services.TryAdd(new ServiceDescriptor(typeof(IMicrosoftMailbox), typeof(NoMicrosoftMailbox), lifetime));
        // Where a page, file or export is sent for the user's machine - a new tab in the browser, the platform's own share on the phone, a client file elsewhere.
        services.TryAdd(new ServiceDescriptor(typeof(IDocumentExport), typeof(NoDocumentExport), lifetime));
        // Where a downloaded file is put on the worker's machine where the browser keeps no Downloads
        // folder of its own, which is the Windows tablet. The head uses the OS picker;
        // the browser hands the file over and opens it.
        services.TryAdd(new ServiceDescriptor(typeof(IDownloadSaver), typeof(OpenerDownloadSaver), lifetime));
        // Scoped, so each circuit gets its own viewer; TryAdd leaves any earlier registration in
        // place.
        services.TryAddScoped<FileViewer>();
        // One per open of the mail page
        // and the startup registration only ever looked at ITechnicalLogSink, so every head silently fell back to
        // the default that did nothing. Scoped rather than registered per head, so the web head gets one per
        // circuit: a SharePoint write is the running user's own, and was shared by every user of the process.
        services.TryAddScoped<MailStartPanel>(sp =>
        {
            // OpenRecords is optional here. A host that does not register it hands the panel null.
            var panel = new MailStartPanel(sp.GetService<OpenRecords>());
            var auth = sp.GetRequiredService<AuthFlow>();
            var viewAs = sp.GetRequiredService<ViewAsState>();
            auth.Cleared += panel.Clear;
            // On a view change the panel is closed, not cleared. On sign-out it is cleared. The
            // two events lead to different calls on purpose of the code as written, so keep them
            // distinct when editing.
            viewAs.Changed += panel.Close;
            // Removes the same two handlers added above. The scope owner must call this, as with
            // KeptScreens and PageHistory.
            panel.Unhook = () =>
            {
                auth.Cleared -= panel.Clear;
                viewAs.Changed -= panel.Close;
            };
            return panel;
        });
        // Scoped after the two it reaches for below, for the same reason as the start panel.
        services.TryAddScoped<MailReplyPanel>(sp =>
        {
            // The start panel is resolved from the same scope, so the reply panel and the start
            // panel in one circuit share one MailStartPanel.
            var panel = new MailReplyPanel(
                sp.GetRequiredService<MailStartPanel>(),
                // Optional, like the two NotificationPresenter takes: not everywhere this component
                // is rendered registers one of them.
                sp.GetService<NotificationFeed>(),
                sp.GetService<ReminderList>());
            var auth = sp.GetRequiredService<AuthFlow>();
            var viewAs = sp.GetRequiredService<ViewAsState>();
            auth.Cleared += panel.Clear;
            // As with the start panel, a view change closes this panel and a sign-out clears it.
            viewAs.Changed += panel.Close;
            panel.Unhook = () =>
            {
                auth.Cleared -= panel.Clear;
                viewAs.Changed -= panel.Close;
            };
            return panel;
        });
        // Also outside the WebAssembly Head: registered through AddScoped, so a node head
        // that adds it after this one would find it already there and keep its own file
        // method. Scoped so that two people's knowledge of what has changed
        // are not joined up, which would make one of them wrong about what is stale.
        services.TryAddScoped<ExportLog>();
        // Try* rather than Add*: the WebAssembly Head registers its own ahead of the
        // defaults in its Program.cs, as AnywhereOS's WorkerDevice and AnywhereOS.JWS's
        // D2XmlWorkerDevice each do, so no second corpus reader is left registered against
        // an endpoint that head does not carry.
        services.TryAdd(new ServiceDescriptor(typeof(IDocumentTextReader), typeof(PdfTextLayerReader), lifetime));
        // No-op in proxy mode; the assemblies host registers their real release cache.
        services.TryAdd(new ServiceDescriptor(typeof(UI.Updates.IUpdateService), typeof(UI.Updates.NoUpdateService), lifetime));
        // Reading a service authorisation's file looks its client and lines up over the API: the
        // profile's Services tab, Add person and both bulk imports inject the importer.
        services.TryAddScoped<Raldalio.Client.Import.IServiceAuthorisationLookup, Raldalio.Client.Import.ApiServiceAuthorisationLookup>();
        services.TryAddScoped<Raldalio.Client.Import.ServiceAuthorisationImporter>();
        // The bulk import of NASC files (/people/import, job 19) queues them through the same lookup
        // and writes the lines it reads over the API.
        services.TryAddScoped<Raldalio.Client.Import.IAuthorisationWriter, Raldalio.Client.Import.ApiAuthorisationWriter>();
        services.TryAddScoped<Raldalio.Client.Import.BulkAuthorisationQueue>();
        // Returned so further registrations can be chained onto the same collection.
        return services;
    }
}
