/*
 * A Blazor component that shows one week of a house's or a site's roster as cover by the hour, a
 * week grid, or team rows, with its render tree built by hand. OnInitializedAsync fetches the
 * appointment centre once, shuts out client viewers and not-found answers, and sets the week.
 * LoadAsync then fetches the roster for that week and works out cover runs, gaps and shortfalls,
 * and Draw narrows the result to what the house and resident picker keeps. User actions only set
 * fields such as _slide, _flow, _addStaff or _moveNote; the next render turns those fields into
 * slide-outs, drawers, dialogs and the move bar. Loads and moves carry sequence numbers, so that
 * only the latest call writes its results, and the pane's abilities go to the owning page only
 * when they change.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Residential;
using Raldalio.Core.Roster;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Appointments.Grid;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Picker = Raldalio.Client.Residential.HouseRosterPick;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The house roster, inside a house or a site. One week, on one screen in
/// three ways: cover by the hour, the week's shifts a column a day, and
/// the staff day by day.
/// </summary>
public class HouseRosterPane : ComponentBase, IDisposable
{
    /// <summary>
    /// What this pane can do, reported to the page that owns the top tabs.
    /// </summary>
    public sealed record Acts(bool NewShift, bool ResidentAppointment)
    {
        /// <summary>
        /// Reported while the pane is gated. Records compare by value, so TellActsAsync skips
        /// sending None a second time.
        /// </summary>
        public static readonly Acts None = new(false, false);
    }

    /// <summary>
    /// Keys for the three body views that _view can hold. The cover panel's _tab also uses
    /// CoverView, and PickGap sets it.
    /// </summary>
    private const string CoverView = "cover";
    private const string WeekView = "week";
    private const string TeamView = "team";
    /// <summary>
    /// Scroll width in pixels handed to the week grid.
    /// </summary>
    private const double WeekPx = 1400d;

    /// <summary>
    /// LoadAsync reads the site roster when Site is set and otherwise dereferences House, so one of
    /// the two must be supplied. FlowCtx relies on the same rule.
    /// </summary>
    [Parameter] public HouseDto? House { get; set; }
    [Parameter] public SiteDto? Site { get; set; }
    /// <summary>
    /// Raised by TellActsAsync with the pane's current abilities, only when they differ from the
    /// last value sent.
    /// </summary>
    [Parameter] public EventCallback<Acts> OnActs { get; set; }
    /// <summary>
    /// When present, OnInitializedAsync registers with it once. Its callback reloads the week and
    /// renders again.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private ThemeState Theme { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The freshness registration handle. It is told Loaded after each successful load and is
    /// disposed with the pane.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Stays null until the centre fetch succeeds. The Try again button checks it to decide between
    /// running initialisation again and reloading the roster.
    /// </summary>
    private ApptCentreDto? _centre;
    /// <summary>
    /// The roster last loaded for _week. Draw, Seed and the booking helpers read it.
    /// </summary>
    private ApptHouseRosterDto? _roster;
    /// <summary>
    /// Set for a client viewer, a not-found centre, or a null roster. While it is set, the render
    /// shows only the placeholder.
    /// </summary>
    private bool _gated;
    private string? _failure;
    /// <summary>
    /// Start of the shown week, as RosterView.WeekStart computes it. Each load fetches _week
    /// through _week plus six days.
    /// </summary>
    private DateTime _week;
    /// <summary>
    /// The cover grid's groups. Draw leaves this null for a house that reads no site shifts.
    /// </summary>
    private IReadOnlyList<HouseCoverGrid.CoverGroup>? _groups;
    /// <summary>
    /// The slide-out request handed to RosterSlideouts. Its key also feeds OpenKey in the card
    /// contexts at the next load.
    /// </summary>
    private RosterSlide? _slide;
    /// <summary>
    /// An index into the gaps followed by the shortfalls, as one run. It is null when nothing is
    /// flagged, and LoadAsync clamps it after each load.
    /// </summary>
    private int? _gap;
    /// <summary>
    /// The name of the open HouseDrawer flow. A non-null value renders the drawer, and _flowTime
    /// and _flowSpan go into its context.
    /// </summary>
    private string? _flow;
    private string? _done;
    private ApptResidentTimeDto? _flowTime;
    /// <summary>
    /// When set, the add-staff dialog opens for this resident time and its on-duty shifts.
    /// _addStaffPick holds the chosen shift key, and null there means a separate shift.
    /// </summary>
    private (ApptResidentTimeDto Time, IReadOnlyList<ApptShiftCardDto> Shifts)? _addStaff;
    private string? _addStaffPick;
    /// <summary>
    /// A start and end pre-filled for a new resident time. Only CreateFromCover sets it; every
    /// other flow opening clears it.
    /// </summary>
    private (DateTime, DateTime)? _flowSpan;
    /// <summary>
    /// Each LoadAsync takes the next value. A load that finishes after a newer one has started
    /// drops its results.
    /// </summary>
    private int _loadSeq;
    private bool _picking;
    private bool _datePick;
    /// <summary>
    /// Keys of the shown shifts whose times can be edited. Draw rebuilds this set, and MoveAsync
    /// turns away any key outside it.
    /// </summary>
    private RosterMoveScope? _moveKeys;
    /// <summary>
    /// The move bar's note. A Busy note stops MoveScope from offering further moves until the note
    /// is replaced.
    /// </summary>
    private RosterMoveBar.MoveNote? _moveNote;
    /// <summary>
    /// Sequence for moves, used the same way as _loadSeq so that only the latest move updates the
    /// note.
    /// </summary>
    private int _moveSeq;
    private Acts _acts = Acts.None;
    /// <summary>
    /// Appointment kinds by id, taken from the centre. Ids missing from this map read as awake and
    /// as having no name.
    /// </summary>
    private Dictionary<int, ApptKindDto> _kinds = new();
    private IReadOnlyList<DateTime> _days = Array.Empty<DateTime>();
    /// <summary>
    /// Cover by the hour for the week, from HouseRosterRules.CoverOf over the counting shifts.
    /// </summary>
    private IReadOnlyList<HouseRosterRules.CoverRun> _runs = Array.Empty<HouseRosterRules.CoverRun>();
    private IReadOnlyList<HouseRosterRules.Gap> _gaps = Array.Empty<HouseRosterRules.Gap>();
    private IReadOnlyList<HouseRosterRules.Shortfall> _shorts = Array.Empty<HouseRosterRules.Shortfall>();
    /// <summary>
    /// Shifts that count for cover, own and site together, after HouseRosterRules.ForSite. The
    /// cover panel receives this list.
    /// </summary>
    private IReadOnlyList<ApptShiftCardDto> _counting = Array.Empty<ApptShiftCardDto>();
    /// <summary>
    /// Place labels by place id, passed to the cover grid.
    /// </summary>
    private Dictionary<int, string> _labels = new();
    private IReadOnlyList<LayoutVisit> _visits = Array.Empty<LayoutVisit>();
    private IReadOnlyList<LayoutZone> _zones = Array.Empty<LayoutZone>();
    /// <summary>
    /// A placeholder context until the first load replaces it with the centre's time and the card
    /// metrics.
    /// </summary>
    private RosterContext _ctx = new() { Now = DateTime.MinValue };
    private RosterContext _placeCtx = new() { Now = DateTime.MinValue, Side = RosterSide.Place };
    /// <summary>
    /// The picker's selection. It starts as All, so the first Draw shows every shift and resident
    /// time.
    /// </summary>
    private Picker.Picked _picked = Picker.Picked.All;
    /// <summary>
    /// Roster shifts after the picker filter. The Week tab count and the header caption count those
    /// that HouseRosterRules.Drawn accepts.
    /// </summary>
    private IReadOnlyList<ApptShiftCardDto> _shown = Array.Empty<ApptShiftCardDto>();
    /// <summary>
    /// Site shifts that a house reads, shown as the cover grid's "From the site" group. This list
    /// is empty for a site or for a house with no site shifts.
    /// </summary>
    private IReadOnlyList<ApptShiftCardDto> _fromSite = Array.Empty<ApptShiftCardDto>();
    private IReadOnlyList<ApptResidentTimeDto> _residentTimes = Array.Empty<ApptResidentTimeDto>();

    /// <summary>
    /// Renders one of four states: gated, failed, loading, or the full roster. The sequence numbers
    /// are fixed literals so that Blazor can match elements across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "appt rsh-contents");
        // The checks run in order. Gated wins over a failure, and a failure wins over loaded data,
        // so an error from a reload hides the previous roster until a load succeeds.
        if (_gated)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rs-placeholder");
            builder.OpenComponent<DsStrokeIcon>(4);
            builder.AddComponentParameter(5, "Kind", "clock");
            builder.AddComponentParameter(6, "Size", "18px");
            builder.CloseComponent();
            builder.AddMarkupContent(7, "<b>The house roster is not open to you</b>");
            builder.AddMarkupContent(8, "<span>It needs the roster in the Roster centre.</span>");
            builder.CloseElement();
        }
        else if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(10);
            builder.AddComponentParameter(11, "Title", "The house roster did not load");
            builder.AddComponentParameter(12, "Message", failure);
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(14, "button");
                inner.AddAttribute(15, "class", "pctl");
                inner.AddAttribute(16, "type", "button");
                // Before the centre exists, this runs initialisation again. After that, it only
                // reloads the roster for the current week.
                inner.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _centre is null ? OnInitializedAsync() : LoadAsync()));
                inner.AddContent(18, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_centre is not { } centre || _roster is not { } roster)
        {
            // Also shown during the first roster fetch, because the centre is set before LoadAsync
            // stores a roster.
            builder.OpenComponent<DsStateLoading>(19);
            builder.AddComponentParameter(20, "Label", "Loading the house roster");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "rost rs-ros");

            // The header's previous and next labels, date label and caption all come from
            // RosterWidth for the week range anchored at _week.
            var (prevLabel, nextLabel) = RosterWidth.SideLabels(RosterView.Range.Week, _week, 0d);
            builder.OpenComponent<RosterHeaderCard>(23);
            builder.AddComponentParameter(24, "Subject", SubjectFragment);
            builder.AddComponentParameter(25, "DateLabel", RosterWidth.Label(RosterView.Range.Week, _week, 0d));
            builder.AddComponentParameter(26, "PrevLabel", prevLabel);
            builder.AddComponentParameter(27, "NextLabel", nextLabel);
            builder.AddComponentParameter(28, "Caption",
                RosterWidth.Caption(RosterView.Range.Week, _week, 0d, centre.Now.Date, _shown.Count(HouseRosterRules.Drawn)));
            // True when the shown week is not the one holding the centre's current time, which
            // lets the header offer a way back to today.
            builder.AddComponentParameter(29, "AwayFromToday", _week != RosterView.WeekStart(centre.Now));
            // The header reports steps of a week. For example, d = -1 becomes WeekAsync(-7) and
            // moves back one week.
            builder.AddComponentParameter(30, "OnStep", EventCallback.Factory.Create<int>(this, d => WeekAsync(7 * d)));
            builder.AddComponentParameter(31, "OnToday", EventCallback.Factory.Create(this, ThisWeekAsync));
            builder.AddComponentParameter(32, "CanPickDate", true);
            builder.AddComponentParameter(33, "PickOpen", _datePick);
            builder.AddComponentParameter(34, "PickOpenChanged", EventCallback.Factory.Create<bool>(this, open => _datePick = open));
            builder.AddComponentParameter(35, "PickValue", _week);
            builder.AddComponentParameter(36, "Today", centre.Now.Date);
            builder.AddComponentParameter(37, "OnPickDate", EventCallback.Factory.Create<DateTime>(this, GoToAsync));
            builder.CloseComponent();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "dks");
            builder.AddAttribute(40, "data-compact", "1");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "dks-row");
            builder.AddAttribute(43, "role", "tablist");
            builder.AddAttribute(44, "aria-label", "Roster view");

            // The Cover tab counts gaps plus shortfalls. For example, two gaps and one shortfall
            // show "3" in the accent tone, and zero shows no tone.
            var flagged = _gaps.Count + _shorts.Count;
            builder.OpenComponent<DsStripTab>(45);
            builder.AddComponentParameter(46, "Label", "Cover");
            builder.AddComponentParameter(47, "Count", flagged.ToString("N0"));
            builder.AddComponentParameter(48, "CountTone", flagged > 0 ? "accent" : null);
            builder.AddComponentParameter(49, "On", _view == CoverView);
            builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create(this, () => _view = CoverView));
            builder.CloseComponent();

            builder.OpenComponent<DsStripTab>(51);
            builder.AddComponentParameter(52, "Label", "Week");
            builder.AddComponentParameter(53, "Count", _shown.Count(HouseRosterRules.Drawn).ToString("N0"));
            builder.AddComponentParameter(54, "On", _view == WeekView);
            builder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create(this, () => _view = WeekView));
            builder.CloseComponent();

            builder.OpenComponent<DsStripTab>(56);
            builder.AddComponentParameter(57, "Label", "Team");
            builder.AddComponentParameter(58, "Count", roster.Staff.Count.ToString("N0"));
            builder.AddComponentParameter(59, "On", _view == TeamView);
            builder.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create(this, () => _view = TeamView));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "dks-end");
            // The legend lists the roster's kinds in KindIds order. Ids missing from _kinds drop
            // out through OfType, and names lose a leading "Residential " wherever it appears.
            foreach (var kind in roster.KindIds.Select(id => _kinds.GetValueOrDefault(id)).OfType<ApptKindDto>())
            {
                builder.OpenElement(63, "span");
                builder.AddAttribute(64, "class", "rs-ros-key");
                builder.OpenElement(65, "i");
                builder.AddAttribute(66, "data-kc", kind.Colour);
                builder.CloseElement();
                builder.AddContent(67, kind.Name.Replace("Residential ", "", StringComparison.Ordinal));
                builder.CloseElement();
            }
            builder.AddMarkupContent(68, "<span class=\"rs-ros-key\"><i class=\"rs-ros-chg\"></i>Changed this week</span>");
            // Cover-level keys appear only in the cover view, in the order Two, One, Asleep, None.
            // Their wording depends on the roster's MinOnSite.
            if (_view == CoverView)
            {
                builder.AddMarkupContent(69, "<span class=\"dks-sep\" aria-hidden=\"true\"></span>");
                foreach (var level in new[]
                {
                    HouseRosterRules.Cover.Two, HouseRosterRules.Cover.One,
                    HouseRosterRules.Cover.Asleep, HouseRosterRules.Cover.None,
                })
                {
                    builder.OpenElement(70, "span");
                    builder.AddAttribute(71, "class", "rs-ros-key");
                    builder.OpenElement(72, "i");
                    builder.AddAttribute(73, "data-lv", Level(level));
                    builder.CloseElement();
                    builder.AddContent(74, HouseCoverGrid.LevelWords(level, roster.MinOnSite));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "body");
            // The body follows _view. Week and Team both sit inside a cascading move scope, and
            // the cover panel follows every view.
            if (_view == CoverView)
            {
                builder.OpenComponent<HouseCoverGrid>(77);
                builder.AddComponentParameter(78, "Days", _days);
                builder.AddComponentParameter(79, "Cards", _shown);
                builder.AddComponentParameter(80, "Groups", _groups);
                builder.AddComponentParameter(81, "PlaceLabels", _labels);
                builder.AddComponentParameter(82, "AwayLanes", roster.AwayLanes);
                builder.AddComponentParameter(83, "Runs", _runs);
                builder.AddComponentParameter(84, "Gaps", _gaps);
                builder.AddComponentParameter(85, "Shorts", _shorts);
                builder.AddComponentParameter(86, "Floor", roster.MinOnSite);
                builder.AddComponentParameter(87, "Kinds", _kinds);
                builder.AddComponentParameter(88, "ClientShiftTypes",
                    _centre?.ClientShiftTypes.ToDictionary(t => t.Id, t => t.Name) ?? new Dictionary<int, string>());
                builder.AddComponentParameter(89, "Now", centre.Now);
                builder.AddComponentParameter(90, "Me", centre.Viewer.UserId);
                builder.AddComponentParameter(91, "Selected", _gap);
                builder.AddComponentParameter(92, "OnGap", EventCallback.Factory.Create<int>(this, PickGap));
                builder.AddComponentParameter(93, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, s => _slide = s));
                builder.AddComponentParameter(94, "ResidentTimes", _residentTimes);
                builder.AddComponentParameter(95, "OnResidentTime", EventCallback.Factory.Create<ApptResidentTimeDto>(this, ChangeResidentTime));
                builder.AddComponentParameter(96, "CanCreate", roster.CanBook);
                builder.AddComponentParameter(97, "CanAddResidentTime", CanAddResidentTime(roster));
                builder.AddComponentParameter(98, "OnCreate", EventCallback.Factory.Create<HouseCoverGrid.CoverCreate>(this, CreateFromCover));
                builder.CloseComponent();
            }
            else if (_view == WeekView)
            {
                // MoveScope cascades under the name RosterMoves. A null scope turns off dragging
                // when the viewer cannot change shifts or a move is still saving.
                builder.OpenComponent<CascadingValue<RosterMoveScope?>>(99);
                builder.AddComponentParameter(100, "Name", "RosterMoves");
                builder.AddComponentParameter(101, "Value", MoveScope);
                builder.AddComponentParameter(102, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenElement(103, "section");
                    inner.AddAttribute(104, "class", "card");
                    inner.AddAttribute(105, "aria-label", "The " + Noun + "'s shifts, a column a day");
                    inner.OpenElement(106, "div");
                    inner.AddAttribute(107, "class", "scroll");
                    inner.OpenComponent<MineTimeGrid>(108);
                    inner.AddComponentParameter(109, "PersonId", 0);
                    inner.AddComponentParameter(110, "Range", RosterView.Range.Week);
                    inner.AddComponentParameter(111, "Anchor", _week);
                    inner.AddComponentParameter(112, "Visits", _visits);
                    // The week grid takes _placeCtx, which differs from _ctx only in its Place
                    // side.
                    inner.AddComponentParameter(113, "Context", _placeCtx);
                    inner.AddComponentParameter(114, "ScrollPx", WeekPx);
                    inner.AddComponentParameter(115, "CanCreate", roster.CanBook);
                    // Creating from the grid goes through Create, and the grid's own slide
                    // requests replace _slide directly.
                    inner.AddComponentParameter(116, "OnCreate", EventCallback.Factory.Create<RosterCreateRequest>(this, Create));
                    inner.AddComponentParameter(117, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, s => _slide = s));
                    inner.AddComponentParameter(118, "OnMove", EventCallback.Factory.Create<RosterMoveRequest>(this, MoveAsync));
                    inner.CloseComponent();
                    inner.CloseElement();
                    inner.CloseElement();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<CascadingValue<RosterMoveScope?>>(119);
                builder.AddComponentParameter(120, "Name", "RosterMoves");
                builder.AddComponentParameter(121, "Value", MoveScope);
                builder.AddComponentParameter(122, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenElement(123, "section");
                    inner.AddAttribute(124, "class", "card");
                    inner.AddAttribute(125, "aria-label", "The " + Noun + "'s staff, day by day");
                    inner.OpenElement(126, "div");
                    inner.AddAttribute(127, "class", "scroll");
                    inner.OpenComponent<TeamRows>(128);
                    // Team rows list the roster's people against the seven loaded days, using the
                    // unfiltered zones and the filtered visits.
                    inner.AddComponentParameter(129, "People", roster.People);
                    inner.AddComponentParameter(130, "Days", _days);
                    inner.AddComponentParameter(131, "Anchor", _week);
                    inner.AddComponentParameter(132, "Today", centre.Now.Date);
                    inner.AddComponentParameter(133, "Me", centre.Viewer.UserId);
                    inner.AddComponentParameter(134, "Visits", _visits);
                    inner.AddComponentParameter(135, "Zones", _zones);
                    inner.AddComponentParameter(136, "Context", _ctx);
                    inner.AddComponentParameter(137, "HourPx", (double?)0d);
                    inner.AddComponentParameter(138, "CanCreate", roster.CanBook);
                    inner.AddComponentParameter(139, "OnCreate", EventCallback.Factory.Create<RosterCreateRequest>(this, Create));
                    inner.AddComponentParameter(140, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, s => _slide = s));
                    inner.AddComponentParameter(141, "OnMove", EventCallback.Factory.Create<RosterMoveRequest>(this, MoveAsync));
                    inner.CloseComponent();
                    inner.CloseElement();
                    inner.CloseElement();
                }));
                builder.CloseComponent();
            }

            // The cover panel shares its gap selection with the cover grid through PickGap, and it
            // seeds bookings through Fill and Book.
            builder.OpenComponent<HouseCoverPanel>(142);
            builder.AddComponentParameter(143, "Roster", roster);
            builder.AddComponentParameter(144, "Counting", _counting);
            builder.AddComponentParameter(145, "Gaps", _gaps);
            builder.AddComponentParameter(146, "Shorts", _shorts);
            builder.AddComponentParameter(147, "Selected", _gap);
            builder.AddComponentParameter(148, "Tab", _tab);
            builder.AddComponentParameter(149, "CanBook", roster.CanBook);
            builder.AddComponentParameter(150, "Kinds", _kinds);
            builder.AddComponentParameter(151, "OnSelect", EventCallback.Factory.Create<int>(this, PickGap));
            builder.AddComponentParameter(152, "OnTab", EventCallback.Factory.Create<string>(this, t => _tab = t));
            builder.AddComponentParameter(153, "OnFill", EventCallback.Factory.Create<ApptShiftCardDto>(this, Fill));
            builder.AddComponentParameter(154, "OnBook", EventCallback.Factory.Create<HouseCoverPanel.BookAsk>(this, Book));
            // Opens the named drawer flow for the given resident time and drops any pre-filled
            // span from an earlier grid pick.
            builder.AddComponentParameter(155, "OnResident", EventCallback.Factory.Create<(string Flow, ApptResidentTimeDto Time)>(this, r =>
            {
                _flow = r.Flow;
                _flowTime = r.Time;
                _flowSpan = null;
            }));
            builder.AddComponentParameter(156, "OnAddStaff", EventCallback.Factory.Create<ApptResidentTimeDto>(this, AddStaff));
            builder.CloseComponent();
            builder.CloseElement();

            // Undo sends the reverse move through UndoMoveAsync. Dismiss only clears the note.
            builder.OpenComponent<RosterMoveBar>(157);
            builder.AddComponentParameter(158, "Note", _moveNote);
            builder.AddComponentParameter(159, "OnUndo", EventCallback.Factory.Create<RosterMoveRequest>(this, UndoMoveAsync));
            builder.AddComponentParameter(160, "OnDismiss", EventCallback.Factory.Create(this, () => _moveNote = null));
            builder.CloseComponent();
            builder.CloseElement();

            // The picker dialog renders only while _picking is set. ApplyPick and OnClose both
            // clear it.
            if (_picking)
            {
                builder.OpenComponent<HouseRosterPicker>(161);
                builder.AddComponentParameter(162, "Roster", roster);
                builder.AddComponentParameter(163, "Picked", _picked);
                builder.AddComponentParameter(164, "OnApply", EventCallback.Factory.Create<Picker.Picked>(this, ApplyPick));
                builder.AddComponentParameter(165, "OnClose", EventCallback.Factory.Create(this, () => _picking = false));
                builder.CloseComponent();
            }

            // Slide requests from the slide-outs go through Slide, which can attach a house seed.
            // A saved change reloads the week.
            builder.OpenComponent<RosterSlideouts>(166);
            builder.AddComponentParameter(167, "Request", _slide);
            builder.AddComponentParameter(168, "Centre", centre);
            builder.AddComponentParameter(169, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, Slide));
            builder.AddComponentParameter(170, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
            builder.CloseComponent();

            // The add-staff dialog has one option card per on-duty shift, plus a final "separate
            // shift" card that is selected while _addStaffPick is null.
            if (_addStaff is { } ask)
            {
                builder.OpenComponent<DsDialog>(171);
                builder.AddComponentParameter(172, "Open", true);
                builder.AddComponentParameter(173, "Title", "Add staff to " + ask.Time.Name + "'s appointment");
                builder.AddComponentParameter(174, "Sub",
                    HouseFlows.ResidentTimeLine(ask.Time) + ". Staff on duty then can take it as part of their shift, which is paid once.");
                builder.AddComponentParameter(175, "OnClose", EventCallback.Factory.Create(this, () => _addStaff = null));
                builder.AddComponentParameter(176, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenElement(177, "div");
                    inner.AddAttribute(178, "class", "rs-onduty");
                    inner.AddAttribute(179, "role", "radiogroup");
                    inner.AddAttribute(180, "aria-label", "Who goes with them");
                    foreach (var card in ask.Shifts)
                    {
                        inner.OpenComponent<DsSelectOptionCard>(181);
                        inner.AddComponentParameter(182, "Title", HousePartRules.OnDutyLine(card));
                        inner.AddComponentParameter(183, "Subtitle", KindName(card.KindId));
                        inner.AddComponentParameter(184, "Selected", _addStaffPick == card.Key);
                        inner.AddComponentParameter(185, "OnClick", EventCallback.Factory.Create(this, () => _addStaffPick = card.Key));
                        inner.CloseComponent();
                    }
                    inner.OpenComponent<DsSelectOptionCard>(186);
                    inner.AddComponentParameter(187, "Title", "A separate shift");
                    inner.AddComponentParameter(188, "Subtitle", "For a staff member who is not on duty then");
                    inner.AddComponentParameter(189, "Selected", _addStaffPick == null);
                    inner.AddComponentParameter(190, "OnClick", EventCallback.Factory.Create(this, () => _addStaffPick = null));
                    inner.CloseComponent();
                    inner.CloseElement();
                }));
                builder.AddComponentParameter(191, "Footer", (RenderFragment)(inner =>
                {
                    inner.OpenElement(192, "button");
                    inner.AddAttribute(193, "type", "button");
                    inner.AddAttribute(194, "class", "pctl");
                    inner.AddAttribute(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _addStaff = null));
                    inner.AddContent(196, "Cancel");
                    inner.CloseElement();
                    inner.OpenElement(197, "button");
                    inner.AddAttribute(198, "type", "button");
                    inner.AddAttribute(199, "class", "pctl ds-dialog-go");
                    // Continue books into the picked shift, or books a separate shift when no
                    // shift key matches.
                    inner.AddAttribute(200, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddStaffGo));
                    inner.AddContent(201, "Continue");
                    inner.CloseElement();
                }));
                builder.CloseComponent();
            }

            // A screen-reader status line that announces the text FlowDoneAsync stores in _done.
            builder.OpenElement(202, "span");
            builder.AddAttribute(203, "class", "ds-sr");
            builder.AddAttribute(204, "role", "status");
            builder.AddContent(205, _done);
            builder.CloseElement();

            // The drawer stays open while _flow is set. OnChanged reloads and leaves it open,
            // while OnDone closes it, announces the result and reloads.
            if (_flow is { } flow)
            {
                builder.OpenComponent<HouseDrawer>(206);
                builder.AddComponentParameter(207, "Flow", flow);
                builder.AddComponentParameter(208, "Ctx", FlowCtx(roster));
                builder.AddComponentParameter(209, "OnClose", EventCallback.Factory.Create(this, CloseFlow));
                builder.AddComponentParameter(210, "OnDone", EventCallback.Factory.Create<(string, int?)>(this, FlowDoneAsync));
                builder.AddComponentParameter(211, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Fetches the centre, gates clients and not-found answers, sets the week from the centre's
    /// time, then loads the roster only when everything before succeeded.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // ??= makes sure a retry through Try again does not register a second freshness source.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        try
        {
            var centre = await Api.GetAppointmentCentreAsync();
            // Client viewers are gated rather than shown an error.
            if (centre.Viewer.IsClient)
            {
                _gated = true;
                await TellActsAsync(Acts.None);
                return;
            }
            _centre = centre;
            _kinds = centre.Kinds.ToDictionary(k => k.Id);
            // The first week shown is the one holding the centre's current time.
            _week = RosterView.WeekStart(centre.Now);
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            // Not found means no access to the roster, so the pane shows the placeholder instead
            // of an error.
            _gated = true;
            await TellActsAsync(Acts.None);
            return;
        }
        catch (Exception e)
        {
            // No retry load runs here. While _centre is still null, the Try again button runs
            // this method again.
            _failure = e.ToUserMessage();
            return;
        }
        await LoadAsync();
    }

    /// <summary>
    /// Sends the abilities to the page only when they differ from the last ones sent, which keeps
    /// repeated loads from raising OnActs each time.
    /// </summary>
    private async Task TellActsAsync(Acts acts)
    {
        if (acts == _acts) return;
        _acts = acts;
        await OnActs.InvokeAsync(acts);
    }

    /// <summary>
    /// Resident appointment entry is only offered when the roster can book
    /// and has residents and reasons to book for.
    /// </summary>
    private static bool CanAddResidentTime(ApptHouseRosterDto r)
        => r.CanBook && r.AppointmentResidents.Count > 0 && r.ResidentReasons.Count > 0;

    /// <summary>
    /// Opens a new seven-to-three shift: tomorrow while the shown week is
    /// the current one, otherwise on the shown week's first day.
    /// </summary>
    public void NewShift()
    {
        // Does nothing before the centre loads or when the roster cannot book.
        if (_centre is null || _roster is not { CanBook: true }) return;
        var today = _centre.Now.Date;
        // With today inside [_week, _week+7), the shift opens the next day. For example, on the
        // week's third day it starts the fourth day from 07:00 to 15:00; any other week starts on
        // _week itself.
        var a = _week <= today && today < _week.AddDays(7) ? today.AddDays(1) : _week;
        _slide = new BookSlide(new BookSeed
        {
            Start = a.AddHours(7), End = a.AddHours(15),
            House = Seed(),
        });
        StateHasChanged();
    }

    /// <summary>Opens the resident-time person picker on the grid.</summary>
    public void NewResidentTime()
    {
        if (_roster is { } roster && CanAddResidentTime(roster))
        {
            _flow = "resident.time.add";
            _flowTime = null;
            _flowSpan = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Fetches the roster for _week through _week+6 and rebuilds everything derived from it.
    /// Without a centre it returns at once, and any earlier failure text is cleared first.
    /// </summary>
    private async Task LoadAsync()
    {
        if (_centre is not { } centre) return;
        // The number taken here is checked after the await, so an older fetch that finishes late
        // cannot overwrite a newer week.
        var seq = ++_loadSeq;
        _failure = null;
        try
        {
            // A site view reads the site's own roster.
            var roster = Site is not null
                ? await Api.GetSiteRosterAsync(Site.Id, _week, _week.AddDays(6))
                : await Api.GetHouseRosterAsync(House!.Id, _week, _week.AddDays(6));
            if (seq != _loadSeq) return;
            // A null roster is treated as no access and gates the pane.
            if (roster is null)
            {
                _gated = true;
                await TellActsAsync(Acts.None);
                return;
            }
            _roster = roster;
            // The seven shown days, _week through _week+6.
            _days = Enumerable.Range(0, 7).Select(i => _week.AddDays(i)).ToList();
            var from = _week;
            var end = _week.AddDays(7);
            // Only shifts whose kinds count for cover go into the cover maths, counted separately
            // for the roster's own shifts and its site shifts.
            var mine = HouseRosterRules.Counting(roster.Shifts, CountsForCover);
            var yours = HouseRosterRules.Counting(roster.SiteShifts, CountsForCover);
            var all = mine.Concat(yours).ToArray();
            _counting = HouseRosterRules.ForSite(all, roster.OwnStaff);
            // Cover runs and gaps cover the half-open span [_week, _week+7), using the Asleep
            // predicate and the MinOnSite floor.
            _runs = HouseRosterRules.CoverOf(from, end, _counting, Asleep, roster.MinOnSite);
            _gaps = HouseRosterRules.Gaps(from, end, _counting, Asleep, roster.MinOnSite);
            // A site checks every OwnStaff entry, while a house checks only those at its own
            // place, each against all counting shifts. The result is sorted by start and then by
            // resident name.
            _shorts = roster.OwnStaff
                .Where(o => roster.IsSite || o.PlaceId == roster.PlaceId)
                .SelectMany(o => HouseRosterRules.Shortfalls(from, end, o, all, Asleep))
                .OrderBy(s => s.Start).ThenBy(s => s.Resident.Name)
                .ToList();
            _labels = roster.Places.ToDictionary(p => p.PlaceId, p => p.Label);
            // Only a house that reads site shifts gets a "From the site" list.
            _fromSite = !roster.IsSite && roster.SiteShifts.Count != 0
                ? HouseRosterRules.FromSite(from, end, mine, yours, Asleep)
                : [];
            // Keeps the selection inside the combined list. For example, a selection of 4 with
            // only 3 flagged items becomes 2, no earlier selection becomes 0, and nothing flagged
            // becomes null.
            _gap = _gaps.Count + _shorts.Count is var n and > 0 ? Math.Min(_gap ?? 0, n - 1) : null;
            _freshnessSource?.Loaded();
            // The contexts are rebuilt on each load with the centre's time, the key of the open
            // slide and card metrics for the theme's current scale. _placeCtx copies _ctx and
            // switches its side to Place.
            _ctx = new RosterContext
            {
                Now = centre.Now, OpenKey = RosterSlides.OpenKey(_slide),
                Metrics = CardMetrics.ForScale(Theme.CurrentScale),
            };
            _placeCtx = _ctx with { Side = RosterSide.Place };
            Draw();
            // Sent after Draw, on each successful load, and TellActsAsync skips it when nothing
            // changed.
            await TellActsAsync(new Acts(roster.CanBook, CanAddResidentTime(roster)));
        }
        catch (Exception e)
        {
            // Only the latest load may report a failure. A stale one is dropped silently.
            if (seq == _loadSeq) _failure = e.ToUserMessage();
        }
    }

    /// <summary>
    /// Cuts only what sits on the screen. The page has the whole roster in
    /// hand, so choosing a house or a resident needs no fresh request.
    /// </summary>
    private void Draw()
    {
        if (_roster is not { } roster) return;
        // The picker filters the roster's shifts against its residents. Everything below uses this
        // cut except the zones.
        var shown = Picker.Filter(_picked, roster.Shifts, roster.Residents);
        // On a site, each place the picker keeps becomes a group. A shift with an entry in
        // AwayLanes goes to that lane's place, and any other shift goes to its own PlaceId.
        _groups = roster.IsSite
            ? roster.Places
                .Where(p => Picker.PlaceShown(_picked, p.PlaceId, roster.Residents))
                .Select(p => new HouseCoverGrid.CoverGroup(p.Label,
                    shown.Where(c => (roster.AwayLanes.TryGetValue(c.Key, out var lane) ? lane : c.PlaceId)
                        == p.PlaceId).ToList(), false, p.PlaceId))
                .ToList()
            // Houses in a site keep their own cover above what they read
            // from the site.
            : roster.SiteShifts.Count != 0
                ? new List<HouseCoverGrid.CoverGroup>
                {
                    new HouseCoverGrid.CoverGroup(null, shown, false, null),
                    new HouseCoverGrid.CoverGroup("From the site", _fromSite, true, null),
                }
                : null;
        _shown = shown;
        // When the picker names residents, a time stays if its client is picked or is absent from
        // roster.Residents. When it names none, every resident time stays.
        _residentTimes = _picked.Residents is { } keep
            // A time for someone not among the roster's residents always stays.
            ? roster.ResidentTimes
                .Where(t => keep.Contains(t.ClientId) || roster.Residents.All(x => x.ClientId != t.ClientId))
                .ToList()
            : roster.ResidentTimes;
        _visits = GridVisits.FromCards(shown, _kinds, roster.Absences, roster.Holidays);
        // Move keys follow the shown shifts, so a shift the picker hides cannot be dragged.
        KeepMoveKeys(shown);
        // Zones come from the whole roster's shifts and people, not from the filtered cut.
        _zones = GridVisits.Zones(roster.Absences, roster.Holidays, roster.People, roster.Shifts);
    }

    /// <summary>
    /// Whether the subject opens the picker: a site with more than one
    /// house, or a roster with more than one resident.
    /// </summary>
    private static bool Pickable(ApptHouseRosterDto r)
        => r.IsSite && r.Places.Count(p => p.HouseId is not null) > 1
            || r.Residents.Count > 1;

    /// <summary>Applies the dialog's marks and closes it.</summary>
    private void ApplyPick(Picker.Picked picked)
    {
        // Only redraws from the roster already in hand; nothing is fetched again.
        _picked = picked;
        _picking = false;
        Draw();
    }

    /// <summary>A kind missing from the map reads as awake.</summary>
    private bool Asleep(int kindId)
        => _kinds.GetValueOrDefault(kindId) is { Category: WorkCategory.Sleeping };

    /// <summary>
    /// The kind may be null when the id is missing from the map, and
    /// HouseRosterRules.CountsForCover receives it as it is.
    /// </summary>
    private bool CountsForCover(int kindId)
        => HouseRosterRules.CountsForCover(_kinds.GetValueOrDefault(kindId));

    /// <summary>
    /// Maps a cover level to its data-lv attribute. Every level other than Two, One and Asleep maps
    /// to "none".
    /// </summary>
    private static string Level(HouseRosterRules.Cover level) => level switch
    {
        HouseRosterRules.Cover.Two => "two",
        HouseRosterRules.Cover.One => "one",
        HouseRosterRules.Cover.Asleep => "asleep",
        _ => "none",
    };

    /// <summary>Jumps to the week holding the picked date.</summary>
    private async Task GoToAsync(DateTime day)
    {
        // Closes the date picker and clears the selection, so the next load starts at the first
        // flagged item.
        _datePick = false;
        _week = RosterView.WeekStart(day);
        _gap = null;
        await LoadAsync();
    }

    /// <summary>
    /// The roster header's subject: whose roster this is, as a button that
    /// opens the picker where there is something to pick.
    /// </summary>
    private RenderFragment SubjectFragment => builder =>
    {
        // Renders nothing until the roster exists.
        if (_roster is not { } roster) return;
        var words = Picker.Words(_picked, roster.IsSite ? roster.Places : [], roster.Residents);
        // On a site the words name the place before the dot; a house names itself.
        var dot = roster.IsSite ? words.IndexOf(" · ", StringComparison.Ordinal) : -1;
        // For example, site words "A · B" split into name "A" and who "B". Without a separator, or
        // with one at index 0, the name is the house name and who is the whole text.
        var (name, who) = dot > 0 ? (words[..dot], words[(dot + 3)..]) : (roster.HouseName, words);
        // A pickable roster gets a button that opens the picker dialog, while any other roster
        // gets a static span with the same name and who.
        if (Pickable(roster))
        {
            builder.OpenElement(219, "button");
            builder.AddAttribute(220, "type", "button");
            builder.AddAttribute(221, "class", "ddb");
            builder.AddAttribute(222, "aria-haspopup", "dialog");
            builder.AddAttribute(223, "aria-expanded", _picking ? "true" : "false");
            builder.AddAttribute(224, "aria-label", $"Whose roster: {name}, {who}. Pick houses and residents");
            builder.AddAttribute(225, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picking = true));
            builder.OpenElement(226, "b");
            builder.AddContent(227, name);
            builder.CloseElement();
            builder.OpenElement(228, "i");
            builder.AddContent(229, who);
            builder.CloseElement();
            builder.AddMarkupContent(230, "<span class=\"chev\" aria-hidden=\"true\">▾</span>");
            builder.CloseElement();
            return;
        }
        builder.OpenElement(231, "span");
        builder.AddAttribute(232, "class", "ddb");
        builder.AddAttribute(233, "data-static", "1");
        builder.AddMarkupContent(234, "<span class=\"rsh-sr\">Whose roster: </span>");
        builder.OpenElement(235, "b");
        builder.AddContent(236, name);
        builder.CloseElement();
        builder.OpenElement(237, "i");
        builder.AddContent(238, who);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>Steps the shown week by the given number of days.</summary>
    private async Task WeekAsync(int days)
    {
        // Callers pass a multiple of 7, and the selection is cleared before the reload.
        _week = _week.AddDays(days);
        _gap = null;
        await LoadAsync();
    }

    private async Task ThisWeekAsync()
    {
        // Needs the centre's time to find the current week, so it does nothing before the centre
        // loads.
        if (_centre is null) return;
        _week = RosterView.WeekStart(_centre.Now);
        _gap = null;
        await LoadAsync();
    }

    private void PickGap(int index)
    {
        // Selecting a flagged item also switches the cover panel to its cover tab. The body view
        // stays as it is.
        _gap = index;
        _tab = CoverView;
    }

    private string Noun => Site is not null ? "site" : "house";

    private string _view = CoverView;

    /// <summary>The cover panel's open tab.</summary>
    private string _tab = CoverView;

    /// <summary>
    /// Builds the house part of a booking seed from the loaded roster, so _roster must be non-null.
    /// A site offers every place, while a house offers its own place and any place without a house,
    /// labelled as the whole site.
    /// </summary>
    private HouseBookSeed Seed(int? placeId = null)
    {
        var r = _roster!;
        var places = r.IsSite
            ? r.Places
            : r.Places.Where(p => p.PlaceId == r.PlaceId || p.HouseId is null);
        var choices = places
            .Select(p => new ApptPlaceChoiceDto
            {
                Id = p.PlaceId,
                Name = p.HouseId is null ? r.SiteName + " (whole site)" : p.Label,
                Kind = ApptPlaceKind.House,
            })
            .ToList();
        // The place falls back first to the given id, then on a site to the first place with a
        // house, and otherwise to the roster's own place.
        var at = placeId
            ?? (r.IsSite
                ? r.Places.FirstOrDefault(p => p.HouseId is not null)?.PlaceId ?? r.PlaceId
                : r.PlaceId);
        var name = choices.FirstOrDefault(p => p.Id == at)?.Name ?? House?.Name ?? r.HouseName;
        // Residents come from the House parameter when it is set, and from the roster's resident
        // ids for a site.
        var residents = House is not null
            ? House.Residents.Select(x => x.ClientId).ToHashSet()
            : r.ResidentIds.ToHashSet();
        var staff = r.Staff.Select(s => s.UserId).ToHashSet();
        // With two or more choices the chosen place is listed first. For example, choices [1, 2,
        // 3] with place 2 give [2, 1, 3]; a single choice gives null.
        IReadOnlyList<ApptPlaceChoiceDto>? ordered = choices.Count <= 1
            ? null
            : [.. choices.Where(p => p.Id == at), .. choices.Where(p => p.Id != at)];
        return new HouseBookSeed(at, name, null, r.KindIds, staff, residents, ordered);
    }

    private void Create(RosterCreateRequest r)
    {
        if (_roster is not { CanBook: true } roster) return;
        // Keeps only people who are on the roster's staff, each listed once. An end at or before
        // the start is dropped.
        var staff = r.People.Where(p => roster.Staff.Any(s => s.UserId == p)).Distinct().ToList();
        _slide = new BookSlide(new BookSeed
        {
            Start = r.Start,
            End = r.End > r.Start ? r.End : null,
            StaffIds = staff,
            House = Seed(),
        });
    }

    private void CreateFromCover(HouseCoverGrid.CoverCreate c)
    {
        if (_roster is not { } roster) return;
        // A staff cell opens a shift booking when the roster can book, keeping the cell's place
        // only if the roster knows it.
        if (!c.Resident)
        {
            if (!roster.CanBook) return;
            int? place = c.PlaceId is int id && roster.Places.Any(p => p.PlaceId == id) ? id : null;
            _slide = new BookSlide(new BookSeed
            {
                Start = c.Start,
                End = c.End > c.Start ? c.End : null,
                House = Seed(place),
            });
            return;
        }
        if (!CanAddResidentTime(roster)) return;
        // Resident times must fit within the cell's day, ending no later than 23:45. For example,
        // a click at 23:50 with no length gives the span 23:30 to 23:45, and 10:00 with no length
        // gives 10:00 to 11:00.
        var last = c.Start.Date.AddHours(23).AddMinutes(45);
        var start = c.Start < last ? c.Start : last.AddMinutes(-15);
        var end = c.End > c.Start ? c.End : c.Start.AddHours(1);
        _flow = "resident.time.add";
        _flowTime = null;
        _flowSpan = (start, end < last ? end : last);
    }

    private void ChangeResidentTime(ApptResidentTimeDto t)
    {
        // Times the viewer cannot change, and away times, do not open the edit flow.
        if (!t.CanChange || t.Away) return;
        _flow = "resident.time.edit";
        _flowTime = t;
        _flowSpan = null;
    }

    private void Fill(ApptShiftCardDto seat)
    {
        // Opens the existing shift by key, with the booking focused on staff.
        _slide = new BookSlide(new BookSeed { Key = seat.Key, Focus = BookFocus.Staff, House = Seed() });
    }

    /// <summary>
    /// Seeds a booking from the cover panel's ask. A kind id of 0 stands for no preferred kind,
    /// which is also what FirstOrDefault returns when no kind matches.
    /// </summary>
    private void Book(HouseCoverPanel.BookAsk ask)
    {
        if (_roster is not { } roster) return;
        int kind;
        int? place;
        if (ask.For is { } shortfall)
        {
            // A shortfall asks for the first awake kind when awake cover is short, and the first
            // sleeping kind otherwise, at the resident's place.
            kind = shortfall.AwakeShort
                ? roster.KindIds.FirstOrDefault(k => !Asleep(k))
                : roster.KindIds.FirstOrDefault(Asleep);
            place = shortfall.Resident.PlaceId;
        }
        else
        {
            // An ask counts as overnight when it starts at 18:00 or later and ends after midnight
            // on a later date. For example, 20:00 to 08:00 qualifies, while 20:00 to exactly 00:00
            // does not.
            var overnight = ask.End.Date > ask.Start.Date && ask.End.TimeOfDay > TimeSpan.Zero && ask.Start.Hour >= 18;
            kind = overnight ? roster.KindIds.FirstOrDefault(Asleep) : 0;
            place = overnight && roster.IsSite
                ? roster.Places.FirstOrDefault(p => p.HouseId is null)?.PlaceId
                : null;
        }
        // When the chosen kind, or the roster's first kind when none was chosen, is awake, the end
        // is cut at midnight after the start. For example, 14:00 to 02:00 becomes 14:00 to 00:00.
        var end = !Asleep(kind == 0 ? roster.KindIds.FirstOrDefault() : kind) && ask.End > ask.Start.Date.AddDays(1)
            ? ask.Start.Date.AddDays(1)
            : ask.End;
        _slide = new BookSlide(new BookSeed
        {
            Start = ask.Start,
            End = end,
            StaffIds = [ask.WorkerId],
            ClientIds = ask.For is null ? [] : [ask.For.Resident.ClientId],
            House = Seed(place) with
            {
                KindIds = kind != 0 ? [kind, .. roster.KindIds.Where(k => k != kind)] : roster.KindIds,
            },
        });
    }

    /// <summary>A slide-out saved a change.</summary>
    private async Task ChangedAsync()
    {
        await LoadAsync();
    }

    private HouseFlows.Ctx FlowCtx(ApptHouseRosterDto roster)
    {
        // A site view has no House, so the drawer receives a HouseDto built from the site's
        // viewer, date and time.
        var house = House ?? new HouseDto
        {
            Viewer = Site!.Viewer,
            Today = Site.Today,
            Now = Site.Now,
        };
        return new HouseFlows.Ctx(house,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null,
            false,
            null, null, null, null, null, null, null, null, null, null, null, null, null,
            roster, _flowTime, _flowSpan);
    }

    private void CloseFlow()
    {
        _flow = null;
        _flowTime = null;
        _flowSpan = null;
    }

    private async Task FlowDoneAsync((string, int?) result)
    {
        // Closes the drawer, places the flow's text in the status line for screen readers, then
        // reloads.
        CloseFlow();
        _done = result.Item1;
        await LoadAsync();
    }

    private void AddStaff(ApptResidentTimeDto t)
    {
        // Finds the shifts on duty during the resident time.
        var onDuty = _roster is { } roster && _kinds is { } kinds
            ? HousePartRules.OnDuty(roster, t, kinds)
            : Array.Empty<ApptShiftCardDto>();
        // With nobody on duty, the dialog is skipped and a separate booking opens straight away.
        if (onDuty.Count == 0)
        {
            Separate(t);
            return;
        }
        _addStaff = (t, onDuty);
        // The first on-duty shift starts out selected.
        _addStaffPick = onDuty[0].Key;
    }

    private void AddStaffGo()
    {
        if (_addStaff is not { } ask) return;
        // A null pick matches no shift key, which is how "A separate shift" ends up in Separate.
        var shift = ask.Shifts.FirstOrDefault(c => c.Key == _addStaffPick);
        if (shift is not null)
        {
            IntoShift(ask.Time, shift);
            return;
        }
        Separate(ask.Time);
    }

    private void Separate(ApptResidentTimeDto t)
    {
        // Closes the dialog and opens a new booking for just the resident and time, with no house
        // seed.
        _addStaff = null;
        _slide = new BookSlide(new BookSeed
        {
            FromResidentKey = t.Key,
            ClientIds = [t.ClientId],
            Start = t.Start,
            End = t.End,
        });
    }

    private void IntoShift(ApptResidentTimeDto t, ApptShiftCardDto shift)
    {
        _addStaff = null;
        // Keeps the shift's place only if the roster knows it, then opens the shift with a part
        // added for the resident's time.
        int? place = shift.PlaceId is int id && _roster!.Places.Any(p => p.PlaceId == id) ? id : null;
        _slide = new BookSlide(new BookSeed
        {
            Key = shift.Key,
            FromResidentKey = t.Key,
            House = Seed(place),
            AddPart = new BookPart(t.ClientId, t.Start, t.End, HousePartRules.TypeFor(t)),
        });
    }

    private void Slide(RosterSlide s)
    {
        // A request to open an existing shift by key, with no house seed and not as a copy, gets a
        // house seed attached when the shift's kind is held at a house. Any other request passes
        // through unchanged.
        if (s is BookSlide { Seed: { Key: { } key, House: null, Copy: false } seed }
            && _roster is { } roster
            && roster.Shifts.Concat(roster.SiteShifts).FirstOrDefault(c => c.Key == key) is { } card
            && _kinds?.GetValueOrDefault(card.KindId) is { AtHouse: true })
        {
            int? place = card.PlaceId is int id && roster.Places.Any(p => p.PlaceId == id) ? id : null;
            s = new BookSlide(seed with { House = Seed(place) });
        }
        _slide = s;
    }

    private string? KindName(int kindId) => _kinds?.GetValueOrDefault(kindId)?.Name;

    /// <summary>
    /// Releases the freshness registration so the tracker stops calling this pane's reload.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Moves are offered only to a viewer who can change shifts and only while no move is saving.
    /// Otherwise the cascaded scope is null.
    /// </summary>
    private RosterMoveScope? MoveScope
        => _centre?.Viewer is { CanChange: true } && _moveNote is not { Busy: true } ? _moveKeys : null;

    private void KeepMoveKeys(IEnumerable<ApptShiftCardDto> shifts)
    {
        // Ordinal comparison, so keys must match exactly, case included.
        _moveKeys = new RosterMoveScope(shifts
            .Where(s => s.CanEditTimes)
            .Select(s => s.Key)
            .ToHashSet(StringComparer.Ordinal));
    }

    /// <summary>
    /// The centre's duration step when it is positive, otherwise 15 minutes.
    /// </summary>
    private int MoveStep
        => _centre?.Settings.DurationStepMinutes is int step and > 0 ? step : 15;

    /// <summary>
    /// The group minimum when it is positive, otherwise the move step.
    /// </summary>
    private int MoveLeast
        => _centre?.Settings.GroupMinMinutesPerClient is int least and > 0 ? least : MoveStep;

    /// <summary>
    /// Moves a shown visit straight away and then saves. The check passed to RosterMoveSave lets a
    /// newer move make this one stand down.
    /// </summary>
    private async Task MoveAsync(RosterMoveRequest m)
    {
        // Ignores moves while the scope is off, for keys outside it, or for keys with no shown
        // visit.
        if (MoveScope is not { } scope || !scope.Keys.Contains(m.Key)
            || _visits.FirstOrDefault(v => v.Key == m.Key) is not { } visit) return;
        var seq = ++_moveSeq;
        var title = RosterCardModel.OtherParty(visit, _placeCtx);
        // The undo request holds the visit's times from before the change.
        var undo = new RosterMoveRequest(m.Key, visit.Start, visit.End);
        // The visit shows at its new times before the server answers.
        _visits = _visits.Select(v => v.Key == m.Key ? v with { Start = m.Start, End = m.End } : v).ToList();
        _moveNote = new RosterMoveBar.MoveNote("Moving " + title + "…", true, false, null);
        StateHasChanged();
        try
        {
            var done = await RosterMoveSave.RunAsync(Api, m, MoveStep, MoveLeast, () => seq == _moveSeq);
            // A null result ends here, with the note and visits left as they are.
            if (done is null) return;
            if (done.Saved)
            {
                // The undo uses the key returned by the save, which may differ from the key that
                // was moved.
                _moveNote = new RosterMoveBar.MoveNote(
                    RosterMoves.Saved(title, m.Start, m.End) + done.Warned, false, false, undo with { Key = done.Key });
                await LoadAsync();
                return;
            }
            // When the save does not go through, Draw puts the visits back, and the booking slide
            // opens with the requested times marked as moved.
            Draw();
            _moveNote = null;
            _slide = new BookSlide(new BookSeed
            {
                Key = m.Key, Start = m.Start, End = m.End, Moved = true,
                House = Seed(),
            });
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            // Only the latest move reports, and Draw puts the visit back at its saved times.
            if (seq != _moveSeq) return;
            Draw();
            _moveNote = new RosterMoveBar.MoveNote("That shift is not one you can change, so it was not moved", false, true, null);
        }
        catch (Exception e)
        {
            if (seq != _moveSeq) return;
            Draw();
            _moveNote = new RosterMoveBar.MoveNote("Not moved: " + e.ToUserMessage(), false, true, null);
        }
    }

    /// <summary>
    /// Clears the note and replays the earlier times as an ordinary move, so the undo's own note
    /// can offer an undo again.
    /// </summary>
    private Task UndoMoveAsync(RosterMoveRequest undo)
    {
        _moveNote = null;
        return MoveAsync(undo);
    }
}
