/*
 * Reads one period of finished-shift trends from the API and shows it as either a staff grid or a
 * places grid, under a header card for stepping the period, picking its last day, choosing a
 * number of weeks or setting a custom span. The period lives in `_to`, `_weeks`, `_from` and
 * `_custom`. `LoadAsync` turns these into the bounds sent to `GetTrendsAsync`, then adopts the
 * span the server answers with and rebuilds the grid columns. `OnParametersSetAsync` reloads only
 * when the team scope or `Version` changes, and registers once with the cascaded freshness tracker
 * so its refreshes reload too. Quick-filter tiles narrow the rows already read without another
 * request, and a staff row click opens a slideout bound to the current read.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DsGridColumn = EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.AppointmentCentre.ApptTrendStaffDto>;
using DsGridTiles = EvtaRel.UI.Components.GridTiles<Raldalio.Application.DTOs.AppointmentCentre.ApptTrendStaffDto>;
using DsPlaceColumn = EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.AppointmentCentre.ApptTrendPlaceDto>;
using DsPlaceTiles = EvtaRel.UI.Components.GridTiles<Raldalio.Application.DTOs.AppointmentCentre.ApptTrendPlaceDto>;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Trends reads one period of finished shifts at a time: per staff member against the same limits Variance review flags
/// them by, and per place for check-ins read far away from a pin that may be wrong.
/// </summary>
public class TrendsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Set at most once, by the `??=` in `OnParametersSetAsync`, and stays null when no
    /// `FreshnessTracker` cascades; told `Loaded` after each successful read and disposed with the
    /// component.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// The two view keys are the segment values handed to the Staff / Places strip, and `PickView`
    /// stores whichever one comes back.
    /// </summary>
    private const string StaffView = "staff";
    private const string PlacesView = "places";
    /// <summary>
    /// Shares one key space with the week counts written as strings (see `PeriodKey`), so
    /// `PickPeriodAsync` checks for it before trying to parse a number.
    /// </summary>
    private const string CustomKey = "custom";
    /// <summary>
    /// Staff quick-filter tile keys; `FineKey` is also used by the places tiles, while the staff
    /// measure tiles use the measure enum names as their keys.
    /// </summary>
    private const string NeedsKey = "needs";
    private const string FineKey = "fine";
    private const string TooFewKey = "few";
    private const string DoubtKey = "doubt";

    /// <summary>
    /// Null until the first successful load; most derived properties below fall back to local
    /// values while it is null.
    /// </summary>
    private ApptTrendsDto? _read;
    private string _view = StaffView;
    /// <summary>
    /// The message of the last failed load, cleared at the start of every load.
    /// </summary>
    private string? _failure;

    // A person whose row is open on the slideout.
    private ApptTrendStaffDto? _open;

    /// <summary>
    /// Stays null until the user picks a count or the first read supplies one; while both `_weeks`
    /// and `_custom` are unset, `LoadAsync` sends no bounds and the server chooses the span.
    /// </summary>
    private int? _weeks;
    /// <summary>
    /// Only read while `_custom` is set; picking a week count clears it.
    /// </summary>
    private DateTime? _from;
    private bool _custom;
    /// <summary>
    /// `_pickOpen` tracks the day picker and `_customOpen` the custom span dialog; both are owned
    /// by the header card and fed back through its change callbacks.
    /// </summary>
    private bool _pickOpen;
    private bool _customOpen;
    /// <summary>
    /// Starts non-null so the grid shows its loading state before the first read; every load
    /// replaces it and then clears it, whether the read succeeds or fails.
    /// </summary>
    private GridLoading? _loading = new GridLoading("Working out the trends");

    /// <summary>The teams the Whole list is limited to; none picked is none limited.</summary>
    [Parameter] public IReadOnlyCollection<int>? TeamIds { get; set; }

    /// <summary>The page's own team picker, shown on the staff grid.</summary>
    [Parameter] public RenderFragment? TeamMenu { get; set; }

    /// <summary>The button's words, with its own small tally; null leaves the picker's plain resting words.</summary>
    [Parameter] public string? TeamLabel { get; set; }

    /// <summary>The last day of the period read; the Day pick selects it.</summary>
    private DateTime _to = Today;

    /// <summary>Handed to the person slideout to open one of their shifts.</summary>
    [Parameter] public EventCallback<string> OnShift { get; set; }

    /// <summary>Open a person's current roster week, already scrolled to the day; null leaves the week where it is.</summary>
    [Parameter] public EventCallback<(int Person, DateTime? On)> OnRoster { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// May be absent, in which case no freshness registration is made.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>Re-read exactly when the host says the working set changed; the tabs stay warm between such changes.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>
    /// All clamping of future days and the "away from today" flag compare against this clock.
    /// </summary>
    private static DateTime Today => Raldalio.Core.Time.NzClock.Today;

    /// <summary>A custom span, also while its boundaries are being picked.</summary>
    private bool Custom => _custom || _customOpen;

    /// <summary>
    /// The picked count wins, then the server's last answer, then 8 before anything has been read.
    /// </summary>
    private int Weeks => _weeks ?? _read?.Weeks ?? 8;

    /// <summary>
    /// Before a read, the start is counted back so the span is `Weeks` × 7 days with both ends
    /// included: for 8 weeks, 55 days before `_to`, giving 56 days in all.
    /// </summary>
    private DateTime From => _read?.From ?? _to.AddDays(-7 * Weeks + 1);

    /// <summary>The period pick's own key: a whole number of weeks, or the word for a custom span.</summary>
    private string PeriodKey => _custom ? CustomKey : Weeks.ToString();

    /// <summary>
    /// The sorted, comma-joined team ids of the last load, so the same set given in another order
    /// does not trigger a reload; an empty string means no teams.
    /// </summary>
    private string _scopeKey = "";
    private int _version;

    /// <summary>
    /// Renders the header card, then exactly one of the two grids depending on `_view`, then the
    /// person slideout; both grids share `_loading` and `FailureContent`, so a reload shows on
    /// whichever grid is visible.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "people-pane hrl-pane trn-pane");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "rost hrl-rost");
        __builder.OpenComponent<RosterHeaderCard>(4);
        __builder.AddComponentParameter(5, "DateLabel", DateLabel);
        __builder.AddComponentParameter(6, "PrevLabel", StepWords(-1));
        __builder.AddComponentParameter(7, "NextLabel", StepWords(1));
        __builder.AddComponentParameter(8, "Caption", CaptionLine);
        // Only the date part is compared, so a `_to` carrying a time of day on today still counts
        // as today.
        __builder.AddComponentParameter(9, "AwayFromToday", _to.Date != Today);
        __builder.AddComponentParameter(10, "OnStep", EventCallback.Factory.Create<int>(this, StepAsync));
        __builder.AddComponentParameter(11, "OnToday", EventCallback.Factory.Create(this, TodayAsync));
        // The day pick is off for a custom span, including while its dialog is open, because a
        // custom span sets both of its own ends.
        __builder.AddComponentParameter(12, "CanPickDate", !Custom);
        __builder.AddComponentParameter(13, "PickOpen", _pickOpen);
        __builder.AddComponentParameter(14, "PickOpenChanged", EventCallback.Factory.Create<bool>(this, v => { _pickOpen = v; }));
        __builder.AddComponentParameter(15, "PickValue", _to);
        __builder.AddComponentParameter(16, "Today", Today);
        __builder.AddComponentParameter(17, "OnPickDate", EventCallback.Factory.Create<DateTime>(this, PickDateAsync));
        __builder.AddComponentParameter(18, "CanChangeDates", Custom);
        __builder.AddComponentParameter(19, "CustomOpen", _customOpen);
        __builder.AddComponentParameter(20, "CustomOpenChanged", EventCallback.Factory.Create<bool>(this, CustomOpenChanged));
        // `From` prefers the start the server answered with, so the dialog opens on the span
        // actually shown.
        __builder.AddComponentParameter(21, "CustomFrom", From);
        __builder.AddComponentParameter(22, "CustomTo", _to);
        __builder.AddComponentParameter(23, "OnCustom", EventCallback.Factory.Create<(DateTime, DateTime)>(this, CustomAsync));
        // 182 days is 26 × 7, which matches the words passed beside it.
        __builder.AddComponentParameter(24, "CustomMaxDays", (int?)182);
        __builder.AddComponentParameter(25, "CustomMaxWords", "26 weeks");
        __builder.AddAttribute(26, "Under", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(27, "div");
            __builder2.AddAttribute(28, "class", "hrl-under");
            __builder2.OpenComponent<DsKindStrip>(29);
            __builder2.AddComponentParameter(30, "Bare", true);
            __builder2.AddComponentParameter(31, "AriaLabel", "Trends");
            __builder2.AddComponentParameter(32, "Segments", ViewSegments);
            __builder2.AddComponentParameter(33, "Value", _view);
            __builder2.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, PickView));
            __builder2.AddAttribute(35, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenElement(36, "div");
                __builder3.AddAttribute(37, "class", "dks-row hrl-span");
                __builder3.AddAttribute(38, "role", "tablist");
                __builder3.AddAttribute(39, "aria-label", "Period");
                // The options are recomputed on every render; a tab is lit when its key equals
                // `PeriodKey`, so the Custom tab is lit only once a custom span has been applied.
                foreach (var (key, label) in PeriodOptions)
                {
                    __builder3.OpenComponent<DsStripTab>(40);
                    __builder3.AddComponentParameter(41, "Label", label);
                    __builder3.AddComponentParameter(42, "On", key == PeriodKey);
                    __builder3.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create(this, () => PickPeriodAsync(key)));
                    __builder3.CloseComponent();
                }
                __builder3.CloseElement();
                // The same options appear again in a drop-down bound to the same `PeriodKey` and
                // handler, so the tabs and the drop-down always agree.
                __builder3.AddMarkupContent(44, "\r\n                        ");
                __builder3.OpenElement(45, "span");
                __builder3.AddAttribute(46, "class", "hrl-span-fold");
                __builder3.OpenComponent<DsPick>(47);
                __builder3.AddComponentParameter(48, "Groups", PeriodPick);
                __builder3.AddComponentParameter(49, "Value", PeriodKey);
                __builder3.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<string>(this, PickPeriodAsync));
                __builder3.AddComponentParameter(51, "Title", "Choose the period");
                __builder3.CloseComponent();
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        // Switching views does not reload; each view keeps its own quick-filter key, so returning
        // to a view restores its filter.
        if (_view == PlacesView)
        {
            __builder.OpenElement(52, "div");
            __builder.AddAttribute(53, "class", "hrl-list");
            __builder.OpenComponent<DsDataGrid<ApptTrendPlaceDto>>(54);
            __builder.AddComponentParameter(55, "StateKey", "roster.trends.v1.places");
            __builder.AddComponentParameter(56, "Columns", _placeColumns);
            __builder.AddComponentParameter(57, "Rows", PlacesShown);
            __builder.AddComponentParameter(58, "Title", "Places");
            __builder.AddComponentParameter(59, "SearchPlaceholder", "Find a place");
            __builder.AddComponentParameter(60, "InitialSort", _placeSort);
            __builder.AddComponentParameter(61, "RowKey", (Func<ApptTrendPlaceDto, object>)(p => p.PlaceId.ToString()));
            __builder.AddComponentParameter(62, "PopOut", false);
            __builder.AddComponentParameter(63, "Loading", _loading);
            __builder.AddComponentParameter(64, "CountNoun", _placeNoun);
            // The empty title tells "nothing at all this period" apart from "nothing under the
            // picked tile".
            __builder.AddComponentParameter(65, "EmptyTitle", _placeQuick is null ? "No check-ins with a location in this period" : "No place here in this period");
            __builder.AddComponentParameter(66, "EmptyNote", "");
            __builder.AddComponentParameter(67, "TotalNote", "Far away taps at a place whose pin may be wrong count against nobody until the pin is checked");
            __builder.AddComponentParameter(68, "PageSize", 100);
            __builder.AddComponentParameter(69, "Failure", FailureContent);
            __builder.AddComponentParameter(70, "Toolbar", GridToolbar.Full);
            __builder.AddComponentParameter(71, "Tiles", PlaceTiles);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(72, "div");
            __builder.AddAttribute(73, "class", "hrl-list");
            __builder.OpenComponent<DsDataGrid<ApptTrendStaffDto>>(74);
            __builder.AddComponentParameter(75, "StateKey", "roster.trends.v1.staff");
            // The host's team picker appears only on the staff grid, since `TeamIds` limits
            // people, not places.
            __builder.AddComponentParameter(76, "TeamMenu", TeamMenu);
            __builder.AddComponentParameter(77, "TeamLabel", TeamLabel);
            __builder.AddComponentParameter(78, "Columns", _staffColumns);
            __builder.AddComponentParameter(79, "Rows", StaffShown);
            __builder.AddComponentParameter(80, "Title", "Staff");
            __builder.AddComponentParameter(81, "SearchPlaceholder", "Find staff");
            __builder.AddComponentParameter(82, "InitialSort", _staffSort);
            // Rows sort by status first, then by name within each status.
            __builder.AddComponentParameter(83, "InitialThen", _nameSort);
            __builder.AddComponentParameter(84, "RowKey", (Func<ApptTrendStaffDto, object>)(r => r.PersonId.ToString()));
            __builder.AddComponentParameter(85, "PopOut", false);
            __builder.AddComponentParameter(86, "OnRowClick", EventCallback.Factory.Create<ApptTrendStaffDto>(this, OpenPerson));
            __builder.AddComponentParameter(87, "Loading", _loading);
            __builder.AddComponentParameter(88, "CountNoun", _staffNoun);
            __builder.AddComponentParameter(89, "EmptyTitle", StaffEmpty);
            __builder.AddComponentParameter(90, "EmptyNote", "");
            __builder.AddComponentParameter(91, "TotalNote", StaffNote);
            __builder.AddComponentParameter(92, "PageSize", 100);
            __builder.AddComponentParameter(93, "Failure", FailureContent);
            __builder.AddComponentParameter(94, "Toolbar", GridToolbar.Full);
            __builder.AddComponentParameter(95, "Tiles", StaffTiles);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(96, "\r\n\r\n");
        // The slideout receives the open row together with the whole read; closing it clears
        // `_open`, and the shift and roster callbacks pass straight through to the host's own
        // parameters.
        __builder.OpenComponent<TrendPersonSlideout>(97);
        __builder.AddComponentParameter(98, "Row", _open);
        __builder.AddComponentParameter(99, "Read", _read);
        __builder.AddComponentParameter(100, "OnClose", EventCallback.Factory.Create(this, () => { _open = null; }));
        __builder.AddComponentParameter(101, "OnShift", EventCallback.Factory.Create<string>(this, OnShift));
        __builder.AddComponentParameter(102, "OnRoster", EventCallback.Factory.Create<(int, DateTime?)>(this, OnRoster));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Skips the read when one is already held and neither the team scope nor `Version` changed; a
    /// failed first load leaves `_read` null, so the next parameter set tries again.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // For example, team ids {5, 2} give the key "2,5", and null or empty gives "".
        var scope = string.Join(",", (TeamIds ?? Array.Empty<int>()).Order());
        if (_read is not null && scope == _scopeKey && Version == _version) return;
        _scopeKey = scope;
        _version = Version;
        // The tracker's callback reloads and then re-renders through `InvokeAsync`, which runs
        // `StateHasChanged` on the component's dispatcher because the tracker may call in from
        // outside the render flow.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        await LoadAsync();
    }

    /// <summary>Read the period again, ending at the picked day.</summary>
    private async Task LoadAsync()
    {
        // The re-render here shows the loading state before the request is awaited.
        _failure = null;
        _loading = new GridLoading("Working out the trends");
        StateHasChanged();
        try
        {
            // A custom span sends its own start; a picked week count sends a start that many weeks
            // back with both ends included (4 weeks gives 27 days before `_to`); otherwise both
            // bounds are null.
            DateTime? from = _custom ? _from : _weeks is { } w ? _to.AddDays(-7 * w + 1) : null;
            DateTime? to = _weeks is not null || _custom ? _to : null;
            // An empty team set is sent as null, the same as no limit.
            _read = await Api.GetTrendsAsync(from, to, TeamIds is { Count: > 0 } ? TeamIds : null);
            // The server's week count is adopted only when none has been picked, so a later reload
            // keeps the user's choice.
            _weeks ??= _read.Weeks;
            // The server answers with the span it actually read, and the page follows it.
            _to = _read.To;
            if (_custom) _from = _read.From;
            // A reload swaps in new people, so a row open on the slideout re-binds to its fresh read rather than going
            // stale (or vanishing); one no longer in the list closes it.
            if (_open is not null) _open = _read.Staff.FirstOrDefault(s => s.PersonId == _open.PersonId);
            // Columns are rebuilt after each read because the measure columns depend on the read's
            // `ClientSaid` and `CountFar` flags.
            BuildColumns();
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // On failure `_read` keeps the previous result, so the grids can still hold the
            // earlier rows alongside the error.
            _failure = ex.Message;
        }
        // Cleared on both paths, so the loading state never outlives a load.
        _loading = null;
    }

    // --- the period --------------------------------------------------------------------------------------------------

    private string DateLabel => _read is { } r
        ? TrendWords.Dates(r.From, r.To, Today)
        : TrendWords.Dates(From, _to, Today);

    /// <summary>The line under the card's date.</summary>
    private string CaptionLine => _read is { } r ? TrendWords.Caption(r.From, r.To, Today) : "";

    /// <summary>
    /// The inclusive day count of the span read: from the 1st to the 14th gives 14; before a read
    /// it is 7 × `Weeks`.
    /// </summary>
    private int Days => _read is { } r ? (r.To - r.From).Days + 1 : 7 * Weeks;

    /// <summary>
    /// A whole number of weeks reads as a period, for example 28 days as 4 weeks through
    /// `TrendWords.Period(4)`; 10 days reads as "Next 10 days".
    /// </summary>
    private string StepWords(int way) => (way < 0 ? "Previous " : "Next ") + (Days % 7 == 0 ? TrendWords.Period(Days / 7) : $"{Days} days");

    /// <summary>
    /// Moves the end by one whole span and never past today; there is no lower bound going back.
    /// </summary>
    private async Task StepAsync(int way)
    {
        var to = _to.AddDays(way * Days);
        if (to > Today) to = Today;
        // A custom start moves by the distance the end actually moved after clamping: with a
        // 14-day span ending 10 days before today, stepping forward moves both ends by only 10
        // days, so the span keeps its length.
        if (_custom && _from is { } f) _from = f.AddDays((to - _to).Days);
        _to = to;
        await LoadAsync();
    }

    private async Task TodayAsync()
    {
        // Moves a custom start by the same distance as the end, keeping the custom span's length;
        // a week-based start is recomputed from `_weeks` in `LoadAsync`.
        if (_custom && _from is { } f) _from = f.AddDays((Today - _to).Days);
        _to = Today;
        await LoadAsync();
    }

    /// <summary>
    /// A future day is clamped to today, and the start is not touched because the day pick is only
    /// offered outside custom mode.
    /// </summary>
    private async Task PickDateAsync(DateTime day)
    {
        _pickOpen = false;
        _to = day > Today ? Today : day.Date;
        await LoadAsync();
    }

    /// <summary>
    /// When the dialog closes with no custom span applied, `Custom` turns false again and the
    /// re-render brings the day pick back.
    /// </summary>
    private void CustomOpenChanged(bool open)
    {
        _customOpen = open;
        if (!open && !_custom) StateHasChanged();
    }

    /// <summary>
    /// Only the end is clamped to today; `LoadAsync` then adopts whatever start and end the server
    /// reports.
    /// </summary>
    private async Task CustomAsync((DateTime From, DateTime To) span)
    {
        _custom = true;
        _customOpen = false;
        _from = span.From.Date;
        _to = span.To.Date > Today ? Today : span.To.Date;
        await LoadAsync();
    }

    /// <summary>
    /// The week choices come from `TrendWords.Periods` for the current count, followed by Custom as
    /// the last option.
    /// </summary>
    private IEnumerable<(string Key, string Label)> PeriodOptions =>
        TrendWords.Periods(_read?.Weeks ?? Weeks).Select(w => (w.ToString(), TrendWords.Period(w))).Append((CustomKey, "Custom"));

    private IReadOnlyList<DsPick.Group> PeriodPick =>
        [new DsPick.Group(null, PeriodOptions.Select(o => new DsPick.Option(o.Key, o.Label)).ToList())];

    /// <summary>
    /// Choosing Custom only opens the dialog, and the current period stays until `CustomAsync`
    /// applies a span; any other key that is not a number is ignored.
    /// </summary>
    private async Task PickPeriodAsync(string key)
    {
        if (key == CustomKey)
        {
            _customOpen = true;
            return;
        }
        if (!int.TryParse(key, out var weeks)) return;
        _custom = false;
        _from = null;
        _weeks = weeks;
        await LoadAsync();
    }

    /// <summary>The Staff / Places switch, carrying Places' doubtful-pin count on its own label.</summary>
    private IReadOnlyList<DsSegmentScope.Segment> ViewSegments =>
    [
        new(StaffView, "Staff", null),
        new(PlacesView, "Places", _read?.Places.Count(p => p.PinDoubtful) is > 0 and var d ? d : null, null, null, null, "warn"),
    ];

    /// <summary>
    /// Only the view changes; the read is shared by both grids.
    /// </summary>
    private void PickView(string view) => _view = view;

    // --- staff -------------------------------------------------------------------------------------------------------

    private static readonly GridSort _staffSort = new("status", false);
    private static readonly GridSort _nameSort = new("name", false);
    private static readonly GridCountNoun _staffNoun = new("person", "people");
    /// <summary>
    /// Null means no tile is picked; otherwise it holds `NeedsKey`, `FineKey`, `TooFewKey` or a
    /// measure's enum name.
    /// </summary>
    private string? _staffQuick;
    /// <summary>
    /// Empty until the first successful read builds it.
    /// </summary>
    private List<DsGridColumn> _staffColumns = [];

    /// <summary>
    /// Before a read these defaults fill, by position, the same times, percent and minimum-shift
    /// limits a read carries.
    /// </summary>
    private TrendRules.Limits Limits => _read is null
        ? new(3, 15, 8)
        : new(_read.Times, _read.Percent, _read.MinShifts, _read.CountFar);

    /// <summary>Whether one measure is past its line for one person (worth only so much over a few shifts).</summary>
    private bool Over(ApptTrendStaffDto s, TrendRules.Measure m) =>
        s.Standing != TrendRules.Standing.TooFew && TrendWords.Of(s, m) is var (got, of) && TrendRules.Over(got, of, Limits);

    /// <summary>The measures shown: what the client said only when the read carries it, and reads far away only when those count.</summary>
    private IEnumerable<TrendRules.Measure> MeasuresShown =>
        TrendRules.Shown.Where(m => m != TrendRules.Measure.ClientSaid || _read?.ClientSaid == true)
            .Concat(_read?.CountFar == true ? new[] { TrendRules.Measure.FarAway } : Array.Empty<TrendRules.Measure>());

    /// <summary>
    /// A measure tile's key is the enum name written by `StaffTiles`, so `Enum.TryParse` maps it
    /// back; a key matching nothing shows all staff.
    /// </summary>
    private List<ApptTrendStaffDto> StaffShown => _read is null ? [] : _staffQuick switch
    {
        NeedsKey => _read.Staff.Where(s => s.Standing == TrendRules.Standing.Worse).ToList(),
        FineKey => _read.Staff.Where(s => s.Standing == TrendRules.Standing.Better).ToList(),
        TooFewKey => _read.Staff.Where(s => s.Standing == TrendRules.Standing.TooFew).ToList(),
        { } key when Enum.TryParse<TrendRules.Measure>(key, out var measure) => _read.Staff.Where(s => Over(s, measure)).ToList(),
        _ => _read.Staff,
    };

    /// <summary>
    /// Rebuilt from the current read on every render; Needs a look and the measure tiles are
    /// flagged `Always` and only they can draw attention when their count is above zero, while Fine
    /// and Too few never do.
    /// </summary>
    private DsGridTiles StaffTiles
    {
        get
        {
            var staff = _read?.Staff ?? [];
            var tiles = new List<(string Key, string Label, int Count, bool Always)>
            {
                (NeedsKey, "Needs a look", staff.Count(s => s.Standing == TrendRules.Standing.Worse), true),
            };
            // A measure tile counts people past that measure's line, which by `Over` never
            // includes anyone with too few shifts.
            tiles.AddRange(MeasuresShown.Select(m => (m.ToString(), TrendRules.Words(m), staff.Count(s => Over(s, m)), true)));
            tiles.Add((FineKey, "Fine", staff.Count(s => s.Standing == TrendRules.Standing.Better), false));
            tiles.Add((TooFewKey, "Too few shifts", staff.Count(s => s.Standing == TrendRules.Standing.TooFew), false));
            var counts = tiles.ToDictionary(t => t.Key, t => t.Count);
            // `_all` carries the unfiltered total alongside the per-tile counts.
            counts["_all"] = staff.Count;
            return new DsGridTiles
            {
                Column = "_trend",
                Label = "Trends",
                Value = _ => _staffQuick ?? "",
                Order = tiles.Select(t => t.Key).ToList(),
                Labels = tiles.ToDictionary(t => t.Key, t => t.Label),
                Always = tiles.Select(t => t.Key).ToList(),
                Counts = counts,
                Attention = tiles.Where(t => t.Always && t.Count > 0).Select(t => t.Key).ToList(),
                Picked = _staffQuick ?? "",
                OnChange = v =>
                {
                    // An empty pick clears the filter back to null, which shows everyone.
                    _staffQuick = v.Length == 0 ? null : v;
                    StateHasChanged();
                },
            };
        }
    }

    private string StaffEmpty => _staffQuick switch
    {
        null => "No staff with finished shifts in this period",
        NeedsKey => "Nobody needs a look in this period",
        _ => "Nobody here in this period",
    };

    /// <summary>
    /// With limits 3, 15 and 8 this reads "Needs a look: 3 times and 15% of their shifts, from 8
    /// shifts", followed by the Variance review wording.
    /// </summary>
    private string? StaffNote =>
        _read is { } r ? $"Needs a look: {r.Times} times and {r.Percent}% of their shifts, from {r.MinShifts} shifts · counted as Variance review flags them" : null;

    /// <summary>
    /// The status column sorts Worse as 0, Better as 1 and everything else as 2, so the initial
    /// ascending status sort puts people needing a look first; the measure columns follow
    /// `MeasuresShown` in its order, and the places columns are fixed.
    /// </summary>
    private void BuildColumns()
    {
        _staffColumns =
        [
            new DsGridColumn
            {
                Key = "name",
                Label = "Person",
                Width = "minmax(170px,1.2fr)",
                Rank = 0,
                Value = r => r.Name,
                // The quiet second line names what the name alone hides.
                Sub = TrendWords.Line,
                Noun = "person",
                Render = r => Person(r.Name, TrendWords.Line(r)),
            },
            new DsGridColumn
            {
                Key = "status", Label = "Status", Width = "120px", Rank = 1, Filter = true, Noun = "status",
                Value = r => TrendWords.Standing(r.Standing),
                SortValue = r => r.Standing == TrendRules.Standing.Worse ? (IComparable)0
                    : r.Standing == TrendRules.Standing.Better ? 1 : 2,
                Render = r => new RenderFragment(__builder2 =>
                    {
                        __builder2.OpenComponent<DsChip>(103);
                        __builder2.AddComponentParameter(104, "Label", TrendWords.Standing(r.Standing));
                        __builder2.AddComponentParameter(105, "Tone", TrendWords.Tone(r.Standing));
                        __builder2.CloseComponent();
                    }),
            },
            new DsGridColumn
            {
                Key = "shifts", Label = "Shifts", Width = "72px", Align = "end", Groupable = false,
                Value = r => r.Shifts.ToString("N0"),
                SortValue = r => (IComparable)r.Shifts,
                Sum = true,
                SumValue = r => r.Shifts,
                SumFormat = total => total.ToString("N0"),
            },
        ];

        // Each measure column's key is "m" followed by the enum's number, so the key stays the
        // same across reads; rows sort by share, for example 3 of 12 sorts as 0.25, and a row with
        // no whole sorts as 0.
        foreach (var measure in MeasuresShown)
            _staffColumns.Add(new DsGridColumn
            {
                Key = "m" + (int)measure,
                Label = TrendRules.Words(measure),
                Width = "108px",
                Align = "end",
                Groupable = false,
                Value = r =>
                {
                    var (got, of) = TrendWords.Of(r, measure);
                    // What the client said shows as a plain "got of whole" count, or a dash when
                    // there is no whole; other measures go through `TrendWords.Cell`.
                    return measure == TrendRules.Measure.ClientSaid
                        ? (of == 0 ? "–" : $"{got} of {of}")
                        : TrendWords.Cell(got, of);
                },
                SortValue = r => TrendWords.Of(r, measure) is var (got, of) && of > 0 ? got / (decimal)of : 0m,
                SortLabels = ("least first", "most first"),
                Render = r => Cell(r, measure),
            });

        // People without a `Main` value get a blank, unsortable cell here.
        _staffColumns.Add(new DsGridColumn
        {
            Key = "trend", Label = "Against before", Width = "minmax(110px,0.5fr)", Groupable = false, Sortable = false,
            Value = r => r.Main is null ? "" : TrendWords.Direction(r.Direction),
            Render = r => Trend(r),
        });

        _placeColumns =
        [
            new DsPlaceColumn
            {
                // Places reuse the person cell layout, with the place's sub-line as the second
                // line.
                Key = "place", Label = "Place", Width = "minmax(200px,1.5fr)",
                Value = p => p.Name,
                Sub = p => p.Sub,
                Noun = "place",
                Render = p => Person(p.Name, p.Sub),
            },
            new DsPlaceColumn
            {
                Key = "status", Label = "Status", Width = "150px", Filter = true, Noun = "status",
                Value = p => p.PinDoubtful ? "Pin may be wrong" : "Fine",
                SortValue = p => (IComparable)(p.PinDoubtful ? 0 : 1),
                Render = p => new RenderFragment(__builder2 =>
                    {
                        __builder2.OpenComponent<DsChip>(106);
                        __builder2.AddComponentParameter(107, "Label", p.PinDoubtful ? "Pin may be wrong" : "Fine");
                        __builder2.AddComponentParameter(108, "Tone", p.PinDoubtful ? "warn" : "good");
                        __builder2.CloseComponent();
                    }),
            },
            new DsPlaceColumn
            {
                Key = "taps", Label = "Taps", Width = "72px", Align = "end", Groupable = false,
                Value = p => p.Taps.ToString("N0"),
                SortValue = p => (IComparable)p.Taps,
                Sum = true,
                SumValue = p => p.Taps,
                SumFormat = t => t.ToString("N0"),
            },
            new DsPlaceColumn
            {
                Key = "far", Label = "Read far away", Width = "120px", Align = "end", Groupable = false,
                Value = p => TrendWords.Cell(p.Far, p.Taps),
                SortValue = p => (IComparable)(p.Taps == 0 ? 0m : p.Far / (decimal)p.Taps),
                SortLabels = ("least first", "most first"),
            },
            new DsPlaceColumn
            {
                Key = "usual", Label = "Usually", Width = "90px", Align = "end", Groupable = false,
                Value = p => p.UsualFarMetres is not { } m ? "–" : Metres(m),
                SortValue = p => (IComparable)(p.UsualFarMetres ?? 0),
            },
            new DsPlaceColumn
            {
                Key = StaffView, Label = "Staff", Width = "72px", Align = "end", Groupable = false,
                Value = p => p.Staff.ToString("N0"),
                SortValue = p => (IComparable)p.Staff,
            },
        ];
    }

    /// <summary>A measure as a count of kept shifts with its whole beside it, the part that matters drawn larger, and marked when it is past its line.</summary>
    private RenderFragment Cell(ApptTrendStaffDto r, TrendRules.Measure m) => __builder =>
    {
        // A cell is marked only when the person is past the line and the measure counts under the
        // current limits; a null attribute value leaves `data-over` off the element.
        var (got, of) = TrendWords.Of(r, m);
        var over = Over(r, m) && TrendRules.Counts(m, Limits);
        __builder.OpenElement(109, "span");
        __builder.AddAttribute(110, "class", "trn-c");
        __builder.AddAttribute(111, "data-over", over ? "1" : null);
        // Nothing kept shows a dash, except for what the client said with a non-zero whole, which
        // shows, for example, "0 of 4".
        if (got == 0 && (m != TrendRules.Measure.ClientSaid || of == 0))
            __builder.AddMarkupContent(112, "<span class=\"trn-none\">–</span>");
        else if (m == TrendRules.Measure.ClientSaid)
        {
            __builder.OpenElement(113, "b");
            __builder.AddContent(114, got);
            __builder.CloseElement();
            __builder.OpenElement(115, "span");
            __builder.AddAttribute(116, "class", "trn-of");
            __builder.AddContent(117, "of ");
            __builder.AddContent(118, of);
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(119, "b");
            __builder.AddContent(120, got);
            __builder.CloseElement();
            __builder.OpenElement(121, "span");
            __builder.AddAttribute(122, "class", "trn-of");
            // Other measures show the count large and its share of the whole beside it as a
            // percentage.
            __builder.AddContent(123, TrendRules.Percent(got, of));
            __builder.AddContent(124, "%");
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Renders nothing when the person has no `Main` value.
    /// </summary>
    private static RenderFragment Trend(ApptTrendStaffDto r) => __builder =>
    {
        if (r.Main is not null)
        {
            __builder.OpenElement(125, "span");
            __builder.AddAttribute(126, "class", "trn-tr");
            __builder.AddAttribute(127, "data-way", TrendWords.Direction(r.Direction));
            __builder.OpenElement(128, "span");
            __builder.AddAttribute(129, "aria-hidden", "true");
            // The arrow is hidden from screen readers, so they read only the word after it; Worse
            // points up, Better down, and anything else sideways as Steady.
            __builder.AddContent(130, r.Direction switch { TrendRules.Direction.Worse => "↑", TrendRules.Direction.Better => "↓", _ => "→" });
            __builder.CloseElement();
            __builder.AddMarkupContent(131, "\r\n                ");
            __builder.AddContent(132, r.Direction switch { TrendRules.Direction.Worse => "Worse", TrendRules.Direction.Better => "Better", _ => "Steady" });
            __builder.CloseElement();
        }
    };

    /// <summary>The same avatar and stacked name the Staff and Clients grids use, so a person reads the one way everywhere.</summary>
    private static RenderFragment Person(string name, string? sub) => __builder =>
    {
        __builder.OpenElement(133, "div");
        __builder.AddAttribute(134, "class", "people-name");
        __builder.OpenComponent<DsAvatar>(135);
        __builder.AddComponentParameter(136, "Name", name);
        __builder.AddComponentParameter(137, "Size", 28);
        __builder.AddComponentParameter(138, "Muted", true);
        __builder.AddComponentParameter(139, "Square", true);
        __builder.CloseComponent();
        __builder.AddMarkupContent(140, "\r\n            ");
        __builder.OpenElement(141, "span");
        __builder.AddAttribute(142, "class", "people-name-text");
        __builder.OpenElement(143, "span");
        __builder.AddAttribute(144, "class", "dsg-v");
        __builder.AddContent(145, name);
        __builder.CloseElement();
        // The second line is left out entirely when there is nothing to show in it.
        if (!string.IsNullOrEmpty(sub))
        {
            __builder.OpenElement(146, "span");
            __builder.AddAttribute(147, "class", "people-line2");
            __builder.OpenElement(148, "span");
            __builder.AddAttribute(149, "class", "dsg-k");
            __builder.AddContent(150, sub);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// Opens the slideout on this row; `LoadAsync` later re-binds it to the matching person in each
    /// fresh read.
    /// </summary>
    private void OpenPerson(ApptTrendStaffDto row) => _open = row;

    // --- places -------------------------------------------------------------------------------------------------------

    private List<ApptTrendPlaceDto> PlacesShown => _read is null ? [] : _placeQuick switch
    {
        DoubtKey => _read.Places.Where(p => p.PinDoubtful).ToList(),
        FineKey => _read.Places.Where(p => !p.PinDoubtful).ToList(),
        _ => _read.Places,
    };

    /// <summary>
    /// Rebuilt on every render; the doubtful-pin tile draws attention only when at least one place
    /// has a doubtful pin.
    /// </summary>
    private DsPlaceTiles PlaceTiles
    {
        get
        {
            var places = _read?.Places ?? [];
            return new DsPlaceTiles
            {
                Column = "_pin",
                Label = "Places",
                Value = _ => _placeQuick ?? "",
                Order = [DoubtKey, FineKey],
                Labels = new Dictionary<string, string> { [DoubtKey] = "Pin may be wrong", [FineKey] = "Fine" },
                Always = [DoubtKey, FineKey],
                Counts = new Dictionary<string, int>
                {
                    ["_all"] = places.Count,
                    [DoubtKey] = places.Count(p => p.PinDoubtful),
                    [FineKey] = places.Count(p => !p.PinDoubtful),
                },
                Attention = places.Any(p => p.PinDoubtful) ? [DoubtKey] : [],
                Picked = _placeQuick ?? "",
                OnChange = v =>
                {
                    // An empty pick clears the filter back to null, which shows every place.
                    _placeQuick = v.Length == 0 ? null : v;
                    StateHasChanged();
                },
            };
        }
    }

    /// <summary>
    /// Initial ascending status sort puts places whose pin may be wrong first, since they sort as
    /// 0.
    /// </summary>
    private static readonly GridSort _placeSort = new("status", false);
    private static readonly GridCountNoun _placeNoun = new("place", "places");
    private string? _placeQuick;

    private List<DsPlaceColumn> _placeColumns = [];

    /// <summary>
    /// Under a kilometre shows whole metres, for example "850 m"; from 1000 up shows kilometres
    /// with at most one decimal, so 1400 gives "1.4 km" and 2000 gives "2 km".
    /// </summary>
    private static string Metres(int m) => m < 1000 ? $"{m} m" : $"{m / 1000.0:0.#} km";

    /// <summary>
    /// Returns null while there is no failure, and otherwise an inline error carrying the last
    /// load's message.
    /// </summary>
    private RenderFragment FailureContent => _failure is null ? null! : __builder =>
    {
        __builder.OpenComponent<DsStateInlineError>(151);
        __builder.AddComponentParameter(152, "Title", "The trends did not load");
        __builder.AddComponentParameter(153, "Message", _failure);
        __builder.CloseComponent();
    };

    /// <summary>
    /// Disposes the freshness registration, if one was made.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
