/*
 * Builds a coordinator's dashboard by hand through a render tree: a header, a row of summary
 * tiles, and one open section chosen by the _view field. On start it turns the address or initial
 * view into _view. It then loads the journal queue, feed, pins, team dashboard and staff reviews
 * together through a kept load, falls back to a section that has data, and only then reads
 * approvals on their own. Tile actions and child callbacks only change fields such as _view,
 * _planFilter, _returned and _author; Blazor re-renders after each EventCallback, and BuildSection
 * picks the section again from those fields. The freshness tracker calls RefreshAsync to repeat
 * the loads, and Dispose releases that registration. When Area or Figure is set, the component
 * shows one area or one tile instead of the whole dashboard.
 */
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Core.StaffReviews;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Payroll;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>
/// Implements IDisposable only to release the freshness registration taken in OnInitializedAsync.
/// </summary>
public class SmDashboard : ComponentBase, IDisposable
{
    /// <summary>Which of the caseload views is shown. The tile is the way there.</summary>
    private const string ViewTeam = "team";
    /// <summary>
    /// Each view key is also the first segment of the area string that ApplyArea parses and
    /// AreaValue writes, so renaming one changes the addresses used by pop-out windows and back
    /// navigation.
    /// </summary>
    private const string ViewPlans = "plans";
    private const string ViewFund = "fund";
    /// <summary>
    /// The queue's key is "journals" because it is also the address segment; ApplyArea and the
    /// "journals.returned" form in AreaValue depend on this exact text.
    /// </summary>
    private const string ViewQueue = "journals";
    private const string ViewFeed = "feed";
    private const string ViewPins = "pins";
    private const string ViewReviews = "reviews";
    /// <summary>
    /// Every staff review row the server returned, unfiltered; the Reviews property narrows it to
    /// _staffIds on each access, and a failed reload keeps the previous list.
    /// </summary>
    private List<StaffReviewDueRowDto>? _reviews;
    /// <summary>
    /// Prefs stores the chart or grid choice, while Views supplies the value read back at start;
    /// both use ReadingKey.
    /// </summary>
    [Inject] private PersonalPreferences Prefs { get; set; } = default!;
    [Inject] private IRecordPopout Popout { get; set; } = default!;
    [Inject] private GridViewStates Views { get; set; } = default!;

    /// <summary>The team the coordinator is acting as, where they are.</summary>
    [Inject]
    private ViewAsState ViewAs { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>
    /// Cascaded from an ancestor and may be null; when present, RefreshAsync is registered with it
    /// once, and the returned source is told each time a load completes.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Null until the team dashboard first loads; the team, plans, fund and reviews views and most
    /// tiles need it, so FallBack sends the user to the queue while it is absent.
    /// </summary>
    private SmDashboardDto? _dash;

    /// <summary>The workers this coordinator reviews, whoever's screen is asking.</summary>
    private HashSet<int> _staffIds = new();
    /// <summary>
    /// Read apart from everything else by LoadApprovalsAsync; its tile appears only when the
    /// result's Reviews flag is true.
    /// </summary>
    private ApprovalsDueDto? _approvals;

    private JournalReviewQueueDto? _queue;
    private CaseloadFeedDto? _feed;
    private CaseloadPinsDto? _pins;
    /// <summary>
    /// _failure replaces the whole section and is set only when no queue has ever loaded;
    /// _dashFailure is drawn only as a last resort, after every view with data has been tried.
    /// </summary>
    private string? _failure;
    private string? _dashFailure;
    /// <summary>
    /// Starts true, so the first render shows the loading placeholder and no tiles; it turns false
    /// after the first read, whole or partial, and OnParametersSet ignores area changes until then.
    /// </summary>
    private bool _loading = true;
    private string _view = ViewTeam;
    /// <summary>
    /// Replaced with the server's period term whenever reviews load; Seed supplies the tile and
    /// title words before that.
    /// </summary>
    private Raldalio.Core.StaffReviews.StaffPeriodTerm _reviewsTerm = Raldalio.Core.StaffReviews.StaffPeriodWords.Seed;
    private string _reviewFilter = string.Empty;

    /// <summary>How the card row is laid out, as its switch last chose.</summary>
    private string _cardsChoice = "auto";
    /// <summary>
    /// True shows the chart reading, false the grid; overwritten at start from the saved reading,
    /// where any value other than "grid" means chart.
    /// </summary>
    private bool _chart = true;

    /// <summary>
    /// Filters listed as rows under the review tile, in this order; the empty filter is the tile
    /// head, not a row. Rows other than "soon" warn when their count is above zero.
    /// </summary>
    private static readonly string[] ReviewRows = ["final", "late", "soon"];

    /// <summary>
    /// Plan filters listed under the plans tile in display order; All is left out because pressing
    /// the tile head opens it.
    /// </summary>
    private static readonly SmDashboardWords.PlanFilter[] PlanRows =
        [SmDashboardWords.PlanFilter.AssessmentsOverdue, SmDashboardWords.PlanFilter.AssessmentsDue, SmDashboardWords.PlanFilter.Authorisations,
         SmDashboardWords.PlanFilter.AgreementsNotPublished, SmDashboardWords.PlanFilter.AgreementsNotSigned, SmDashboardWords.PlanFilter.AgreementsToFinalise,
         SmDashboardWords.PlanFilter.YearlyReviews];

    private SmDashboardWords.PlanFilter _planFilter = SmDashboardWords.PlanFilter.All;
    /// <summary>
    /// _returned picks the queue's returned tab; _focus is the journal to bring forward, set only
    /// by ReviewFromFeed; _author narrows the queue to one writer and is cleared whenever the queue
    /// is opened any other way.
    /// </summary>
    private bool _returned;
    private int? _focus;
    private (int Id, string Name)? _author;
    private CaseloadFeedWords.PersonChip? _feedPerson;
    /// <summary>
    /// Only ever increases, so the feed receives a changed parameter even when the same person is
    /// chosen twice in a row.
    /// </summary>
    private int _feedPersonRequest;

    /// <summary>One dashboard per browser, not one per page — a coordinator's reading
    /// survives the Stack / Cards switch, but is not shared with another's screen.</summary>
    private const string ReadingKey = "dashboard.sm.reading";
    /// <summary>
    /// The values "chart" and "grid" must match what SetReading, SaveReadingAsync and the start-up
    /// read compare against.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> ReadingOptions =
        [new("chart", "Chart", null, "Show this as a chart"),
         new("grid", "Grid", null, "Show this as a table")];

    /// <summary>
    /// Captured from the rendered card row so the header's switch can pass its choice on; stays
    /// null while loading or in a single area, and ChooseCards then does nothing.
    /// </summary>
    private DashCardRow? _cardRow;

    /// <summary>
    /// Every builder call carries a literal sequence number that Blazor's diff uses to pair frames
    /// between renders, so numbers must stay fixed and must not repeat within a method; here they
    /// run as one series across this method and its helpers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With Figure set, only that one tile is drawn as a card; FirstOrDefault yields null when
        // no tile has that key, for instance before the dashboard loads or when that tile's data
        // is absent.
        if (Figure is { } figure)
        {
            builder.OpenComponent<DashFigureCard>(0);
            builder.AddComponentParameter(1, "Card", Cards.FirstOrDefault(c => c.Key == figure));
            builder.AddComponentParameter(2, "Label", FigureLabel);
            builder.AddComponentParameter(3, "Wide", FigureWide);
            builder.AddComponentParameter(4, "Loading", _loading);
            builder.AddComponentParameter(5, "OnOpen", EventCallback.Factory.Create(this, OnFigureOpen));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "centre dhost");
        // data-hosted is written as "1" only for a single area inside the dashboard's column; a
        // null value makes Blazor leave the attribute out entirely.
        builder.AddAttribute(8, "data-hosted", Hosted && !Whole ? "1" : null);
        // A single area gets a header only when the chart or grid switch applies to it; the whole
        // dashboard always gets one, with icon, title and the current day written out as weekday,
        // day, month name and year.
        if (Whole || HasReadings)
        {
            builder.OpenComponent<DsCentreHeader>(9);
            builder.AddComponentParameter(10, "Icon", Whole ? "dashboard" : null);
            builder.AddComponentParameter(11, "Title", Whole ? "Dashboard" : string.Empty);
            builder.AddComponentParameter(12, "Meta", Whole ? "My teams · " + Today.ToString("dddd d MMMM yyyy") : null);
            builder.AddComponentParameter(13, "Actions", (RenderFragment)BuildHeaderActions);
            builder.CloseComponent();
        }

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "centre-body gm-body sm-body dcr-body");
        if (Whole)
        {
            builder.OpenComponent<CriticalIncidents>(35);
            builder.CloseComponent();
        }

        // The card row appears only once loading ends, so Cards is never built from empty state;
        // Changed just re-renders this component after a tile's Open action has changed fields
        // here.
        if (!_loading && Whole)
        {
            builder.OpenComponent<DashCardRow>(36);
            builder.AddComponentParameter(37, "Cards", Cards);
            builder.AddComponentParameter(38, "Label", "What the dashboard holds");
            builder.AddComponentParameter(39, "Changed", EventCallback.Factory.Create(this, StateHasChanged));
            // Stores the layout the card row last chose so the header's switch shows the same
            // choice on the next render.
            builder.AddComponentParameter(40, "ChoiceChanged", EventCallback.Factory.Create<string>(this, c => _cardsChoice = c));
            builder.AddComponentReferenceCapture(41, row => _cardRow = (DashCardRow)row);
            builder.CloseComponent();
        }

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "ad-row sm-row");
        BuildSection(builder);
        // The aside is left out while acting as another team and in single-area windows.
        if (!ViewAs.IsActive && Whole)
        {
            builder.OpenComponent<DashboardAside>(129);
            builder.CloseComponent();
        }
        // Closes the row, then the body, then the outer host, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>The header's buttons: edit, export, the cards switch, the reading and the pop-out.</summary>
    private void BuildHeaderActions(RenderTreeBuilder builder)
    {
        if (Whole)
        {
            builder.OpenComponent<DashboardEditButton>(14);
            builder.CloseComponent();
        }

        builder.OpenComponent<DsExportMenu>(15);
        builder.CloseComponent();

        // The cards switch forwards to the card row, which exists only for the whole dashboard
        // once loading has ended.
        if (Whole && !_loading)
        {
            builder.OpenComponent<DashCardsSwitch>(16);
            builder.AddComponentParameter(17, "Choice", _cardsChoice);
            builder.AddComponentParameter(18, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseCards));
            builder.CloseComponent();
        }

        if (HasReadings)
        {
            builder.OpenComponent<DsSegment>(19);
            builder.AddComponentParameter(20, "Options", ReadingOptions);
            builder.AddComponentParameter(21, "Value", _chart ? "chart" : "grid");
            // Only the exact text "chart" selects the chart; any other value the segment reports
            // turns the grid on.
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetReading(v == "chart")));
            builder.AddComponentParameter(23, "AriaLabel", "Show as");
            builder.CloseComponent();
        }

        // Pop-out is offered only on the whole dashboard after a load with no blocking failure;
        // the new window opens at the address of whichever view is current.
        if (Whole && Popout.CanPopOut && !_loading && _failure is null)
        {
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "gm-pop");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "title", "Open this in its own window");
            builder.AddAttribute(28, "aria-label", "Open " + AreaTitle + " in its own window");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PopOut));
            builder.OpenComponent<DsStrokeIcon>(30);
            builder.AddComponentParameter(31, "Kind", "popout");
            builder.AddComponentParameter(32, "Size", "15px");
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>The open view: the first that has what it needs, else the queue, else why the team is missing.</summary>
    private void BuildSection(RenderTreeBuilder builder)
    {
        // A queue failure with nothing ever loaded outranks every other state, including loading,
        // because ReadAllAsync sets it only while _queue is still null.
        if (_failure is { } failure)
        {
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "gm-grid");
            builder.OpenComponent<DsStateInlineError>(46);
            builder.AddComponentParameter(47, "Title", "The dashboard did not load");
            builder.AddComponentParameter(48, "Message", failure);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (_loading)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "gm-grid");
            builder.OpenComponent<DsStateLoading>(51);
            builder.AddComponentParameter(52, "Lines", 6);
            builder.AddComponentParameter(53, "Label", "Reading your caseload");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Views are tried in a fixed order, each only when its data exists; a view whose data is
        // null falls through to the queue and then to the team's error. For example, _view "fund"
        // with no over-funding rows but a loaded queue shows the queue.
        if (_view == ViewTeam && _dash is { } team)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "gm-grid");
            if (_chart)
            {
                // One scale is worked out from team and feed together and handed to both row
                // builders, so staff and client bars are drawn on the same scale.
                var scale = SmDashboardWords.TeamScale(team, _feed);
                builder.OpenComponent<SmTeamChart>(56);
                // The fourth argument tells the row builder whether a queue loaded at all, since
                // _queue may be null while the team is shown.
                builder.AddComponentParameter(57, "Staff", SmDashboardWords.StaffRows(team, _feed, _queue, _queue is not null, Today, scale));
                builder.AddComponentParameter(58, "Clients", SmDashboardWords.ClientRows(team, _feed, Today, scale));
                builder.AddComponentParameter(59, "Sub", SmDashboardWords.TeamSub(team, Today));
                builder.AddComponentParameter(60, "ReadsJournals", _feed?.ReadsJournals ?? false);
                builder.AddComponentParameter(61, "ReadsNotes", _feed?.ReadsNotes ?? false);
                builder.AddComponentParameter(62, "OnStaff", EventCallback.Factory.Create<SmDashboardWords.TeamRow>(this, OpenStaff));
                builder.AddComponentParameter(63, "OnClient", EventCallback.Factory.Create<SmDashboardWords.TeamRow>(this, OpenClient));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SmTeamGrid>(64);
                builder.AddComponentParameter(65, "StaffRows", SmDashboardWords.StaffGrid(team, _feed, _queue, Today));
                builder.AddComponentParameter(66, "ClientRows", SmDashboardWords.ClientGrid(team, _feed, Today));
                builder.AddComponentParameter(67, "ReadsJournals", _feed?.ReadsJournals ?? false);
                builder.AddComponentParameter(68, "ReadsNotes", _feed?.ReadsNotes ?? false);
                builder.AddComponentParameter(69, "Reviews", _queue is not null);
                // Grid rows carry their own id and name and are unpacked into the same handlers
                // the chart rows use.
                builder.AddComponentParameter(70, "OnStaff", EventCallback.Factory.Create<SmDashboardWords.StaffGridRow>(this, r => OpenStaff(r.Id, r.Name)));
                builder.AddComponentParameter(71, "OnClient", EventCallback.Factory.Create<SmDashboardWords.ClientGridRow>(this, r => OpenClient(r.Id, r.Name)));
                builder.CloseComponent();
            }
            builder.CloseElement();
            return;
        }

        // Both readings receive the full client list together with the current filter, not a list
        // already narrowed here.
        if (_view == ViewPlans && _dash is { } plans)
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "gm-grid");
            if (_chart)
            {
                builder.OpenComponent<SmPlansOverview>(74);
                builder.AddComponentParameter(75, "Clients", plans.Clients);
                builder.AddComponentParameter(76, "Filter", _planFilter);
                builder.AddComponentParameter(77, "OnBack", EventCallback.Factory.Create(this, BackToTeam));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SmPlansGrid>(78);
                builder.AddComponentParameter(79, "Clients", plans.Clients);
                builder.AddComponentParameter(80, "Filter", _planFilter);
                builder.AddComponentParameter(81, "OnBack", EventCallback.Factory.Create(this, BackToTeam));
                builder.CloseComponent();
            }
            builder.CloseElement();
            return;
        }

        // The fund view needs over-funding rows, which the dashboard may leave null; in that case
        // its tile is not built either.
        if (_view == ViewFund && _dash?.OverFunding is { } overFunding)
        {
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "gm-grid");
            builder.OpenComponent<GmOverFunding>(84);
            builder.AddComponentParameter(85, "Rows", overFunding);
            builder.AddComponentParameter(86, "ScopeLabel", "My teams");
            builder.AddComponentParameter(87, "OnBack", EventCallback.Factory.Create(this, BackToTeam));
            builder.AddComponentParameter(88, "BackLabel", "← Your team");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Reviews stays null until both the reviews and the dashboard have loaded, so this view
        // also falls through for a user without the reviews permission.
        if (_view == ViewReviews && Reviews is { } reviews)
        {
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "gm-grid");
            builder.OpenComponent<SmStaffReviews>(91);
            builder.AddComponentParameter(92, "Staff", reviews);
            builder.AddComponentParameter(93, "Filter", _reviewFilter);
            builder.AddComponentParameter(94, "Term", _reviewsTerm);
            builder.AddComponentParameter(95, "OnBack", EventCallback.Factory.Create(this, BackToTeam));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (_view == ViewPins && _pins is { } pins)
        {
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "gm-grid");
            builder.OpenComponent<SmPins>(98);
            builder.AddComponentParameter(99, "Pins", pins);
            builder.AddComponentParameter(100, "OnBack", EventCallback.Factory.Create(this, BackToTeam));
            // After a pin change only the pins are read again, not the whole caseload.
            builder.AddComponentParameter(101, "OnChanged", EventCallback.Factory.Create(this, ReloadPinsAsync));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // This checks only that a feed loaded, not HasFeed; it is FallBack that keeps a feed with
        // no kinds from being opened.
        if (_view == ViewFeed && _feed is not null)
        {
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "gm-grid");
            builder.OpenComponent<CaseloadFeed>(104);
            builder.AddComponentParameter(105, "Compact", true);
            builder.AddComponentParameter(106, "StateKey", "manager.sm.feed");
            // A review asked for from the feed switches to the queue, focused on that journal.
            builder.AddComponentParameter(107, "OnReview", EventCallback.Factory.Create<int>(this, ReviewFromFeed));
            builder.AddComponentParameter(108, "Person", _feedPerson);
            builder.AddComponentParameter(109, "PersonRequest", _feedPersonRequest);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // The queue is the default section: any view whose data is absent lands here whenever a
        // queue exists.
        if (_queue is { } queue)
        {
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "gm-grid");
            builder.OpenComponent<JournalQueue>(112);
            builder.AddComponentParameter(113, "Compact", true);
            builder.AddComponentParameter(114, "StateKey", "manager.sm.journals");
            builder.AddComponentParameter(115, "Queue", queue);
            builder.AddComponentParameter(116, "Updating", Kept.Updating);
            builder.AddComponentParameter(117, "OnReturned", _returned);
            builder.AddComponentParameter(118, "OnTab", EventCallback.Factory.Create<bool>(this, t => _returned = t));
            // Any change made in the queue reloads the whole caseload through the kept load, not
            // just the queue.
            builder.AddComponentParameter(119, "OnChanged", EventCallback.Factory.Create(this, ReloadAsync));
            builder.AddComponentParameter(120, "Focus", _focus);
            builder.AddComponentParameter(121, "AuthorId", _author?.Id);
            builder.AddComponentParameter(122, "AuthorName", _author?.Name);
            // Clearing the author only drops the writer filter; the tab shown stays as it was.
            builder.AddComponentParameter(123, "OnClearAuthor", EventCallback.Factory.Create(this, () => _author = null));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Reached only when no view could draw and there is no queue; if _dashFailure is also
        // null, the section stays empty.
        if (_dashFailure is { } dashFailure)
        {
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "gm-grid");
            builder.OpenComponent<DsStateInlineError>(126);
            builder.AddComponentParameter(127, "Title", "Your team did not load");
            builder.AddComponentParameter(128, "Message", dashFailure);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The tiles, with the caseload's counts filled in. Everything that needs a caseload —
    /// the counts the cards show and the overview links beneath them — lives on the tiles.
    /// </summary>
    private IReadOnlyList<DashCard> Cards
    {
        get
        {
            // Tiles are rebuilt from the fields on every access, so each tile's Selected and row
            // flags always match the current view; the order of the Add calls is the order shown.
            var cards = new List<DashCard>();
            var dash = _dash;
            if (dash is not null)
            {
                cards.Add(new DashCard
                {
                    Key = ViewTeam, Number = dash.Staff.Count.ToString("N0"), Label = "Your team",
                    Sub = JournalQueueWords.Plural(dash.Clients.Count, "client", "clients") + " · " + QuietWord(dash),
                    Selected = _view == ViewTeam, Open = () => _view = ViewTeam
                });

                // Outstanding counts clients matching the All filter and serves both as the tile
                // number and as the bar scale for its rows; Math.Max keeps that scale at least 1,
                // so with no outstanding clients each row is measured against 1.
                var outstanding = SmDashboardWords.Outstanding(dash.Clients, SmDashboardWords.PlanFilter.All, Today).Count;
                cards.Add(new DashCard
                {
                    Key = ViewPlans, Number = outstanding.ToString("N0"), Label = "Clients with plan work outstanding",
                    Sub = SmDashboardWords.PlansCardSub(outstanding, dash.Clients.Count), Warn = outstanding > 0,
                    Title = "Open the overview", Go = "Overview ›",
                    Selected = _view == ViewPlans, HeadSelected = _view == ViewPlans && _planFilter == SmDashboardWords.PlanFilter.All,
                    Open = () => TogglePlans(SmDashboardWords.PlanFilter.All),
                    Rows = PlanRows.Select(filter =>
                    {
                        // Each filter is counted on its own, so a client matching two filters adds
                        // 1 to both rows, and the rows can sum to more than the head number.
                        var n = dash.Clients.Count(c => SmDashboardWords.Matches(c, filter, Today));
                        return new DashCardFilter(SmDashboardWords.FilterLabel(filter), n.ToString("N0"),
                            SmDashboardWords.Width(n, Math.Max(1, outstanding)).ToString(),
                            _view == ViewPlans && _planFilter == filter, () => TogglePlans(filter));
                    }).ToList()
                });

                if (dash.OverFunding is { } overFunding)
                {
                    // Several rows may share one client, so clients are counted once by
                    // ServiceClientId; rows for clients 5, 5 and 9 give 2.
                    var overFunded = overFunding.Select(a => a.ServiceClientId).Distinct().Count();
                    cards.Add(new DashCard
                    {
                        Key = ViewFund, Number = overFunded.ToString("N0"), Label = "Clients overspending",
                        Sub = "of " + JournalQueueWords.Plural(dash.FundedClients, "funded client", "funded clients") + ", period to date",
                        Warn = overFunded > 0, Selected = _view == ViewFund,
                        Open = () => Toggle(ViewFund)
                    });
                }
            }

            if (_queue is { } queue)
            {
                // Both queue rows share one scale, the larger of the two counts with a floor of 1,
                // so 4 to review and 2 returned are drawn against 4. The pins row joins only when
                // pins loaded and widens the scale to its own count, so 6 pins against a queue
                // maximum of 4 gives 6; without a queue, no tile opens pins.
                cards.Add(new DashCard
                {
                    Key = ViewQueue, Number = queue.ToReview.Count.ToString("N0"),
                    Label = "Journals to review", Sub = JournalQueueWords.CardSub(queue.ToReview, Today),
                    Warn = queue.ToReview.Count > 0, Title = "Open the whole queue", Go = "Review all ›",
                    Selected = _view == ViewQueue, Open = () => ShowQueue(false),
                    Rows = [
                        new DashCardFilter("Waiting on your review", queue.ToReview.Count.ToString("N0"),
                            SmDashboardWords.Width(queue.ToReview.Count, Max(queue)).ToString(),
                            _view == ViewQueue && !_returned, () => ShowQueue(false)),
                        new DashCardFilter("Returned to staff", queue.Returned.Count.ToString("N0"),
                            SmDashboardWords.Width(queue.Returned.Count, Max(queue)).ToString(),
                            _view == ViewQueue && _returned, () => ShowQueue(true)),
                        .. _pins is { } pinned
                            ? new DashCardFilter[] { new("Pinned for assessments", pinned.Items.Count.ToString("N0"),
                                  SmDashboardWords.Width(pinned.Items.Count, Math.Max(Max(queue), pinned.Items.Count)).ToString(),
                                  _view == ViewPins, () => Toggle(ViewPins), SmPinWords.Sub(pinned)) }
                            : Array.Empty<DashCardFilter>()]
                });
            }

            if (Reviews is { } reviews)
            {
                // The head number counts reviews due, while Warn turns on for any final or overdue
                // review, so the two can disagree.
                var due = reviews.Count(r => StaffReviewDueWords.IsDue(r, Today));
                // True while the unfiltered list is open; pressing the head then goes back to the
                // team, which is why the title text changes with it.
                var everyone = _view == ViewReviews && _reviewFilter == "";
                cards.Add(new DashCard
                {
                    Key = ViewReviews, Number = due.ToString("N0"), Label = StaffReviewDueWords.CardLabel(due),
                    Warn = reviews.Any(r => StaffReviewDueWords.IsFinal(r) || StaffReviewDueWords.IsOverdue(r, Today)),
                    Title = everyone ? "Back to your team" : "Show every staff member's next review", Go = "Everyone ›",
                    Selected = _view == ViewReviews, HeadSelected = everyone,
                    Open = () => ToggleReviews(string.Empty),
                    Rows = ReviewRows.Select(filter =>
                    {
                        // Row bars are scaled against the whole review list rather than the due
                        // count, with a floor of 1.
                        var n = reviews.Count(r => StaffReviewDueWords.Matches(r, filter, Today));
                        var opened = _view == ViewReviews && _reviewFilter == filter;
                        return new DashCardFilter(StaffReviewDueWords.Label(filter, _reviewsTerm), n.ToString("N0"),
                            StaffReviewDueWords.Width(n, Math.Max(1, reviews.Count)).ToString(),
                            opened, () => ToggleReviews(filter),
                            opened ? "Back to your team" : "Show " + StaffReviewDueWords.Label(filter, _reviewsTerm).ToLowerInvariant(),
                            LabelWarn: filter != "soon" && n > 0);
                    }).ToList()
                });
            }

            // Appears only when the server marks the result as reviewable; the tile and its rows
            // navigate away instead of opening a section, so nothing here is ever Selected.
            if (_approvals is { Reviews: true } toApprove)
            {
                // Takes the current moment rather than Today, because the sub text is worked out
                // from a time of day.
                var now = NzClock.Now;
                // Only the first four groups become rows; each row opens its group's first item,
                // which the tooltip calls the oldest shift.
                var groups = ApprovalChaseWords.Groups(toApprove.Items);
                cards.Add(new DashCard
                {
                    Key = "approvals", Number = toApprove.Items.Count.ToString("N0"),
                    Label = "Shifts to approve", Sub = ApprovalChaseWords.CardSub(toApprove, now),
                    Warn = toApprove.Overdue, Title = "Open Variance review", Go = "Review ›",
                    Open = () => Nav.NavigateTo("/appointments?review=team"),
                    Rows = groups.Take(4).Select(g => new DashCardFilter(g.Name, g.Items.Count.ToString("N0"),
                        SmDashboardWords.Width(g.Items.Count, Math.Max(1, toApprove.Items.Count)).ToString(),
                        false,
                        () => Nav.NavigateTo(ApprovalChaseWords.ShiftRoute(g.Items[0].Key)),
                        "Open " + g.Name + "'s oldest shift: " + ApprovalChaseWords.GroupLine(g), LabelWarn: g.Overdue)).ToList()
                });
            }

            // The feed tile needs a feed with at least one kind; a feed whose kind list is empty
            // is not offered.
            if (_feed is { } feed && HasFeed)
            {
                cards.Add(new DashCard
                {
                    Key = ViewFeed, Number = feed.Items.Count.ToString("N0"),
                    Label = "Caseload feed", Sub = CaseloadFeedWords.TileSub(feed),
                    Selected = _view == ViewFeed, Open = () => Toggle(ViewFeed)
                });
            }

            return cards;
        }
    }

    /// <summary>
    /// A tile on the review card opens, or puts away, that lot.
    /// </summary>
    private void ToggleReviews(string filter)
    {
        // Pressing the filter already open goes back to the team; any other filter opens the
        // reviews view or switches it. The empty string stands for every staff member.
        if (_view == ViewReviews && _reviewFilter == filter) _view = ViewTeam;
        else
        {
            _view = ViewReviews;
            _reviewFilter = filter;
        }
    }

    /// <summary>
    /// Read from NzClock on each use, so the date moves on during a long session.
    /// </summary>
    private static DateTime Today => NzClock.Today;

    /// <summary>Whether this page shows the caseload feed at all.</summary>
    private bool HasFeed => _feed is { } f && CaseloadFeedWords.Kinds(f).Count > 0;

    /// <summary>
    /// Returns, for example, "2 quiet" when two staff count as quiet by their last write; an empty
    /// staff list gives "no staff yet" before the quiet count is considered.
    /// </summary>
    private static string QuietWord(SmDashboardDto dash)
    {
        var quiet = dash.Staff.Count(s => SmDashboardWords.IsQuiet(s.LastWrote, Today));
        return dash.Staff.Count == 0 ? "no staff yet" : quiet == 0 ? "no one quiet" : $"{quiet} quiet";
    }

    /// <summary>
    /// The larger of the queue's two counts, floored at 1 so an empty queue still gives a usable
    /// scale.
    /// </summary>
    private static int Max(JournalReviewQueueDto q) =>
        Math.Max(1, Math.Max(q.ToReview.Count, q.Returned.Count));

    /// <summary>A tile's filter opens the team again if it is already open.</summary>
    private void Toggle(string view) => _view = _view == view ? ViewTeam : view;

    /// <summary>
    /// A figure's filter opens, changes, or puts away, the many-clients grid under the caseload.
    /// A new filter on the open grid replaces it; the filter it is already showing puts it away.
    /// </summary>
    private void TogglePlans(SmDashboardWords.PlanFilter filter)
    {
        // Choosing All while the plans view shows another filter switches to All rather than
        // closing the view.
        if (_view == ViewPlans && _planFilter == filter) _view = ViewTeam;
        else
        {
            _view = ViewPlans;
            _planFilter = filter;
        }
    }

    /// <summary>Review is the queue's only action, so opening it goes straight to the list.</summary>
    private void ShowQueue(bool returned)
    {
        // Clears the author so a tile press always shows the whole queue; _focus is left as it
        // was.
        _view = ViewQueue;
        _returned = returned;
        _author = null;
    }

    /// <summary>Hands the header switch's choice to the card row.</summary>
    private Task ChooseCards(string choice) => _cardRow is { } row ? row.ChooseAsync(choice) : Task.CompletedTask;

    /// <summary>
    /// Moves only _view; the filter fields keep their values until a tile or address sets them
    /// again.
    /// </summary>
    private void BackToTeam() => _view = ViewTeam;

    /// <summary>A staff member's journals, filtered to whoever's card it came from.</summary>
    private void OpenStaff(SmDashboardWords.TeamRow row) => OpenStaff(row.Id, row.Name);

    private void OpenStaff(int id, string name)
    {
        // With a journals queue the card filters it to the author; without one, the feed
        // is filtered to them instead.
        if (_queue is not null)
        {
            _view = ViewQueue;
            _returned = false;
            _author = (id, name);
            return;
        }

        // Staff carry true in the chip and clients false; that flag is the only difference between
        // the two paths into the feed.
        OpenFeedFor(new CaseloadFeedWords.PersonChip(true, id, name));
    }

    /// <summary>A client, with a plan or notes of their own; both of those filters live on the feed.</summary>
    private void OpenClient(SmDashboardWords.TeamRow row) => OpenClient(row.Id, row.Name);

    private void OpenClient(int id, string name) =>
        OpenFeedFor(new CaseloadFeedWords.PersonChip(false, id, name));

    /// <summary>Whether the chart / grid switch applies to what is shown.</summary>
    private bool HasReadings => !_loading && _failure is null && _view is ViewTeam or ViewPlans
                                 && _dash is not null;

    /// <summary>
    /// Does nothing when the reading is unchanged, so a repeated choice saves nothing; the save is
    /// started without being awaited, and the new reading shows on the next render.
    /// </summary>
    private void SetReading(bool chart)
    {
        if (_chart == chart) return;
        _chart = chart;
        _ = SaveReadingAsync(chart ? "chart" : "grid");
    }

    private async Task SaveReadingAsync(string reading)
    {
        try { await Prefs.SetReadingAsync(ReadingKey, reading); } catch {/* read once a session — a failure is not worth saying */}
    }

    /// <summary>
    /// One dashboard area, with its own address, so it can be opened in its own window;
    /// <see cref="Figure"/> shows a single tile on its own, as a card.
    /// </summary>
    [Parameter] public string? Area { get; set; }
    [Parameter] public string? Figure { get; set; }
    [Parameter] public string FigureLabel { get; set; } = "";
    [Parameter] public bool FigureWide { get; set; }
    [Parameter] public EventCallback OnFigureOpen { get; set; }
    /// <summary>
    /// InitialView counts only when Area is null, both at start and in OnParametersSet.
    /// </summary>
    [Parameter] public string? InitialView { get; set; }
    /// <summary>
    /// Read only once, in OnInitializedAsync.
    /// </summary>
    [Parameter] public int? InitialJournal { get; set; }

    /// <summary>
    /// A null Area means the full dashboard; any Area value, even one ApplyArea does not recognise,
    /// switches to a single-area view.
    /// </summary>
    private bool Whole => Area is null;

    /// <summary>Standing in the dashboard's column, with its caption above.</summary>
    [CascadingParameter(Name = "DashAreaHosted")] public bool Hosted { get; set; }

    /// <summary>The area as an address holds it — re-stated, so a back button changes it too.</summary>
    private string AreaValue => _view switch
    {
        ViewPlans => _planFilter == SmDashboardWords.PlanFilter.All ? _view : _view + "." + _planFilter,
        ViewQueue => _returned ? "journals.returned" : _view,
        ViewReviews => _reviewFilter.Length == 0 ? _view : "reviews." + _reviewFilter,
        _ => _view
    };

    /// <summary>
    /// Title for the pop-out button's label and the new window, matching the section that AreaValue
    /// addresses.
    /// </summary>
    private string AreaTitle => _view switch
    {
        ViewPlans => SmDashboardWords.FilterLabel(_planFilter),
        ViewFund => "Clients overspending",
        ViewFeed => "Caseload feed",
        ViewPins => "Pinned for assessments",
        ViewQueue => _returned ? "Returned to staff" : "Journals to review",
        ViewReviews => StaffReviewDueWords.Title(_reviewFilter, _reviewsTerm),
        _ => "Your team"
    };

    /// <summary>
    /// For example the returned tab opens "/dashboard?area=journals.returned" titled "Returned to
    /// staff · My teams"; escaping keeps the dots and any filter text intact in the query.
    /// </summary>
    private void PopOut() => Popout.OpenPage(
        "/dashboard?area=" + Uri.EscapeDataString(AreaValue), AreaTitle + " · My teams");

    /// <summary>
    /// The area last applied, so OnParametersSet applies again only when the address really
    /// changes, not on every parameter pass.
    /// </summary>
    private string? _appliedView;

    /// <summary>Reading the address and setting the field is what keeps the back button honest.</summary>
    private void ApplyArea(string? area)
    {
        // Null or empty leaves the current view alone; the split limit of 2 keeps everything after
        // the first dot as the filter, and an unknown first part changes nothing.
        if (string.IsNullOrEmpty(area)) return;
        var parts = area.Split('.', 2);
        switch (parts[0])
        {
            case ViewTeam:
            case ViewFund:
            case ViewFeed:
            case ViewPins:
                _view = parts[0];
                break;
            case ViewPlans:
                _view = ViewPlans;
                // A filter that does not parse as a PlanFilter name falls back to All, so
                // "plans.Nonsense" opens the plans view unfiltered.
                _planFilter = parts.Length > 1 && Enum.TryParse<SmDashboardWords.PlanFilter>(parts[1], out var filter) ? filter : SmDashboardWords.PlanFilter.All;
                break;
            case ViewQueue:
                _view = ViewQueue;
                // Anything other than exactly "returned" after the dot opens the to-review tab.
                _returned = parts.Length > 1 && parts[1] == "returned";
                break;
            case ViewReviews:
                _view = ViewReviews;
                // The review filter is taken as given, without checking it against ReviewRows.
                _reviewFilter = parts.Length > 1 ? parts[1] : string.Empty;
                break;
        }
    }

    /// <summary>Opening a section whose data loaded empty falls back to something that holds them.</summary>
    private void FallBack()
    {
        // Team and plans count as holding data whenever the dashboard loaded; opening "pins" after
        // the pins read failed lands on the team, or on the queue if the team failed too.
        var holds = _view switch
        {
            ViewFund => _dash?.OverFunding is not null,
            ViewFeed => HasFeed,
            ViewPins => _pins is not null,
            ViewQueue => _queue is not null,
            ViewReviews => Reviews is not null,
            _ => _dash is not null
        };
        if (!holds) _view = _dash is not null ? ViewTeam : ViewQueue;
    }

    /// <summary>
    /// Builds a new list on each access, keeping only rows whose UserId is one of the team's staff;
    /// null until both reviews and the dashboard have loaded.
    /// </summary>
    private IReadOnlyList<StaffReviewDueRowDto>? Reviews => _reviews is not null && _dash is not null
        ? _reviews.Where(r => _staffIds.Contains(r.UserId)).ToList()
        : null;

    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account the page sends the user home and loads nothing.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/"); return; }
        // Registers at most once; with no tracker cascaded there is no automatic refresh.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        _chart = Views.Reading(ReadingKey) != "grid";
        // Area takes precedence over InitialView, and the value is remembered so OnParametersSet
        // can tell a real change.
        _appliedView = Area ?? InitialView;
        ApplyArea(_appliedView);

        // A journal asked for in the address opens in the queue, focused.
        if (InitialJournal is { } focus) ReviewFromFeed(focus);

        // The load must finish before FallBack can judge which section has data, and approvals are
        // read only afterwards, so their delay or failure never holds up the caseload.
        await LoadAsync();
        FallBack();
        await LoadApprovalsAsync();
    }

    /// <summary>Separate from the caseload's read: one failing should not blank the rest.</summary>
    private async Task LoadApprovalsAsync()
    {
        // Any failure leaves _approvals as it was, so a refresh that fails keeps the previous
        // tile.
        try { _approvals = await Api.GetApprovalsDueAsync(); }
        catch (Exception) { /* the rest of the page still holds */ }
    }

    protected override void OnParametersSet()
    {
        var area = Area ?? InitialView;
        // A change that arrives mid-load is not lost: _appliedView is left untouched, so the first
        // parameter pass after loading ends applies it.
        if (area == _appliedView || _loading) return;
        _appliedView = area;
        ApplyArea(area);
        FallBack();
    }

    /// <summary>
    /// The staff reviews due, with the period term alongside them; <c>null</c> for a user
    /// who may not see every staff member's reviews, or when the read fails.
    /// </summary>
    private async Task<List<StaffReviewDueRowDto>?> LoadReviewsAsync()
    {
        try
        {
            // Permissions are read first so a user lacking them never requests the reviews;
            // administrators pass regardless of the named permission.
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            if (!permissions.IsAdministrator && !permissions.HasPermission("STAFF_REVIEWS_VIEW_ALL")) return null;
            var page = await Api.GetStaffReviewsDueAsync();
            // The term is stored on the component here, while the rows go back to the caller.
            _reviewsTerm = page.PeriodTerm;
            return page.Rows;
        }
        catch (Exception) { return null; }
    }

    /// <summary>Pinning moves people on and off the list, so it is read again behind the switch.</summary>
    private async Task ReloadPinsAsync()
    {
        // A failed read keeps the pins already shown.
        try { _pins = await Api.GetCaseloadPinsAsync(); }
        catch (Exception) { /* the list as it stood still holds; it is being asked for again */ }
    }

    /// <summary>
    /// Created on first use from the service provider and then reused, so every load goes through
    /// one KeptLoad.
    /// </summary>
    private KeptLoad? _kept;

    /// <summary>Repainting with a copy kept for this account, and refreshing behind what it showed.</summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    private async Task LoadAsync()
    {
        // Every load uses this same key, so each read replaces the one before it under the same
        // name.
        const string readKey = "dashboard.sm";

        try
        {
            // The apply step sets every field from one SmRead at once, so whichever read RunAsync
            // hands it, the screen shows a matching set of queue, feed, pins and team.
            await Kept.RunAsync(readKey,
                ReadAllAsync,
                read =>
                {
                    _queue = read.Queue;
                    _failure = null;
                    _feed = read.Feed;
                    _pins = read.Pins;
                    _dash = read.Dash;
                    _dashFailure = null;
                    // Rebuilt from the dashboard each time, since it decides which review rows
                    // Reviews keeps.
                    _staffIds = read.Dash.Staff.Select(s => s.Id).ToHashSet();
                    _reviews = read.Reviews ?? _reviews; // one bad read does not blank a good one
                    _loading = false;
                    // On the whole path the source is always told the load finished; the partial
                    // path does so only when the queue did not fail.
                    _freshnessSource?.Loaded();
                },
                StateHasChanged,
                null);
        }
        catch (PartRead) { /* what the parts read is already on screen */ }
    }

    /// <summary>
    /// Breaks out of the kept load when a part failed, so the copy kept from a whole read
    /// is not overwritten by one with parts missing.
    /// </summary>
    private sealed class PartRead : Exception;

    /// <summary>
    /// The whole caseload's read. Each part that arrives is shown; a part that fails leaves
    /// what it showed before, and the read then ends in <see cref="PartRead"/>.
    /// </summary>
    private async Task<SmRead> ReadAllAsync()
    {
        // All five reads start before any is awaited, so they run together; the awaits below
        // collect them one at a time in a fixed order.
        var queueTask = Api.GetJournalReviewQueueAsync();
        var feedTask = Api.GetCaseloadFeedAsync();
        var pinsTask = Api.GetCaseloadPinsAsync();
        var dashTask = Api.GetSmDashboardAsync();
        // LoadReviewsAsync catches its own failures and returns null, so reviews never mark a read
        // as partial.
        var reviewsTask = LoadReviewsAsync();
        var whole = true;

        try
        {
            // Each result is written to its field at once, so a part that arrived stays on screen
            // even if a later part fails.
            _queue = await queueTask;
            _failure = null;
        }
        catch (Exception ex)
        {
            whole = false;
            // The queue's error blocks the page only when there is no earlier queue to show;
            // otherwise the old queue stays and the error is dropped.
            if (_queue is null) _failure = ex.ToUserMessage();
        }

        try
        {
            _feed = await feedTask;
        }
        catch (Exception)
        {
            whole = false;
        }

        try
        {
            _pins = await pinsTask;
        }
        catch (Exception)
        {
            whole = false;
        }

        try
        {
            _dash = await dashTask;
            _dashFailure = null;
        }
        catch (Exception ex)
        {
            whole = false;
            if (_dash is null) _dashFailure = ex.ToUserMessage();
        }

        var reviews = await reviewsTask;
        // The ! operators rely on whole staying true only when all four awaits assigned their
        // fields.
        if (whole) return new SmRead(_queue!, _feed!, _pins!, _dash!, reviews);

        // On a partial read, the state the apply step would set is set here instead, and PartRead
        // then ends the kept load so this read is not stored. For example, a failed feed with
        // everything else fetched still lifts the loading state and rebuilds _staffIds.
        _staffIds = _dash?.Staff.Select(s => s.Id).ToHashSet() ?? new HashSet<int>();
        _reviews = reviews ?? _reviews;
        _loading = false;
        if (_failure is null) _freshnessSource?.Loaded();
        throw new PartRead();
    }

    /// <summary>What the caseload's read keeps, to repaint from.</summary>
    private sealed record SmRead(
        JournalReviewQueueDto Queue, CaseloadFeedDto Feed, CaseloadPinsDto Pins, SmDashboardDto Dash,
        List<StaffReviewDueRowDto>? Reviews);

    /// <summary>Silently repaint the view the coordinator is on — reached from the freshness pass.</summary>
    private async Task RefreshAsync()
    {
        // Repeats the same two loads and in the same order as start-up, but without FallBack, so
        // the current view is kept.
        await LoadAsync();
        await LoadApprovalsAsync();
        // InvokeAsync moves the re-render onto the renderer's context, because the tracker may
        // call this from elsewhere; it runs once both loads have finished.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Gives the queue's change callback a Task-returning method that reloads the whole caseload.
    /// </summary>
    private Task ReloadAsync() => LoadAsync();

    /// <summary>Opens the feed filtered to one person; without a feed, their profile.</summary>
    private void OpenFeedFor(CaseloadFeedWords.PersonChip person)
    {
        // Without a feed that has kinds, the person's own page opens instead; client 42 goes to
        // /people/42.
        if (!HasFeed) { Nav.NavigateTo($"/people/{person.Id}"); return; }
        _view = ViewFeed;
        _feedPerson = person;
        _feedPersonRequest++; // a second press of the same client is still a request to land
    }

    /// <summary>
    /// Also used at start for a journal named in the address; it opens the queue on its to-review
    /// tab with no author filter.
    /// </summary>
    private void ReviewFromFeed(int journalId)
    {
        _view = ViewQueue;
        _returned = false;
        _author = null;
        _focus = journalId;
    }

    /// <summary>
    /// Releases the freshness registration; with no tracker there is nothing to release.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
