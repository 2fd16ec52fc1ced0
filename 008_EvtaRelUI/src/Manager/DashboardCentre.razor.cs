using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Dashboards;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The dashboard of cards, shaped by the caller's role. A client gets the client board instead
/// of a managing one.
///
/// The <c>?area</c>, <c>?scope</c>, <c>?journal</c> and <c>?tab</c> query parameters make every
/// spot of it reachable by link as well as by clicking.
/// </summary>
[Route("/dashboard")]
[Layout(typeof(AppLayout))]
public class DashboardCentre : ComponentBase
{
    /// <summary>
    /// The role whose dashboard the centre shows. It stays unset for a client, who has none: the
    /// centre hands them the client board instead of a managing one.
    /// </summary>
    private PersonalDashboard? _page;
    private bool _leads;
    private bool _mayShare;
    private bool _setsDefaults;

    /// <summary>
    /// The dashboard the caller has arranged, or <c>null</c> while it is running on its starter
    /// set. While viewing as someone it is the viewed person's.
    /// </summary>
    private DashboardTabs? _kept;

    /// <summary>
    /// Set once the page's state is resolved, so the board is drawn with its whole state from its
    /// first frame.
    /// </summary>
    private bool _ready;

    /// <summary>
    /// The failure a first dashboard call hit, or <c>null</c>. It is shown in place of the board,
    /// rather than leaving a blank page.
    /// </summary>
    private string? _failure;

    private bool _viewing;
    private bool _client;
    private Func<string, bool> _holds = _ => false;

    [SupplyParameterFromQuery(Name = "area")]
    public string? Area { get; set; }

    [SupplyParameterFromQuery(Name = "scope")]
    public string? Scope { get; set; }

    [SupplyParameterFromQuery(Name = "journal")]
    public int? Journal { get; set; }

    [SupplyParameterFromQuery(Name = "tab")]
    public string? Tab { get; set; }

    [CascadingParameter]
    public PopoutWindowContext? Popped { get; set; }

    [Inject] private ViewAsState ViewAs { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        // With no signed-in account there is nothing to resolve, so the caller goes to the root
        // without any dashboard call being made.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/", replace: false); return; }

        try
        {
            // A client has no managing dashboard to reach: their work reads on the client
            // dashboard instead, which the centre hands them below.
            var me = await Api.GetCurrentUserPermissionsAsync();
            _client = me.IsClient;
            _page = _client ? null : ManagerRules.DashboardFor(me.IsSuperAdmin, me.IsAdministrator, me.RoleRank, me.HasPermission);
            // A caller who is neither a client nor given a dashboard by their rank and rights is
            // sent to the people page, replacing this entry in history so the back button does not
            // return here.
            if (_page is null && !_client) { Nav.NavigateTo("/people", replace: true); return; }

            // An administrator holds every right; anyone else holds the ones granted to them.
            var administrator = me.IsAdministrator;
            // The administrator flag is copied into a local before the lambda, so the rule is
            // captured once at load and does not change if the permissions object later changes.
            _holds = k => administrator || me.HasPermission(k);

            // Leads when an administrator, or when the caller holds no rostered position and is
            // not a client. A client is never a lead unless also an administrator.
            _leads = administrator || (!me.RosteredPosition && !_client);

            _mayShare = ManagerRules.IsGeneralManager(me.IsSuperAdmin, me.RoleRank);
            _viewing = ViewAs.IsActive;
            // Defaults are set only by an administrator who is not viewing as someone else, since
            // viewing as another person makes the board read-only.
            _setsDefaults = administrator && !_viewing;

            // A popout without a tab shows a single card, so it needs no kept arrangement.
            if (Popped is null || Tab is not null)
                try
                {
                    // While viewing as someone, the viewed person's arrangement is loaded instead
                    // of the caller's own, matching what the locked board then shows.
                    _kept = _viewing ? await Api.GetViewedDashboardAsync()
                                     : await Api.GetMyDashboardAsync();
                }
                catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
                {
                    // No arrangement is kept, so the starter set carries it.
                    _kept = null;
                }

            // Set only after every call above has returned, so a failure leaves it false and the
            // render falls through to the error branch instead of drawing a half-resolved board.
            _ready = true;
        }
        catch (Exception ex)
        {
            // Any other failure, including the permissions call, is kept as a user message and
            // shown in place of the board.
            _failure = ex.ToUserMessage();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A popout without a tab shows the role's card on its own.
        if (Popped is not null && Tab is null)
        {
            // When a popout has no tab but no managing role either, as for a client, nothing
            // returns here and the rendering below proceeds as for a full page.
            if (_page is { } role)
            {
                __builder.OpenComponent<RolePageCard>(0);
                __builder.AddComponentParameter(1, "Role", _page);
                __builder.AddComponentParameter(2, "Popped", true);
                __builder.AddComponentParameter(3, "Area", Area);
                __builder.AddComponentParameter(4, "Scope", Scope);
                __builder.AddComponentParameter(5, "Journal", Journal);
                __builder.CloseComponent();
                return;
            }
        }

        // Nothing but a failure is drawn until the page's state is resolved, so the first frame
        // of the board is its whole state.
        if (_ready && _page is { } managing)
        {
            // The managing and client boards use separate sequence numbers, so Blazor treats them
            // as distinct components and does not reuse one for the other.
            __builder.OpenComponent<DashboardBoard>(6);
            __builder.AddComponentParameter(7, "Role", _page);
            __builder.AddComponentParameter(8, "Holds", _holds);
            __builder.AddComponentParameter(9, "Leads", _leads);
            __builder.AddComponentParameter(10, "MayShare", _mayShare);
            __builder.AddComponentParameter(11, "Kept", _kept);
            __builder.AddComponentParameter(12, "Tab", Tab);
            // Alone is true whenever this is drawn in a popout, which here means a popout that
            // names a tab.
            __builder.AddComponentParameter(13, "Alone", Popped is not null);
            __builder.AddComponentParameter(14, "Locked", _viewing);
            __builder.AddComponentParameter(15, "SetsDefaults", _setsDefaults);
            __builder.AddComponentParameter(16, "Area", Area);
            __builder.AddComponentParameter(17, "Scope", Scope);
            __builder.AddComponentParameter(18, "Journal", Journal);
            __builder.CloseComponent();
        }
        else if (_ready && _client)
        {
            __builder.OpenComponent<DashboardBoard>(19);
            // The client board is given no role and no lead, share or defaults flags; Client marks
            // it as the client variant.
            __builder.AddComponentParameter(20, "Role", (PersonalDashboard?)null);
            __builder.AddComponentParameter(21, "Client", true);
            __builder.AddComponentParameter(22, "Holds", _holds);
            __builder.AddComponentParameter(23, "Kept", _kept);
            __builder.AddComponentParameter(24, "Tab", Tab);
            __builder.AddComponentParameter(25, "Alone", Popped is not null);
            __builder.AddComponentParameter(26, "Locked", _viewing);
            __builder.CloseComponent();
        }
        else if (_failure is { } failure)
        {
            // Drawn only when neither board is ready, so a load error takes the board's place
            // rather than sitting beside it.
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "centre dhost");
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "centre-body");
            __builder.OpenComponent<DsStateInlineError>(31);
            __builder.AddComponentParameter(32, "Title", "The dashboard did not load");
            __builder.AddComponentParameter(33, "Message", failure);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}

/// <summary>
/// The edit control the bands carry when the board's header is not shown: the board's own
/// buttons, the default-dashboards and request-a-card actions when offered, and the arrange
/// button last.
/// </summary>
public class DashboardEditButton : ComponentBase
{
    [CascadingParameter] public DashboardBoardHost? Host { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var host = Host;
        // Nothing is drawn when there is no host or when the board's header is shown, since the
        // header then carries these controls itself.
        if (host is null || host.HeaderShown) return;

        // The board's own buttons come first, ahead of the optional actions, so the arrange button
        // always ends the strip.
        __builder.AddContent(0, host.Buttons);

        // Each action is offered only when the host supplies its handler; a null handler leaves
        // its button out entirely.
        if (host.Defaults is { } defaults)
        {
            __builder.OpenComponent<DsButtonControl>(1);
            __builder.AddComponentParameter(2, "Label", "Default dashboards");
            __builder.AddComponentParameter(3, "data-tour", "dashboard-defaults");
            __builder.AddComponentParameter(4, "Title", "Set the dashboard each position and band opens on until its people arrange their own");
            __builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, defaults));
            __builder.CloseComponent();
        }

        if (host.RequestCard is { } requestCard)
        {
            __builder.OpenComponent<DsButtonControl>(6);
            __builder.AddComponentParameter(7, "Icon", "feedback");
            __builder.AddComponentParameter(8, "Label", "Request a card");
            __builder.AddComponentParameter(9, "Title", "Tell us about a card you would like, or one that does not do what you need");
            __builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, requestCard));
            __builder.AddComponentParameter(11, "data-tour", "dashboard-request-card");
            __builder.CloseComponent();
        }

        if (host.Arrange is { } arrange)
        {
            __builder.OpenComponent<DsButtonPrimary>(12);
            __builder.AddComponentParameter(13, "Size", "band");
            __builder.AddComponentParameter(14, "Label", "Edit dashboard");
            __builder.AddComponentParameter(15, "Title", "Arrange this dashboard: add, size and move cards");
            __builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, arrange));
            __builder.AddComponentParameter(17, "data-tour", "dashboard-edit");
            __builder.CloseComponent();
        }
    }
}
