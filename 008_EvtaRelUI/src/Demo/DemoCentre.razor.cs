/*
 * Shows the Demo centre page: a header whose meta line follows the chosen tab, an optional tab
 * strip, and a body that is an error, a loading state or the pane for the current tab.
 * OnInitializedAsync runs first. It sends a signed-out user home, checks the caller's permissions
 * through the API and picks the opening tab from the tab query value; only then does _loading turn
 * false so a pane can render. Choosing a tab in the strip goes through SetTab, which normalises
 * the key with DemoCentreRules.Pick and rewrites the address without adding a history entry.
 */
using Raldalio.Client;
using Raldalio.Client.Demo;
using Raldalio.Client.Modules;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Demo;

/// <summary>
/// The Demo centre, open only in a demo organisation: the scripted
/// scenarios, and the offline work that will be sent but has not been yet.
///
/// Two tabs, and nothing else.
/// </summary>
[Route("/demo")]
[Layout(typeof(AppLayout))]
public class DemoCentre : ComponentBase
{
    private string _tab = DemoCentreRules.Tabs[0].Key;
    /// <summary>
    /// Starts true so the body shows the loading state until OnInitializedAsync finishes; on the
    /// signed-out path it is never cleared.
    /// </summary>
    private bool _loading = true;
    private string? _failure;

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;

    // The tab to open on, as named in the address.
    [SupplyParameterFromQuery(Name = "tab")]
    public string? TabQuery { get; set; }

    /// <summary>
    /// The strip's tabs, one for each tab the rules name.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> StripTabs
    {
        get
        {
            var tabs = new List<DsTabBar.Tab>();
            // Each rule tab becomes a strip tab with only key and label set and every other option
            // null or false; the list is rebuilt on each render.
            tabs.AddRange(DemoCentreRules.Tabs.Select(t => new DsTabBar.Tab(t.Key, t.Label, null, null, false, false, null, false, false)));
            return tabs.AsReadOnly();
        }
    }

    /// <summary>
    /// Help text of the tab whose key equals _tab, or an empty string when that Help is null.
    /// </summary>
    private string MetaLine => DemoCentreRules.Tabs.FirstOrDefault(t => t.Key == _tab).Help ?? string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "centre dhost demo");
        __builder.OpenComponent<DsCentreHeader>(2);
        __builder.AddComponentParameter(3, "Icon", "star");
        __builder.AddComponentParameter(4, "Title", "Demo");
        __builder.AddComponentParameter(5, "Meta", MetaLine);
        __builder.CloseComponent();
        if (DemoCentreRules.ShowStrip)
        {
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "centre-strip");
            __builder.OpenComponent<DsTabBar>(8);
            __builder.AddComponentParameter(9, "Label", "Demo centre");
            __builder.AddComponentParameter(10, "Tabs", StripTabs);
            __builder.AddComponentParameter(11, "Value", _tab);
            __builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", "centre-body");
        // An error outranks loading, so a refusal or a failed permissions call replaces the body
        // outright.
        if (_failure != null)
        {
            __builder.OpenComponent<DsStateInlineError>(15);
            __builder.AddComponentParameter(16, "Title", "The Demo centre did not open");
            __builder.AddComponentParameter(17, "Message", _failure);
            __builder.CloseComponent();
        }
        else if (_loading)
        {
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "app-pad");
            __builder.OpenComponent<DsStateLoading>(20);
            __builder.AddComponentParameter(21, "Lines", 5);
            __builder.AddComponentParameter(22, "Label", "Opening the Demo centre");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            // Only the keys scenarios and outbox render a pane; any other _tab leaves the body
            // empty.
            switch (_tab)
            {
                case "scenarios":
                    __builder.OpenElement(23, "div");
                    __builder.AddAttribute(24, "class", "centre-pane");
                    __builder.OpenComponent<DemoScenariosPane>(25);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    break;
                case "outbox":
                    __builder.OpenElement(26, "div");
                    __builder.AddAttribute(27, "class", "centre-pane");
                    __builder.OpenComponent<DemoOutboxPane>(28);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    break;
            }
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account the user is sent to the root, and _tab and _loading keep
        // their starting values.
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/", forceLoad: false);
            return;
        }

        // The organisation's own posture decides: an organisation that is not
        // a demo has no business with this page, whatever a saved link says.
        try
        {
            var mine = await Api.GetCurrentUserPermissionsAsync();
            // Refused when the rules do not reveal the centre for this demo flag, administrator
            // status, permission check and module set, or when the caller is a client user,
            // whatever Reveals says.
            if (!DemoCentreRules.Reveals(
                    mine.DemoOn,
                    mine.IsAdministrator,
                    mine.HasPermission,
                    ModuleSurfaces.SetOf(mine))
                || mine.IsClient)
            {
                _failure = "This centre is only in a demo organisation, such as Raldalio Demo.";
            }
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }

        // The tab is picked even after a refusal or failure, from the query value passed through
        // Pick.
        _tab = DemoCentreRules.Pick(TabQuery);
        _loading = false;
    }

    private void SetTab(string key)
    {
        _tab = DemoCentreRules.Pick(key);
        // The first tab keeps the bare /demo address and others carry ?tab=key, so choosing outbox
        // gives /demo?tab=outbox; replace: true swaps the current history entry instead of adding
        // one.
        Nav.NavigateTo(
            _tab == DemoCentreRules.Tabs[0].Key ? "/demo" : $"/demo?tab={_tab}",
            forceLoad: false,
            replace: true);
    }
}
