/*
 * A routed page at /agreements shows three panes (templates, clauses, submit) behind a tab bar,
 * with its render tree built by hand. On init it checks sign-in and permissions, works out which
 * tabs and header actions the user gets, picks the starting tab from the query string, then loads
 * the hub counts without waiting for them. A pane is created the first time its tab is chosen and
 * is then only hidden with display:none, so its state survives tab switches. References captured
 * during render let the centre pass header actions and cross-pane requests, such as opening a
 * clause or a document, to the right pane.
 */
using Raldalio.Client;
using Raldalio.Client.Agreements;
using Raldalio.Client.Modules;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Core.Modules;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Agreements;

[Route("/agreements")]
[Layout(typeof(AppLayout))]
public class AgreementsCentre : ComponentBase
{
    [Inject] private IRaldalioApiClient           Api   { get; set; } = null!;
    [Inject] private SessionTrail                 Trail { get; set; } = null!;
    [Inject] private NavigationManager            Nav   { get; set; } = null!;
    [Inject] private AuthFlow                     Auth  { get; set; } = null!;
    [Inject] private IServiceProvider             Provider { get; set; } = null!;

    /// <summary>
    /// Built on first use from the injected provider and cached in _kept, so every count reload
    /// goes through the same instance.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    /// <summary>The tab the centre opens on.</summary>
    [SupplyParameterFromQuery(Name = "tab")]
    public string? TabQuery { get; set; }

    /// <summary>A document to open once the centre has its submit tab.</summary>
    [SupplyParameterFromQuery(Name = "doc")]
    public int? DocQuery { get; set; }

    /// <summary>
    /// _error replaces the whole body with one failure panel; _action holds the message from a
    /// failed header action and also takes over the header's meta line.
    /// </summary>
    private string? _error, _action;
    /// <summary>
    /// Route key of the current tab; "templates" is only the value until OnInitializedAsync picks
    /// the real starting tab.
    /// </summary>
    private string  _tab = "templates";
    /// <summary>
    /// Route keys of tabs chosen at least once; a pane is rendered only once its key is here, and
    /// keys are never removed.
    /// </summary>
    private readonly HashSet<string> _visited = new();
    /// <summary>
    /// Set by reference capture when the pane renders, so these stay null for panes whose tab has
    /// not been visited.
    /// </summary>
    private TemplatesPane? _templates;
    private ClausesPane?   _clauses;
    private SubmitPane?    _submit;
    private bool _canAuthor, _canSend;
    /// <summary>
    /// Starts as every tab and is narrowed to the permitted ones during initialisation.
    /// </summary>
    private IReadOnlyList<AgreementsCentreTabItem> _tabs = AgreementsCentreTabs.All;
    private SaHubCountsDto? _counts;
    /// <summary>
    /// Latest (items, pending) pair each pane has reported, keyed by its route key; a new report
    /// replaces the old one.
    /// </summary>
    private readonly Dictionary<string, (int? Items, int? Pending)> _counted = new();

    private AgreementsCentreTab Tab => AgreementsCentreTabs.Item(_tab).Key;

    /// <summary>
    /// CSS display value for a pane: with _tab "clauses", the clauses pane gets "flex" and the
    /// other two get "none".
    /// </summary>
    private string Show(string key) => _tab == key ? "flex" : "none";

    private string MetaLine => _action ?? AgreementsCentreTabs.MetaLine(Tab, _counts);

    /// <summary>
    /// Rebuilt on every render; the count text comes from _counts, which is null while loading or
    /// after a failed load.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> StripTabs
        => _tabs.Select(t => new DsTabBar.Tab(
                t.RouteKey, t.Label,
                AgreementsCentreTabs.CountText(t.Key, _counts), t.Glyph)).ToList();

    /// <summary>
    /// The sequence numbers are fixed literals so the renderer can match frames between renders;
    /// any new frame needs its own unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "document");
        builder.AddComponentParameter(4, "Title", "Service agreements");
        builder.AddComponentParameter(5, "Meta", MetaLine);
        builder.AddAttribute(6, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<DsExportMenu>(7);
            actions.CloseComponent();
            // Primary yields a (label, title) pair only for tabs that have a create action, and
            // the button appears only to authors.
            if (_canAuthor && AgreementsCentreTabs.Primary(Tab) is { } primary)
            {
                actions.OpenComponent<DsButtonPrimary>(8);
                actions.AddComponentParameter(9, "Size", "band");
                actions.AddComponentParameter(10, "Label", primary.Item1);
                actions.AddComponentParameter(11, "Title", primary.Item2);
                actions.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, CreateAsync));
                actions.CloseComponent();
            }
            // Shown only on the submit tab, to anyone who may author or send.
            if (Tab == AgreementsCentreTab.Submit && (_canAuthor || _canSend))
            {
                actions.OpenComponent<DsButtonControl>(13);
                actions.AddComponentParameter(14, "Label", "Email wording");
                actions.AddComponentParameter(15, "Title", "The subject and message every Send to NASC starts from");
                actions.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, OpenWordingAsync));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\r\n\r\n    ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "centre-strip");
        builder.OpenComponent<DsTabBar>(20);
        builder.AddComponentParameter(21, "Label", "Service agreements centre");
        builder.AddComponentParameter(22, "Tabs", StripTabs);
        builder.AddComponentParameter(23, "Value", _tab);
        builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n\r\n    ");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "centre-body");
        // A failure during initialisation shows this panel in place of all three panes.
        if (_error is string error)
        {
            builder.OpenComponent<DsStateInlineError>(28);
            builder.AddComponentParameter(29, "Title", "The Service agreements centre could not open");
            builder.AddComponentParameter(30, "Message", error);
            builder.CloseComponent();
        }
        else
        {
            if (_visited.Contains("templates"))
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "centre-pane");
                builder.AddAttribute(33, "style", "display:" + Show("templates"));
                builder.OpenComponent<TemplatesPane>(34);
                builder.AddComponentParameter(35, "CanAuthor", _canAuthor);
                // Each pane's lambda tags its report with that pane's route key before it reaches
                // OnCount.
                builder.AddComponentParameter(36, "CountChanged",
                    EventCallback.Factory.Create<(int?, int?)>(this, c => OnCount("templates", c)));
                builder.AddComponentParameter(37, "OnChanged", EventCallback.Factory.Create(this, ReloadCountsAsync));
                builder.AddComponentParameter(38, "OnOpenClause", EventCallback.Factory.Create<int?>(this, OpenClauseAsync));
                builder.AddComponentReferenceCapture(39, r => _templates = (TemplatesPane)r);
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_visited.Contains("clauses"))
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "centre-pane");
                builder.AddAttribute(42, "style", "display:" + Show("clauses"));
                builder.OpenComponent<ClausesPane>(43);
                builder.AddComponentParameter(44, "CanAuthor", _canAuthor);
                builder.AddComponentParameter(45, "CountChanged",
                    EventCallback.Factory.Create<(int?, int?)>(this, c => OnCount("clauses", c)));
                builder.AddComponentParameter(46, "OnChanged", EventCallback.Factory.Create(this, OnClauseChangedAsync));
                builder.AddComponentReferenceCapture(47, r => _clauses = (ClausesPane)r);
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_visited.Contains("submit"))
            {
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "centre-pane");
                builder.AddAttribute(50, "style", "display:" + Show("submit"));
                builder.OpenComponent<SubmitPane>(51);
                builder.AddComponentParameter(52, "CanSend", _canSend);
                builder.AddComponentParameter(53, "CanAuthor", _canAuthor);
                // Bumped after each send, so the pane receives a changed parameter and can
                // refresh.
                builder.AddComponentParameter(54, "Version", _submitVersion);
                builder.AddComponentParameter(55, "CountChanged",
                    EventCallback.Factory.Create<(int?, int?)>(this, c => OnCount("submit", c)));
                builder.AddComponentParameter(56, "OnSent", EventCallback.Factory.Create(this, OnSentAsync));
                builder.AddComponentReferenceCapture(57, r => _submit = (SubmitPane)r);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        // Action failures show below the panes, so the pane the user was working in stays on
        // screen.
        if (!string.IsNullOrEmpty(_action))
        {
            builder.OpenComponent<DsStateInlineError>(58);
            builder.AddComponentParameter(59, "Title", "That did not go through");
            builder.AddComponentParameter(60, "Message", _action);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // A user who is not signed in goes to the root before any permission call is made.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/", false); return; }

        try
        {
            var p = await Api.GetCurrentUserPermissionsAsync();
            var administrator = p.IsAdministrator;

            var dispatcher = ModuleSurfaces.SetOf(p);
            // If no tab would be revealed, the page stops with an error and never sets a tab or
            // loads counts.
            if (!AgreementsCentreTabs.Reveals(administrator, p.HasPermission, dispatcher))
            { _error = "You do not hold any service agreements permission."; return; }

            _canAuthor = administrator || p.HasPermission("AGREEMENTS_AUTHOR");
            // The corners this operator can reach.
            _tabs     = AgreementsCentreTabs.For(administrator, p.HasPermission, dispatcher);
            // Sending to NASC is its own right (AGREEMENTS_SEND).
            _canSend = administrator || p.HasPermission("AGREEMENTS_SEND");
        }
        catch (Exception ex) { _error = ex.ToUserMessage(); return; }

        // The query value is normalised through Item; if that tab is not permitted, for example
        // ?tab=submit for a user without submit access, the first permitted tab is used.
        var wanted = AgreementsCentreTabs.Item(TabQuery).RouteKey;
        SetTab(_tabs.Any(t => t.RouteKey == wanted) ? wanted : _tabs[0].RouteKey);
        // Not awaited, so the first render does not wait for counts; ReloadCountsAsync catches its
        // own failures.
        _ = ReloadCountsAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Opening the requested document once the submit corner has rendered, and only once per document.
        if (DocQuery is not int doc || doc == _openedDoc) return;
        // Runs after every render but waits until the submit tab is active and its pane reference
        // has been captured.
        if (_tab != "submit" || _submit is null) return;
        // Recorded before the await, so a render during OpenAsync does not open the same document
        // a second time.
        _openedDoc = doc;
        await _submit.OpenAsync(doc);
    }
    private int? _openedDoc;

    private async Task ReloadCountsAsync()
    {
        try
        {
            // Loads under a fixed key, stores the result in _counts, and passes StateHasChanged as
            // the re-render callback.
            await Kept.ShowAsync("agreements.counts",
                () => Api.GetAgreementCountsAsync(),
                counts => _counts = counts,
                StateHasChanged);
        }
        catch
        {
            // The bar simply has no numbers rather than an error.
            _counts = null;
        }
        // Renders once more so the bar shows the result, or no numbers after a failure.
        StateHasChanged();
    }

    /// <summary>A clause after it is saved or retired: its number pair on the tab bar, and the templates
    /// reloaded.</summary>
    private async Task OnClauseChangedAsync()
    {
        // Counts are refreshed before the templates pane reloads.
        await ReloadCountsAsync();
        if (_templates is not null) await _templates.ReloadAsync();
    }

    private async Task OnSentAsync()
    {
        _submitVersion++;
        await ReloadCountsAsync();
    }

    /// <summary>Opens the clause a template links to on the clauses tab.</summary>
    private async Task OpenClauseAsync(int? clauseId)
    {
        // A template with no linked clause passes null, which does nothing.
        if (clauseId is not int id) return;
        SetTab("clauses");
        StateHasChanged();
        // On a first visit _clauses is still null here; yielding lets the render create the pane
        // and capture its reference before OpenAsync is called.
        await Task.Yield(); // the pane's own corner has to render before its list can be in it
        if (_clauses is not null) await _clauses.OpenAsync(id);
    }

    /// <summary>
    /// Each switch clears the last action message, marks the tab visited, updates the URL and
    /// records a trail entry pointing back to this tab.
    /// </summary>
    private void SetTab(string tab)
    {
        _tab = tab;
        _action = null;
        _visited.Add(tab);
        SyncRoute(tab);
        var item = AgreementsCentreTabs.Item(tab);
        Trail.Record(new TrailEntry("agreements/" + tab, item.Label, TrailKind.Place,
            "Service agreements", item.Label, null, DateTimeOffset.Now, "/agreements?tab=" + tab));
    }

    private void SyncRoute(string tab)
    {
        // Skips navigating when the query already names this tab; replace keeps tab switches out
        // of browser history.
        if (AgreementsCentreTabs.Item(TabQuery).RouteKey == tab) return;
        Nav.NavigateTo("/agreements?tab=" + tab, replace: true);
    }

    /// <summary>One pane reports its two badge counts: loaded items and what awaits its parties.</summary>
    private void OnCount(string key, (int? Items, int? Pending) counts)
    {
        _counted[key] = counts;
        // Re-renders so the new pair is picked up straight away.
        StateHasChanged();
    }

    /// <summary>The Email wording action on the submit corner: asks the operator for the subject and
    /// message every Send to NASC starts from.</summary>
    private async Task OpenWordingAsync()
    {
        // Does nothing until the submit pane has rendered.
        if (_submit is not null) await _submit.OpenWordingAsync();
    }

    private async Task CreateAsync()
    {
        // Clears the previous failure so a retry starts with no message.
        _action = null;
        try
        {
            // Tabs other than Templates and Clauses start nothing, though counts still reload.
            switch (Tab)
            {
                case AgreementsCentreTab.Templates: if (_templates is not null) await _templates.StartNewAsync(); break;
                case AgreementsCentreTab.Clauses:   _clauses?.StartNew(); break;
            }
            await ReloadCountsAsync();
        }
        catch (Exception ex) { _action = ex.ToUserMessage(); }
        StateHasChanged();
    }

    private int _submitVersion;
}
