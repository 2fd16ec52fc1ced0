using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Client;
using Raldalio.Client.Teams;
using Raldalio.Core.Agreements;
using Raldalio.Core.StaffReviews;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>
/// Support manager dashboard — one roster row per support manager in the selected team
/// scope, shown as a chart or a grid, with the Totals cards of that scope above it.
/// </summary>
public class GmDashboard : ComponentBase, IDisposable
{
    /// <summary>Registration with the cascaded freshness tracker, so a save elsewhere reloads
    /// this dashboard.</summary>
    private FreshnessSource _freshnessSource;

    /// <summary>Team scope — the one record the whole dashboard reads.</summary>
    private readonly TeamScopeState _scope = new();
    private KeptLoad _keptScope;

    private ManagerDashboardDto _data;
    private GridLoading _loading;
    private string _failure;

    /// <summary>The open row's drill — its sections of outstanding work; null while the drawer
    /// is closed.</summary>
    private GmDrill _drill;

    // === Dashboard areas — ?area=managers|funding|reviews =============================
    // One instance renders whichever area the route names, so each area pops out as its own
    // page with the same team scope carried along. No area = the whole dashboard.
    private const string AreaManagers = "managers";
    private const string AreaFunding = "funding";
    private const string AreaReviews = "reviews";

    /// <summary>The Totals card row, kept so the cards switch can choose its layout.</summary>
    private DashCardRow _cardRow;

    /// <summary>Staff review rows — fetched once, because the figure, the drill and the area
    /// must agree. <c>null</c> means this caller may not view all staff reviews, so the
    /// dashboard simply has no such figure.</summary>
    private List<StaffReviewDueRowDto> _reviews;

    /// <summary>Show the staff-review grid in place of the support managers.</summary>
    private bool _staffView;

    /// <summary>Whether the reviews request has finished, so the reviews area can tell loading
    /// (false → skeleton) from unavailable (true with no rows → the error state).</summary>
    private bool _reviewsRead;

    /// <summary>The staff-reviews read: the rows and the period term they are worded in.</summary>
    private sealed record ReviewsRead(List<StaffReviewDueRowDto> Rows, StaffPeriodTerm Term = default);

    private KeptLoad _kept;
    private KeptLoad _keptReviews;

    /// <summary>Show the clients-overspending board in place of the support managers.</summary>
    private bool _fund;

    private List<GridColumn<GmRosterRow>> _columns = new();

    private string _section = "overdue";

    private string _cardsChoice = "auto";

    private StaffPeriodTerm _reviewsTerm = StaffPeriodWords.Seed;

    private static readonly GridSort _initialSort = new("overdue", true);

    private static readonly IReadOnlyList<DsSegment.Option> ViewOptions =
    [
        new DsSegment.Option("chart", "Chart", null, "Show the support managers as a chart", false),
        new DsSegment.Option("grid", "Grid", null, "Show the support managers as a table", false),
    ];

    [Inject]
    private PersonalPreferences Prefs { get; set; }

    [Inject]
    private IRecordPopout Popout { get; set; }

    [Inject]
    private GridViewStates Views { get; set; }

    [Inject]
    private ViewAsState ViewAs { get; set; }

    [Inject]
    private IRaldalioApiClient Api { get; set; }

    [Inject]
    private NavigationManager Nav { get; set; }

    [Inject]
    private AuthFlow Auth { get; set; }

    [Inject]
    private IServiceProvider Provider { get; set; }

    [CascadingParameter]
    public FreshnessTracker Freshness { get; set; }

    /// <summary>The area this instance renders — null on the whole dashboard.</summary>
    [Parameter]
    public string Area { get; set; }

    /// <summary>Key of the one Totals card to render on its own; null renders the whole
    /// dashboard.</summary>
    [Parameter]
    public string Figure { get; set; }

    /// <summary>The label shown on the single figure card.</summary>
    [Parameter]
    public string FigureLabel { get; set; } = "";

    /// <summary>Whether the single figure card is shown wide.</summary>
    [Parameter]
    public bool FigureWide { get; set; }

    /// <summary>Raised when the single figure card is opened.</summary>
    [Parameter]
    public EventCallback OnFigureOpen { get; set; }

    /// <summary>Comma-separated scope keys from the popout's arguments — used once, on load.</summary>
    [Parameter]
    public string InitialScope { get; set; }

    /// <summary>Whether this is the plain dashboard page rather than one of its areas.</summary>
    private bool Whole => Area is null;

    /// <summary>Hosted inside another page — the host element is marked when it shows one area.</summary>
    [CascadingParameter(Name = "DashAreaHosted")]
    public bool Hosted { get; set; }

    /// <summary>The client rows in the current team scope.</summary>
    private IReadOnlyList<ManagerClientFactsDto> InScope =>
        _data is null ? Array.Empty<ManagerClientFactsDto>() : GmDashboardFigures.InScope(_data.Clients, _scope.Scope);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A figure key renders only that one Totals card and returns early; the header, body and
        // drawer are skipped. A key with no matching card passes a null Card.
        if (Figure is { } figure)
        {
            builder.OpenComponent<DashFigureCard>(0);
            builder.AddComponentParameter(1, "Card", Cards.FirstOrDefault(c => c.Key == figure));
            builder.AddComponentParameter(2, "Label", FigureLabel);
            builder.AddComponentParameter(3, "Wide", FigureWide);
            builder.AddComponentParameter(4, "Loading", _loading is not null);
            builder.AddComponentParameter(5, "OnOpen", EventCallback.Factory.Create(this, OnFigureOpen));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "centre dhost");
        // The hosted marker is set only when another page hosts a single area; the whole dashboard
        // never carries it, and a null value leaves the attribute out.
        builder.AddAttribute(8, "data-hosted", Hosted && !Whole ? "1" : null);

        if (Whole || Area == AreaManagers)
        {
            RenderFragment actions = b =>
            {
                if (Whole)
                {
                    b.OpenComponent<DashboardEditButton>(15);
                    b.CloseComponent();
                }
                b.OpenComponent<DsExportMenu>(16);
                b.CloseComponent();
                if (_data is not null && Whole)
                {
                    b.OpenComponent<DashCardsSwitch>(17);
                    b.AddComponentParameter(18, "Choice", _cardsChoice);
                    b.AddComponentParameter(19, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseCards));
                    b.CloseComponent();
                }
                // Before data arrives the roster is assumed shown, so the chart/grid switch is
                // present from the first render.
                if (_data?.ShowsRoster ?? true)
                {
                    b.OpenComponent<DsSegment>(20);
                    b.AddComponentParameter(21, "Options", ViewOptions);
                    // While the overspending board is open neither view is lit, because the body
                    // shows neither.
                    b.AddComponentParameter(22, "Value", _fund ? null : _chart ? "chart" : "grid");
                    b.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetView(v == "chart")));
                    b.AddComponentParameter(24, "AriaLabel", "Show support managers as");
                    b.CloseComponent();
                }
                // Only one pop-out button appears in the header: the staff-reviews area while
                // reviews are showing, else the support managers area.
                if (Whole && !_fund && Popout.CanPopOut && (StaffShowing || (_data?.ShowsRoster ?? true)))
                {
                    b.AddContent(25, StaffShowing
                        ? PopButton(AreaReviews, "staff reviews by support manager")
                        : PopButton(AreaManagers, "the support managers"));
                }
                b.OpenComponent<DsMenuTeamScope>(26);
                b.AddComponentParameter(27, "Teams", _scope.Teams);
                b.AddComponentParameter(28, "Value", _scope.Selected);
                b.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<IReadOnlyList<string>>(this, ApplyScope));
                b.AddComponentParameter(30, "AllCount", _scope.Headcount);
                b.AddComponentParameter(31, "CanSeeAll", _scope.CanSeeAll);
                b.AddComponentParameter(32, "Note", _scope.Note);
                b.CloseComponent();
            };

            builder.OpenComponent<DsCentreHeader>(9);
            builder.AddComponentParameter(10, "Class", "gm-head");
            builder.AddComponentParameter(11, "Icon", "dashboard");
            builder.AddComponentParameter(12, "Title", "Dashboard");
            builder.AddComponentParameter(13, "Meta", GmDashboardFigures.MetaLine(_scope.Label("Everyone")));
            builder.AddComponentParameter(14, "Actions", actions);
            builder.CloseComponent();
        }

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "centre-body gm-body dcr-body");

        if (Whole)
        {
            builder.OpenComponent<CriticalIncidents>(35);
            builder.CloseComponent();
        }

        if (_data is not null && Whole)
        {
            builder.OpenComponent<DashCardRow>(36);
            builder.AddComponentParameter(37, "Cards", Cards);
            builder.AddComponentParameter(38, "Label", "Totals for this scope");
            builder.AddComponentParameter(39, "Changed", EventCallback.Factory.Create(this, StateHasChanged));
            builder.AddComponentParameter(40, "ChoiceChanged", EventCallback.Factory.Create<string>(this, c => _cardsChoice = c));
            builder.AddComponentReferenceCapture(41, value => _cardRow = (DashCardRow)value);
            builder.CloseComponent();
        }

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "gm-main");

        // The funding area always shows the overspending board, with no back button because there
        // is no roster in that window to go back to.
        if (Area == AreaFunding)
        {
            builder.OpenComponent<GmOverFunding>(44);
            builder.AddComponentParameter(45, "Rows", OverFundingInScope);
            builder.AddComponentParameter(46, "Managers", Managers);
            builder.AddComponentParameter(47, "ScopeLabel", _scope.Label("Everyone"));
            builder.CloseComponent();
        }
        else if (_fund)
        {
            RenderFragment fundActions = b =>
            {
                if (Popout.CanPopOut)
                    b.AddContent(54, PopButton(AreaFunding, "clients overspending"));
            };

            builder.OpenComponent<GmOverFunding>(48);
            builder.AddComponentParameter(49, "Rows", OverFundingInScope);
            builder.AddComponentParameter(50, "Managers", Managers);
            builder.AddComponentParameter(51, "ScopeLabel", _scope.Label("Everyone"));
            builder.AddComponentParameter(52, "OnBack", EventCallback.Factory.Create(this, () => _fund = false));
            builder.AddComponentParameter(53, "Actions", fundActions);
            builder.CloseComponent();
        }
        else if (_staffView && ReviewsInScope is { } reviews)
        {
            var drillKey = _drill?.Key;
            builder.OpenComponent<GmStaffReviews>(55);
            builder.AddComponentParameter(56, "Rows", GmStaffReviewFigures.Rows(reviews, Today));
            builder.AddComponentParameter(57, "ScopeLabel", _scope.Label("Everyone"));
            // Staff-review drill keys carry a "staff:" prefix that the reviews grid does not use,
            // so the six characters are stripped before the key is matched against its rows; any
            // other drill key selects nothing there.
            builder.AddComponentParameter(58, "SelectedKey", drillKey != null && drillKey.StartsWith("staff:") ? drillKey.Substring(6) : null);
            builder.AddComponentParameter(59, "OnRow", EventCallback.Factory.Create<GmReviewRow>(this, OpenReviewDrill));
            builder.AddComponentParameter(60, "OnBack", EventCallback.Factory.Create(this, BackFromReviews));
            builder.AddComponentParameter(61, "Term", _reviewsTerm);
            builder.CloseComponent();
        }
        else if (Area == AreaReviews)
        {
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "gm-grid");
            if (_reviewsRead)
            {
                builder.OpenComponent<DsStateInlineError>(64);
                builder.AddComponentParameter(65, "Title", "Staff reviews did not load");
                builder.AddComponentParameter(66, "Message", "Close this window and pop it out again from the dashboard.");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsStateLoading>(67);
                builder.AddComponentParameter(68, "Lines", 6);
                builder.AddComponentParameter(69, "Label", "Reading staff reviews");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        else if (_data?.ShowsRoster ?? true)
        {
            if (_chart)
            {
                builder.OpenComponent<GmRosterChart>(70);
                builder.AddComponentParameter(71, "Bars", Chart);
                builder.AddComponentParameter(72, "SelectedKey", _drill?.Key);
                builder.AddComponentParameter(73, "OnBar", EventCallback.Factory.Create<GmChartBar>(this, OpenChartBar));
                builder.AddComponentParameter(74, "OnSegment", EventCallback.Factory.Create<(GmChartBar, GmChartSegment)>(this, OpenChartSegment));
                builder.AddComponentParameter(75, "Loading", _loading);
                builder.AddComponentParameter(76, "Failure", FailureContent);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "gm-grid");
                builder.OpenComponent<DsDataGrid<GmRosterRow>>(79);
                builder.AddComponentParameter(80, "StateKey", "manager.dashboard.roster");
                builder.AddComponentParameter(81, "Columns", _columns);
                builder.AddComponentParameter(82, "Rows", Roster);
                builder.AddComponentParameter(83, "ShowTitle", true);
                builder.AddComponentParameter(84, "Title", "Support managers");
                builder.AddComponentParameter(85, "Searchable", false);
                builder.AddComponentParameter(86, "InitialSort", _initialSort);
                builder.AddComponentParameter(87, "RowKey", new Func<GmRosterRow, object>(r => r.Key));
                builder.AddComponentParameter(88, "SelectedKey", _drill?.Key);
                builder.AddComponentParameter(89, "OnRowClick", EventCallback.Factory.Create<GmRosterRow>(this, OpenDrill));
                builder.AddComponentParameter(90, "Loading", _loading);
                builder.AddComponentParameter(91, "Note", "The work your teams are carrying, most overdue first. Due and Overdue measure each client's assessment against the fortnight it has to be done in — from the referral, or the two weeks before a service authorisation ends — and until it is, the service agreement cannot be signed. Submitted to you is the opposite state: the work is finished and waiting on your approval. Yours is here rather than in a list of its own because a slow approval holds up their work, not yours. Not published, Not signed and To finalise are the agreements in progress by step, with the oldest's days there. A row opens that support manager's own clients: which assessments are overdue, which are still due, and whose agreement is waiting at which step.");
                builder.AddComponentParameter(92, "TotalNote", "support managers");
                builder.AddComponentParameter(93, "EmptyTitle", "No support managers in this scope");
                builder.AddComponentParameter(94, "EmptyNote", "Narrow or widen the team scope above.");
                builder.AddComponentParameter(95, "Failure", FailureContent);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        // The aside is kept off while viewing as someone else.
        if (Whole && !ViewAs.IsActive)
        {
            builder.OpenComponent<DashboardAside>(96);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        RenderFragment body = b =>
        {
            // The drawer is always rendered, so both its body and its foot draw nothing while no
            // drill is open.
            if (_drill is not { } drill) return;
            if (drill.Sections.Count > 0)
            {
                b.OpenElement(106, "div");
                b.AddAttribute(107, "class", "gmd-cards");
                b.AddAttribute(108, "role", "group");
                b.AddAttribute(109, "aria-label", "What is outstanding");
                foreach (var card in drill.Sections)
                {
                    b.OpenElement(110, "button");
                    b.AddAttribute(111, "class", "gmd-card");
                    b.AddAttribute(112, "type", "button");
                    // Exactly one card is pressed: the chosen section when the drill has it, else
                    // the first.
                    b.AddAttribute(113, "aria-pressed", card.Key == Section(drill) ? "true" : "false");
                    b.AddAttribute(114, "title", "Show " + card.Label.ToLowerInvariant());
                    // Choosing a card only changes the remembered section key; the drawer redraws
                    // on the event.
                    b.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _section = card.Key));
                    b.OpenElement(116, "span");
                    b.AddAttribute(117, "class", "gmd-card-n");
                    b.AddContent(118, card.Rows.Count.ToString("N0"));
                    b.CloseElement();
                    b.OpenElement(120, "span");
                    b.AddAttribute(121, "class", "gmd-card-l");
                    b.AddContent(122, card.Label);
                    b.CloseElement();
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.OpenElement(123, "div");
            b.AddAttribute(124, "class", "gmd-body");
            // No section is showing only when the drill has no sections at all, and then its empty
            // note is shown.
            if (Showing(drill) is { } section)
            {
                b.OpenElement(125, "span");
                b.AddAttribute(126, "class", "gmd-note");
                b.AddContent(127, section.Note);
                b.CloseElement();
                foreach (var line in section.Rows)
                {
                    b.OpenElement(128, "a");
                    b.AddAttribute(129, "class", "gmd-row");
                    b.AddAttribute(130, "href", line.Route);
                    b.AddAttribute(131, "data-late", line.Late ? "1" : null);
                    b.AddAttribute(132, "title", line.Title);
                    b.OpenElement(133, "span");
                    b.AddAttribute(134, "class", "gmd-row-n");
                    b.AddContent(135, line.Name);
                    b.CloseElement();
                    b.OpenElement(137, "span");
                    b.AddAttribute(138, "class", "gmd-row-s");
                    b.AddContent(139, line.Line);
                    b.CloseElement();
                    b.CloseElement();
                }
            }
            else
            {
                b.OpenElement(140, "span");
                b.AddAttribute(141, "class", "gmd-note");
                b.AddContent(142, drill.EmptyNote);
                b.CloseElement();
            }
            b.CloseElement();
        };

        RenderFragment foot = b =>
        {
            if (_drill is not { } drill) return;
            b.OpenElement(144, "div");
            b.AddAttribute(145, "class", "dfoot gmd-foot");
            b.OpenElement(146, "button");
            b.AddAttribute(147, "type", "button");
            b.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCaseload));
            b.AddContent(149, FootLabel(drill));
            b.CloseElement();
            b.CloseElement();
        };

        builder.OpenComponent<DsDrawer>(98);
        builder.AddComponentParameter(99, "Open", _drill is not null);
        builder.AddComponentParameter(100, "OnClose", EventCallback.Factory.Create(this, CloseDrill));
        builder.AddComponentParameter(101, "Kicker", "Support manager");
        builder.AddComponentParameter(102, "Title", _drill?.SupportManager ?? "Support manager");
        builder.AddComponentParameter(103, "Subtitle", _drill?.Sub);
        builder.AddComponentParameter(104, "Class", "gmd");
        builder.AddComponentParameter(105, "Body", body);
        builder.AddComponentParameter(143, "Foot", foot);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>Open one area in its own window on the SAME record — the scope rides the URL, so
    /// the popped view opens exactly what this one shows instead of starting from Everyone.</summary>
    private void PopOut(string area)
    {
        var title = area switch
        {
            AreaFunding => "Clients overspending",
            AreaReviews => "Staff reviews by support manager",
            _ => "Support managers",
        };
        var scope = _scope.Label("Everyone");
        var teams = string.Join(",", _scope.Selected);
        // The scope parameter is left out when no team is selected, so the popped window opens on
        // Everyone, as this one does. The keys are joined with commas to match how InitialScope
        // splits them.
        Popout.OpenPage($"/dashboard?area={area}{(teams.Length > 0 ? "&scope=" + Uri.EscapeDataString(teams) : "")}", $"{title} · {scope}");
    }

    /// <summary>The button that opens one area in its own window.</summary>
    private RenderFragment PopButton(string area, string what) => b =>
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "class", "gm-pop");
        b.AddAttribute(2, "type", "button");
        b.AddAttribute(3, "title", $"Open {what} in its own window");
        b.AddAttribute(4, "aria-label", $"Open {what} in its own window");
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopOut(area)));
        b.OpenComponent<DsStrokeIcon>(6);
        b.AddComponentParameter(7, "Kind", "popout");
        b.AddComponentParameter(8, "Size", "15px");
        b.CloseComponent();
        b.CloseElement();
    };

    /// <summary>Picks the Totals cards layout through the card row.</summary>
    private Task ChooseCards(string choice) =>
        _cardRow?.ChooseAsync(choice) ?? Task.CompletedTask;

    /// <summary>The Totals under the heading — this dashboard's tiles, built fresh on each read.
    /// The service-mix card is added only where the dashboard shows the roster.</summary>
    private IReadOnlyList<DashCard> Cards
    {
        get
        {
            // The reviews and overspending tiles become toggles that light while their board is
            // open; every other tile links to its route.
            var cards = Tiles.Select(tile => tile.Key == AreaReviews
                ? new DashCard
                {
                    Key = tile.Key, Number = tile.Number.ToString("N0"), Label = tile.Label,
                    Sub = tile.Sub, Warn = tile.Warn, Title = _staffView ? "Back to the support managers" : tile.Title,
                    Selected = _staffView, Open = ToggleStaffReviews,
                }
                : tile.Key == "overfunding"
                    ? new DashCard
                    {
                        Key = tile.Key, Number = tile.Number.ToString("N0"), Label = tile.Label,
                        Sub = tile.Sub, Warn = tile.Warn, Title = _fund ? "Back to the support managers" : tile.Title,
                        Selected = _fund, Open = ToggleFunding,
                    }
                    : new DashCard { Key = tile.Key, Number = tile.Number.ToString("N0"), Label = tile.Label, Sub = tile.Sub, Warn = tile.Warn, Title = tile.Title, Href = tile.Route }).ToList();

            // Here, with no data, the service mix is left out, whereas elsewhere a missing roster
            // flag counts as shown; the mix needs loaded clients to count.
            if (_data?.ShowsRoster ?? false)
            {
                var mix = Mix;
                cards.Add(new DashCard
                {
                    Key = "servicemix", Number = mix.Clients.ToString("N0"), Label = "Clients by service type",
                    Sub = mix.Rows.Count == 0 ? "No client in this scope holds a service line with a type on it." : null,
                    Columns = 2, Rows = mix.Rows.Select(row => new DashCardFilter(row.Label, row.Number.ToString("N0"), row.Width.ToString(), false, () => OpenService(row), row.Title, false)).ToList(),
                });
            }
            return cards;
        }
    }

    /// <summary>The Totals' tiles, built through the shared page-scope filter, with the staff
    /// reviews tile last when this caller gets reviews.</summary>
    private IReadOnlyList<GmTile> Tiles =>
    [
        ..GmDashboardFigures.Tiles(
            InScope,
            _data?.ToDoList.Count(r => TeamScopeRules.InScope(r.TeamIds, _scope.Scope)) ?? 0,
            GmDashboardFigures.OverFundingInScope(_data?.OverFunding, _scope.Scope),
            _data?.ShowsRoster ?? true,
            _data?.ShowsAgreements ?? true),
        ..(ReviewsInScope is { } reviews ? new[] { GmStaffReviewFigures.Tile(reviews, Today, _reviewsTerm) } : Array.Empty<GmTile>()),
    ];

    private static DateTime Today => NzClock.Today;

    /// <summary>The staff review rows in the current team scope — a read-side filter over the
    /// rows' team ids; null when this caller gets no reviews.</summary>
    private IReadOnlyList<StaffReviewDueRowDto> ReviewsInScope =>
        _reviews?.Where(r => TeamScopeRules.InScope(r.TeamIds.ToArray(), _scope.Scope)).ToList();

    /// <summary>Staff reviews are showing — the cards row's state so the switch is lit.</summary>
    private bool StaffShowing => _staffView && ReviewsInScope is not null;

    /// <summary>Leaving staff reviews — only the whole dashboard has somewhere to go back to.</summary>
    private EventCallback BackFromReviews =>
        Whole ? EventCallback.Factory.Create(this, () => _staffView = false) : default;

    private void ToggleStaffReviews()
    {
        // Turning reviews on closes the overspending board; both toggles close the drawer because
        // its selection belongs to the body being left.
        _staffView = !_staffView;
        if (_staffView) _fund = false;
        CloseDrill();
    }

    /// <summary>Opens the drill for a staff-review row and turns to its staff section.</summary>
    private void OpenReviewDrill(GmReviewRow row)
    {
        // The same support manager as a roster row shows both the caseload work and the
        // reviews; without one, the drill is built from the review rows alone.
        if (Roster.FirstOrDefault(r => r.Key == row.Key) is { } same)
            OpenDrill(same);
        else
            _drill = GmStaffReviewFigures.Drill(row,
                ReviewsInScope ?? Array.Empty<StaffReviewDueRowDto>(),
                Today, _reviewsTerm);
        // The drill opens on its first staff section, so the reviews row clicked is the one shown,
        // not the caseload work.
        if (_drill is { } d && d.Sections.FirstOrDefault(s => GmStaffReviewFigures.IsStaffSection(s.Key)) is { } sec)
            _section = sec.Key;
    }

    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>One fetch for every staff-reviews reading — asked only once the caller may see
    /// everyone's reviews.</summary>
    private async Task LoadReviewsAsync()
    {
        try
        {
            await (_keptReviews ??= KeptLoad.For(Provider)).RunAsync("dashboard.gm.reviews",
                async () =>
                {
                    var permissions = await Api.GetCurrentUserPermissionsAsync();
                    // Without administrator or STAFF_REVIEWS_VIEW_ALL the read completes with null
                    // rows, which every reviews figure reads as "no reviews for this caller", not
                    // as an empty list.
                    if (!permissions.IsAdministrator && !permissions.HasPermission("STAFF_REVIEWS_VIEW_ALL"))
                        return new ReviewsRead(null);
                    var dto = await Api.GetStaffReviewsDueAsync();
                    return new ReviewsRead(dto.Rows, dto.PeriodTerm);
                },
                read =>
                {
                    _reviews = read.Rows;
                    _reviewsTerm = read.Term;
                    _reviewsRead = true;
                },
                StateHasChanged,
                null);
        }
        // _reviews stays null, which already means "this window gets no reviews figure".
        catch (Exception)
        {
        }
    }

    /// <summary>The clients-overspending records in the current team scope.</summary>
    private IReadOnlyList<FundingAuthorisationRowDto> OverFundingInScope =>
        GmDashboardFigures.OverFundingInScope(_data?.OverFunding, _scope.Scope) ?? Array.Empty<FundingAuthorisationRowDto>();

    /// <summary>Support manager name by client id, for the overspending board.</summary>
    private IReadOnlyDictionary<int, string> Managers =>
        (_data?.Clients ?? new List<ManagerClientFactsDto>()).Where(c => !string.IsNullOrEmpty(c.SupportManagerName)).GroupBy(c => c.ClientId)
            .ToDictionary(g => g.Key, g => g.First().SupportManagerName);

    /// <summary>Toggle the in-page overspending board.</summary>
    private void ToggleFunding()
    {
        _fund = !_fund;
        if (_fund)
        {
            // Never both: switching to this board closes the staff-reviews one first.
            _staffView = false;
            CloseDrill();
        }
    }

    /// <summary>The roster in the team scope — one row per support manager, derived from
    /// <see cref="InScope"/>.</summary>
    private IReadOnlyList<GmRosterRow> Roster => GmDashboardFigures.Roster(InScope, _data?.AsOf);

    /// <summary>Clients by service type across the in-scope caseload.</summary>
    private GmServiceMix Mix => GmDashboardFigures.ServiceMix(InScope);

    /// <summary>The chart's bars — one per roster row.</summary>
    private IReadOnlyList<GmChartBar> Chart => GmDashboardFigures.Chart(Roster);

    /// <summary>Chart or grid for the support managers.</summary>
    private bool _chart = true;

    /// <summary>The Reading value this page's view choice is saved under
    /// (<see cref="PersonalPreferences"/>).</summary>
    private const string ReadingKey = "dashboard.gm.roster";

    /// <summary>Switch between chart and grid and remember the choice; either closes the
    /// overspending and staff-review boards.</summary>
    private void SetView(bool chart)
    {
        // Even picking the view already shown closes both boards, so the segment always brings the
        // roster back.
        _fund = false; _staffView = false; // each is a view of the roster — never two exclusive bodies
        if (_chart == chart) return; // re-selecting the same view is not a switch
        _chart = chart;
        // Fire-and-forget: the switch is not delayed by the save, and the save swallows its own
        // failures.
        SaveReadingAsync(chart ? "chart" : "grid");
    }

    /// <summary>Saves the view choice; a failure simply leaves it unsaved.</summary>
    private async Task SaveReadingAsync(string reading)
    {
        try { await Prefs.SetReadingAsync(ReadingKey, reading); }
        catch { /* not signed in — the choice simply is not kept */ }
    }

    private RenderFragment FailureContent => _failure is null ? null : b =>
    {
        b.OpenComponent<DsStateInlineError>(0);
        b.AddComponentParameter(1, "Title", "The dashboard did not load");
        b.AddComponentParameter(2, "Message", _failure);
        b.CloseComponent();
    };

    protected override async Task OnInitializedAsync()
    {
        // With no signed-in account the page leaves for the root before any load is started.
        if (!Auth.UserAccountId.HasValue)
        {
            Nav.NavigateTo("/");
            return;
        }
        // Any saved value other than "grid", including none, starts on the chart.
        _chart = Views.Reading(ReadingKey) != "grid";
        // The reviews area opens straight onto the staff-review grid; the whole dashboard starts
        // on the roster.
        _staffView = Area == AreaReviews;
        // Registered at most once; the freshness tracker calls RefreshAsync when a save elsewhere
        // marks the data stale.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        BuildColumns();
        // Deliberately not awaited: the team list loads on its own and re-renders when it lands,
        // so the dashboard figures do not wait on it.
        _ = LoadScopeAsync();
        await LoadAsync();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }

    private async Task RefreshAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        _failure = null;
        _loading = new GridLoading("Counting your teams' work", null);
        StateHasChanged();
        // Started before the dashboard read rather than after it, so both requests are in flight
        // at once.
        var reviewsTask = LoadReviewsAsync();
        try
        {
            await Kept.RunAsync("dashboard.gm",
                () => Api.GetManagerDashboardAsync(),
                data =>
                {
                    _data = data;
                    _freshnessSource?.Loaded();
                },
                () =>
                {
                    _loading = null;
                    StateHasChanged();
                },
                null);
        }
        catch (Exception ex)
        {
            // The failure text replaces the grid or chart through FailureContent; clearing the
            // data also hides the Totals cards and the cards switch, since both are drawn only
            // while data is present.
            _failure = ex.ToUserMessage();
            _data = null;
        }
        finally
        {
            // Cleared again here as well as in the completion callback, so a failed read still
            // drops the skeleton and the failure content can show.
            _loading = null;
        }
        // The reviews read runs alongside the dashboard read and is awaited only after it, so a
        // slow or failed reviews request never holds back the roster; setting the flag afterwards
        // lets the reviews area show its error state even when the read threw and the success
        // callback never ran.
        await reviewsTask;
        _reviewsRead = true;
    }

    private async Task LoadScopeAsync()
    {
        try
        {
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            // Seeing every team needs administrator or TEAMS_MANAGE; if the permissions call fails
            // the flag keeps its default and the team load still goes ahead.
            _scope.CanSeeAll = permissions.IsAdministrator || permissions.HasPermission("TEAMS_MANAGE");
        }
        catch
        {
        }
        await KeptTeamScope.LoadAsync(_scope, Api, _keptScope ??= KeptLoad.For(Provider), StateHasChanged);
        // The popout's scope is applied after the team list has loaded, so its keys can be matched
        // against real teams; an empty or missing value leaves the default scope.
        if (!string.IsNullOrEmpty(InitialScope))
            _scope.Apply(InitialScope.Split(',', StringSplitOptions.RemoveEmptyEntries));
        StateHasChanged();
    }

    private void ApplyScope(IReadOnlyList<string> keys)
    {
        _scope.Apply(keys);
        // The open drill came from the old scope, so changing scope closes it instead of leaving
        // stale counts open.
        CloseDrill();
    }

    /// <summary>Opens a roster row's drill, with that support manager's staff-review sections
    /// appended when this caller gets reviews.</summary>
    private void OpenDrill(GmRosterRow row)
    {
        // Falls back to the local date when the data has no as-of date, whereas the review
        // sections use the NZ clock.
        var drill = GmDashboardFigures.Drill(row, InScope, _data?.AsOf ?? DateTime.Today);
        IReadOnlyList<GmDrillSection> staff = ReviewsInScope is { } reviews
            ? GmStaffReviewFigures.Sections(reviews.Where(r => GmStaffReviewFigures.KeyOf(r) == row.Key), Today, _reviewsTerm)
            : Array.Empty<GmDrillSection>();
        // Without reviews the caseload drill is kept as built, empty note included; with them the
        // note also promises up-to-date staff reviews.
        _drill = ReviewsInScope is null
            ? drill
            : drill with
            {
                Sections = [.. drill.Sections, .. staff],
                EmptyNote = "Nothing outstanding. Every assessment is current, every agreement is finalised and every staff review is up to date.",
            };
    }

    private void CloseDrill()
    {
        _drill = null;
    }

    private void OpenChartBar(GmChartBar bar)
    {
        if (Roster.FirstOrDefault(r => r.Key == bar.Key) is { } row)
            OpenDrill(row);
    }

    private void OpenChartSegment((GmChartBar, GmChartSegment) pick)
    {
        // A segment with its own section turns the drawer to it before the bar opens; the
        // remembered key also holds if the row cannot be found.
        if (pick.Item2.Section is { } section)
            _section = section;
        OpenChartBar(pick.Item1);
    }

    /// <summary>Opens the people list filtered to the clients of one service type.</summary>
    private void OpenService(GmServiceRow row)
    {
        // Seeds the people grid's saved view with a single position filter set to this service
        // type, replacing whatever view was saved there.
        Views.Set("people.people", new GridViewState(null, null, string.Empty, "client",
            new Dictionary<string, List<string>> { ["position"] = [row.Label] },
            new Dictionary<string, (string, string)>(), 1, null, "", null, null));
        Nav.NavigateTo("/people");
    }

    /// <summary>The drill's selected section key — the chosen one if the drill has it, else the first.</summary>
    private string Section(GmDrill drill) =>
        drill.Sections.Any(s => s.Key == _section)
            ? _section
            : drill.Sections.FirstOrDefault()?.Key ?? string.Empty;

    private GmDrillSection Showing(GmDrill drill) =>
        drill.Sections.FirstOrDefault(s => s.Key == Section(drill));

    private string FootLabel(GmDrill drill) =>
        GmStaffReviewFigures.IsStaffSection(Section(drill)) ? "Open People › Reviews" : drill.CaseloadLabel;

    /// <summary>Leaves the drawer for the people list — the reviews tab for staff sections,
    /// otherwise the clients filtered to this support manager.</summary>
    private void OpenCaseload()
    {
        if (_drill is not { } drill) return;
        // Staff-only drills and staff sections go to the reviews tab; a caseload drill instead
        // filters the people list by the support manager's name.
        if (drill.Key.StartsWith("staff:", StringComparison.Ordinal) || GmStaffReviewFigures.IsStaffSection(Section(drill)))
        {
            CloseDrill();
            Nav.NavigateTo("/people?tab=reviews");
            return;
        }
        Views.Set("people.people", new GridViewState(null, null, string.Empty, "client",
            new Dictionary<string, List<string>> { ["leader"] = [drill.SupportManager] },
            new Dictionary<string, (string, string)>(), 1, null, "", null, null));
        CloseDrill();
        Nav.NavigateTo("/people");
    }

    /// <summary>Cell for a count where empty is the interesting case — a word instead of a
    /// bare <c>0</c>, a coloured number otherwise.</summary>
    private static RenderFragment Count0(int value, string zero, string tone = null) => v =>
    {
        if (value == 0)
        {
            v.OpenElement(0, "span");
            v.AddAttribute(1, "class", "gm-none");
            v.AddContent(2, zero);
            v.CloseElement();
            return;
        }
        v.OpenElement(3, "span");
        v.AddAttribute(4, "class", "gm-num");
        v.AddAttribute(5, "data-tone", tone);
        v.AddContent(6, value.ToString("N0"));
        v.CloseElement();
    };

    /// <summary>An agreements column counted in clients, with the oldest one's days beneath
    /// (<see cref="GmChaseCount"/>); <c>None</c> where there is nothing.</summary>
    private static GridColumn<GmRosterRow> Chase(string key, AgreementChase step, string noun,
        Func<GmRosterRow, GmChaseCount> of) => new()
    {
        Key = key, Label = AgreementChaseRules.Label(step), Width = "112px", Groupable = false,
        Value = r => of(r).Count.ToString(), SortValue = r => of(r).Count,
        Noun = noun, SortLabels = ("fewest first", "most first"),
        Render = r => v =>
        {
            // A zero or missing count shows "None" instead of a number with an empty oldest line.
            if (of(r) is not { Count: > 0 } c)
            {
                v.AddMarkupContent(0, "<span class=\"gm-none\">None</span>");
                return;
            }
            v.OpenElement(1, "span");
            v.AddAttribute(2, "class", "gm-stack");
            v.OpenElement(3, "span");
            v.AddAttribute(4, "class", "gm-num");
            v.AddContent(5, c.Count.ToString("N0"));
            v.CloseElement();
            v.OpenElement(6, "span");
            v.AddAttribute(7, "class", "gm-stack-sub");
            v.AddContent(8, c.Oldest);
            v.CloseElement();
            v.CloseElement();
        },
    };

    /// <summary>The roster grid's columns, built once on initialisation.</summary>
    private void BuildColumns() => _columns =
    [
        new()
        {
            Key = "who", FilterSection = "Who", Label = "Support manager", Width = "minmax(180px,1.3fr)",
            Value = r => r.SupportManager, FilterKind = GridFilterKind.Picker,
            Noun = "support manager"
        },
        new()
        {
            Key = "team", FilterSection = "Who", Label = "Team", Width = "minmax(130px,0.8fr)", Value = r => r.Team,
            FilterKind = GridFilterKind.List, Groupable = true, Noun = "team"
        },
        new()
        {
            Key = "clients", Label = "Clients", Width = "98px", Align = "end", Groupable = false,
            Value = r => r.Clients.ToString("N0"), SortValue = r => r.Clients, Noun = "caseload",
            SortLabels = ("smallest first", "largest first"),
            Render = r => v =>
            {
                v.OpenElement(0, "span");
                v.AddAttribute(1, "class", "gm-num");
                v.AddContent(2, r.Clients.ToString("N0"));
                v.CloseElement();
            },
        },
        new()
        {
            Key = "due", Label = "Due", Width = "92px", Align = "end", Groupable = false,
            Value = r => r.Due.ToString(), SortValue = r => r.Due, Noun = "due count",
            SortLabels = ("fewest first", "most first"),
            Render = r => Count0(r.Due, "None"),
        },
        new()
        {
            Key = "overdue", Label = "Overdue", Width = "minmax(110px,0.7fr)", Align = "end", Groupable = false,
            Value = r => r.Overdue.ToString(), SortValue = r => r.Overdue, Noun = "overdue count",
            SortLabels = ("fewest first", "most first"),
            Render = r => Count0(r.Overdue, "None", "warn"),
        },
        new()
        {
            Key = "oldest", Label = "Longest past deadline", Width = "minmax(190px,1.1fr)", Groupable = false,
            Value = r => r.Overdue == 0 ? "None overdue" : $"{r.LongestPastDeadline} days · {r.LongestPastDeadlineClient}",
            SortValue = r => r.LongestPastDeadline, Noun = "age", Tone = "muted",
            SortLabels = ("newest first", "longest first"),
            Render = r => v =>
            {
                if (r.Overdue == 0)
                {
                    v.AddMarkupContent(0, "<span class=\"gm-none\">None overdue</span>");
                    return;
                }
                v.OpenElement(1, "span");
                v.AddAttribute(2, "class", "gm-stack");
                v.OpenElement(3, "span");
                v.AddAttribute(4, "class", "gm-num");
                // Sixty or more days past the deadline is shown in the error tone; one day is
                // written singular.
                v.AddAttribute(5, "data-tone", r.LongestPastDeadline >= 60 ? "error" : null);
                v.AddContent(6, r.LongestPastDeadline == 1 ? "1 day" : $"{r.LongestPastDeadline:N0} days");
                v.CloseElement();
                v.OpenElement(7, "span");
                v.AddAttribute(8, "class", "gm-stack-sub");
                v.AddContent(9, r.LongestPastDeadlineClient);
                v.CloseElement();
                v.CloseElement();
            },
        },
        Chase("agDraft", AgreementChase.Unpublished, "unpublished agreement count", r => r.NotPublished),
        Chase("agPub", AgreementChase.Unsigned, "unsigned agreement count", r => r.NotSigned),
        Chase("agSigned", AgreementChase.ToFinalise, "agreement to finalise count", r => r.ToFinalise),
        new()
        {
            Key = "submitted", Label = "Submitted to you", Width = "minmax(150px,0.9fr)", Align = "end",
            Groupable = false, Value = r => r.Submitted.ToString(), SortValue = r => r.Submitted,
            Noun = "submission count", SortLabels = ("fewest first", "most first"),
            Render = r => Count0(r.Submitted, "Nothing"),
        },
    ];
}
