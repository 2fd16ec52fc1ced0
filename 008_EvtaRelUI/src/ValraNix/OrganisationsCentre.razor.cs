using Raldalio.Client.ValraNix;
using Raldalio.Application.DTOs.PlatformAdmin;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.ValraNix;

/// <summary>
/// <b>ValraNix → Organisations.</b> Every organisation on the platform, and
/// what each one has been given.
/// </summary>
/// <remarks>
/// <para>
/// It is the platform-side reading of "who has signed up and what have they
/// been given". Opening a row shows the organisation's own record in place of
/// the grid; going back returns to the list.
/// </para>
/// <para>
/// The read is <see cref="IRaldalioApiClient.GetOrganisationsAsync"/>. The
/// grid's mechanics and its load--fail shape are the same as the Assets
/// Database's, deliberately, so a reader moving between the two does not have
/// to learn them twice.
/// </para>
/// </remarks>
[Layout(typeof(AppLayout))]
[Route("/organisations")]
public class OrganisationsCentre : ComponentBase, IDisposable
{
    /// <summary>
    /// Opens sorted by name, A to Z; the grid's own state under its StateKey may take over
    /// afterwards.
    /// </summary>
    private static readonly GridSort _initialSort =
        new("organisation", Descending: false);

    /// <summary>What sits with the grid while it reads; <c>null</c> once the
    /// reading has settled.</summary>
    private GridLoading? _loading = new("Reading the organisations");

    /// <summary>
    /// Why the reading failed, in the words the teller sees; <c>null</c> when
    /// it did not.
    /// </summary>
    private string? _failure;

    /// <summary>
    /// Where the account pill's own freshness sits, so a refresh from the pill
    /// re-reads this grid; held while this page is on screen
    /// and dropped when it leaves.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Every organisation from the last reading. What the search and the
    /// toggles narrow on.
    /// </summary>
    private List<OrganisationRow> _all = [];

    /// <summary>
    /// What the teller typed into the search, or what a selector's link
    /// handed on.
    /// </summary>
    private string _search = string.Empty;

    /// <summary>
    /// What the page was handed on from one of its own selectors, so a change
    /// of link re-runs the search and an ordinary re-render cannot: what the
    /// teller has done since a link names the relation is not lost.
    /// </summary>
    private string? _foundFor;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private ValraNixState Shell { get; set; } = default!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The name one of the selectors looked for (<c>/organisations?find=…</c>),
    /// for this page to search by when it opens; <c>null</c> for the bare path,
    /// so there is no search and the grid starts full.
    /// </summary>
    [SupplyParameterFromQuery(Name = "find")]
    public string? Find { get; set; }

    /// <summary>
    /// The organisation whose record is open in place of the grid;
    /// <c>null</c> shows the grid.
    /// </summary>
    [SupplyParameterFromQuery(Name = "org")]
    public Guid? Org { get; set; }

    /// <summary>
    /// Only the organisations that are suspended.
    /// </summary>
    private bool _suspendedOnly;

    /// <summary>
    /// Only the demonstration organisations.
    /// </summary>
    private bool _demoOnly;

    /// <summary>
    /// Tiles group by the "kind" column; kinds are laid out in this order, Services before
    /// Rostering only.
    /// </summary>
    private static readonly GridTiles<OrganisationRow> _tiles = new()
    {
        Column = "kind",
        Label = "Kind of work",
        Order = ["Services", "Rostering only"],
    };

    private static readonly IReadOnlyList<GridColumn<OrganisationRow>> _columns =
    [
        new GridColumn<OrganisationRow>
        {
            Key = "organisation",
            Label = "Organisation",
            Width = "minmax(200px,1.6fr)",
            Value = r => r.Name,
            Noun = "organisation",
            SortLabels = ("A–Z", "Z–A"),
            Render = r => __ =>
            {
                __.AddMarkupContent(46, "\r\n                ");
                __.OpenElement(47, "span");
                __.AddAttribute(48, "class", "dsg-v");
                __.AddAttribute(49, "title", r.Name);
                __.AddContent(50, r.Name);
                __.CloseElement();
                // Demonstration organisations carry a chip beside the name, so they stay visible
                // without the Demo toggle.
                if (r.IsDemo)
                {
                    __.OpenComponent<DsChip>(51);
                    __.AddComponentParameter(52, "Label", "Demo");
                    __.CloseComponent();
                }
            },
        },
        new GridColumn<OrganisationRow>
        {
            Key = "kind",
            FilterSection = "What",
            Label = "Kind of work",
            Width = "132px",
            Value = r => r.KindOfWork,
            Filter = true,
            Groupable = true,
            AllLabel = "Any kind of work",
            Noun = "kind of work",
        },
        new GridColumn<OrganisationRow>
        {
            Key = "modules",
            Label = "Modules on",
            Width = "104px",
            Align = "end",
            Mono = true,
            Value = r => r.ModulesOn,
            SortValue = r => r.ModulesOnCount,
            SortLabels = ("fewest first", "most first"),
            Noun = "modules on",
        },
        new GridColumn<OrganisationRow>
        {
            Key = "status",
            FilterSection = "What",
            Label = "Status",
            Width = "120px",
            Value = r => r.Status,
            Filter = true,
            Groupable = true,
            AllLabel = "Any status",
            Noun = "status",
            Render = r => __ =>
            {
                __.OpenComponent<DsStatusDot>(53);
                __.AddComponentParameter(54, "Tone", r.StatusTone);
                __.AddComponentParameter(55, "Label", r.Status);
                __.CloseComponent();
            },
        },
        new GridColumn<OrganisationRow>
        {
            Key = "signedin",
            Label = "Signed in, last 24 hours",
            Width = "164px",
            Align = "end",
            Mono = true,
            Value = r => r.SignedIn,
            SortValue = r => r.SignedInCount,
            SortLabels = ("fewest first", "most first"),
            Noun = "people signed in",
        },
        new GridColumn<OrganisationRow>
        {
            Key = "lastchange",
            Label = "Last change",
            Width = "minmax(170px,1fr)",
            Tone = "muted",
            Value = r => r.LastChange,
            SortValue = r => r.LastChangeAt ?? DateTime.MinValue,
            SortLabels = ("oldest first", "newest first"),
            Noun = "last change",
        },
        new GridColumn<OrganisationRow>
        {
            Key = "setup",
            Label = "Set up",
            Width = "116px",
            Mono = true,
            Tone = "muted",
            Value = r => r.SetUp,
            SortValue = r => r.CreatedAt,
            SortLabels = ("oldest first", "newest first"),
            Noun = "set-up date",
        },
    ];

    /// <summary>
    /// The narrowing the grid shows at once. Suspension and the demonstration
    /// organisation are facts a reader reaches for, so they are toggles rather
    /// than sections; each names how many rows it would keep, and being laid
    /// beside the search they are part of the narrowing.
    /// </summary>
    private IReadOnlyList<GridToggle> Toggles =>
    [
        new GridToggle(
            "Suspended",
            _suspendedOnly,
            EventCallback.Factory.Create(this, () => _suspendedOnly = !_suspendedOnly),
            _all.Count(r => r.IsSuspended),
            "Only the organisations that are suspended"),
        new GridToggle(
            "Demo",
            _demoOnly,
            EventCallback.Factory.Create(this, () => _demoOnly = !_demoOnly),
            _all.Count(r => r.IsDemo),
            "Only the demonstration organisations"),
    ];

    /// <summary>
    /// The search and the toggles applied together — the narrowing the grid is
    /// standing on, and the head every reading of it starts from.
    /// </summary>
    private IReadOnlyList<OrganisationRow> Shown =>
        OrganisationRow.Narrow(_all, _search, _suspendedOnly, _demoOnly);

    /// <summary>
    /// The reading's own words, in the reading's own block, with a way to try
    /// again; <c>null</c> while nothing has failed.
    /// </summary>
    private RenderFragment? FailureContent => _failure is { } failure
        ? __ =>
            {
                __.OpenComponent<DsStateInlineError>(37);
                __.AddComponentParameter(38, "Title", "The organisations did not load");
                __.AddComponentParameter(39, "Message", failure);
                __.AddAttribute(40, "ChildContent", (RenderFragment)(__ =>
                    {
                        __.OpenElement(41, "button");
                        __.AddAttribute(42, "class", "pctl");
                        __.AddAttribute(43, "type", "button");
                        // The retry reuses the same load, which resets the reading state and
                        // failure before trying again.
                        __.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                        __.AddContent(45, "Try again");
                        __.CloseElement();
                    }));
                __.CloseComponent();
            }
        : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "building");
        builder.AddComponentParameter(4, "Title", "Organisations");
        builder.AddComponentParameter(5, "Meta", "Every organisation on Raldalio, and the parts of Raldalio each one has");
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "centre-body");

        // An org in the address shows that record instead of the grid; the grid is not built at
        // all, and the loaded rows stay in memory for the way back.
        if (Org is { } tenantId)
        {
            // One organisation's record stands in place of the grid.
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "centre-pane");
            builder.OpenComponent<OrganisationRecord>(11);
            builder.AddComponentParameter(12, "TenantId", tenantId);
            builder.AddComponentParameter(13, "OnBack", EventCallback.Factory.Create(this, BackToList));
            // A change made in the record re-reads the list, so returning to the grid shows the
            // change without a manual refresh.
            builder.AddComponentParameter(14, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Decided on the full list, not the narrowed one: an empty platform and a search that
            // matches nothing get different wording.
            bool none = _all.Count == 0;

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "centre-pane");
            builder.OpenComponent<DsDataGrid<OrganisationRow>>(17);
            builder.AddComponentParameter(18, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(19, "Excel", false);
            builder.AddComponentParameter(20, "StateKey", "valranix.organisations");
            builder.AddComponentParameter(21, "Title", "Organisations");
            builder.AddComponentParameter(22, "Columns", _columns);
            // Recomputed on each render from the full list, so toggling or searching narrows
            // without another read.
            builder.AddComponentParameter(23, "Rows", Shown);
            // Rows are keyed by tenant id, so the grid keeps row identity across re-reads even
            // when names change.
            builder.AddComponentParameter(24, "RowKey", (Func<OrganisationRow, object>)(r => r.TenantId));
            builder.AddComponentParameter(25, "OnRowClick", EventCallback.Factory.Create<OrganisationRow>(this, Open));
            builder.AddComponentParameter(26, "Tiles", _tiles);
            builder.AddComponentParameter(27, "BarToggles", Toggles);
            builder.AddComponentParameter(28, "SearchPlaceholder", "Search organisations by name");
            builder.AddComponentParameter(29, "SearchText", _search);
            builder.AddComponentParameter(30, "OnSearchChanged", EventCallback.Factory.Create<string>(this, Search));
            builder.AddComponentParameter(31, "InitialSort", _initialSort);
            builder.AddComponentParameter(32, "Loading", _loading);
            builder.AddComponentParameter(33, "Failure", FailureContent);
            builder.AddComponentParameter(34, "CountNoun", new GridCountNoun("organisation", "organisations"));
            builder.AddComponentParameter(35, "EmptyTitle", none ? "No organisations" : "Nothing matches");
            builder.AddComponentParameter(36, "EmptyNote", none
                ? "No organisation is on Raldalio yet."
                : "No organisation matches what is chosen. Clear the search or the filters to see them all.");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Each page has its own freshness: ValraNix is this page's page.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        await LoadAsync();
    }

    /// <summary>
    /// Runs on every parameter set, including re-renders from the cascading freshness tracker, so
    /// the guard below is what keeps the teller's search intact.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Only a change of link is a new search; a re-render at the same value
        // must leave the teller's own searching and columns alone.
        if (Find == _foundFor) return;
        _foundFor = Find;

        // A link that drops the find value, or hands on blank text, records the change but leaves
        // the current search as it is rather than clearing it.
        if (!string.IsNullOrWhiteSpace(Find))
        {
            // Trimmed so a link carrying "  Acme " searches the same as "Acme".
            _search = Find.Trim();
        }
    }

    /// <summary>
    /// The pill's refresh arrives from outside this component's own event flow, so the re-render is
    /// asked for explicitly and marshalled through InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Read the organisations. The page keeps its own rows, and the shell is
    /// told what arrived so the account pill reads off the same answer.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = new GridLoading("Reading the organisations");
        // Clearing the old failure first means a retry from the failure block starts clean, and
        // the grid shows the reading state rather than the previous error.
        _failure = null;

        try
        {
            // One reading serves both: this grid keeps its own rows, and the
            // shell is handed the same answer.
            List<OrganisationListItemDto> orgs = await Api.GetOrganisationsAsync();
            // The grid rows are replaced only after the read succeeds; a failed read clears them
            // so the grid shows the failure block rather than stale rows.
            _all = [.. orgs.Select(OrganisationRow.From)];
            // The shell is told only after this page has its rows; on failure it is not told, so
            // it keeps whatever it last read.
            Shell.Read(orgs);
            // Marks the pill fresh only on a successful read; a failure leaves the pill's
            // freshness where it was.
            _freshnessSource?.Loaded();
        }
        catch (Exception exception)
        {
            // An empty list here also makes the empty-state wording below read "No organisations",
            // but the failure block is passed alongside it for the grid to show.
            _all = [];
            _failure = exception.ToUserMessage();
        }
        finally
        {
            // Cleared in every outcome, so the grid never stays in its reading state after a
            // failure.
            _loading = null;
        }
    }

    /// <summary>
    /// A null from the search box is held as empty text, so narrowing never meets a null search.
    /// </summary>
    private void Search(string words) => _search = words ?? string.Empty;

    /// <summary>
    /// Opens the organisation on its own address.
    /// </summary>
    private void Open(OrganisationRow row) =>
        Nav.NavigateTo(OrganisationListRules.OpenAddress(row.TenantId));

    /// <summary>
    /// Back to the list, through its own address rather than the browser's
    /// back stack.
    /// </summary>
    private void BackToList() => Nav.NavigateTo("/organisations");

    /// <summary>
    /// The freshness registration leaves with the page.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
