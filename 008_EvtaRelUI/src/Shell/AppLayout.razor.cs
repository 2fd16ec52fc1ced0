/*
 * Wires the application's shell layout to its services when the component initializes. It creates
 * a per-instance freshness tracker and attaches handlers to events from navigation, connection,
 * modules, counts, feedback, help, alerts and view-as. It picks one navigation handler or another
 * depending on whether the signed-in reader is ValraNix. The handlers on the connection and on the
 * optional module watch are also detached when Lifetime's Closed token fires. The fields hold the
 * state these handlers and the rest of the component share: rail items, JavaScript references,
 * phone sheet, view-as choices and module reads.
 */
using Raldalio.Client.Modules;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Search;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Updates;
using Raldalio.Core.Modules;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

public partial class AppLayout : LayoutComponentBase, IAsyncDisposable
{
    private const string Expanded = "expanded";
    private const string Compact = "compact";

    private const string WidthKey = "evtarel.railWidth";

    private DsShellRail? _rail;

    private const int ForcedFloorWidth = 1024;

    private FreshnessTracker? _freshness;

    // The panes under the layout register with it; the title bar's refresh reads it. The handlers
    // attached here are the ones DisposeAsync removes.
    protected override void OnInitialized()
    {
        _freshness = new();
        PutAway.PutAway += OnPutAway;
        OneClient.Changed += OnOneClientChanged;
        Nav.LocationChanged += OnLocationChangedForGuards;
        Connection.Changed += OnConnectionChangedForModules;
        // If Lifetime is null, the ?? default leaves an empty registration, so only the disposal
        // path removes this handler. Disposing an empty registration does nothing.
        _connectionClosing = Lifetime?.Closed.Register(() => Connection.Changed -= OnConnectionChangedForModules) ?? default;
        // Resolved rather than injected, since the watch may not be registered.
        if (Provider.GetService(typeof(ModuleStampWatch)) is ModuleStampWatch watch)
        {
            // Set only when the watch service exists. Otherwise _moduleWatch stays null and
            // OnModulesChanged is never attached.
            _moduleWatch = watch; watch.Changed += OnModulesChanged;
            _moduleWatchClosing = Lifetime?.Closed.Register(() => watch.Changed -= OnModulesChanged) ?? default;
        }
        FaultLive.Changed += OnToDoListCountChanged;
        ValraNixShell.Changed += OnToDoListCountChanged;
        ToDoListCount.Changed += OnToDoListCountChanged;
        ToDoListCount.Read += OnToDoListReadForQuiet;
        AlertArrivals.Changed += OnToDoListCountChanged;
        MyRecord.Changed += OnToDoListCountChanged;
        Arrangement.Changed += OnArrangementChanged;
        Prefs.Changed += OnArrangementChanged;
        FormsOwed.Changed += OnToDoListCountChanged;
        PharmacyWaiting.Changed += OnToDoListCountChanged;
        MailUnread.Changed += OnToDoListCountChanged;
        FeedbackNew.Changed += OnToDoListCountChanged;
        FeedbackNew.Wanted += OnFeedbackAnswersWanted;
        Help.Changed += OnToDoListCountChanged;
        Help.FeedbackWanted += OnHelpFeedbackWanted;
        Help.ReportWanted += OnHelpReportWanted;
        Hub.NavigateRequested += OnNavigateRequested;
        DesktopAlerts.Opened += OnDesktopAlertOpened;
        // An alert held open by Presence goes through the same handler as a desktop alert being
        // opened.
        Presence.HeldOpened += OnDesktopAlertOpened;
        ViewAs.Changed += OnViewAsChanged;
        ViewAs.OpenRequested += OnViewAsOpenRequested;
        Hub.DockRequested += OnDockRequestedElsewhere;
        Hub.RefreshRequested += OnRefreshRequested;
        WhatsNewHub.ShowRequested += OnWhatsNewRequested;
        // A ValraNix reader's screens are shown without being reported.
        if (Auth.IsValraNix) Nav.LocationChanged += OnLocationChangedInValraNix;
        else Nav.LocationChanged += OnLocationChangedForTracking;
        // Attached in both branches. Every navigation therefore runs the guard handler, then
        // either the ValraNix or the tracking handler, then this one, in subscription order.
        Nav.LocationChanged += OnLocationChangedForSteps;
        // The pages' feedback asks (the dashboard's "Request a card") open the main window's form.
        if (Popped is null) ShellActs.Feedback = opening => OpenFeedbackAsync(opening);
    }
    private DotNetObjectReference<AppLayout>? _self;
    private IJSObjectReference? _shellModule;
    private IJSObjectReference? _windowWatch;
    private IJSObjectReference? _shortcutWatch;

    /// <summary>
    /// Static, so this list and the items below are shared by every AppLayout instance. _items is a
    /// mutable List, so any change made to it reaches all of them.
    /// </summary>
    private static readonly List<DsShellRail.RailItem> _items;
    private static readonly DsShellRail.RailItem _faultsItem;
    private static readonly DsShellRail.RailItem _workItem;
    private static readonly IReadOnlyList<DsShellRail.RailItem> _valraNixItems;
    private const string ValraNixSearchWords = "Search organisations";

    private string? _railNotice;
    private IReadOnlySet<string>? _visibleCentres;
    private SearchPalette? _palette;
    private ShortcutsSheet? _shortcuts;
    private SendFeedbackForm? _feedback;
    private WhatsNew? _whatsNew;

    private bool _isPlatformStaff;

    private bool _opening;
    private Task? _warming;
    private bool _canSeeFaults;
    private bool _hasOwnWork;
    private bool _canViewAs;
    private bool _demoDoor;
    private string? _demoDoorRefusal;
    private bool _canViewAsPerson;
    private string? _viewAsStartedOn;
    private string? _ownRoleName;
    private bool _viewAsOpen;
    private int? _viewAsPreselect;

    private string? _phonePath;
    private bool _feedbackOwed;
    private bool _quietWas;
    private CancellationTokenSource? _faultWatch;
    private bool _levelZero;
    private PollResume? _resume;
    private ModuleSet? _modules;
    private bool _modulesUnread;
    private int _modulesReads;
    /// <summary>
    /// Holds the Lifetime.Closed registration made in OnInitialized. It is default when Lifetime
    /// was null.
    /// </summary>
    private CancellationTokenRegistration _connectionClosing;
    private ModuleStampWatch? _moduleWatch;
    /// <summary>
    /// Default both when Lifetime was null and when no ModuleStampWatch was resolved.
    /// </summary>
    private CancellationTokenRegistration _moduleWatchClosing;
    private bool _readerIsClient;

    private const string OneClientTabKey = "tab:";
    private const string PhoneMore = "more";

    private string? _phoneSheet;
    private const string PhoneHome = "dashboard";
    private const string PhoneRoster = "appointments";
    private const string PhoneFeed = "feed";

    private bool _phoneIsClient;

    private bool _leaving;

    private RenderMeter _renderMeter;

    private ToDoListRow? _signOutShift;
}
