/*
 * Builds the Funding centre page by hand in a render tree: a header with export and import
 * actions, a tab strip, and one pane per tab. OnInitializedAsync reads the user's permissions
 * once, which sets both the tab list and the capability flags that are passed to each pane. SetTab
 * is the single way to switch tabs. It marks the tab visited so its pane mounts, and after that
 * the pane stays mounted and is only hidden. Links between tabs and records docked from the hub
 * set a requested id or filter, which the target pane receives as a parameter and releases through
 * its handled callback. _action holds a one-off message that takes over the header meta line.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using Raldalio.Client.Modules;
using Raldalio.Client.Teams;
using Raldalio.Client;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Funding;

/// <summary>
/// Routed page inside the shell layout. It implements IDisposable only to unsubscribe from the
/// popout hub's DockRequested event.
/// </summary>
[Layout(typeof(EvtaRel.UI.Shell.AppLayout))]
[Route("/funding")]
public class FundingCentre : ComponentBase, IDisposable
{
    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private RecordPopoutHub Hub { get; set; } = null!;
    [Inject] private PersonalPreferences Prefs { get; set; } = null!;
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private SessionTrail Trail { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    /// <summary>
    /// Used only to create the KeptLoad helpers in LoadScopeAsync.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// Stays empty until permissions load. While it is empty the body renders no panes. A single
    /// entry hides the strip, because the strip needs two or more tabs.
    /// </summary>
    private IReadOnlyList<FundingCentreTabItem> _tabs = Array.Empty<FundingCentreTabItem>();
    /// <summary>
    /// This is replaced in OnInitializedAsync by the queried tab or the first permitted tab, so
    /// "overview" only matters before that point.
    /// </summary>
    private string _tab = "overview";
    /// <summary>
    /// When set, this replaces the whole body with an inline error. It is set when the user holds
    /// no funding permission or the permission load throws.
    /// </summary>
    private string? _error;
    /// <summary>
    /// A one-off note shown in place of the meta line. It is cleared on a tab change, a scope
    /// change, and when the export menu takes it.
    /// </summary>
    private string? _action;

    /// <summary>
    /// The tabs opened so far. Each tab mounts only when it is first shown, so a tab nobody
    /// opens loads nothing.
    /// </summary>
    private readonly HashSet<string> _visited = new();
    /// <summary>
    /// Keyed by tab route key and filled by each pane's CountChanged. A tab that has not reported
    /// yet shows no count on the strip.
    /// </summary>
    private readonly Dictionary<string, (int? Held, int? Caseload)> _counts = new();
    /// <summary>
    /// Maps team id to name. It stays empty until LoadScopeAsync finishes, and only the review pane
    /// receives it.
    /// </summary>
    private IReadOnlyDictionary<int, string> _teamNames = new Dictionary<int, string>();

    /// <summary>The team scope each tab keeps for itself.</summary>
    private readonly TeamScopeTabs _teams = new();
    /// <summary>
    /// Starts as true and is overwritten from permissions, then copied into _teams before the scope
    /// loads.
    /// </summary>
    private bool _canSeeAll = true;
    /// <summary>
    /// These pane references are captured at render time and stay null until that tab first mounts.
    /// SetTab uses them to close detail panels, and Export uses them to build the CSV.
    /// </summary>
    private FundingOverviewPane? _overview;
    private ClaimsPane? _claims;
    private ContractorsPane? _contractors;
    private PaymentsPane? _payments;

    /// <summary>Review + finance overrides.</summary>
    private ReviewPane? _review;
    /// <summary>
    /// Each flag is true for administrators or for holders of the matching permission, set once in
    /// OnInitializedAsync.
    /// </summary>
    private bool _canReview;
    private bool _canFinance;
    private bool _canPay;
    private bool _canAddClaims;

    /// <summary>Funding change history. Its version moves on each visit so it shows rows written since the last look.</summary>
    private FundingHistoryPane? _history;
    /// <summary>
    /// Incremented on every switch to the history tab and passed to the pane as its Version
    /// parameter.
    /// </summary>
    private int _historyVersion;

    /// <summary>
    /// Read at start-up to pick the opening tab, and in SyncRoute to decide whether the address
    /// needs rewriting.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }

    /// <summary>
    /// Sequence numbers are fixed constants, unique across the header, strip and every pane block,
    /// so the diff can match each frame between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");
        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "money");
        builder.AddComponentParameter(4, "Title", "Funding");
        // MetaLine is evaluated on each render of this fragment, so a new _action shows as soon as
        // the page re-renders.
        builder.AddAttribute(5, "MetaContent", (RenderFragment)(meta =>
        {
            meta.OpenElement(6, "span");
            meta.AddAttribute(7, "data-tour", "funding-meta");
            meta.AddContent(8, MetaLine);
            meta.CloseElement();
        }));
        builder.AddAttribute(9, "Actions", (RenderFragment)(actions =>
        {
            // The tab export is given as the menu's Fallback item; Export decides from _tab which
            // pane's rows to write.
            actions.OpenComponent<DsExportMenu>(10);
            actions.AddComponentParameter(11, "Fallback", TabExport);
            actions.CloseComponent();
            // The import button appears only for users who can add claims, and it navigates away
            // to the import page.
            if (_canAddClaims)
            {
                actions.OpenComponent<DsButtonControl>(12);
                actions.AddComponentParameter(13, "Size", "band");
                actions.AddComponentParameter(14, "Label", "Import claims");
                actions.AddComponentParameter(15, "data-tour", "funding-import");
                actions.AddComponentParameter(16, "Title", "Drop many invoices at once. Each is matched to a client and opens on the Add claim form to check and add.");
                actions.AddComponentParameter(17, "OnClick",
                    EventCallback.Factory.Create(this, () => Nav.NavigateTo("/funding/import-claims")));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // With one tab there is nothing to switch, so the strip is skipped.
        if (_tabs.Count > 1)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "centre-strip");
            builder.OpenComponent<DsTabBar>(20);
            builder.AddComponentParameter(21, "Label", "Funding centre");
            builder.AddComponentParameter(22, "Tabs", StripTabs);
            builder.AddComponentParameter(23, "Value", _tab);
            builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
            builder.AddComponentParameter(25, "Tour", "funding-tabs");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "centre-body");
        // An error takes precedence, so no pane renders while _error holds a message.
        if (_error is { } error)
        {
            builder.OpenComponent<DsStateInlineError>(28);
            builder.AddComponentParameter(29, "Title", "The Funding centre could not open");
            builder.AddComponentParameter(30, "Message", error);
            builder.CloseComponent();
        }
        else if (_tabs.Count > 0)
        {
            // Each pane block renders only once its key is in _visited. From then on it stays in
            // the tree and Show toggles display, so the component instance and its loaded state
            // survive tab switches.
            if (_visited.Contains("overview"))
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "centre-pane");
                builder.AddAttribute(33, "style", "display:" + Show("overview"));
                builder.OpenComponent<FundingOverviewPane>(34);
                builder.AddComponentParameter(35, "Scope", ScopeOf("overview"));
                builder.AddComponentParameter(36, "TeamMenu", TeamMenuFor("overview"));
                builder.AddComponentParameter(37, "TeamLabel", LabelOf("overview"));
                builder.AddComponentParameter(38, "CountChanged",
                    EventCallback.Factory.Create<(int?, int?)>(this, c => OnCount("overview", c)));
                builder.AddComponentParameter(39, "OpenClient", EventCallback.Factory.Create<int>(this, OpenClient));
                builder.AddComponentReferenceCapture(40, pane => _overview = (FundingOverviewPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_visited.Contains("claims"))
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "centre-pane");
                builder.AddAttribute(43, "style", "display:" + Show("claims"));
                builder.OpenComponent<ClaimsPane>(44);
                builder.AddComponentParameter(45, "Scope", ScopeOf("claims"));
                builder.AddComponentParameter(46, "TeamMenu", TeamMenuFor("claims"));
                builder.AddComponentParameter(47, "TeamLabel", LabelOf("claims"));
                builder.AddComponentParameter(48, "CountChanged",
                    EventCallback.Factory.Create<(int?, int?)>(this, c => OnCount("claims", c)));
                builder.AddComponentParameter(49, "OpenClient", EventCallback.Factory.Create<int>(this, OpenClient));
                // Offered only when the user also has the contractors tab, so the payee link has
                // somewhere to land.
                builder.AddComponentParameter(50, "CanOpenContractor", HasTab(ContractorTab));
                builder.AddComponentParameter(51, "OpenContractor", EventCallback.Factory.Create<int>(this, OpenContractor));
                builder.AddComponentParameter(52, "CanReview", _canReview);
                builder.AddComponentParameter(53, "CanFinance", _canFinance);
                builder.AddComponentParameter(54, "CanPay", _canPay);
                // Set from a docked claim and cleared when the pane calls RequestHandled with
                // whether it found the record.
                builder.AddComponentParameter(55, "RequestedId", _requestedClaim);
                builder.AddComponentParameter(56, "RequestHandled", EventCallback.Factory.Create<bool>(this, ClaimRequestHandled));
                // The payee names sent by the contractors pane's "all" action, held until
                // PayeeFilterHandled clears them.
                builder.AddComponentParameter(57, "RequestedPayeeFilter", _requestedPayeeFilter);
                builder.AddComponentParameter(58, "PayeeFilterHandled", EventCallback.Factory.Create(this, PayeeFilterHandled));
                builder.AddComponentReferenceCapture(59, pane => _claims = (ClaimsPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_visited.Contains("review"))
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "centre-pane");
                builder.AddAttribute(62, "style", "display:" + Show("review"));
                builder.OpenComponent<ReviewPane>(63);
                builder.AddComponentParameter(64, "Scope", ScopeOf("review"));
                builder.AddComponentParameter(65, "TeamMenu", TeamMenuFor("review"));
                builder.AddComponentParameter(66, "TeamLabel", LabelOf("review"));
                builder.AddComponentParameter(67, "CountChanged",
                    EventCallback.Factory.Create<(int?, int?)>(this, c => OnCount("review", c)));
                builder.AddComponentParameter(68, "OpenClient", EventCallback.Factory.Create<int>(this, OpenClient));
                builder.AddComponentParameter(69, "CanOpenContractor", HasTab(ContractorTab));
                builder.AddComponentParameter(70, "OpenContractor", EventCallback.Factory.Create<int>(this, OpenContractor));
                builder.AddComponentParameter(71, "CanReview", _canReview);
                builder.AddComponentParameter(72, "CanFinance", _canFinance);
                builder.AddComponentParameter(73, "CanPay", _canPay);
                builder.AddComponentParameter(74, "TeamNames", _teamNames);
                // The review pane can jump to adjustments only when that tab is permitted.
                // OpenAdjust switches tabs through SetTab.
                builder.AddComponentParameter(75, "CanAdjust", HasTab("adjust"));
                builder.AddComponentParameter(76, "OpenAdjust", EventCallback.Factory.Create(this, () => SetTab("adjust")));
                builder.AddComponentReferenceCapture(77, pane => _review = (ReviewPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_visited.Contains("adjust"))
            {
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "centre-pane");
                builder.AddAttribute(80, "style", "display:" + Show("adjust"));
                // Unlike the other panes, adjustments take no team scope and report no count.
                // Write-off follows the finance flag.
                builder.OpenComponent<FundingAdjustPanel>(81);
                builder.AddComponentParameter(82, "Chrome", "pane");
                builder.AddComponentParameter(83, "CanWriteOff", _canFinance);
                builder.AddComponentParameter(84, "OnPosted", EventCallback.Factory.Create<string>(this, OnAdjustmentPosted));
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_visited.Contains("contractors"))
            {
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "centre-pane");
                builder.AddAttribute(87, "style", "display:" + Show("contractors"));
                builder.OpenComponent<ContractorsPane>(88);
                builder.AddComponentParameter(89, "Scope", ScopeOf("contractors"));
                builder.AddComponentParameter(90, "TeamMenu", TeamMenuFor("contractors"));
                builder.AddComponentParameter(91, "TeamLabel", LabelOf("contractors"));
                builder.AddComponentParameter(92, "CountChanged",
                    EventCallback.Factory.Create<(int?, int?)>(this, c => OnCount("contractors", c)));
                builder.AddComponentParameter(93, "CanOpenPayment", HasTab(PaymentTab));
                builder.AddComponentParameter(94, "OpenPayment", EventCallback.Factory.Create<int>(this, OpenPayment));
                builder.AddComponentParameter(95, "OnAllClaims", EventCallback.Factory.Create<string[]>(this, OpenClaimsForPayees));
                builder.AddComponentParameter(96, "RequestedId", _requestedContractor);
                builder.AddComponentParameter(97, "RequestHandled", EventCallback.Factory.Create<bool>(this, ContractorRequestHandled));
                builder.AddComponentReferenceCapture(98, pane => _contractors = (ContractorsPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_visited.Contains("payments"))
            {
                builder.OpenElement(99, "div");
                builder.AddAttribute(100, "class", "centre-pane");
                builder.AddAttribute(101, "style", "display:" + Show("payments"));
                builder.OpenComponent<PaymentsPane>(102);
                builder.AddComponentParameter(103, "Scope", ScopeOf("payments"));
                builder.AddComponentParameter(104, "TeamMenu", TeamMenuFor("payments"));
                builder.AddComponentParameter(105, "TeamLabel", LabelOf("payments"));
                builder.AddComponentParameter(106, "CountChanged",
                    EventCallback.Factory.Create<(int?, int?)>(this, c => OnCount("payments", c)));
                builder.AddComponentParameter(107, "CanOpenContractor", HasTab(ContractorTab));
                builder.AddComponentParameter(108, "OpenContractor", EventCallback.Factory.Create<int>(this, OpenContractor));
                builder.AddComponentParameter(109, "CanReview", _canReview);
                builder.AddComponentParameter(110, "CanFinance", _canFinance);
                builder.AddComponentParameter(111, "RequestedId", _requestedPayment);
                builder.AddComponentParameter(112, "RequestHandled", EventCallback.Factory.Create<bool>(this, PaymentRequestHandled));
                builder.AddComponentReferenceCapture(113, pane => _payments = (PaymentsPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_visited.Contains("history"))
            {
                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "class", "centre-pane");
                builder.AddAttribute(116, "style", "display:" + Show("history"));
                builder.OpenComponent<FundingHistoryPane>(117);
                // Each bump passes a new value, which tells the pane a fresh visit has happened.
                builder.AddComponentParameter(118, "Version", _historyVersion);
                builder.AddComponentReferenceCapture(119, pane => _history = (FundingHistoryPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Takes its label from this tab's own team-scope state, passing "everyone" for the case the
    /// scope names.
    /// </summary>
    private string LabelOf(string tab) => _teams.For(tab).Label("everyone");

    private IReadOnlyList<string> ScopeOf(string tab) => _teams.For(tab).Scope;

    /// <summary>The team menu each tab puts on its list.</summary>
    private RenderFragment TeamMenuFor(string tab)
    {
        // The tab's scope state is read once when the fragment is built. The menu's ValueChanged
        // routes the chosen keys back to ApplyScope for this tab only.
        var state = _teams.For(tab);
        return builder =>
        {
            builder.OpenComponent<EvtaRel.UI.Components.DsMenuTeamScope>(120);
            builder.AddComponentParameter(121, "Teams", state.Teams);
            builder.AddComponentParameter(122, "Value", state.Selected);
            builder.AddComponentParameter(123, "ValueChanged",
                Microsoft.AspNetCore.Components.EventCallback.Factory.Create<IReadOnlyList<string>>(
                    this, keys => ApplyScope(tab, keys)));
            builder.AddComponentParameter(124, "AllCount", state.Headcount);
            builder.AddComponentParameter(125, "CanSeeAll", state.CanSeeAll);
            builder.AddComponentParameter(126, "Note", state.Note);
            builder.AddComponentParameter(127, "Align", "start");
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// For example, with _tab set to "claims", the claims pane gets display:flex and every other
    /// mounted pane gets display:none.
    /// </summary>
    private string Show(string key) => _tab == key ? "flex" : "none";

    /// <summary>
    /// A linear scan of the permitted tabs. Every cross-tab action checks it first so it never
    /// switches to a tab the user lacks.
    /// </summary>
    private bool HasTab(string key) => _tabs.Any(t => t.RouteKey == key);

    /// <summary>
    /// The strip from the list the permissions already produce. The counts are the ones each
    /// panel reports for its own grid, so a tab that has loaded carries its number.
    /// </summary>
    private IReadOnlyList<EvtaRel.UI.Components.DsTabBar.Tab> StripTabs => _tabs
        .Select(t => new EvtaRel.UI.Components.DsTabBar.Tab(
            t.RouteKey,
            t.Label,
            _counts.TryGetValue(t.RouteKey, out var count)
                ? FundingCentreTabs.CountText(count.Held, count.Caseload) : null,
            t.Glyph))
        .ToList();

    /// <summary>The persistent line under the title bar. It grows a quiet span when one is set - never a modal.</summary>
    private string MetaLine
    {
        // Trace: with _canSeeAll false, tab "claims", and a scope covering everything, the result
        // ends " · showing all your teams". With _canSeeAll true, the scope's own label is used
        // instead.
        get
        {
            // A pending note replaces the whole line until something clears _action.
            if (_action is { } span) return span;
            // Adjustments and history are whole-organisation views, so the line does not
            // pretend a team picker on those tabs is reaching the rows.
            const string adjustTab = "adjust";
            const string historyTab = "history";
            var basis = (_canSeeAll ? "Whole organisation" : "Your teams only") + " · figures exclude GST · each claim's record shows its GST";
            // These two tabs get only the basis text, with no team suffix.
            if (_tab is adjustTab or historyTab) return basis;
            var team = _teams.For(_tab);
            var show = !_canSeeAll && team.IsEverything ? "all your teams" : team.Label("everyone");
            return basis + " · showing " + show;
        }
    }

    /// <summary>
    /// Shared by HasTab checks and by the Open* handlers, so the route key and the check cannot
    /// drift apart.
    /// </summary>
    private const string ContractorTab = "contractors";
    private const string PaymentTab = "payments";

    /// <summary>The payment record a /funding?payee=N link asked for, until the tab takes it.</summary>
    private int? _requestedPayment;
    /// <summary>
    /// Set only by OnDockRequested and cleared by ClaimRequestHandled.
    /// </summary>
    private int? _requestedClaim;
    /// <summary>
    /// Non-null only between OpenClaimsForPayees and the claims pane calling PayeeFilterHandled.
    /// </summary>
    private string[]? _requestedPayeeFilter;

    /// <summary>
    /// The order matters. It first returns to "/" when no user is signed in, then loads permissions
    /// and flags, then picks the start tab, applies the payee query, and subscribes to the hub. The
    /// scope load starts last without being awaited.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/"); return; }
        try
        {
            var me = await Api.GetCurrentUserPermissionsAsync();
            _tabs = FundingCentreTabs.For(me.IsAdministrator, me.HasPermission, ModuleSurfaces.SetOf(me));
            // With no tabs it returns before subscribing to the hub or picking a tab, and the body
            // shows the error.
            if (_tabs.Count == 0) { _error = "You do not hold any funding permission."; return; }
            _canSeeAll = me.IsAdministrator || me.HasPermission("TEAMS_MANAGE");
            _canReview = me.IsAdministrator || me.HasPermission("SERVICES_FUNDING_REVIEW");
            _canFinance = me.IsAdministrator || me.HasPermission("SERVICES_FUNDING_FINANCE");
            _canPay = me.IsAdministrator || me.HasPermission("PAYMENTS_DECIDE");
            _canAddClaims = me.IsAdministrator
                || me.HasPermission("SERVICE_CLAIMS_ADD")
                || me.HasPermission("SERVICE_CLAIMS_MANAGE");
        }
        catch (Exception ex) { _error = ex.ToUserMessage(); return; }
        var requested = TabQuery;
        // For example, ?tab=claims for a user holding claims opens claims. An unknown or forbidden
        // key, or no query at all, falls back to the first permitted tab.
        var start = requested is { Length: > 0 } && HasTab(requested) ? requested : _tabs[0].RouteKey;
        SetTab(start);
        // The payee query is honoured only when the page actually opened on the payments tab.
        if (PayeeQuery is { } payeeId && start == PaymentTab) _requestedPayment = payeeId;
        Hub.DockRequested += OnDockRequested;
        // Picks up a record that was docked before this page subscribed, so a request made during
        // navigation is not lost.
        if (Hub.TakePending() is { } pending) OnDockRequested(pending);
        // The team lists and each tab's preference are bounded reads - none of them waits on the
        // events load, so the tabs open on its first render instead of two round trips later.
        _ = LoadScopeAsync();
    }

    /// <summary>
    /// Each field is created lazily with ??= on first use, so one helper per load is kept for the
    /// page's lifetime.
    /// </summary>
    private EvtaRel.UI.Services.KeptLoad? _keptScope;
    private EvtaRel.UI.Services.KeptLoad? _keptNames;

    private async Task LoadScopeAsync()
    {
        try
        {
            // Teams are grouped by id and the first name is kept, so duplicate ids cannot make
            // ToDictionary throw. The callback assigns the map and re-renders.
            await (_keptNames ??= EvtaRel.UI.Services.KeptLoad.For(Provider)).ShowAsync(
                "funding.team-names",
                async () => (await Api.GetTeamsAsync()).GroupBy(t => t.Id)
                    .ToDictionary(g => g.Key, g => g.First().Name),
                names => _teamNames = names,
                StateHasChanged);
        }
        // Claim rows already show the payee's service team. This map only upgrades the numeric
        // team id into a readable name and should not replace useful claim data with a scope error.
        catch { }

        // The see-all flag must be on _teams before the scope loads and Start runs.
        _teams.CanSeeAll = _canSeeAll;
        await EvtaRel.UI.Services.KeptTeamScope.LoadAsync(
            _teams,
            Api,
            _keptScope ??= EvtaRel.UI.Services.KeptLoad.For(Provider),
            StateHasChanged);
        // Applies the user's default team and the tabs-together preference once the team lists are
        // in.
        _teams.Start(Prefs.DefaultTeamId, Prefs.TeamTabsTogether);
        // This runs in a task that was not awaited, so an explicit re-render is needed to show the
        // started scopes.
        StateHasChanged();
    }

    /// <summary>
    /// Clearing _action returns the meta line to the scope text for the newly chosen teams.
    /// </summary>
    private void ApplyScope(string tab, IReadOnlyList<string> keys)
    {
        _teams.Apply(tab, keys);
        _action = null;
    }

    /// <summary>
    /// Every open detail panel on a mounted pane is closed, and null references for unmounted panes
    /// are skipped. The trail records only permitted tabs other than overview.
    /// </summary>
    private void SetTab(string tab)
    {
        _tab = tab;
        _action = null;
        _visited.Add(tab);   // mounted on first visit only
        SyncRoute(tab);
        _overview?.ClosePanel();
        _claims?.ClosePanel();
        _contractors?.ClosePanel();
        _payments?.ClosePanel();
        _review?.ClosePanel();
        // The version changes on each visit, including a return to history from another tab.
        if (tab == "history") _historyVersion++;
        var entry = _tabs.FirstOrDefault(t => t.RouteKey == tab);
        // An unknown tab key gives a null entry, so nothing is recorded for it.
        if (entry is not null && tab != "overview")
            Trail.Record(new TrailEntry($"funding/{tab}", entry.Label, TrailKind.Place, "Funding", entry.Label, null, DateTimeOffset.Now, $"/funding?tab={tab}"));
    }

    /// <summary>
    /// Each pane reports through here, and the re-render refreshes the strip's count text.
    /// </summary>
    private void OnCount(string key, (int?, int?) counts)
    {
        _counts[key] = counts;
        StateHasChanged();
    }

    /// <summary>
    /// Cascaded from an ancestor. When absent, posting an adjustment triggers no refresh here.
    /// </summary>
    [CascadingParameter] private FreshnessTracker? Freshness { get; set; }

    private async Task OnAdjustmentPosted(string reference)
    {
        if (Freshness is { } freshness) await freshness.RefreshAllAsync();
    }

    /// <summary>
    /// The tabs share one router, so the address names the one on screen and the Back button
    /// walks between them - a colleague's link opens the tab they were showing.
    /// </summary>
    private void SyncRoute(string tab)
    {
        // For example, with no query and first tab "overview", switching to overview does no
        // navigation, while switching to claims rewrites the address to ?tab=claims with replace
        // set.
        var current = TabQuery is { Length: > 0 } ? TabQuery : _tabs[0].RouteKey;
        if (current == tab) return;
        Nav.NavigateTo($"/funding?tab={tab}", replace: true);
    }

    /// <summary>Opens the person's record on its funding tab.</summary>
    private void OpenClient(int serviceClientId)
        => Nav.NavigateTo($"/people/{serviceClientId}?tab=funding");

    /// <summary>
    /// A claim's payee name is a link that opens the contractor pane. The press is remembered
    /// and the tab retakes the record when it mounts.
    /// </summary>
    private int? _requestedContractor;

    /// <summary>
    /// The tab is switched before the id is set, so a pane mounting on this render receives the id
    /// as its RequestedId.
    /// </summary>
    private void OpenContractor(int contractorId)
    {
        if (!HasTab(ContractorTab)) return;
        SetTab(ContractorTab);
        _requestedContractor = contractorId;
    }

    /// <summary>
    /// Same pattern as OpenContractor. A payment id is ignored when the payments tab is not
    /// permitted.
    /// </summary>
    private void OpenPayment(int paymentInformationId)
    {
        if (!HasTab(PaymentTab)) return;
        SetTab(PaymentTab);
        _requestedPayment = paymentInformationId;
    }

    /// <summary>"all" on a contractor's payments card: the claims tab, narrowed to its payees.</summary>
    private void OpenClaimsForPayees(string[] payeeNames)
    {
        // An empty payee list is ignored, so the claims tab is never opened with a filter that
        // would match nothing.
        if (!HasTab("claims") || payeeNames.Length == 0) return;
        SetTab("claims");
        _requestedPayeeFilter = payeeNames;
    }

    /// <summary>The narrowing set at click time is released once the claims tab has taken it.</summary>
    private void PayeeFilterHandled() => _requestedPayeeFilter = null;

    /// <summary>
    /// A record handle from the dock arrives already carrying its kind, so this lands on the
    /// owning tab and asks it for the record.
    /// </summary>
    private void OnDockRequested(RecordHandle handle)
    {
        // Clearing pending first stops TakePending from replaying this handle on the next mount.
        // Any kind other than contractor or payee maps to claims.
        Hub.ClearPending();
        var tab = handle.Kind switch
        {
            "contractor" => "contractors",
            "payee" => "payments",
            _ => "claims", // a service claim
        };
        // A forbidden target tab drops the request entirely, with no note shown.
        if (!HasTab(tab)) return;
        SetTab(tab);
        switch (handle.Kind)
        {
            case "contractor": _requestedContractor = handle.Id; break;
            case "payee": _requestedPayment = handle.Id; break;
            default: _requestedClaim = handle.Id; break;
        }
        // Explicit because the hub event can arrive outside a UI callback, so nothing else would
        // trigger a render.
        StateHasChanged();
    }

    /// <summary>
    /// The request is released either way. A miss leaves a note in the meta line instead of opening
    /// anything.
    /// </summary>
    private void ClaimRequestHandled(bool found)
    {
        _requestedClaim = null;
        if (!found) _action = "That claim is not in the period the tab is showing.";
    }

    /// <summary>
    /// Unsubscribing keeps the hub from calling into a disposed page.
    /// </summary>
    public void Dispose() => Hub.DockRequested -= OnDockRequested;

    private void ContractorRequestHandled(bool found)
    {
        _requestedContractor = null;
        if (!found) _action = "That contractor is not in the register the scope is showing.";
    }

    private void PaymentRequestHandled(bool found)
    {
        _requestedPayment = null;
        if (!found) _action = "That payment record is not in the register the scope is showing.";
    }

    /// <summary>
    /// Read only in OnInitializedAsync, and only when the start tab is payments.
    /// </summary>
    [SupplyParameterFromQuery(Name = "payee")] public int? PayeeQuery { get; set; }

    /// <summary>
    /// CentreRun receives Export and a function that hands over the current _action and clears it,
    /// so the note is consumed once by the menu.
    /// </summary>
    private EvtaRel.UI.Components.DsExportMenu.Item TabExport
        => new("The list on this tab",
            EvtaRel.UI.Components.DsExportMenu.CentreRun(Export,
                () => { var note = _action; _action = null; return note; }),
            "CSV file",
            "The open tab's list, as the centre has always exported it",
            null, false);

    /// <summary>
    /// The pane for the current tab builds the CSV. The adjust tab, or a pane reference that is
    /// null, yields null and a note. An empty export also returns false with a note.
    /// </summary>
    private async Task<bool> Export()
    {
        Raldalio.Client.Export.CsvExport? export = _tab switch
        {
            "overview" => _overview?.BuildExport(),
            "claims" => _claims?.BuildExport(),
            "contractors" => _contractors?.BuildExport(),
            "payments" => _payments?.BuildExport(),
            "review" => _review?.BuildExport(),
            "history" => _history?.BuildExport(),
            _ => null,
        };
        if (export is null)
        {
            _action = "Export writes the rows this tab is showing. Go back from the record to the list and export from there.";
            return false;
        }
        if (export.RowCount == 0) { _action = "Nothing to export. This tab is showing no rows."; return false; }
        try
        {
            // The file name is derived from the export and today's date, and the bytes are passed
            // to the opener as text/csv.
            await Files.OpenAsync(CsvWriter.FileName(export, DateTime.Today), "text/csv", CsvWriter.ToBytes(export));
            // N0 groups the count, for example 1234 becomes "1,234" under an English culture.
            _action = $"Exported {export.RowCount:N0} rows — the file has been saved and opened.";
            return true;
        }
        catch (Exception ex) { _action = ex.ToUserMessage(); return false; }
    }
}
