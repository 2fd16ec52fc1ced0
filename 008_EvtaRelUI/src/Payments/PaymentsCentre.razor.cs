/*
 * A routed Blazor page that loads the signed-in account's payments permissions once, turns them
 * into capability flags and a list of visible tabs, and shows an error instead when no tab is
 * allowed. A pane is built the first time its tab opens and then kept, hidden by a display style,
 * so its loaded state survives moving between tabs. The query string holds the open tab and, under
 * Generate run and Invoices, a place within it; SyncRoute rewrites the address whenever the tab or
 * the place a pane reports differs from it. Panes report counts, pool figures and moves back
 * through callbacks into shared fields, which drive the tab badges, the header actions and a
 * version number that makes Direct credits reload. The header shows a week control on Fortnight
 * and, on every other tab, a CSV export built from the open pane.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using Raldalio.Client.Modules;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Payments;

/// <summary>
/// The Payments centre. Tabs:
/// Fortnight · Queue · Direct credits · Generate run · Invoices · Rates.
/// A tab shows only to an account that may use it; an account that may use
/// none of them sees an error instead.
/// </summary>
[Layout(typeof(EvtaRel.UI.Shell.AppLayout))]
[Route("/payments")]
public class PaymentsCentre : ComponentBase
{
    [Inject] private IFileOpener Files { get; set; } = default!;
    [Inject] private PersonalPreferences Prefs { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private SessionTrail Trail { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>The open tab.</summary>
    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }

    /// <summary>A generation run to open on a deep link.</summary>
    [SupplyParameterFromQuery(Name = "run")] public int? RunQuery { get; set; }

    /// <summary>An invoice run to open on a deep link.</summary>
    [SupplyParameterFromQuery(Name = "invoice")] public int? InvoiceQuery { get; set; }

    /// <summary>A generation preview to open on a deep link.</summary>
    [SupplyParameterFromQuery(Name = "preview")]
    public string? PreviewQuery { get; set; }

    /// <summary>
    /// Which view of the run to open — <c>skipped</c> under Generate run,
    /// <c>leftout</c> under Invoices.
    /// </summary>
    [SupplyParameterFromQuery(Name = "view")]
    public string? ViewQuery { get; set; }

    /// <summary>
    /// Route key of the open tab; it drives Show, the header actions and Export. It stays at queue
    /// only until OnInitializedAsync calls SetTab.
    /// </summary>
    private string _tab = "queue";
    /// <summary>
    /// Tabs opened at least once. BuildRenderTree renders a pane only once its key is here, and
    /// nothing here removes a key, so a pane is kept from its first visit on.
    /// </summary>
    private readonly HashSet<string> _visited = [];
    /// <summary>
    /// The tabs this account may see, from PaymentsCentreTabs.For. It stays empty when loading
    /// fails, so SetTab then refuses every key.
    /// </summary>
    private IReadOnlyList<PaymentsCentreTabItem> _tabs = [];
    /// <summary>
    /// The latest new and pending counts each pane reported, keyed by route key; a tab with no
    /// entry gets no badge text in StripTabs.
    /// </summary>
    private readonly Dictionary<string, (int? New, int? Pending)> _counts = [];

    // The generation place the address carries. Only the run open on screen
    // writes it, so a revisit comes back to the run.
    private string? _generationPlace;

    // The same memory for the run open under Invoices.
    private int? _invoicePlace;
    /// <summary>
    /// Whether the invoice run is showing its left-out rows. It is set only alongside an invoice
    /// place and is reset when the run changes.
    /// </summary>
    private bool _invoiceLeftOut;

    /// <summary>
    /// When set, the body shows only this error and renders no pane.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Message from the last header action, such as an export result or a failure. It replaces the
    /// meta line until SetTab, a pay-week save or the export menu's delegate clears it.
    /// </summary>
    private string? _action;

    /// <summary>
    /// Captured when each pane renders, so each stays null until its tab has first been opened; the
    /// calls on them are null-conditional for that reason.
    /// </summary>
    private PaymentsQueuePane? _queue;
    private DirectCreditsPane? _credits;
    private GenerationPane? _generation;
    private InvoicesPane? _invoices;

    // The Fortnight pane and the data it last reported.
    private FortnightPane? _fortnightPane;
    /// <summary>
    /// Set through FortnightPane's DataChanged; the DirectCreditWeek action renders only once this
    /// is non-null.
    /// </summary>
    private AdminDashboardDto? _fortnight;

    // What the account may do (the client mirrors — the API decides).
    private bool _canDecide;
    private bool _canRun;
    private bool _canClaimRun;
    private bool _canInvoice;
    private bool _canReadRuns;
    private bool _canDss;
    private bool _canDssSubmit;
    private bool _canDssManage;
    /// <summary>
    /// Not a permission: InvoicesPane reports it through DssChanged. It swaps the header's New
    /// invoice run button for Add item and lets DssFiles offer a file.
    /// </summary>
    private bool _invoiceOnDss;
    private bool _canMark;
    private bool _canMarkNoFeeDue;
    private bool _canReview;
    private bool _canFinance;
    private bool _canAdjust;
    /// <summary>
    /// Taken from the Funding centre's tab list, not from one permission key: true when that list
    /// holds the funding document setup tab.
    /// </summary>
    private bool _canOpenPaymentInformation;

    // The direct-credit pool. Direct credits and the queue report it; the
    // header's primary action reads it.
    private DirectCreditPoolDto _pool = new();

    // Incremented when the queue or the centre has changed what Direct
    // credits shows, so its pane reloads.
    private int _creditsVersion;
    /// <summary>
    /// Reported by InvoicesPane through SetupChanged; the New invoice run button hides while setup
    /// is open.
    /// </summary>
    private bool _invoiceSetupOpen;

    /// <summary>
    /// Panes are hidden with display:none rather than removed, so their component instances and
    /// captured references stay alive.
    /// </summary>
    private string Show(string key) => _tab == key ? "flex" : "none";

    /// <summary>
    /// Offers the DSS view's CrssFile as an extra export item, but only on Invoices, in DSS mode,
    /// and once that file exists; otherwise it passes null.
    /// </summary>
    private IReadOnlyList<DsExportMenu.Item>? DssFiles =>
        _tab == "invoices" && _invoiceOnDss && _invoices?.Dss?.CrssFile is { } file ? [file] : null;

    /// <summary>
    /// Rebuilt on every render; a tab's badge text comes from CountText only after its pane has
    /// reported counts.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> StripTabs =>
        _tabs.Select(t => new DsTabBar.Tab(t.RouteKey, t.Label,
            _counts.TryGetValue(t.RouteKey, out var c) ? PaymentsCentreTabs.CountText(c.New, c.Pending) : null,
            t.Glyph)).ToList();

    /// <summary>
    /// A pending action message wins; otherwise the stock meta line for the open tab's key.
    /// </summary>
    private string MetaLine => _action
        ?? PaymentsCentreTabs.MetaLine(PaymentsCentreTabs.Item(_tab).Key);

    /// <summary>
    /// Example: on Direct credits with run permission, Waiting 3 and HasOpen false, the button
    /// shows; once OpenDirectCreditAsync sets HasOpen, it hides.
    /// </summary>
    private bool HasPrimary => _tab == "credits" && _canRun && !_pool.HasOpen && _pool.Waiting > 0;
    private string PrimaryLabel => "New direct credit · " + PaymentsText.PoolSuffix(_pool);

    /// <summary>
    /// The tree is built by hand, and each sequence number belongs to one fixed call site, so the
    /// diff keeps matching elements across renders even as conditional blocks appear and vanish.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Tags a pane's counts with its tab key, so every pane reports through the same OnCount
        // without being told its own key.
        EventCallback<(int? New, int? Pending)> CountFor(string key) =>
            EventCallback.Factory.Create<(int? New, int? Pending)>(this, c => OnCount(key, c));

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "send");
        builder.AddComponentParameter(4, "Title", "Payments");
        builder.AddComponentParameter(5, "MetaContent", (RenderFragment)(meta =>
        {
            meta.OpenElement(6, "span");
            meta.AddAttribute(7, "data-tour", "payments-meta");
            meta.AddContent(8, MetaLine);
            meta.CloseElement();
        }));
        builder.AddComponentParameter(9, "Actions", (RenderFragment)(actions =>
        {
            // Fortnight has no export; it gets the week control, and only for an account that may
            // run and once data has arrived.
            if (_tab == "fortnight")
            {
                if (_canRun && _fortnight is not null)
                {
                    actions.OpenComponent<DirectCreditWeek>(10);
                    actions.AddComponentParameter(11, "Data", _fortnight);
                    actions.AddComponentParameter(12, "OnSaved", EventCallback.Factory.Create(this, OnPayWeekSaved));
                    // A save failure is shown in the header's meta line.
                    actions.AddComponentParameter(13, "OnFailed", EventCallback.Factory.Create<string>(this, m => _action = m));
                    actions.CloseComponent();
                }
            }
            else
            {
                // Every other tab offers the export menu: TabExport as the fallback, plus DSS
                // files when there are any.
                actions.OpenComponent<DsExportMenu>(14);
                actions.AddComponentParameter(15, "Fallback", TabExport);
                actions.AddComponentParameter(16, "Files", DssFiles);
                actions.CloseComponent();
            }

            if (HasPrimary)
            {
                actions.OpenComponent<DsButtonPrimary>(17);
                actions.AddComponentParameter(18, "Size", "band");
                actions.AddComponentParameter(19, "Label", PrimaryLabel);
                actions.AddComponentParameter(20, "Title", PaymentsText.PoolTitle(_pool));
                actions.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, OpenDirectCreditAsync));
                actions.CloseComponent();
            }

            // New invoice run needs both invoice permission and run reading, and shows only while
            // setup is closed and the pane is not in DSS mode.
            if (_tab == "invoices" && _canInvoice && _canReadRuns && !_invoiceSetupOpen && !_invoiceOnDss)
            {
                actions.OpenComponent<DsButtonPrimary>(22);
                actions.AddComponentParameter(23, "Size", "band");
                actions.AddComponentParameter(24, "Label", "New invoice run");
                actions.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create(this, OpenInvoiceSetupAsync));
                actions.CloseComponent();
            }

            // The pattern binds the DSS view only when its CanAddItem is true, and the button
            // calls that view's AddItemAsync directly.
            if (_tab == "invoices" && _invoiceOnDss && _invoices?.Dss is { CanAddItem: true } sheets)
            {
                actions.OpenComponent<DsButtonPrimary>(26);
                actions.AddComponentParameter(27, "Size", "band");
                actions.AddComponentParameter(28, "Label", "Add item");
                actions.AddComponentParameter(29, "Title", "Add a line to the area's sheet by hand");
                actions.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create(this, sheets.AddItemAsync));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "centre-strip");
        builder.OpenComponent<DsTabBar>(34);
        builder.AddComponentParameter(35, "Label", "Payments centre");
        builder.AddComponentParameter(36, "Tabs", StripTabs);
        builder.AddComponentParameter(37, "Value", _tab);
        // A tab picked from the strip goes through SetTab(string), which drops any place the
        // address carried.
        builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
        builder.AddComponentParameter(39, "Tour", "payments-tabs");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "centre-body");
        // A load error replaces the whole body, so no pane is built.
        if (_error is { } error)
        {
            builder.OpenComponent<DsStateInlineError>(43);
            builder.AddComponentParameter(44, "Title", "The Payments centre could not open");
            builder.AddComponentParameter(45, "Message", error);
            builder.CloseComponent();
        }
        else
        {
            // Each pane below renders only after its first visit and is then kept, with Show
            // choosing whether it is visible.
            if (_visited.Contains("fortnight"))
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "centre-pane");
                builder.AddAttribute(48, "style", "display:" + Show("fortnight"));
                builder.OpenComponent<FortnightPane>(49);
                // Only stores the data; the header's week control picks it up on the next render.
                builder.AddComponentParameter(50, "DataChanged", EventCallback.Factory.Create<AdminDashboardDto>(this, d => _fortnight = d));
                builder.AddComponentParameter(51, "OnOpen", EventCallback.Factory.Create<string>(this, OpenFromFortnight));
                builder.AddComponentReferenceCapture(52, pane => _fortnightPane = (FortnightPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("queue"))
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "centre-pane");
                builder.AddAttribute(55, "style", "display:" + Show("queue"));
                builder.OpenComponent<PaymentsQueuePane>(56);
                builder.AddComponentParameter(57, "CountChanged", CountFor("queue"));
                builder.AddComponentParameter(58, "CanDecide", _canDecide);
                builder.AddComponentParameter(59, "CanReview", _canReview);
                builder.AddComponentParameter(60, "CanFinance", _canFinance);
                builder.AddComponentParameter(61, "OpenClient", EventCallback.Factory.Create<int>(this, OpenClient));
                // The queue reports the pool as a pair; OnQueuePool merges it and keeps HasOpen.
                builder.AddComponentParameter(62, "PoolChanged", EventCallback.Factory.Create<(int Waiting, decimal Total)>(this, OnQueuePool));
                // A move in the queue bumps _creditsVersion, so Direct credits sees a new Version
                // and reloads.
                builder.AddComponentParameter(63, "OnMoved", EventCallback.Factory.Create(this, OnMoved));
                builder.AddComponentReferenceCapture(64, pane => _queue = (PaymentsQueuePane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("credits"))
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "centre-pane");
                builder.AddAttribute(67, "style", "display:" + Show("credits"));
                builder.OpenComponent<DirectCreditsPane>(68);
                builder.AddComponentParameter(69, "CanRun", _canRun);
                // A changed value is the pane's signal to reload.
                builder.AddComponentParameter(70, "Version", _creditsVersion);
                builder.AddComponentParameter(71, "CountChanged", CountFor("credits"));
                builder.AddComponentParameter(72, "PoolChanged", EventCallback.Factory.Create<DirectCreditPoolDto>(this, OnPool));
                // A move in Direct credits reloads the queue in turn.
                builder.AddComponentParameter(73, "OnMoved", EventCallback.Factory.Create(this, OnRecordMoved));
                builder.AddComponentParameter(74, "OpenRecord", EventCallback.Factory.Create<string>(this, OpenRecord));
                builder.AddComponentParameter(75, "CanOpenPaymentInformation", _canOpenPaymentInformation);
                builder.AddComponentReferenceCapture(76, pane => _credits = (DirectCreditsPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("generate"))
            {
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "centre-pane");
                builder.AddAttribute(79, "style", "display:" + Show("generate"));
                builder.OpenComponent<GenerationPane>(80);
                // Generation's CanRun is the claim-run flag, not the general run flag.
                builder.AddComponentParameter(81, "CanRun", _canClaimRun);
                builder.AddComponentParameter(82, "CanMark", _canMark);
                builder.AddComponentParameter(83, "CanMarkNoFeeDue", _canMarkNoFeeDue);
                // The run, preview and skipped view from the address are passed as the pane's
                // starting point.
                builder.AddComponentParameter(84, "InitialRun", RunQuery);
                builder.AddComponentParameter(85, "InitialPreview", PreviewQuery);
                builder.AddComponentParameter(86, "InitialSkipped", ViewQuery == "skipped");
                builder.AddComponentParameter(87, "PlaceChanged", EventCallback.Factory.Create<string>(this, OnGenerationPlace));
                builder.AddComponentParameter(88, "CountChanged", CountFor("generate"));
                builder.AddComponentReferenceCapture(89, pane => _generation = (GenerationPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("invoices"))
            {
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "centre-pane");
                builder.AddAttribute(92, "style", "display:" + Show("invoices"));
                builder.OpenComponent<InvoicesPane>(93);
                builder.AddComponentParameter(94, "CanRun", _canInvoice);
                builder.AddComponentParameter(95, "CanFinance", _canFinance);
                builder.AddComponentParameter(96, "CanAdjust", _canAdjust);
                builder.AddComponentParameter(97, "SetupChanged", EventCallback.Factory.Create<bool>(this, open => _invoiceSetupOpen = open));
                builder.AddComponentParameter(98, "CanReadRuns", _canReadRuns);
                builder.AddComponentParameter(99, "CanDss", _canDss);
                builder.AddComponentParameter(100, "CanDssSubmit", _canDssSubmit);
                builder.AddComponentParameter(101, "CanDssManage", _canDssManage);
                builder.AddComponentParameter(102, "DssChanged", EventCallback.Factory.Create<bool>(this, on => _invoiceOnDss = on));
                // Re-renders the centre when DSS state changes, so Add item and DssFiles in the
                // header keep up with it.
                builder.AddComponentParameter(103, "DssStateChangedCallback", EventCallback.Factory.Create(this, StateHasChanged));
                // Taken from _invoicePlace, not InvoiceQuery, so it is null unless the address
                // opened on Invoices or the pane later reported a run.
                builder.AddComponentParameter(104, "InitialRun", _invoicePlace);
                builder.AddComponentParameter(105, "RunChanged", EventCallback.Factory.Create<int?>(this, OnInvoicePlace));
                builder.AddComponentParameter(106, "InitialLeftOut", _invoiceLeftOut);
                builder.AddComponentParameter(107, "LeftOutChanged", EventCallback.Factory.Create<bool>(this, OnInvoiceLeftOut));
                builder.AddComponentParameter(108, "CountChanged", CountFor("invoices"));
                builder.AddComponentReferenceCapture(109, pane => _invoices = (InvoicesPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("rates"))
            {
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "centre-pane");
                builder.AddAttribute(112, "style", "display:" + Show("rates"));
                builder.OpenComponent<RatesPane>(113);
                builder.AddComponentParameter(114, "CountChanged", CountFor("rates"));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account it goes home and leaves every flag at false and the tab list
        // empty.
        if (!Auth.UserAccountId.HasValue) { Nav.NavigateTo("/"); return; }

        try
        {
            // The one permissions call; every flag and the tab list below derive from it.
            var perms = await Api.GetCurrentUserPermissionsAsync();
            var admin = perms.IsAdministrator;
            var surfaces = ModuleSurfaces.SetOf(perms);
            // When Reveals says no tab applies, the error is set and the method returns before any
            // tab is chosen.
            if (!PaymentsCentreTabs.Reveals(admin, perms.HasPermission, surfaces))
            { _error = "You do not hold any payments permission."; return; }

            _canDecide = admin || perms.HasPermission("PAYMENTS_DECIDE");
            _canRun = admin || perms.HasPermission("PAYMENTS_RUN");
            _canClaimRun = admin || perms.HasPermission("PAYMENTS_CLAIM_RUN");
            _canInvoice = admin || perms.HasPermission("PAYMENTS_INVOICE");
            // True when any of the invoice keys is held, or for an administrator.
            _canReadRuns = admin || PaymentsCentreTabs.InvoiceKeys.Any(perms.HasPermission);
            _canDss = admin || PaymentsCentreTabs.DssKeys.Any(perms.HasPermission);
            _canDssSubmit = admin || perms.HasPermission("RESIDENTIAL_MANAGE_REGIONAL_DSS_SHEETS");
            _canDssManage = admin || perms.HasPermission("RESIDENTIAL_MANAGE_DSS_SHEETS");
            // Marking also needs claim-run. Example: a non-administrator holding
            // PAYMENTS_MARK_CLAIMED without PAYMENTS_CLAIM_RUN gets false.
            _canMark = _canClaimRun && (admin || perms.HasPermission("PAYMENTS_MARK_CLAIMED"));
            _canMarkNoFeeDue = _canClaimRun
                && (admin || perms.HasPermission("SERVICES_RATES_CHANGE"));
            _canReview = admin || perms.HasPermission("SERVICES_FUNDING_REVIEW");
            _canFinance = admin || perms.HasPermission("SERVICES_FUNDING_FINANCE");
            _canAdjust = admin || perms.HasPermission("SERVICES_FUNDING_ADJUST");
            _canOpenPaymentInformation = FundingCentreTabs.For(admin, perms.HasPermission, surfaces)
                .Any(t => t.Key == FundingCentreTab.FundingDocumentSetup);

            _tabs = PaymentsCentreTabs.For(admin, perms.HasPermission, surfaces);
        }
        catch (Exception e)
        {
            // A failure becomes the page error, and the return skips SetTab, so no pane is ever
            // visited.
            _error = e.ToUserMessage();
            return;
        }

        // The tab the address asked for, with the place it carries.
        var tab = PaymentsCentreTabs.Item(TabQuery, _tabs).RouteKey;
        // The place is kept only for the tab it belongs to; a run or preview in the address is
        // dropped if the address names another tab.
        _generationPlace = tab == "generate" ? RoutedGenerationPlace : null;
        _invoicePlace = tab == "invoices" ? InvoiceQuery : null;
        // The left-out view counts only when an invoice run came with it.
        _invoiceLeftOut = _invoicePlace is not null && ViewQuery == "leftout";
        // keepPlace keeps the place just read from the address instead of clearing it.
        SetTab(tab, keepPlace: true);
    }

    private void SetTab(string tab) => SetTab(tab, keepPlace: false);

    // keepPlace holds on to the place the address carried; a tab chosen by
    // hand starts without one.
    private void SetTab(string tab, bool keepPlace)
    {
        // A key not among this account's tabs is ignored and nothing changes, neither the tab nor
        // the address.
        if (_tabs.All(t => t.RouteKey != tab)) return;
        _tab = tab;
        _action = null;
        _visited.Add(tab);
        // A tab chosen by hand starts with no place under Generate run or Invoices.
        if (!keepPlace) { _generationPlace = null; _invoicePlace = null; _invoiceLeftOut = false; }
        SyncRoute(tab);
        // Changing tabs closes whatever pane each tab had open.
        _queue?.ClosePanel();
        _credits?.Close();
        _generation?.Close();
        _invoices?.Close();
        var t = PaymentsCentreTabs.Item(tab);
        // Each tab change, including the first one at load, is written to the session trail with
        // its own address.
        Trail.Record(new TrailEntry($"payments/{tab}", t.Label, TrailKind.Place,
            "Payments", t.Label, null, DateTimeOffset.Now, "/payments?tab=" + tab));
    }

    /// <summary>
    /// Writes the address to match the open tab. Replace rather than push, so the
    /// browser's Back keeps its meaning — it leaves Payments as the history before
    /// entering it left.
    /// </summary>
    private void SyncRoute(string tab)
    {
        // The place changes only under Invoices and Generate run; every
        // other tab owns no place and sheds a place carried from one.
        var place = tab switch
        {
            "generate" => _generationPlace,
            "invoices" => _invoicePlace is { } run
                ? $"invoice={run}" + (_invoiceLeftOut ? "&view=leftout" : string.Empty)
                : null,
            _ => null,
        };
        // Compare with the tab and place the address already carries.
        var routedTab = PaymentsCentreTabs.Item(TabQuery, _tabs).RouteKey;
        // The place is rebuilt from the query values in the same form as above, so both strings
        // can be compared directly.
        var routedPlace = routedTab switch
        {
            "generate" => RoutedGenerationPlace,
            "invoices" => InvoiceQuery is { } routedRun
                ? $"invoice={routedRun}" + (ViewQuery == "leftout" ? "&view=leftout" : string.Empty)
                : null,
            _ => null,
        };
        // When the address already matches, it does not navigate, so a pane that repeats the same
        // place causes no new navigation.
        if (routedTab == tab && routedPlace == place) return;
        // Example: Invoices with run 12 in its left-out view writes
        // /payments?tab=invoices&invoice=12&view=leftout, replacing the current history entry.
        Nav.NavigateTo(place is null ? "/payments?tab=" + tab : "/payments?tab=" + tab + "&" + place,
            replace: true, forceLoad: false);
    }

    /// <summary>The generation place the address carries now.</summary>
    private string? RoutedGenerationPlace =>
        GenerationPane.PlaceOf(RunQuery, PreviewQuery, ViewQuery == "skipped");

    private void OnGenerationPlace(string place)
    {
        _generationPlace = place;
        // The place is always stored, but the address is written only while Generate run is open.
        if (_tab == "generate") SyncRoute(_tab);
    }

    private void OnInvoiceLeftOut(bool leftOut)
    {
        _invoiceLeftOut = leftOut;
        if (_tab == "invoices") SyncRoute(_tab);
    }

    private void OnInvoicePlace(int? run)
    {
        // Moving to a different run leaves the left-out view; reporting the same run keeps it.
        if (run != _invoicePlace) _invoiceLeftOut = false;
        _invoicePlace = run;
        if (_tab == "invoices") SyncRoute(_tab);
    }

    private void OnCount(string key, (int? New, int? Pending) counts)
    {
        // Each report overwrites that tab's previous counts.
        _counts[key] = counts;
        StateHasChanged();
    }

    private void OnPool(DirectCreditPoolDto pool)
    {
        _pool = pool;
        StateHasChanged();
    }

    private void OnQueuePool((int Waiting, decimal Total) pool)
    {
        // Identical figures return at once without a re-render. HasOpen is carried over because
        // the queue does not report it.
        if (_pool.Waiting == pool.Waiting && _pool.Total == pool.Total) return;
        _pool = new DirectCreditPoolDto { Waiting = pool.Waiting, Total = pool.Total, HasOpen = _pool.HasOpen };
        StateHasChanged();
    }

    /// <summary>
    /// Direct credits reloads when its pane next renders with the new Version.
    /// </summary>
    private void OnMoved() => _creditsVersion++;

    /// <summary>
    /// When Direct credits moves a record, the queue reloads to match.
    /// </summary>
    private async Task OnRecordMoved()
    {
        // Nothing reloads if the queue tab has never been opened.
        if (_queue is not null) await _queue.ReloadAsync();
    }

    private async Task OpenInvoiceSetupAsync()
    {
        // The centre's button only asks the pane to open its setup; the pane then reports the open
        // state through SetupChanged.
        if (_invoices is not null) await _invoices.OpenSetupAsync();
    }

    // The header's New direct credit action.
    private async Task OpenDirectCreditAsync()
    {
        try
        {
            // After the API opens the credit, HasOpen is set here so the primary button hides. The
            // version is bumped so the list reloads, and the centre moves to Direct credits, which
            // clears places and closes panes, before the new record opens in the pane.
            var id = await Api.OpenDirectCreditAsync();
            _pool = new DirectCreditPoolDto { Waiting = _pool.Waiting, Total = _pool.Total, HasOpen = true };
            _creditsVersion++;
            SetTab("credits");
            StateHasChanged();
            if (_credits is not null) await _credits.OpenAsync(id);
        }
        catch (Exception e)
        {
            // A failure goes to the meta line, and the tab stays as it was.
            _action = e.ToUserMessage();
            StateHasChanged();
        }
    }

    private void OpenFromFortnight(string route)
    {
        // A route to one of this centre's tabs opens the tab here; any other
        // route navigates.
        var tab = PaymentsCentreTabs.All.FirstOrDefault(t => route.EndsWith("tab=" + t.RouteKey, StringComparison.Ordinal))?.RouteKey;
        // A tab this account may not see is reached by navigating, not by SetTab.
        if (tab is not null && _tabs.Any(t => t.RouteKey == tab))
            SetTab(tab);
        else
            Nav.NavigateTo(route);
    }

    private Task OnPayWeekSaved()
    {
        // Clears any failure message, then reloads the Fortnight pane, or finishes at once if that
        // pane has not been captured.
        _action = null;
        return _fortnightPane?.ReloadAsync() ?? Task.CompletedTask;
    }

    private void OpenClient(int serviceClientId) => Nav.NavigateTo($"/people/{serviceClientId}?tab=funding");

    private void OpenRecord(string route) => Nav.NavigateTo(route);

    /// <summary>
    /// The export menu's fallback item; it gets Export and a delegate that hands over the pending
    /// message and clears it.
    /// </summary>
    private DsExportMenu.Item TabExport => new(
        "The list on this tab",
        DsExportMenu.CentreRun(Export, () => { var m = _action; _action = null; return m; }),
        "CSV file",
        "The open tab's list, as the centre has always exported it");

    private async Task<bool> Export()
    {
        // The open pane builds the export; Fortnight, Rates and a pane not yet captured give null.
        var export = _tab switch
        {
            "queue" => _queue?.BuildExport(),
            "credits" => _credits?.BuildExport(),
            "generate" => _generation?.BuildExport(),
            "invoices" => _invoices?.BuildExport(),
            _ => null,
        };
        // A null export is reported as the tab not showing its list, and Export returns false.
        if (export is null)
        { _action = "Export writes the rows this tab is showing. Go back from the record to the list and export from there."; return false; }
        // Zero rows writes no file.
        if (export.RowCount == 0)
        { _action = "Nothing to export. This tab is showing no rows."; return false; }

        try
        {
            // CsvWriter names the file from the export and today's date and supplies its bytes;
            // IFileOpener saves and opens them as text/csv.
            await Files.OpenAsync(CsvWriter.FileName(export, DateTime.Today), "text/csv", CsvWriter.ToBytes(export));
            // N0 groups digits in the current culture; in an English culture, 1234 rows shows as
            // 1,234.
            _action = $"Exported {export.RowCount:N0} rows — the file has been saved and opened.";
            return true;
        }
        catch (Exception e)
        { _action = e.ToUserMessage(); return false; }
    }
}
