/*
 * Runs the roster page for the /appointments routes. It loads the viewer's roster centre from the
 * API, picks a tab, and draws the matching pane under a header whose buttons depend on the
 * viewer's rights. The panes are the roster board, cover, hours, review, trends, timesheets,
 * holidays and history. Panes report back only through event callbacks: most set _slide, the
 * single request handed to RosterSlideouts, or bump _version so that every pane reloads. LoadAsync
 * runs on initialisation, on Try again and from the freshness tracker. After a good load, and on
 * each parameter set, query-string values open their tab or slideout once per distinct value.
 * Stamp fields guard this so re-renders do not reopen anything.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Teams;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Appointments.Availability;
using EvtaRel.UI.Appointments.Timeline;
using EvtaRel.UI.Components;
using EvtaRel.UI.People;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

[Layout(typeof(AppLayout))]
[Route("/appointments")]
[Route("/appointments/{PhonePlace}")]
[Route("/appointments/{PhonePlace}/{PhonePart}")]
public partial class AppointmentsCentre : ComponentBase, IDisposable
{
    /// <summary>
    /// When a tracker is cascaded, OnInitializedAsync registers a reload with it and each good load
    /// reports Loaded(). When none is cascaded, neither happens.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Non-null when the page is shown in a popout window; tab openings are then not reported to
    /// NavigationTracker.
    /// </summary>
    [CascadingParameter] public PopoutWindowContext? Popped { get; set; }
    [Inject] private NavigationManager Nav { get; set; } = null!;
    /// <summary>
    /// Keyed store: LoadAsync keeps each fetched centre under "roster.centre" and reads it back to
    /// draw an empty board before the API answers.
    /// </summary>
    [Inject] private LastRead Last { get; set; } = null!;
    /// <summary>
    /// Used to resolve optional services (GridViewStates, PersonalPreferences, KeptLoad) with
    /// GetService, so each use copes with the service being absent.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;

    /// <summary>
    /// Only reachable from the "Available shifts" header button, which is drawn only while
    /// _openShifts is true.
    /// </summary>
    private void OpenShifts() => Nav.NavigateTo("/appointments/open-shifts");

    /// <summary>
    /// Created on first use from the service provider and then reused for every counts fetch.
    /// </summary>
    private KeptLoad? _keptCounts;
    private KeptLoad KeptCounts => _keptCounts ??= KeptLoad.For(Services);
    /// <summary>
    /// Null when no GridViewStates is registered; RestoreTab then cannot read the saved tab and
    /// leaves it on Mine.
    /// </summary>
    private GridViewStates? Views => (GridViewStates?)Services.GetService(typeof(GridViewStates));

    /// <summary>
    /// Public so that links elsewhere can use the same query name that VisitQuery binds to.
    /// </summary>
    public const string VisitParam = "visit";

    /// <summary>
    /// Tab keys, compared with the keys built by AppointmentTabs.For and with TabQuery. Team also
    /// doubles as the one ReviewQuery value that is acted on.
    /// </summary>
    private const string Mine = "mine";
    private const string Team = "team";
    private const string Cover = "cover";
    private const string Hours = "hours";
    private const string Review = "review";
    private const string Timesheets = "timesheets";
    private const string Trends = "trends";
    private const string Holidays = "holidays";
    private const string History = "history";
    private const string NotSwitchedOn = "The roster is not switched on for you.";
    /// <summary>
    /// The *Opened fields hold the last query value already acted on. OpenAskedVisit opens each
    /// asked view once per distinct value, instead of again on every parameter set or reload.
    /// </summary>
    private string? _reviewOpened;
    /// <summary>
    /// One-shot for the "do" query: once either action has run, no later "do" value acts on this
    /// page instance.
    /// </summary>
    private bool _doOpened;
    private string? _teamOpened;
    private string? _hoursOpened;
    /// <summary>
    /// Team ids parsed from the "team" query for the Team pane; null when none parse to a positive
    /// id.
    /// </summary>
    private IReadOnlyList<int>? _teamSeed;
    private DateTime? _teamDay;
    /// <summary>
    /// Bumped for each team request and used as the Team RosterPane's key. A new request therefore
    /// rebuilds the pane with the new seed and date instead of keeping the old pane's state.
    /// </summary>
    private int _teamAsk;
    private string? _visitOpened;
    private string? _coverOpened;
    private string? _superviseOpened;
    private string? _holidayOpened;
    private DateTime? _holidayDay;
    /// <summary>
    /// True when the permissions allow open shifts. _openShiftsUnread is true only when that check
    /// threw, and it swaps the link for a retry button.
    /// </summary>
    private bool _openShifts;
    private bool _openShiftsUnread;
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Starts on Mine. RestoreTab, the query handling, PickTabAsync and the pane callbacks move it.
    /// </summary>
    private string _tab = Mine;
    /// <summary>
    /// _hoursAsked makes the leader-only permission fetch happen once per page instance;
    /// _canSeeHours holds its answer, and it stays false if the fetch failed.
    /// </summary>
    private bool _hoursAsked;
    private bool _canSeeHours;
    private HoursPane? _hoursPane;
    /// <summary>
    /// Count reported by HoursPane through CountChanged, fed into the tab list built by Tabs.
    /// </summary>
    private int? _hoursOver;
    /// <summary>
    /// Null while loading with nothing kept, when the viewer is gated, or after a 404.
    /// </summary>
    private ApptCentreDto? _centre;
    /// <summary>
    /// One team scope shared by the Hours, Review and Trends panes and by the counts cache key, so
    /// that a change made in any team menu applies to all of them.
    /// </summary>
    private readonly TeamScopeState _scope = new();
    /// <summary>
    /// Counts from CountsAsync, passed to AppointmentTabs.For; null before the first fetch or after
    /// a failed one.
    /// </summary>
    private ApptCountsDto? _counts;
    private KeptLoad? _keptScope;
    /// <summary>
    /// Message shown in place of the body. It is cleared at the start of every LoadAsync.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Key under which PickTabAsync saves the Mine/Team choice and RestoreTab reads it back.
    /// </summary>
    private const string TabReading = "roster.tab";
    // Picked up where it was left rather than resetting on every visit.
    private bool _tabRestored;
    /// <summary>
    /// Set once the leader's Hours default has been decided, so the default is never applied twice.
    /// </summary>
    private bool _hoursDefaulted;
    // An answer that lands later must not move the reader once they have
    // picked for themselves - the page only gets it as a default.
    private bool _tabPicked;
    private string? _mineMeta;
    private string? _teamMeta;
    /// <summary>
    /// True when the viewer is a client or the centre came back 404; the body then shows only
    /// NotSwitchedOn and the header drops its actions.
    /// </summary>
    private bool _gated;
    /// <summary>
    /// _retrying is set by Try again. LoadAsync turns it into _focusRetry only when that load
    /// fails, and OnAfterRenderAsync then focuses the new Try again button captured into _retry.
    /// </summary>
    private bool _retrying;
    private bool _focusRetry;
    private ElementReference _retry;
    /// <summary>
    /// Passed to CoverPane as SelectKey; set only by ToCover.
    /// </summary>
    private string? _coverKey;

    /// <summary>
    /// Ticks by calling back into the page; LoadAsync feeds it a kept centre with Advance and a
    /// live one with Read.
    /// </summary>
    private RosterClock? _clock;
    /// <summary>
    /// Review target. ReviewWorker and ReviewClient each clear the other, so at most one of these
    /// two is set through those paths. When both are null, the Review tab shows VarianceList
    /// instead of a board.
    /// </summary>
    private int? _reviewWorker;
    private DateTime? _reviewDay;
    private int? _reviewClient;
    /// <summary>
    /// Key of the review RosterPane. Only ToReview bumps it, so a review asked from a slideout
    /// rebuilds the pane at the asked day.
    /// </summary>
    private int _reviewAsk;
    /// <summary>
    /// Bumped by ChangedAsync and passed to every tab pane as Version, so that each pane can reload
    /// after a change made elsewhere.
    /// </summary>
    private int _version;
    /// <summary>
    /// The one slideout request shown by RosterSlideouts. Setting a new one replaces the old one,
    /// and the tab jumps that open a pane set it to null.
    /// </summary>
    private RosterSlide? _slide;
    /// <summary>
    /// Draft reported by RosterSlideouts through OnDraft and handed to the roster boards. ToReview
    /// and ToCover drop it.
    /// </summary>
    private RosterDraft? _draft;
    /// <summary>
    /// Last RosterPane captured from any branch; NewAppointment uses it only while RosterDrawn says
    /// a board is actually in the body.
    /// </summary>
    private RosterPane? _rosterPane;
    // The roster board is drawn: the branches of the body that show a RosterPane.
    private bool RosterDrawn => !_gated && _failure == null && _centre != null
        && _tab is not (Cover or Hours or Trends or Timesheets or Holidays or History)
        && (_tab != Review || _reviewClient != null || _reviewWorker != null);

    /// <summary>
    /// Builds the layout in order: header, tab strip (only with more than one tab), body branch for
    /// the current tab, then slideouts. Sequence numbers are constants per call site, as the
    /// renderer's diffing expects, so a new frame needs its own unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost appt");
        // A null value leaves the attribute out, so data-span="board" is present only while a
        // roster board is drawn.
        builder.AddAttribute(2, "data-span", RosterDrawn ? "board" : null);
        builder.OpenComponent<DsCentreHeader>(3);
        builder.AddComponentParameter(4, "Icon", "calendar");
        builder.AddComponentParameter(5, "Title", "Roster");
        builder.AddComponentParameter(6, "Meta", MetaLine);
        builder.AddComponentParameter(7, "TitleTour", "roster-title");
        // Renders only on the Holidays tab: an about box with one bold heading and text paragraph
        // per HolidayRosterPane.AboutPoints entry.
        builder.AddAttribute(8, "TitleExtra", (RenderFragment)(extra =>
        {
            if (_tab != Holidays) return;
            extra.OpenComponent<DsAbout>(9);
            extra.AddComponentParameter(10, "Kicker", "Roster");
            extra.AddComponentParameter(11, "Title", "Public holidays");
            extra.AddAttribute(12, "ChildContent", (RenderFragment)(about =>
            {
                foreach (var (heading, text) in HolidayRosterPane.AboutPoints)
                {
                    about.OpenElement(13, "p");
                    about.AddAttribute(14, "class", "dnote");
                    about.OpenElement(15, "b");
                    about.AddAttribute(16, "class", "ds-about-h");
                    about.AddContent(17, heading);
                    about.CloseElement();
                    about.AddContent(18, text);
                    about.CloseElement();
                }
            }));
            extra.CloseComponent();
        }));
        // Nothing when gated. Otherwise the export menu, then at most one of three button groups,
        // tested in order, then either the open-shifts link or its retry button.
        builder.AddAttribute(19, "Actions", (RenderFragment)(actions =>
        {
            if (_gated) return;
            actions.OpenComponent<DsExportMenu>(20);
            actions.CloseComponent();
            // First choice: when AppointmentTabs.HasPrimary allows primary actions for this viewer
            // on this tab, show Availability plus New shift.
            if (_centre is { } primary && AppointmentTabs.HasPrimary(primary.Viewer, _tab))
            {
                actions.OpenComponent<DsButtonControl>(21);
                actions.AddComponentParameter(22, "Label", "Availability");
                actions.AddComponentParameter(23, "Size", "band");
                actions.AddComponentParameter(24, "data-tour", "roster-availability-people");
                actions.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create(this, ShowAvailability));
                actions.CloseComponent();
                actions.OpenElement(26, "span");
                actions.AddAttribute(27, "data-tour", "roster-new");
                actions.OpenComponent<DsButtonPrimary>(28);
                actions.AddComponentParameter(29, "Size", "band");
                actions.AddComponentParameter(30, "Label", "New shift");
                actions.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create(this, NewAppointment));
                actions.CloseComponent();
                actions.CloseElement();
            }
            else if (_tab == Hours && _hoursPane is { CanRequest: true })
            {
                actions.OpenComponent<DsButtonPrimary>(32);
                actions.AddComponentParameter(33, "Size", "band");
                actions.AddComponentParameter(34, "Label", "Request availability");
                actions.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create(this, () => { _hoursPane?.OpenRequest(); }));
                actions.CloseComponent();
            }
            else if (_centre is { Viewer.CanAskAvailability: true } asking)
            {
                actions.OpenComponent<DsButtonControl>(36);
                actions.AddComponentParameter(37, "Label", "Request availability");
                actions.AddComponentParameter(38, "Size", "band");
                actions.AddComponentParameter(39, "data-tour", "roster-request");
                actions.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create(this, () => { _slide = new AvailabilitySlide(asking.Viewer.UserId, null); }));
                actions.CloseComponent();
            }
            // Link when open shifts are allowed; when the permission check threw, a button that
            // reruns OpenShiftsAsync instead.
            if (_openShifts)
            {
                actions.OpenComponent<DsButtonControl>(41);
                actions.AddComponentParameter(42, "Label", "Available shifts");
                actions.AddComponentParameter(43, "Size", "band");
                actions.AddComponentParameter(44, "data-tour", "roster-available-shifts");
                actions.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create(this, OpenShifts));
                actions.CloseComponent();
            }
            else if (_openShiftsUnread)
            {
                actions.OpenComponent<DsButtonControl>(46);
                actions.AddComponentParameter(47, "Label", "Check available shifts again");
                actions.AddComponentParameter(48, "Size", "band");
                actions.AddComponentParameter(49, "Title", "Raldalio could not check whether you can see available shifts.");
                actions.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create(this, OpenShiftsAsync));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // The strip is skipped when the viewer has a single tab. Picking a tab goes through
        // PickTabAsync, which saves the choice.
        if (_centre is { } centre && Tabs(centre).Count > 1)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "centre-strip");
            builder.OpenComponent<DsTabBar>(53);
            builder.AddComponentParameter(54, "Label", "Roster");
            builder.AddComponentParameter(55, "Tabs", (IReadOnlyList<DsTabBar.Tab>)Tabs(centre));
            builder.AddComponentParameter(56, "Value", _tab);
            builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this, PickTabAsync));
            builder.AddComponentParameter(58, "Tour", "roster-tabs");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The order of the branches matters: gated beats failure, and failure beats loading. A 404
        // therefore never shows error text, and an error replaces the body even while an earlier
        // centre is still held.
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "centre-body");
        if (_gated)
        {
            builder.OpenElement(61, "p");
            builder.AddAttribute(62, "class", "rsh-gate");
            builder.AddContent(63, NotSwitchedOn);
            builder.CloseElement();
        }
        else if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(64);
            builder.AddComponentParameter(65, "Title", "The roster did not load");
            builder.AddComponentParameter(66, "Message", failure);
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(error =>
            {
                error.OpenElement(68, "button");
                error.AddAttribute(69, "class", "pctl");
                error.AddAttribute(70, "type", "button");
                error.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
                // Captured so that OnAfterRenderAsync can focus this button after a retry that
                // failed again.
                error.AddElementReferenceCapture(72, element => _retry = element);
                error.AddContent(73, "Try again");
                error.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_centre == null)
        {
            builder.OpenComponent<DsStateLoading>(74);
            builder.AddComponentParameter(75, "Label", "Loading shifts");
            builder.CloseComponent();
        }
        else if (_tab == Team)
        {
            builder.OpenComponent<RosterPane>(76);
            builder.AddComponentParameter(77, "Centre", _centre);
            builder.AddComponentParameter(78, "Team", true);
            builder.AddComponentParameter(79, "Version", _version);
            builder.AddComponentParameter(80, "OpenKey", OpenedKey);
            builder.AddComponentParameter(81, "Draft", _draft);
            builder.AddComponentParameter(82, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, Slide));
            builder.AddComponentParameter(83, "OnMeta", EventCallback.Factory.Create<string>(this, m => { _teamMeta = m; }));
            builder.AddComponentParameter(84, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
            // SeedTeams and InitialDate come from the team query link; they are read by a pane
            // that SetKey(_teamAsk) rebuilds for each new link.
            builder.AddComponentParameter(85, "SeedTeams", _teamSeed);
            builder.AddComponentParameter(86, "InitialDate", _teamDay);
            // A changed key makes the renderer replace the pane instead of updating it. A second
            // team link therefore starts a fresh board rather than passing new seeds to one that
            // already started.
            builder.SetKey(_teamAsk);
            builder.AddComponentReferenceCapture(87, pane => _rosterPane = (RosterPane)pane);
            builder.CloseComponent();
        }
        else if (_tab == Cover)
        {
            builder.OpenComponent<CoverPane>(88);
            builder.AddComponentParameter(89, "Centre", _centre);
            builder.AddComponentParameter(90, "SelectKey", _coverKey);
            builder.AddComponentParameter(91, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, Slide));
            builder.AddComponentParameter(92, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
            builder.AddComponentParameter(93, "Version", _version);
            // A delegate rather than a value, so that CoverPane reads the roster clock each time
            // it needs the time.
            builder.AddComponentParameter(94, "Clock", new Func<DateTime>(ClockNow));
            builder.CloseComponent();
        }
        else if (_tab == Hours)
        {
            builder.OpenComponent<HoursPane>(95);
            // Re-renders this page when the hours list changes, so the Actions header re-checks
            // _hoursPane.CanRequest.
            builder.AddComponentParameter(96, "ListChanged", EventCallback.Factory.Create(this, StateHasChanged));
            builder.AddComponentParameter(97, "Scope", _scope.Scope);
            builder.AddComponentParameter(98, "TeamMenu", ReviewTeamMenu);
            builder.AddComponentParameter(99, "TeamLabel", _scope.IsEverything ? null : _scope.Label("your teams"));
            builder.AddComponentParameter(100, "CountChanged", EventCallback.Factory.Create<int?>(this, OnHoursCount));
            builder.AddComponentParameter(101, "OpenRequested", EventCallback.Factory.Create<(int, DateTime?)>(this, OpenHoursRoster));
            // Booking from a match is offered only to viewers who can change the roster; the
            // default callback has no delegate.
            builder.AddComponentParameter(102, "OnBook", _centre.Viewer.CanChange
                ? EventCallback.Factory.Create<(int, int)>(this, BookMatch)
                : default(EventCallback<(int, int)>));
            // Moves to Cover without setting _coverKey, so CoverPane keeps whatever SelectKey it
            // had.
            builder.AddComponentParameter(103, "OnCover", EventCallback.Factory.Create(this, () => { _tab = Cover; }));
            builder.AddComponentParameter(104, "Version", _version);
            builder.AddComponentParameter(105, "OnAvailability", EventCallback.Factory.Create<int>(this, ShowAvailabilityOf));
            builder.AddComponentParameter(106, "OnShift", EventCallback.Factory.Create<string>(this, ShowShift));
            builder.AddComponentParameter(107, "OnGap", EventCallback.Factory.Create<TravelGapSlide>(this, Slide));
            builder.AddComponentParameter(108, "OnBookLunch", EventCallback.Factory.Create<(int, DateTime)>(this, BookLunch));
            builder.AddComponentReferenceCapture(109, pane => _hoursPane = (HoursPane)pane);
            builder.CloseComponent();
        }
        else if (_tab == Review)
        {
            // A chosen worker or client opens a board in its variance view; with neither chosen,
            // the review queue (VarianceList) is shown.
            if (_reviewClient != null || _reviewWorker != null)
            {
                builder.OpenComponent<RosterPane>(110);
                builder.AddComponentParameter(111, "Centre", _centre);
                builder.AddComponentParameter(112, "Review", true);
                builder.AddComponentParameter(113, "PersonId", _reviewWorker);
                builder.AddComponentParameter(114, "ClientId", _reviewClient);
                builder.AddComponentParameter(115, "InitialView", "variance");
                builder.AddComponentParameter(116, "InitialDate", _reviewDay);
                builder.AddComponentParameter(117, "Version", _version);
                builder.AddComponentParameter(118, "OpenKey", OpenedKey);
                builder.AddComponentParameter(119, "Draft", _draft);
                builder.AddComponentParameter(120, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, Slide));
                builder.AddComponentParameter(121, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
                builder.AddComponentParameter(122, "OnTeam", EventCallback.Factory.Create(this, ToReviewQueue));
                builder.AddComponentParameter(123, "OnPerson", EventCallback.Factory.Create<int>(this, ReviewWorker));
                builder.AddComponentParameter(124, "OnClient", EventCallback.Factory.Create<int>(this, ReviewClient));
                // Keyed by _reviewAsk, so ToReview rebuilds the board. ReviewWorker and
                // ReviewClient leave the key alone, so the same pane receives the new PersonId or
                // ClientId as parameters.
                builder.SetKey(_reviewAsk);
                builder.AddComponentReferenceCapture(125, pane => _rosterPane = (RosterPane)pane);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<VarianceList>(126);
                builder.AddComponentParameter(127, "Centre", _centre);
                builder.AddComponentParameter(128, "OnWorker", EventCallback.Factory.Create<int>(this, ReviewWorker));
                builder.AddComponentParameter(129, "OnClient", EventCallback.Factory.Create<int>(this, ReviewClient));
                builder.AddComponentParameter(130, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, Slide));
                // The queue refreshes only counts on change; _version is not bumped, so the other
                // panes are not asked to reload.
                builder.AddComponentParameter(131, "OnChanged", EventCallback.Factory.Create(this, CountsAsync));
                builder.AddComponentParameter(132, "Version", _version);
                builder.AddComponentParameter(133, "TeamIds", (IReadOnlyCollection<int>?)_scope.TeamIds);
                builder.AddComponentParameter(134, "ScopeTitle", ReviewScopeTitle);
                builder.AddComponentParameter(135, "TeamLabel", _scope.IsEverything ? null : _scope.Label("your teams"));
                builder.AddComponentParameter(136, "TeamMenu", ReviewTeamMenu);
                builder.CloseComponent();
            }
        }
        else if (_tab == Trends)
        {
            builder.OpenComponent<TrendsPane>(137);
            builder.AddComponentParameter(138, "TeamIds", (IReadOnlyCollection<int>?)_scope.TeamIds);
            builder.AddComponentParameter(139, "TeamMenu", ReviewTeamMenu);
            builder.AddComponentParameter(140, "TeamLabel", _scope.IsEverything ? null : _scope.Label("your teams"));
            builder.AddComponentParameter(141, "Version", _version);
            builder.AddComponentParameter(142, "OnShift", EventCallback.Factory.Create<string>(this, ShowShift));
            builder.AddComponentParameter(143, "OnRoster", EventCallback.Factory.Create<(int, DateTime?)>(this, OpenHoursRoster));
            builder.CloseComponent();
        }
        else if (_tab == Timesheets)
        {
            builder.OpenComponent<TimesheetsPane>(144);
            builder.AddComponentParameter(145, "Centre", _centre);
            builder.AddComponentParameter(146, "Version", _version);
            builder.AddComponentParameter(147, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, Slide));
            builder.AddComponentParameter(148, "OnReview", EventCallback.Factory.Create(this, ToReviewQueue));
            builder.CloseComponent();
        }
        else if (_tab == Holidays)
        {
            builder.OpenComponent<HolidayRosterPane>(149);
            builder.AddComponentParameter(150, "Version", _version);
            builder.AddComponentParameter(151, "Day", _holidayDay);
            // As with the review queue, a holiday change refreshes counts only.
            builder.AddComponentParameter(152, "OnChanged", EventCallback.Factory.Create(this, CountsAsync));
            builder.CloseComponent();
        }
        else if (_tab == History)
        {
            builder.OpenComponent<ApptHistoryPane>(153);
            builder.AddComponentParameter(154, "Centre", _centre);
            builder.AddComponentParameter(155, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, Slide));
            builder.AddComponentParameter(156, "Version", _version);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<RosterPane>(157);
            builder.AddComponentParameter(158, "Centre", _centre);
            builder.AddComponentParameter(159, "Version", _version);
            builder.AddComponentParameter(160, "OpenKey", OpenedKey);
            builder.AddComponentParameter(161, "Draft", _draft);
            builder.AddComponentParameter(162, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, Slide));
            builder.AddComponentParameter(163, "OnMeta", EventCallback.Factory.Create<string>(this, m => { _mineMeta = m; }));
            builder.AddComponentParameter(164, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
            builder.AddComponentReferenceCapture(165, pane => _rosterPane = (RosterPane)pane);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Slideouts need a centre. OnSlide lets them replace or clear _slide, and OnReview and
        // OnFindCover switch tabs.
        if (_centre != null)
        {
            builder.OpenComponent<RosterSlideouts>(166);
            builder.AddComponentParameter(167, "Request", _slide);
            builder.AddComponentParameter(168, "Centre", _centre);
            builder.AddComponentParameter(169, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, s => { _slide = s; }));
            builder.AddComponentParameter(170, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
            builder.AddComponentParameter(171, "OnDraft", EventCallback.Factory.Create<RosterDraft>(this, d => { _draft = d; }));
            builder.AddComponentParameter(172, "OnReview", EventCallback.Factory.Create<RosterReviewRequest>(this, ToReview));
            builder.AddComponentParameter(173, "OnFindCover", EventCallback.Factory.Create<string>(this, ToCover));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The ??= guards keep a single freshness registration and a single clock. The clock's tick is
    /// marshalled onto the renderer with InvokeAsync, advances against the current centre, and
    /// renders only when Advance reports a change.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            // Off the refresh click's own context, which may carry no render.
            await InvokeAsync(StateHasChanged);
        });
        _clock ??= new RosterClock(() => InvokeAsync(() =>
        {
            if (_centre is { } c && (_clock?.Advance(c) ?? false))
                StateHasChanged();
        }));
        // Returned unawaited here so that the framework can render during the load; the kept
        // centre is drawn before the first API await.
        return LoadAsync();
    }

    /// <summary>
    /// After each render with a centre, the open tab is reported, except in a popout. A pending
    /// retry focus is then attempted once. JS and disconnect errors are swallowed, because the
    /// button may be gone or the circuit closed by then.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_centre != null && Popped == null)
            NavigationTracker.TabOpenedOn(Services, _tab);
        if (!_focusRetry) return;
        _focusRetry = false;
        try { await _retry.FocusAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Marks the load as a retry so that, if it fails again, the new Try again button gets focus.
    /// </summary>
    private async Task RetryAsync()
    {
        _retrying = true;
        await LoadAsync();
    }

    /// <summary>
    /// availability names the person and request an optional ask id; together they open an
    /// AvailabilitySlide through OpenAskedAvailability.
    /// </summary>
    [SupplyParameterFromQuery(Name = "availability")]
    public int? AvailabilityFor { get; set; }
    [SupplyParameterFromQuery(Name = "request")]
    public int? AvailabilityRequest { get; set; }

    /// <summary>
    /// visit names a shift to open. A non-empty attend value makes it open on the attendance view.
    /// </summary>
    [SupplyParameterFromQuery(Name = VisitParam)]
    public string? VisitQuery { get; set; }

    [SupplyParameterFromQuery(Name = "attend")]
    public string? AttendQuery { get; set; }

    [SupplyParameterFromQuery(Name = "cover")]
    public string? CoverQuery { get; set; }

    /// <summary>
    /// supervise, supervisor, from and to describe a supervision booking. from is also the Team
    /// tab's start day when supervise is absent.
    /// </summary>
    [SupplyParameterFromQuery(Name = "supervise")]
    public int? SuperviseQuery { get; set; }
    [SupplyParameterFromQuery(Name = "holiday")]
    public string? HolidayQuery { get; set; }

    [SupplyParameterFromQuery(Name = "review")]
    public string? ReviewQuery { get; set; }

    [SupplyParameterFromQuery(Name = "do")]
    public string? DoQuery { get; set; }

    [SupplyParameterFromQuery(Name = "supervisor")]
    public int? SupervisorQuery { get; set; }

    [SupplyParameterFromQuery(Name = "from")]
    public string? FromQuery { get; set; }

    [SupplyParameterFromQuery(Name = "to")]
    public string? ToQuery { get; set; }

    [SupplyParameterFromQuery(Name = "team")]
    public string? TeamQuery { get; set; }

    /// <summary>
    /// Only the value "hours" is acted on, by OpenAskedVisit.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")]
    public string? TabQuery { get; set; }

    /// <summary>
    /// Route segments from the phone-style links; OnParametersSet turns them into the normal
    /// address.
    /// </summary>
    [Parameter] public string? PhonePlace { get; set; }
    [Parameter] public string? PhonePart { get; set; }

    /// <summary>
    /// Passed with the two segments to RosterLinks.FromPhone.
    /// </summary>
    [SupplyParameterFromQuery(Name = "key")] public string? PhoneKey { get; set; }

    /// <summary>
    /// Logs the move from the old tab before overwriting it. It marks the tab as picked so that the
    /// Hours default can no longer take over. Only Mine and Team are saved, and a failed save is
    /// ignored, so picking a tab never fails.
    /// </summary>
    private async Task PickTabAsync(string key)
    {
        NavigationTracker.TabShown(Services, "/appointments", _tab, key);
        _tab = key;
        _tabPicked = true;
        if (key is Mine or Team && Services.GetService(typeof(PersonalPreferences)) is PersonalPreferences p)
        {
            try { await p.SetReadingAsync(TabReading, key); }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Example: a scope labelled "North" gives "Everyone in North"; the everything scope keeps the
    /// generic title.
    /// </summary>
    private string ReviewScopeTitle =>
        _scope is { IsEverything: false }
            ? $"Everyone in {_scope.Label("your teams")}"
            : "Everyone in your teams";

    /// <summary>
    /// Null until the scope has loaded, so the panes draw no team menu before then.
    /// </summary>
    private RenderFragment? ReviewTeamMenu => _scope is { IsLoaded: true }
        ? (RenderFragment)(builder =>
        {
            builder.OpenComponent<DsMenuTeamScope>(174);
            builder.AddComponentParameter(175, nameof(DsMenuTeamScope.Teams), _scope.Teams);
            builder.AddComponentParameter(176, nameof(DsMenuTeamScope.Value), _scope.Selected);
            builder.AddComponentParameter(177, nameof(DsMenuTeamScope.ValueChanged), EventCallback.Factory.Create<IReadOnlyList<string>>(this, ApplyScope));
            builder.AddComponentParameter(178, nameof(DsMenuTeamScope.AllCount), _scope.Headcount);
            builder.AddComponentParameter(179, nameof(DsMenuTeamScope.CanSeeAll), _scope.CanSeeAll);
            builder.AddComponentParameter(180, nameof(DsMenuTeamScope.Note), _scope.Note);
            builder.AddComponentParameter(181, nameof(DsMenuTeamScope.Align), "start");
            builder.CloseComponent();
        })
        : null;

    /// <summary>
    /// Counts are refetched only when Apply reports that the scope actually changed.
    /// </summary>
    private async Task ApplyScope(IReadOnlyList<string> keys)
    {
        if (_scope.Apply(keys)) await CountsAsync();
    }

    /// <summary>
    /// Stops the freshness registration and the clock ticking once the page goes away.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _clock?.Dispose();
    }

    /// <summary>
    /// Clears the failure and gate, consumes the retry flag, draws any kept centre, fetches the
    /// live centre, then settles permissions and scope. Only a fully good load reaches the tab
    /// restore, the query handling and the counts at the end; each early return skips them.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        _gated = false;
        var retried = _retrying;
        _retrying = false;
        // Painted before anything is awaited, and kept so a Go back lands on
        // it already drawn rather than on the loading text again.
        // But only onto an empty board: on a gap in a settled one the result
        // below decides, since a brief failure must leave the board the reader
        // was working on rather than a loading screen over it.
        var drawnFromKept = false;
        if (_centre == null)
        {
            // A kept copy of a client's view is ignored, so a gated viewer never flashes a board.
            if (Last.Get<ApptCentreDto>("roster.centre") is { } kept
                && kept.Viewer is { IsClient: false })
            {
                drawnFromKept = true;
                _centre = kept;
                _clock?.Advance(kept);
                // Open-shift rights and the saved tab are settled for the kept board too, so it is
                // drawn complete.
                await OpenShiftsAsync();
                RestoreTab();
            }
        }
        try
        {
            var centre = await Api.GetAppointmentCentreAsync();
            // Kept before the client check below, so the stored copy is always the latest answer.
            Last.Keep("roster.centre", centre);
            _freshnessSource?.Loaded();
            // A client viewer is gated; the return skips the tab and query handling.
            if (centre.Viewer.IsClient)
            {
                _centre = null;
                _gated = true;
                return;
            }
            _centre = centre;
            // The live centre goes through Read, while a kept one only goes through Advance.
            _clock?.Read(centre);
            await OpenShiftsAsync();
            // Fetched once for leaders. A failure hides Hours and is not retried, because
            // _hoursAsked is already set.
            if (centre.Viewer.IsLeader && !_hoursAsked)
            {
                _hoursAsked = true;
                try
                {
                    var perms = await Api.GetCurrentUserPermissionsAsync();
                    _canSeeHours = PeopleTabs.ShowsHours(perms.IsAdministrator, perms);
                }
                catch (Exception) { _canSeeHours = false; }
            }
            // The team scope is loaded once, and only for viewers who review or who can see Hours.
            // It then starts on the preferred default team when PersonalPreferences is available.
            if (centre.Viewer.CanReview || _canSeeHours)
            {
                if (!_scope.IsLoaded)
                {
                    await KeptTeamScope.LoadAsync(_scope, Api, _keptScope ??= KeptLoad.For(Services), StateHasChanged);
                    _scope.StartOnMine((Services.GetService(typeof(PersonalPreferences)) as PersonalPreferences)?.DefaultTeamId);
                }
            }
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _centre = null;
            _gated = true;
            return;
        }
        catch (Exception) when (drawnFromKept)
        {
            // The gap. What was drawn stays; the next real answer fills in
            // what it missed.
            return;
        }
        catch (Exception ex)
        {
            // Any other failure shows its message; focus moves to Try again only if this load was
            // itself a retry.
            _failure = ex.ToUserMessage();
            _focusRetry = retried;
            return;
        }
        // The order matters: the tab is settled before the asked views run, since those test
        // Tabs(_centre) and the current tab.
        RestoreTab();
        OpenAskedAvailability();
        OpenAskedVisit();
        CountsAsync();

    }

    // Whether this sign-in may see any open shift at all.
    private async Task OpenShiftsAsync()
    {
        try
        {
            var perms = await Api.GetCurrentUserPermissionsAsync();
            _openShifts = perms.AppointmentsOn && !perms.IsClient
                && (perms.HasPermission("APPOINTMENTS_OPEN_SHIFTS") || perms.IsAdministrator);
            _openShiftsUnread = false;
        }
        catch (Exception) { _openShiftsUnread = !_openShifts && _centre?.Viewer is not { IsClient: true }; }
    }

    /// <summary>
    /// With no centre there is nothing to check against. The first call may move Mine to a saved
    /// Team. The Hours default is decided once, as soon as the leader's permission answer exists or
    /// the viewer is not a leader. Any tab the viewer lacks falls back to Mine.
    /// </summary>
    private void RestoreTab()
    {
        if (_centre == null) return;
        if (!_tabRestored)
        {
            _tabRestored = true;
            if (_tab is Mine && Views?.Reading(TabReading) is Team)
                _tab = Team;
        }
        if (!_hoursDefaulted)
        {
            // Example: a leader's kept board is drawn before permissions are fetched, so the
            // choice waits. After the live load, if nothing was picked, the tab is Mine or Team
            // and Hours exists, the tab becomes Hours.
            if (_hoursAsked || !_centre.Viewer.IsLeader)
            {
                _hoursDefaulted = true;
                // The reader's question settles it; only a leader's first
                // look starts on the staffing answer.
                if (!_tabPicked && _tab is Mine or Team
                    && Tabs(_centre).Any(t => t.Key == Hours))
                    _tab = Hours;
            }
        }
        if (!Tabs(_centre).Any(t => t.Key == _tab)) _tab = Mine;
        if (Popped == null)
            NavigationTracker.TabOpenedOn(Services, _tab);
    }

    /// <summary>
    /// Skipped with no centre or for a rostered viewer. The cache key carries the sorted team ids.
    /// Example: teams [7, 3] give "roster.counts.3,7", and the everything scope gives
    /// "roster.counts". A failure clears the counts, and the page re-renders either way.
    /// </summary>
    private async Task CountsAsync()
    {
        if (_centre == null || _centre.Viewer.IsRostered) return;
        var teams = _scope.TeamIds;
        var key = "roster.counts" + (teams == null ? "" : "." + string.Join(",", teams.Order()));
        try
        {
            await KeptCounts.ShowAsync(key,
                () => Api.GetAppointmentCountsAsync(teams),
                c => _counts = c,
                () => InvokeAsync(StateHasChanged));
        }
        catch (Exception) { _counts = null; }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Bumps the version first so panes reload, then refreshes the tab counts.
    /// </summary>
    private async Task ChangedAsync()
    {
        _version++;
        await CountsAsync();
    }

    /// <summary>
    /// A phone-style address is swapped for its normal form with replace, so history does not keep
    /// the phone form. Example: "/appointments/x" has the path "appointments/x", which contains a
    /// slash. Otherwise asked views are rechecked on each parameter set.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (PhonePlace != null
            && new Uri(Nav.Uri).AbsolutePath.Trim('/').Contains('/'))
        {
            Nav.NavigateTo(RosterLinks.FromPhone(PhonePlace, PhonePart, PhoneKey), replace: true);
            return;
        }
        OpenAskedAvailability();
        OpenAskedVisit();
    }

    /// <summary>
    /// Turns query values into tab jumps and slideouts, each at most once per distinct value.
    /// Nothing happens without a centre, so an early parameter set defers to the call at the end of
    /// LoadAsync.
    /// </summary>
    private void OpenAskedVisit()
    {
        if (_centre == null) return;
        // New shift runs only when primary actions are allowed on the current tab. It is queued
        // through InvokeAsync rather than run inline in the parameter pass.
        if (DoQuery == "new-shift" && !_doOpened && AppointmentTabs.HasPrimary(_centre.Viewer, _tab))
        {
            _doOpened = true;
            InvokeAsync(NewAppointment);
        }
        else if (DoQuery == "ask-availability" && !_doOpened && _centre.Viewer.CanAskAvailability)
        {
            _doOpened = true;
            _slide = new AvailabilitySlide(_centre.Viewer.UserId, null);
        }
        if (VisitQuery is { Length: > 0 } visit)
        {
            // Attend joins the key because the bare link keeps the same shift
            // while the address changes to ask for the attend box, and the
            // page must draw that change rather than reopen the view it
            // already asked about.
            var stamp = visit + "|" + AttendQuery;
            if (stamp != _visitOpened)
            {
                _visitOpened = stamp;
                _slide = RosterSlides.Visit(visit, null,
                    string.IsNullOrEmpty(AttendQuery) ? VisitStart.None : VisitStart.Attendance);
            }
        }
        // Opens Cover once per distinct key, and only when the viewer has a Cover tab.
        if (CoverQuery is { Length: > 0 } cover && cover != _coverOpened
            && Tabs(_centre).Any(t => t.Key == Cover))
        {
            _coverOpened = cover;
            ToCover(cover);
        }
        // tab=hours opens Hours once per hours-and-team pair. A numeric team also starts the scope
        // on that team, and any open slideout is closed.
        if (TabQuery == Hours && $"{TabQuery}|{TeamQuery}" is { } hoursOpened
            && hoursOpened != _hoursOpened && Tabs(_centre).Any(t => t.Key == Hours))
        {
            _hoursOpened = hoursOpened;
            if (int.TryParse(TeamQuery, out var team))
                _scope.StartAt(team);
            _tab = Hours;
            _slide = null;
        }
        else if (TabQuery != Hours
            && (TeamQuery is { Length: > 0 } || (SuperviseQuery is null && FromQuery is { Length: > 0 }))
            && $"{TeamQuery}|{FromQuery}" is var teamOpened
            && teamOpened != _teamOpened && Tabs(_centre).Any(t => t.Key == Team))
        {
            _teamOpened = teamOpened;
            _teamSeed = (TeamQuery ?? "").Split(',').Select(t => int.TryParse(t, out var id) ? id : 0)
                .Where(id => id > 0).Distinct().ToList() is { Count: > 0 } seeds ? seeds : null;
            _teamDay = DateTime.TryParseExact(FromQuery, "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var d) ? d : null;
            _teamAsk++;
            _tab = Team;
            _slide = null;
        }
        // Only review=team acts, opening the review queue once.
        if (ReviewQuery == Team && ReviewQuery != _reviewOpened && Tabs(_centre).Any(t => t.Key == Review))
        {
            _reviewOpened = ReviewQuery;
            ToReviewQueue();
        }
        // Opens Holidays only for a yyyy-MM-dd day and only when the viewer has that tab.
        if (HolidayQuery is { Length: > 0 } holiday && holiday != _holidayOpened
            && Tabs(_centre).Any(t => t.Key == Holidays)
            && DateTime.TryParseExact(holiday, "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var holidayDay))
        {
            _holidayOpened = holiday;
            _holidayDay = holidayDay;
            _tab = Holidays;
            _slide = null;
        }
        // Needs a from stamp that SupervisionView can read, and a viewer who can change the
        // roster. Without that right the stamp is not recorded, so a later call with the right
        // still opens it. The staff ids include the supervisor only when one is given.
        if (SuperviseQuery is { } superviseId
            && SupervisionView.FromStamp(FromQuery) is { } superviseClock)
        {
            var superviseStamp = $"{superviseId}|{SupervisorQuery}|{FromQuery}";
            if (superviseStamp != _superviseOpened && _centre.Viewer.CanChange)
            {
                _superviseOpened = superviseStamp;
                _slide = new BookSlide(new BookSeed
                {
                    Supervision = true,
                    Start = superviseClock,
                    End = SupervisionView.FromStamp(ToQuery),
                    StaffIds = SupervisorQuery is { } supervisor
                        ? [superviseId, supervisor]
                        : [superviseId],
                });
            }
        }
    }

    /// <summary>
    /// Stamp of the last availability ask opened.
    /// </summary>
    private string? _askOpened;

    /// <summary>
    /// Example: availability=12 gives "12|" and adding request=5 gives "12|5"; each distinct pair
    /// opens once. The request id becomes an ask key through AskList.AskKey.
    /// </summary>
    private void OpenAskedAvailability()
    {
        if (_centre is null || AvailabilityFor is not { } forWorker) return;
        var key = $"{forWorker}|{AvailabilityRequest}";
        if (key == _askOpened) return;
        _askOpened = key;
        _slide = new AvailabilitySlide(forWorker,
            AvailabilityRequest is { } req ? AskList.AskKey(req) : null);
    }

    private void Slide(RosterSlide slide) => _slide = slide;
    /// <summary>
    /// Key of the open slideout, so the boards can mark what is open.
    /// </summary>
    private string? OpenedKey => RosterSlides.OpenKey(_slide);

    /// <summary>
    /// Falls back to a slideout when no board is drawn. On Team the new shift has no preset person;
    /// elsewhere the viewer is preset.
    /// </summary>
    private async Task NewAppointment()
    {
        // On the schedule itself, so a shift made while viewing the roster is
        // there to be seen rather than made on an open-shifts page the
        // reader has to navigate away to find.
        if (RosterDrawn && _rosterPane is { } roster)
        {
            await roster.NewShiftAsync();
            return;
        }
        if (_centre is { } c)
            _slide = RosterSlides.NewAppointment(c.Now, _tab == Team ? null : c.Viewer.UserId);
    }

    /// <summary>
    /// On Review it shows the reviewed client, else the reviewed worker, else the viewer; on any
    /// other tab it shows the viewer.
    /// </summary>
    private void ShowAvailability()
    {
        if (_centre == null) return;
        _slide = new AvailabilitySlide(_tab == Review ? _reviewClient ?? _reviewWorker ?? _centre.Viewer.UserId : _centre.Viewer.UserId, null);
    }

    /// <summary>
    /// Opens a worker's board at the asked day. Bumping _reviewAsk rebuilds the board, and the
    /// slideout and draft are dropped.
    /// </summary>
    private void ToReview(RosterReviewRequest r)
    {
        _tab = Review;
        _reviewClient = null;
        _reviewWorker = r.WorkerId;
        _reviewDay = r.Day.Date;
        _reviewAsk++;
        _slide = null;
        _draft = null;
    }

    /// <summary>
    /// Picking a worker clears the client and the day, so the board is not pinned to an old date.
    /// </summary>
    private void ReviewWorker(int worker)
    {
        _reviewClient = null;
        _reviewWorker = worker;
        _reviewDay = null;
    }

    private void ReviewClient(int client)
    {
        _reviewClient = client;
        _reviewWorker = null;
        _reviewDay = null;
    }

    /// <summary>
    /// Clearing both targets shows the review queue; _reviewDay is left as it was.
    /// </summary>
    private void ToReviewQueue()
    {
        _tab = Review;
        _reviewWorker = null;
        _reviewClient = null;
    }

    /// <summary>
    /// Prefers the ticking clock, then the centre's own time, then NzClock.
    /// </summary>
    private DateTime ClockNow() => _clock?.Now ?? _centre?.Now ?? NzClock.Now;

    /// <summary>
    /// Selects the asked open shift on Cover and drops any slideout or draft.
    /// </summary>
    private void ToCover(string key)
    {
        _tab = Cover;
        _coverKey = key;
        _slide = null;
        _draft = null;
    }

    /// <summary>
    /// Rebuilt on each call from the current viewer, counts, hours right and hours count, so
    /// visible tabs follow the latest data.
    /// </summary>
    private List<DsTabBar.Tab> Tabs(ApptCentreDto c) =>
        AppointmentTabs.For(c.Viewer, _counts, _canSeeHours, _hoursOver);

    /// <summary>
    /// Re-renders so the tab list shows the new count.
    /// </summary>
    private void OnHoursCount(int? count)
    {
        _hoursOver = count;
        StateHasChanged();
    }

    /// <summary>
    /// Example: whatever the current time, the seed is tomorrow from 09:00 to 11:00 for the matched
    /// worker and client.
    /// </summary>
    private void BookMatch((int Client, int Worker) match)
    {
        if (_centre is not { } c) return;
        _slide = new BookSlide(new BookSeed
        {
            Start = c.Now.Date.AddDays(1).AddHours(9),
            End = c.Now.Date.AddDays(1).AddHours(11),
            StaffIds = [match.Worker],
            ClientIds = [match.Client],
        });
    }

    private void ShowAvailabilityOf(int personId) => _slide = new AvailabilitySlide(personId, null);

    private void ShowShift(string key) => _slide = RosterSlides.Visit(key, null, VisitStart.None);

    /// <summary>
    /// The lunch window comes from LunchRules.Suggested for the asked start and opens as a lunch
    /// zone for that person.
    /// </summary>
    private void BookLunch((int PersonId, DateTime Start) ask)
    {
        var (intervalStart, intervalEnd) = LunchRules.Suggested(ask.Start);
        _slide = new ZoneSlide
        {
            PersonId = ask.PersonId,
            Zone = AbsenceZone.Lunch,
            Start = intervalStart,
            End = intervalEnd,
        };
    }

    // The roster for that person, on the day asked for.
    private void OpenHoursRoster((int PersonId, DateTime? Day) target) => Nav.NavigateTo(
        $"/people/{target.PersonId}?tab=roster{(target.Day is { } d ? "&date=" + d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : "")}");

    /// <summary>
    /// Team and Mine use the text their boards report through OnMeta, which is null until reported.
    /// The Review line depends on which target is set.
    /// </summary>
    private string? MetaLine => _tab switch
    {
        Team => _teamMeta,
        Cover => "Open shifts you can fill, and who could take them",
        Hours => "Hours rostered against what is planned for each client, and what is expected of each staff member",
        Review => _reviewClient is not null ? "One client's shifts, decisions and timesheet" : _reviewWorker is not null ? "One staff member's shifts, decisions and timesheet" : "Every shift to check in the open pay runs, for the staff you review",
        Trends => "Late check-ins, early and late finishes, missed taps and what clients said, over weeks, for the staff you review",
        Timesheets => "Every staff member you can open",
        Holidays => "Must-cover clients on each public holiday, and a roster with the fewest staff",
        History => "Changes to the shifts of the people you can open",
        _ => _mineMeta,
    };
}
