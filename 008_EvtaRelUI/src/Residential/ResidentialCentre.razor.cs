using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using static Raldalio.Client.Residential.ResidentialCentreRules;

namespace EvtaRel.UI.Residential;

/// <summary>The Residential centre. The houses, in their sites, and what needs
/// doing across them. Selecting a house goes to the record behind it.</summary>
[Route("/residential")]
[Layout(typeof(EvtaRel.UI.Shell.AppLayout))]
public partial class ResidentialCentre : ComponentBase, IDisposable
{
    private FreshnessSource? _freshnessSource;
    [SupplyParameterFromQuery(Name = "in")] public string? InQuery { get; set; }
    [SupplyParameterFromQuery(Name = "brief")] public int? BriefQuery { get; set; }
    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Stops the freshness callback from reloading a page that is gone.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
    [Inject] private PharmacyRequestsWaiting PharmacyWaiting { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    private void SetTab(string key)
    {
        // Called before _tab changes, so the tracker gets both the old tab and the new one.
        NavigationTracker.TabShown(Provider, "/residential", _tab, key);
        _tab = key;
    }
    [Inject] private LastRead Last { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;

    private HousesCentreDto? _centre;
    private string? _failure;
    private string _tab = "sites";

    /// <summary>The query part that marks a page as opened from this centre.</summary>
    public const string Inside = "in=1";

    /// <summary>This centre, opened from a page inside it.</summary>
    public const string CentreUrl = "/residential?in=1";

    /// <summary>The house's own page, opened on a tab and pane when given, and marked
    /// as opened from the centre unless told otherwise.</summary>
    public static string HouseUrl(int id, string? tab = null, string? pane = null, bool inside = true)
        => $"/residential/{id}?{string.Join("&", new[] { tab is null ? null : $"tab={tab}",
            tab is null || pane is null ? null : $"pane={Uri.EscapeDataString(pane)}", inside ? Inside : null }
            .Where(x => x is not null))}".TrimEnd('?');

    /// <summary>A site's own page.</summary>
    public static string SiteUrl(int id, bool inside = true) =>
        $"/residential/site/{id}" + (inside ? "?in=1" : "");

    protected override async Task OnInitializedAsync()
    {
        // With no account, the page leaves before any load or freshness registration.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/"); return; }
        // ??= registers once. The callback can run outside the render context, so StateHasChanged
        // goes through InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        await LoadAsync();

        if (BriefQuery is { } brief)
        {
            // A briefing link to a house on the list opens that house.
            var row = _centre?.Houses.FirstOrDefault(h => h.Id == brief);
            // replace: true keeps the redirect out of history, so Back does not land here and
            // redirect again. The inside mark follows the incoming in=1.
            if (row is not null) { Nav.NavigateTo(HouseUrl(brief, inside: InQuery == "1"), replace: true); return; }
        }

        // One house, nothing else to do here: the house's own page is the whole of it,
        // and the list would only show the way from that page back to itself.
        if (_centre is { Houses.Count: 1, Viewer.CanCreateOrClose: false, Attention.Count: 0 } c)
        {
            // Not marked inside, because there is no list to return to. Replacing the entry means
            // Back leaves the page.
            Nav.NavigateTo(HouseUrl(c.Houses[0].Id, inside: false), replace: true);
            return;
        }
        // ?tab=attention and ?tab=pharmacies open the list on that tab; the pharmacies
        // tab only for a role that sees it.
        _tab = TabQuery == "attention" ? "attention"
            : TabQuery == "pharmacies" && (_centre?.Viewer.CanSeePharmacies ?? false) ? "pharmacies" : "sites";

        // Optional, so never fatal.
        await LoadEntryAsync();
    }

    /// <summary>The entry briefing, read only when the briefing is on. A failure leaves
    /// it out rather than failing the page.</summary>
    private async Task LoadEntryAsync()
    {
        // A null centre or a briefing that is off skips the call, so _entry stays null and the
        // brief column is left out.
        if (_centre is null || _centre.Briefing == HouseBriefingMode.Off) return;
        try { _entry = await Api.GetEntryBriefingAsync(); }
        catch (Exception) { _entry = null; }
    }

    private EntryBriefingDto? _entry;
    private bool Gated => _centre is { Briefing: HouseBriefingMode.Gated };

    /// <summary>Shows the last list held while the latest loads; a failure over a held
    /// list is not shown.</summary>
    private async Task LoadAsync()
    {
        _failure = null;
        var held = false;
        // Only the first load, with nothing on screen yet, takes the held list. A reload keeps
        // what is already shown.
        if (_centre is null && Last.Get<HousesCentreDto>("residential.houses") is { } last)
        {
            held = true;
            _centre = last;
        }
        try
        {
            _centre = await Api.GetHousesCentreAsync();
            // The pharmacy count for the tab strip.
            await LoadPharmacyWaitingAsync();
            // Kept only after the centre and the pharmacy count have both loaded. A failure in
            // either skips the keep and Loaded, so the held list is always the last full success.
            Last.Keep("residential.houses", _centre);
            _freshnessSource?.Loaded();
        }
        catch (Exception) when (held) { /* the held list stays */ }
        catch (Exception e)
        {
            // With nothing on screen, the failure replaces the page. Over a list already loaded,
            // it shows as a status line above that list.
            if (_centre is null) _failure = e.ToUserMessage();
            else _action = e.ToUserMessage();
        }
    }

    /// <summary>The pharmacy requests count, only for a role that sees the pharmacies tab.</summary>
    private async Task LoadPharmacyWaitingAsync()
    {
        // != true also covers a null centre, so no count is fetched before the centre loads.
        if (_centre?.Viewer.CanSeePharmacies != true) return;
        await PharmacyWaiting.RefreshAsync(Api, false);
    }

    private void OpenAttention(HouseAttentionDto r) =>
        Nav.NavigateTo(HouseUrl(r.HouseId, r.Tab, r.Pane));

    /// <summary>A row with a house opens the house; a site row without one opens the site.</summary>
    private void SiteRowClicked(SiteListRow r)
    {
        // A row with both ids opens the house, not the site.
        if (r.HouseId is { } h) { Nav.NavigateTo(HouseUrl(h)); return; }
        if (r.SiteId is { } site) Nav.NavigateTo(SiteUrl(site));
    }

    private async Task CreatedAsync((string Message, int? HouseId) result)
    {
        // Taken before clearing, because clearing _drawer closes the drawer and loses which flow
        // finished.
        var flow = _drawer;
        _drawer = null;
        // A new site opens the site, unless the house was added on a site of its own;
        // otherwise the house, or the list read again.
        if (flow == "site.create" && result.Message != "House added, on a site of its own"
            && result.HouseId is { } sHouse) { Nav.NavigateTo(SiteUrl(sHouse)); return; }
        if (result.HouseId is { } house) Nav.NavigateTo(HouseUrl(house));
        else { _action = result.Message; await LoadAsync(); }
    }

    /// <summary>
    /// Only the viewer and the dates are filled. The drawer starts from an empty house.
    /// </summary>
    private static HouseDto Blank(HousesCentreDto c) =>
        new() { Viewer = c.Viewer, Today = c.Today, Now = c.Now };
}
