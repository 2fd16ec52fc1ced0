/*
 * Shows one timesheet worksheet of shifts and leave days, in one of three modes: everyone, one
 * client or one worker. In the everyone mode the rows arrive through `All`. In the other two,
 * `OnParametersSetAsync` builds a key from the person, the dates and `Version`, and calls
 * `LoadAsync` when that key changes. `LoadAsync` reads the window in chunks through `Kept` and
 * guards every answer with the `_seq` counter. `Build` turns the answer into grid rows, columns,
 * views, tiles and a per-card lookup of review rows, which `RowActs` and `RunAsync` use for row
 * menus. `BuildRenderTree` draws, in this order, a failure, nothing, read progress, a plain
 * loading state, or the grid.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Appointments.Grid;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The roster timeline, seen as a worksheet: one row per shift or leave day, with who, when, where, the
/// travel, the hours paid and the difference to the rostered hours, the pay and the review state.
///
/// It reads the sheet for one worker or for one client itself; for everyone the page reads the rows and
/// passes them down. The grid owns its table, filters and export. A row keeps a key when it stands for a
/// shift card, and only such a row opens on the roster.
/// </summary>
public class TimesheetGrid : ComponentBase, IDisposable
{
    /// <summary>The grid's key for one person's rows: a different one per window, so changing the dates
    /// starts the rows afresh.</summary>
    private string GridKey => $"appt.timesheet.{Whose}.{FromDate:yyyyMMdd}.{ToDate:yyyyMMdd}";

    /// <summary>The two kinds of entry on the sheet, as the tiles and the export split them.</summary>
    private const string EntryShift = "Shift";
    /// <summary>
    /// Both entry names are used three ways: as the value of the filter-only "entry" column, as the
    /// tile keys in `EntryTiles` and as the keys of `TileExports`. A tile or a download finds its
    /// rows only while all three use the same strings.
    /// </summary>
    private const string EntryLeave = "Leave";

    /// <summary>
    /// Used only by `ReviewAsync`, to load the roster timeline script module.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = null!;
    /// <summary>
    /// Serves both the chunked reads in `LoadAsync` and the action warm-up in `WarmActsAsync`.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Used only to create the `KeptLoad` helper, so that helper can be built lazily after
    /// injection has run.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    private KeptLoad? _kept;
    /// <summary>
    /// Created on the first access, which happens inside `LoadAsync`; the one instance is then
    /// reused for every later read of this component.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    /// <summary>
    /// Set by the reference capture when the grid renders. It stays null while an error, loading or
    /// absent state is drawn instead, and `SaveBothAsync` does nothing until it is set.
    /// </summary>
    private DsDataGrid<TimelineSheet.Line>? _grid;
    /// <summary>
    /// True only while `SaveBothAsync` awaits the grid; it makes the bar button busy and disabled.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// The words the grid returns after a save, or a failure message, shown as the bar note. A
    /// cancelled save leaves it null, so no note is shown.
    /// </summary>
    private string? _saveSaid;
    /// <summary>
    /// Registered once, on the first parameter set outside the everyone mode, and disposed with the
    /// component.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Null until the first `Build`, and reset to null whenever the page says it is `Reading`.
    /// While it is null and `Reading` is false, only a loading state is drawn.
    /// </summary>
    private List<TimelineSheet.Line>? _rows;
    private GridTiles<TimelineSheet.Line>? _tiles;
    /// <summary>
    /// The message from the last failed read that was not overtaken. While it is set, the render
    /// shows only the error and its retry button.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// The person, window and version key of the last read that was started. Reset in the everyone
    /// mode, so that a later switch to one person always reads again.
    /// </summary>
    private string? _loaded;
    /// <summary>
    /// Set when the server answers not found, and cleared only by a later successful read, so a
    /// retry that fails in another way still shows the error first.
    /// </summary>
    private bool _absent;
    /// <summary>
    /// The `All` instance the rows were last built from, compared by reference. Null forces a
    /// rebuild even when the same instance comes back.
    /// </summary>
    private ApptTimesheetsDto? _allSeen;
    /// <summary>
    /// Raised by each `LoadAsync` and by `Dispose`. A read only applies its answer, progress or
    /// failure while this counter still equals the number it captured.
    /// </summary>
    private int _seq;
    /// <summary>
    /// The window of a read split into several chunks while it is in progress; while it is set, the
    /// render shows a progress state instead of the grid.
    /// </summary>
    private (DateTime From, DateTime To)? _reading;
    /// <summary>
    /// How far the current chunked read has got, as reported by `TimesheetRead.ListAsync`; reset to
    /// null at the start of each read.
    /// </summary>
    private DateTime? _readTo;
    /// <summary>
    /// The first review row for each shift card key from the last `Build`, looked up by a line's
    /// `Key` to build its menu and its approve request.
    /// </summary>
    private Dictionary<string, ApptReviewRowDto> _reviewRows = new();
    /// <summary>
    /// Holds what each shift card can be asked to do, filled by `WarmActsAsync` and read by
    /// `RowActs`.
    /// </summary>
    private readonly RosterActsKept _acts = new();
    /// <summary>
    /// Empty until `Build` runs or the page reports `Reading`; both of those replace the columns
    /// and views together.
    /// </summary>
    private IReadOnlyList<GridColumn<TimelineSheet.Line>> _columns = Array.Empty<GridColumn<TimelineSheet.Line>>();
    private IReadOnlyList<GridView> _views = Array.Empty<GridView>();

    /// <summary>
    /// Supplies the clock used for default dates, the shift kinds passed to `TimelineSheet.Lines`
    /// and the viewer's right to change shifts.
    /// </summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
    /// <summary>
    /// Used only when neither `All` nor `ClientId` is given, both for the read and in the `Whose`
    /// key.
    /// </summary>
    [Parameter, EditorRequired] public int WorkerId { get; set; }

    /// <summary>The pay run whose dates the sheet opens on when no dates are given.</summary>
    [Parameter] public ApptPayRunDto? Run { get; set; }
    /// <summary>
    /// An empty name counts as no name. The export then lets the outer scope through, the words say
    /// "this person" and the file name is a plain "Timesheet".
    /// </summary>
    [Parameter] public string WorkerName { get; set; } = "";

    /// <summary>The export scope the screen above gives. It reaches the grid unless the sheet names its
    /// own worker.</summary>
    [CascadingParameter(Name = "GridExportScope")] public string? ExportScope { get; set; }

    /// <summary>
    /// The outer export scope reaches the grid in the everyone mode, or when no worker name is
    /// given; a named worker's sheet passes an empty scope instead. A null outer scope becomes an
    /// empty string in both cases.
    /// </summary>
    private string ScopeForGrid => Mode == TimelineSheet.Mode.All || WorkerName.Length <= 0
        ? ExportScope ?? ""
        : "";

    /// <summary>Whether the review button shows once shifts await a decision, and what it does.</summary>
    [Parameter] public bool CanReview { get; set; }
    /// <summary>
    /// Invoked by `ReviewAsync` after the timeline has been armed, whether or not the arming
    /// worked.
    /// </summary>
    [Parameter] public EventCallback OnReview { get; set; }

    /// <summary>The screen bumps this when an edit lands, and a changed number is the signal to read again.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>
    /// Used only outside the everyone mode, where they come before the pay run's dates and the
    /// centre's current time.
    /// </summary>
    [Parameter] public DateTime? From { get; set; }
    [Parameter] public DateTime? To { get; set; }

    /// <summary>Reads the timesheet of one client's shifts instead of one worker's.</summary>
    [Parameter] public int? ClientId { get; set; }

    /// <summary>The timesheets already read for everyone; the grid shows them rather than reading its own.</summary>
    [Parameter] public ApptTimesheetsDto? All { get; set; }

    /// <summary>Partial: the rows shown are only part of what is being read. Reading: the page has not
    /// answered yet.</summary>
    [Parameter] public bool Partial { get; set; }
    /// <summary>
    /// While true, `OnParametersSetAsync` clears the rows and the grid shows an empty table with a
    /// loading overlay rather than this component's own loading state.
    /// </summary>
    [Parameter] public bool Reading { get; set; }

    /// <summary>Whether the bar carries one button that saves the staff and the leave timesheet in turn.</summary>
    [Parameter] public bool SaveBothOnBar { get; set; }

    /// <summary>
    /// The one-button bar extra shown when `SaveBothOnBar` is set. It stays disabled until the
    /// whole sheet is in and rows exist, and while a save is running.
    /// </summary>
    private RenderFragment? SaveBoth => builder =>
    {
        builder.OpenComponent<DsButtonPrimary>(0);
        builder.AddComponentParameter(1, "Label", "Export the timesheets");
        builder.AddComponentParameter(2, "Busy", _saving);
        builder.AddComponentParameter(3, "Disabled", _saving || Partial || Reading || _rows == null);
        // The title changes to say the button is waiting whenever the sheet is partial or still
        // being read.
        builder.AddComponentParameter(4, "Title", Partial || Reading ? "Waits until the whole sheet is in" : "Saves the Staff timesheet and then the Leave timesheet, each asking where with its name filled in.");
        // Created with this component as the receiver, so the component renders again once
        // `SaveBothAsync` completes and the busy state and note show.
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, SaveBothAsync));
        builder.CloseComponent();
    };

    /// <summary>
    /// Hands the save of both tile downloads to the grid. The grid's answer, or any failure turned
    /// into words, becomes the bar note.
    /// </summary>
    private async Task SaveBothAsync()
    {
        // Before the grid has been rendered there is nothing to save from.
        if (_grid is null) return;
        _saving = true;
        // Clears the note from the last save so a stale message does not stay next to a new
        // attempt.
        _saveSaid = null;
        // A `SaveCancelledException` is swallowed and leaves the note empty; any other exception
        // is shown as its user message. The `finally` block clears `_saving` on every path.
        try { _saveSaid = await _grid.SaveTileExportsAsync(); }
        catch (SaveCancelledException) { }
        catch (Exception ex) { _saveSaid = ex.ToUserMessage(); }
        finally { _saving = false; }
    }

    /// <summary>The grid's toolbar, owned by the screen that holds it.</summary>
    [Parameter] public GridToolbar? Toolbar { get; set; }

    /// <summary>What the bar says while only part of the rows are in; <c>null</c> for the grid's own words.</summary>
    [Parameter] public string? PartialNote { get; set; }

    /// <summary>How far the rows for everyone have been read; it stands in for the end of their dates
    /// while the rest is read.</summary>
    [Parameter] public DateTime? SheetTo { get; set; }
    /// <summary>
    /// Receives the slides that rows open: a visit on the roster, or a booking to make up hours.
    /// </summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>Approves a shift in place. Without it a row offers only what the row does.</summary>
    [Parameter] public EventCallback<RosterApproveRequest> OnApprove { get; set; }

    /// <summary>How many shifts await review for everyone, when the page has counted them.</summary>
    [Parameter] public int? ReviewCount { get; set; }

    /// <summary>Marks the sheet stale, so it is read again.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// `All` wins over `ClientId`, and `ClientId` over the worker. For example, a sheet given both
    /// `All` and a client id of 5 is still the everyone sheet.
    /// </summary>
    private TimelineSheet.Mode Mode => All is not null ? TimelineSheet.Mode.All
        : ClientId.HasValue ? TimelineSheet.Mode.OneClient : TimelineSheet.Mode.OneWorker;

    /// <summary>
    /// In the everyone mode the start comes from `All`. Otherwise it is `From`, then the run's
    /// start, then the centre's current time. Only the date part is kept in every case.
    /// </summary>
    private DateTime FromDate => (All is { } db ? db.From
        : From ?? Run?.Start ?? Centre.Now).Date;

    /// <summary>
    /// In the everyone mode `SheetTo` stands in for the end while the rest is read. For example,
    /// with `All` spanning a month and `SheetTo` on its tenth day, the sheet ends on that tenth day
    /// until `SheetTo` is cleared.
    /// </summary>
    private DateTime ToDate => (All is { } adb ? SheetTo ?? adb.To
        : To ?? Run?.End ?? Centre.Now).Date;

    /// <summary>
    /// Gives keys such as "c12", "all" or "w7". These are used in `GridKey` and in the load key, so
    /// each person has separate grid state and separate reads.
    /// </summary>
    private string Whose => Mode switch
    {
        TimelineSheet.Mode.OneClient => "c" + ClientId,
        TimelineSheet.Mode.All => "all",
        _ => "w" + WorkerId
    };

    /// <summary>
    /// Used as both the state key and the views key, so each of the three modes keeps its own saved
    /// sort, filters and views.
    /// </summary>
    private string StateKey => Mode switch
    {
        TimelineSheet.Mode.OneClient => "appointments.timesheet.client",
        TimelineSheet.Mode.All => "appointments.timesheets",
        _ => "appointments.timesheet"
    };

    /// <summary>
    /// Raising the counter makes every read still in flight fail its check, so none of them writes
    /// state or re-renders after disposal.
    /// </summary>
    public void Dispose()
    {
        _seq++;
        // Stops the freshness tracker from calling a reload on a component that is gone.
        _freshnessSource?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The checks run in a fixed order: a failure, then the absent state, then chunk progress,
        // then the plain loading state, and only then the grid.
        if (_failure is { } failure)
        {
            // The error box with a retry button. The button runs `LoadAsync` directly, which does
            // nothing in the everyone mode, where this error is never set.
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The timesheet did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "button");
                content.AddAttribute(5, "class", "pctl");
                content.AddAttribute(6, "type", "button");
                content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(8, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        // The server has no such sheet to give: nothing is drawn.
        if (_absent) return;

        // Shown only while a read split into more than one chunk is running and nothing kept is on
        // screen; `_readTo` feeds the progress words.
        if (_reading is { } reading)
        {
            builder.OpenComponent<DsStateLoading>(9);
            builder.AddComponentParameter(10, "Label", TimesheetSpanRules.ReadingWords(reading.From, reading.To));
            builder.AddComponentParameter(11, "Progress", TimesheetSpanRules.ProgressWords(reading.From, reading.To, _readTo));
            builder.CloseComponent();
            return;
        }

        // When `Reading` is true the grid is drawn anyway, with empty rows and its own loading
        // overlay, so the toolbar and views stay visible.
        if (_rows is null && !Reading)
        {
            builder.OpenComponent<DsStateLoading>(12);
            builder.AddComponentParameter(13, "Label", "Loading the timesheet");
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "ats");
        // Cascades the export scope again under the same name, so the grid receives `ScopeForGrid`
        // rather than the raw scope from above. `IsFixed` is false, so later changes still reach
        // it.
        builder.OpenComponent<CascadingValue<string>>(16);
        builder.AddComponentParameter(17, "Name", "GridExportScope");
        builder.AddComponentParameter(18, "Value", ScopeForGrid);
        builder.AddComponentParameter(19, "IsFixed", false);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<DsDataGrid<TimelineSheet.Line>>(21);
            grid.AddComponentParameter(22, "StateKey", StateKey);
            grid.AddComponentParameter(23, "Title", Mode == TimelineSheet.Mode.All ? "All timesheets" : null);
            grid.AddComponentParameter(24, "Columns", _columns);
            // A null row list becomes an empty list, which is what the grid receives while the
            // page is reading.
            grid.AddComponentParameter(25, "Rows", (IReadOnlyList<TimelineSheet.Line>)(_rows ?? new List<TimelineSheet.Line>()));
            // Rows are keyed by `Id`, which must be unique across shift and leave lines for the
            // grid to track them.
            grid.AddComponentParameter(26, "RowKey", (Func<TimelineSheet.Line, object>)(r => r.Id));
            grid.AddComponentParameter(27, "InitialSort", new GridSort("date", false));
            grid.AddComponentParameter(28, "ViewsKey", StateKey);
            grid.AddComponentParameter(29, "Views", _views);
            grid.AddComponentParameter(30, "FilterSections", Sections);
            grid.AddComponentParameter(31, "ExportRows", Export);
            grid.AddComponentParameter(32, "Tiles", _tiles);
            grid.AddComponentParameter(33, "Toolbar", Toolbar);
            grid.AddComponentParameter(34, "Loading", Reading ? new GridLoading("Loading the timesheets") : null);
            grid.AddComponentParameter(35, "BarExtras", SaveBothOnBar ? SaveBoth : null);
            grid.AddComponentParameter(36, "BarNote", _saveSaid);
            grid.AddComponentParameter(37, "OnRowClick", EventCallback.Factory.Create<TimelineSheet.Line>(this, OpenAsync));
            grid.AddComponentParameter(38, "KeepColumns", true);
            grid.AddComponentParameter(39, "SearchPlaceholder", Search);
            // Row menus are left out in the everyone mode, where no per-card review lookup or
            // action warm-up is built.
            grid.AddComponentParameter(40, "RowActions", Mode == TimelineSheet.Mode.All ? null : (Func<TimelineSheet.Line, IReadOnlyList<GridMenuItem>>)RowActs);
            grid.AddComponentParameter(41, "CountNoun", CountNoun);
            grid.AddComponentParameter(42, "Note", Note);
            grid.AddComponentParameter(43, "Updating", Partial);
            // Only the everyone sheet gives a rows-reset key, because its rows arrive from the
            // page for changing windows.
            grid.AddComponentParameter(44, "RowsResetKey", Mode == TimelineSheet.Mode.All ? GridKey : null);
            grid.AddComponentParameter(45, "UpdatingNote", Partial ? PartialNote ?? "Showing the timesheets read so far. The rest are being added, and its actions return once they are in." : null);
            grid.AddComponentParameter(46, "EmptyTitle", "Nothing rostered");
            grid.AddComponentParameter(47, "EmptyNote", Mode == TimelineSheet.Mode.OneClient ? "No shifts in these dates." : "No shifts or leave in these dates.");
            grid.AddAttribute(48, "Actions", (RenderFragment)(actions =>
            {
                // The review button needs both the right to review and some words from
                // `ReviewWords`; while the rows are partial it is shown but disabled.
                if (CanReview && ReviewWords is { } review)
                {
                    actions.OpenElement(49, "button");
                    actions.AddAttribute(50, "type", "button");
                    actions.AddAttribute(51, "class", "avl-btn");
                    actions.AddAttribute(52, "data-t", "accent");
                    actions.AddAttribute(53, "disabled", Partial);
                    actions.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReviewAsync));
                    actions.AddContent(55, review);
                    actions.CloseElement();
                }
            }));
            // Keying the grid by `GridKey` makes the renderer drop the old grid instance and
            // create a new one when the person or dates change, so no state carries over between
            // windows.
            grid.SetKey(GridKey);
            // Captures the grid instance for `SaveBothAsync`; it is replaced each time a new keyed
            // grid is created.
            grid.AddComponentReferenceCapture(56, value => _grid = (DsDataGrid<TimelineSheet.Line>)value);
            grid.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>Keeps the window the worksheet has been read for – so changing the dates or the person
    /// reads again – and rebuilds the rows from it.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // While the page reads, the grid gets the everyone columns with the pay columns included
        // and no tiles. `_allSeen` is cleared so the next call rebuilds, even from the same `All`
        // instance.
        if (Reading)
        {
           _rows = null;
           _allSeen = null;
           _columns = Columns(TimelineSheet.Mode.All, false, false, true);
           _views = Views(TimelineSheet.Mode.All);
           _tiles = null;
           return;
        }

        // In the everyone mode nothing is read here. The rows are rebuilt only when a different
        // `All` instance arrives or no rows exist yet.
        if (Mode == TimelineSheet.Mode.All)
        {
            // The page reads it and passes the rows down; this only builds the grid from them.
            if (ReferenceEquals(All, _allSeen) && _rows is not null) return;
            // `All` cannot be null here, because `Mode` only reports the everyone mode when `All`
            // is set.
            _allSeen = All!;
            // Clearing the load key makes a later change to one worker or client read again, even
            // for a window that was read before.
            _loaded = null;
            Build(All!.Rows, All.Absences, All.Days, All.Workers);
            return;
        }

        // Reads again whenever the data is marked stale.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // For example "w7|<from>|<to>|3": bumping `Version` from 3 to 4, or changing the person or
        // either date, changes the key and starts a new read.
        var key = $"{Whose}|{FromDate:yyyyMMdd}|{ToDate:yyyyMMdd}|{Version}";
        // Renders with unchanged parameters do not start a read, and neither does a failed read; a
        // retry needs the button, the freshness tracker or a changed key.
        if (_loaded == key) return;
        _loaded = key;
        await LoadAsync();
    }

    /// <summary>Reads every shift and leave day in the window for one worker or one client.</summary>
    /// <remarks>
    /// A read that has been overtaken by a later one leaves the grid to it: the <c>seq</c> it started
    /// with no longer matches, so its answer and its failure are both dropped.
    /// </remarks>
    private async Task LoadAsync()
    {
        // Everyone sheets are read by the page, so a retry or freshness call does nothing here.
        if (Mode == TimelineSheet.Mode.All) return;

        // Every read takes a new number. An older read still in flight then fails its checks, and
        // only the newest one applies its answer.
        var seq = ++_seq;
        _failure = null;
        try
        {
            // The person and window are captured once, so a parameter change during the read
            // cannot mix two windows into one answer.
            var clientId = ClientId;
            var workerId = WorkerId;
            var (from, to) = (FromDate, ToDate);

            // Says it is reading only when the dates take more than one read and nothing kept is shown.
            var chunks = Raldalio.Client.Appointments.TimesheetRead.Chunks(from, to);
            _readTo = null;

            // The kept key combines the screen name, the client, the worker and both dates. The
            // third argument receives the answer and drops it if this read has been overtaken.
            await Kept.RunAsync<ApptReviewListDto>(
                KeptScreens.Key("roster.sheet", clientId, workerId, from.ToString("yyyyMMdd"), to.ToString("yyyyMMdd")),
                async () =>
                {
                    // Each chunk is read from the client's list when a client id was captured, and
                    // otherwise from the worker's review list.
                    Task<ApptReviewListDto> Read(DateTime a, DateTime b) => clientId is {} two
                        ? Api.GetApptClientListAsync(two, a, b)
                        : Api.GetReviewListAsync(workerId, a, b);
                    // The render is asked for here, so the progress state appears before the first
                    // chunk is awaited.
                    if (chunks.Count > 1 && !Kept.ShownKept)
                    {
                        _reading = (from, to);
                        StateHasChanged();
                    }
                    // The still-current check lets the chunked reader stop once a newer read or
                    // disposal has raised `_seq`.
                    var list = await Raldalio.Client.Appointments.TimesheetRead.ListAsync(from, to, Read,
                        () => seq == _seq, readTo =>
                        {
                            // Progress may be reported outside the renderer's context, so it is
                            // posted through `InvokeAsync` and not awaited.
                            _ = InvokeAsync(() =>
                            {
                                // Progress from an overtaken read, or after the progress state has
                                // been cleared, is ignored.
                                if (seq != _seq || _reading is null) return;
                                _readTo = readTo;
                                StateHasChanged();
                            });
                        });
                    // A null answer becomes an empty list for the same window, so the grid shows
                    // its empty state instead of failing.
                    return list ?? new ApptReviewListDto { From = from, To = to };
                },
                list =>
                {
                    // An answer that arrives after a newer read started, or after disposal, is
                    // dropped.
                    if (seq != _seq) return;
                    _reading = null;
                    _absent = false;
                    // No worker list is passed for one person's sheet, so lines carry no team or
                    // manager from it.
                    Build(list.Rows, list.Absences, list.Days);
                    // Tells the freshness tracker this source is up to date again.
                    _freshnessSource?.Loaded();
                },
                StateHasChanged,
                null);
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // The server has no timesheet to give: the grid is left out rather than shown as failed.
            if (seq == _seq) { _absent = true; _reading = null; }
        }
        catch (Exception ex)
        {
            // Any other failure becomes the error state, but only for the newest read.
            if (seq == _seq) { _failure = ex.ToUserMessage(); _reading = null; }
        }
    }

    /// <summary>Builds the grid's rows from the shifts, leave and day figures read, and the columns, views
    /// and tiles that go with them.</summary>
    private void Build(
        IReadOnlyList<ApptReviewRowDto> rows,
        IReadOnlyList<ApptAbsenceDto> absences,
        IReadOnlyList<ApptReviewDayFiguresDto> days,
        IReadOnlyList<ApptTimesheetWorkerDto>? workers = null)
    {
        // The kinds are indexed by `Id`; `ToDictionary` throws if two kinds share an id.
        _rows = TimelineSheet.Lines(rows, absences, days, workers, FromDate, ToDate, Mode,
            Centre.Kinds.ToDictionary(k => k.Id),
            Centre.Now);

        // Invoice, staff note and pay columns appear only when at least one line has that value,
        // so the column set can change between windows.
        _columns = Columns(Mode, _rows.Any(r => r.Invoice is not null), _rows.Any(r => r.StaffNote is not null), _rows.Any(r => r.PayLine is not null));
        _views = Views(Mode);
        // One client's sheet gets no tiles, matching its lack of the "entry" column that the tiles
        // split on.
        _tiles = Mode == TimelineSheet.Mode.OneClient ? null : EntryTiles(_rows);
        // Several review rows can share a card key; only the first is kept for menus and
        // approvals.
        _reviewRows = rows.GroupBy(r => r.Shift.Card.Key).ToDictionary(g => g.Key, g => g.First());
        // Actions are fetched in the background only for one person's sheet and only when the
        // viewer can change shifts; the task is not awaited.
        if (Mode != TimelineSheet.Mode.All && Centre.Viewer.CanChange) _ = WarmActsAsync(rows);
    }

    /// <summary>Fetches what each shift card can be asked to do, then draws the row menus again.</summary>
    private async Task WarmActsAsync(IReadOnlyList<ApptReviewRowDto> rows)
    {
        // Passes each card's key with its version, together with the client the sheet acts for.
        await _acts.WarmAsync(Api, rows.Select(r => (r.Shift.Card.Key, r.Shift.Card.Version)), ClientId);
        // The row menus read `_acts` when drawn, so a render after warming shows the new actions.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The menu a row offers, from its review row and what its shift card can be asked to do.</summary>
    private IReadOnlyList<GridMenuItem> RowActs(TimelineSheet.Line line)
    {
        // Leave lines have no key, and a key missing from the last `Build` finds no row; both give
        // null.
        var row = line.Key is { } rowKey ? _reviewRows.GetValueOrDefault(rowKey) : null;
        var acts = line.Key is { } key ? _acts.Get(key, ClientId) : null;
        // Whether approving is offered depends on whether the page handles `OnApprove`; each item
        // runs `RunAsync` with this line and its review row.
        return TimesheetRowActs.For(row, acts, OnApprove.HasDelegate)
            .Select(i => new GridMenuItem(i.Label, () => RunAsync(i.Act, line, row!))).ToList();
    }

    private Task RunAsync(TimesheetRowAct act, TimelineSheet.Line line, ApptReviewRowDto row)
    {
        // Approving and making up hours both act on the card of the review row found for the line.
        var card = row.Shift.Card;
        return act switch
        {
            TimesheetRowAct.Approve => OnApprove.InvokeAsync(
                new RosterApproveRequest(card.Key, card.Version, ClientId, $"{line.Who}, {line.Date}")),

            // Making up the hours opens a booking for them.
            TimesheetRowAct.LeaveForMakeUp =>
                OnSlide.InvokeAsync(new BookSlide(new BookSeed { Key = card.Key, AsClientId = ClientId })),

            // Anything else opens the slot on the roster.
            _ => OpenAsync(line)
        };
    }

    /// <summary>Opens the one slot the row is, on the roster, acting as the client it belongs to. A leave
    /// row has no slot to open.</summary>
    private Task OpenAsync(TimelineSheet.Line r) => r.Key is { } key
        ? OnSlide.InvokeAsync(new VisitSlide(key, ClientId, VisitStart.None, null))
        : Task.CompletedTask;

    /// <summary>The shifts still to be decided, whoever they are for.</summary>
    private int ToCheck => _rows?.Count(r => r.ToCheck) ?? 0;

    /// <summary>The words on the review button, or <c>null</c> when there is nothing to review.</summary>
    private string? ReviewWords
    {
        get
        {
            // One person's sheet counts its own lines still to check, for example "Review 3 in
            // Timeline". No lines to check hides the button.
            if (Mode != TimelineSheet.Mode.All)
                return ToCheck > 0 ? $"Review {ToCheck} in Timeline" : null;
            // Without a page count, the everyone sheet offers the review by name whenever any
            // loaded line still needs checking.
            if (ReviewCount is not { } count)
                return ToCheck > 0 ? "Open Variance review" : null;
            // With a page count, only that count matters: zero hides the button even if loaded
            // lines need checking. "N0" adds group separators for large counts.
            return count > 0 ? "Review " + count.ToString("N0", RosterView.En) + " in Variance review" : null;
        }
    }

    /// <summary>
    /// Any leave line switches the count noun from shifts to entries.
    /// </summary>
    private GridCountNoun CountNoun => _rows?.Any(r => r.IsLeave) == true ? Entries : Appointments;

    /// <summary>Arms the roster timeline to focus on the review, then hands over to the page.</summary>
    private async Task ReviewAsync()
    {
        // Imports the roster timeline module and arms its focus; the module reference is disposed
        // when the block ends.
        try
        {
            await using var timeline = await Js.InvokeAsync<IJSObjectReference>("import",
                "./_content/EvtaRel.UI/roster-timeline.js");
            await timeline.InvokeVoidAsync("armFocus");
        }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException or InvalidOperationException)
        {
            // The review opens without the focus too.
        }
        // The page is told to open the review after the arming, whether it succeeded or not.
        await OnReview.InvokeAsync();
    }

    /// <summary>The search box's placeholder for whoever the sheet is about.</summary>
    private string Search => Mode switch
    {
        TimelineSheet.Mode.OneClient => "Search the timesheet: staff, type, place, outcome, status",
        TimelineSheet.Mode.All => "Search: client, staff, manager, type, place, status",
        _ => "Search the timesheet: client, type, place, outcome, status"
    };

    /// <summary>Who the sheet is about, for the words around it.</summary>
    private string Who => Mode switch
    {
        TimelineSheet.Mode.All => "everyone you can see",
        _ => WorkerName.Length > 0 ? WorkerName : "this person"
    };

    /// <summary>
    /// Short weekday, day and month for the start, and the same with the year for the end.
    /// </summary>
    private string Dates => FromDate.ToString("ddd d MMM", RosterView.En)
                            + " to " + ToDate.ToString("ddd d MMM yyyy", RosterView.En);

    /// <summary>
    /// The everyone and one-worker sheets share the first text; one client's sheet has the shorter
    /// text with no leave.
    /// </summary>
    private string Note => Mode switch
    {
        not TimelineSheet.Mode.OneClient => $"Every shift and leave day for {Who} from {Dates}. "
            + "The totals at the bottom of the list follow the filters and search. "
            + "The hours on Staff timesheet and Leave timesheet count every shift and leave day in these dates. "
            + "Travel is from the staff member's previous shift that day; km is claimed once the day closes "
            + "and routed as an estimate before then. "
            + "Paid hours are quarter hours. A shift to check has no paid hours until it is decided, and a "
            + "cancelled shift shows its rostered hours as the difference. Decisions can be changed until the "
            + "pay run starts.",
        _ => $"Every shift for {Who} from {Dates}. "
            + "Totals follow the filters and search. "
            + "Travel is the staff member's, from their previous shift that day. "
            + "Paid hours are quarter hours. A shift to check has no paid hours until it is decided, a "
            + "cancelled shift shows its rostered hours as the difference and counts under Cancelled, not "
            + "Rostered, and an open shift nobody filled is listed but not counted."
    };

    /// <summary>
    /// The file name is the subject followed by both dates in year-month-day form. Only the
    /// everyone sheet adds per-tile downloads.
    /// </summary>
    private GridExportOptions Export => new(
        (Mode == TimelineSheet.Mode.All ? "All timesheets"
            : WorkerName.Length > 0 ? $"{WorkerName} timesheet" : "Timesheet")
        + " " + FromDate.ToString("yyyy-MM-dd", RosterView.En) + " to " + ToDate.ToString("yyyy-MM-dd", RosterView.En),
        Mode == TimelineSheet.Mode.All ? "All timesheets" : "Timesheet",
        Mode == TimelineSheet.Mode.All ? TileExports : null);

    private static readonly GridCountNoun Appointments = new GridCountNoun("shift", "shifts");
    private static readonly GridCountNoun Entries = new GridCountNoun("entry", "entries");
    private static readonly IReadOnlyList<string> Sections = ["When", "Who", "Where", "Travel", "What", "Notes", "Status", "Pay", "Exceptions"];
    /// <summary>
    /// The fewest-first and most-first labels are reused by the km, paid hours and pay columns.
    /// </summary>
    private static readonly (string, string) HoursSort = ("Fewest first", "Most first");

    /// <summary>One download per kind, each with its own name and today's date.</summary>
    private static IReadOnlyList<GridTileExport> TileExports
    {
        get
        {
            // Read at every access, so each save uses the local date at that moment.
            var now = DateTime.Now.ToString("dd-MM-yyyy", RosterView.En);
            return
            [
                new GridTileExport(EntryShift, $"Staff Timesheet Export {now}", "Staff timesheet"),
                new GridTileExport(EntryLeave, $"Leave Timesheet Export {now}", "Leave timesheet")
            ];
        }
    }

    /// <summary>
    /// Each view selects values from filter-only columns by their keys: "review", "checkT", "hopT"
    /// and "noteT". Those keys must stay in step with `Columns`.
    /// </summary>
    private static IReadOnlyList<GridView> Views(TimelineSheet.Mode mode)
    {
        var list = new List<GridView>
        {
            new("tocheck", "Awaiting review")
            {
                Picks = new Dictionary<string, IReadOnlyList<string>> { ["review"] = ["Awaiting review"] }
            },
            new("exceptions", "Exceptions")
            {
                Picks = new Dictionary<string, IReadOnlyList<string>> { ["checkT"] = ["Missed"] },
                Group = mode == TimelineSheet.Mode.All ? "staff" : null
            },
            new("hop", "HOP card trips")
            {
                Picks = new Dictionary<string, IReadOnlyList<string>> { ["hopT"] = ["HOP card"] }
            },
            new("notes", "Has notes")
            {
                Picks = new Dictionary<string, IReadOnlyList<string>> { ["noteT"] = ["No notes"] },
                LeftOut = ["noteT"]
            }
        };
        // The by-manager view groups by the "manager" and "staff" columns, which are built only
        // for the everyone sheet.
        if (mode == TimelineSheet.Mode.All)
            list.Add(new GridView("bymgr", "By manager")
            {
                Group = "manager",
                Group2 = "staff"
            });
        return list;
    }

    /// <summary>Hours per kind of day, which are never added to one another: the two totals under the titles.</summary>
    private static GridTiles<TimelineSheet.Line>? EntryTiles(IReadOnlyList<TimelineSheet.Line> rows)
    {
        // Shift tiles sum paid hours, with an unpaid shift counting zero; leave tiles sum rostered
        // hours. For example, paid shifts of 7.5 and 3.25 hours show "10.75 h paid".
        var shifts = rows.Where(r => !r.IsLeave).Sum(r => r.Paid ?? 0);
        var leave = rows.Where(r => r.IsLeave).Sum(r => r.Rostered);
        // Counts distinct non-empty staff names, so lines with no staff do not add to the count.
        var staff = rows.Select(r => r.Staff).Where(n => !string.IsNullOrEmpty(n)).Distinct().Count();

        // Two decimal places in the centre's English format, with an "h" after.
        string H(double h) => h.ToString("0.00", RosterView.En) + " h";

        // The tiles split the rows on the "entry" column, using the same two entry names as that
        // column's values.
        return new GridTiles<TimelineSheet.Line>
        {
            Column = "entry",
            Label = "Timesheet",
            AllLabel = "Shifts and leave",
            Order = new[] { EntryShift, EntryLeave },
            Labels = new Dictionary<string, string>
            {
                [EntryShift] = "Staff timesheet", [EntryLeave] = "Leave timesheet"
            },
            Subs = new Dictionary<string, string>
            {
                ["_all"] = staff == 1 ? "1 staff member" : $"{staff:N0} staff",
                [EntryShift] = $"{H(shifts)} paid",
                [EntryLeave] = $"{H(leave)} of leave"
            },
            Noun = "a timesheet"
        };
    }

    private static string TravelTotal(decimal minutes)
    {
        // `Math.Round` on a decimal rounds halves to even. For example, 125.4 becomes 125, which
        // reads "2 h 5 min", while 0.5 becomes 0 and reads "0 min".
        var m = (int)Math.Round(minutes);
        // Hours appear only from 60 minutes up; 45 minutes reads "45 min".
        return (m >= 60 ? $"{m / 60} h " : "") + $"{m % 60} min";
    }

    /// <summary>A number of hours as it is exported: rounded to two places and left blank where there are none.</summary>
    private static object? Hours(double hours) => Math.Abs(hours) < 0.001 ? null : Math.Round(hours, 2);

    /// <summary>
    /// Builds the visible columns first, then the filter-only ones. Which optional columns appear
    /// depends on the mode and on whether any line has an invoice, staff note or pay line.
    /// </summary>
    private static IReadOnlyList<GridColumn<TimelineSheet.Line>> Columns(TimelineSheet.Mode mode, bool invoice, bool staffNote, bool pay)
    {
        var all = mode == TimelineSheet.Mode.All;
        // On one client's sheet the "who" column names the staff, not the client.
        var forYou = mode == TimelineSheet.Mode.OneClient;
        // These parts export under the "who" column: the person, shift type, service line and
        // shift note.
        List<GridExportPart<TimelineSheet.Line>> exportAs =
        [
            new(forYou ? "Staff" : "Client", r => r.Who),
            new("Shift type", r => r.Kind),
            new("Service line", r => r.ServiceLine),
            new("Shift note", r => r.Note),
        ];
        // In the everyone mode the staff note is exported with the staff column instead, so it is
        // not listed twice.
        if (!all && staffNote)
            exportAs.Add(new("Staff note", r => r.StaffNote));

        // These parts export under the staff column, which exists only for everyone.
        List<GridExportPart<TimelineSheet.Line>> periodContext =
        [
            new("Staff", r => r.Staff)
        ];
        if (staffNote)
            periodContext.Add(new("Staff note", r => r.StaffNote));
        periodContext.AddRange(
        [
            new("Manager", r => r.Manager),
            new("Team", r => r.Team)
        ]);

        // These parts export under the pay column; invoice is included only when some line has
        // one.
        List<GridExportPart<TimelineSheet.Line>> decisions =
        [
            new("Pay", r => r.Pay)
        ];
        if (invoice)
            decisions.Add(new("Invoice", r => r.Invoice));
        decisions.AddRange(
        [
            new("Status", r => r.Status),
            new("Outcome", r => r.Outcome),
            new("Decided by", r => r.By)
        ]);

        var list = new List<GridColumn<TimelineSheet.Line>>
        {
            new()
            {
                // The date column filters on `Ymd` as a range, sorts by the start time and shows
                // the date over the time.
                Key = "date", Label = "When", Width = "96px", Mono = true, Noun = "date",
                FilterKind = GridFilterKind.Range, RangeValue = r => r.Ymd, FilterSection = "When", Groupable = true,
                Value = r => r.Date,
                SortValue = r => r.Start,
                SortLabels = ("Earliest first", "Latest first"),
                ExportAs = [new("Date", r => r.Date), new("Time", r => r.Time)],
                Render = r => builder =>
                {
                    // The schedule's own two-line cell: the date over the time.
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "ats-two");
                    // The tooltip for the date cell comes from the line's check-in tip.
                    builder.AddAttribute(2, "title", r.CheckedTip);
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "ats-v");
                    builder.AddContent(5, r.Date);
                    builder.CloseElement();
                    builder.OpenElement(6, "span");
                    builder.AddAttribute(7, "class", "ats-s");
                    builder.AddContent(8, r.Time);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            },
            new()
            {
                Key = "client", Label = forYou ? "Staff" : "Client", Width = "minmax(130px,1.4fr)",
                FilterKind = GridFilterKind.Picker, FilterSection = "Who", Groupable = true, Noun = forYou ? "staff" : "client",
                Value = r => r.Who,
                SortLabels = ("A–Z", "Z–A"),
                ExportAs = exportAs,
                Render = r => builder =>
                {
                    // Whose it is, with its notes tagged, and the lines under it only when they say something.
                    builder.OpenElement(0, "span");
                    // Each cell fragment has its own sequence numbers, so numbering restarts at 0
                    // in every column.
                    builder.AddAttribute(1, "class", "ats-two");
                    builder.AddAttribute(2, "title", WhoTip(r));
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "ats-nm");
                    builder.OpenElement(5, "span");
                    builder.AddAttribute(6, "class", "ats-v");
                    builder.AddContent(7, r.Who);
                    builder.CloseElement();
                    // The shift note is shown as a tag, with the full text in its title.
                    if (r.Note is { } note)
                    {
                        builder.OpenElement(8, "span");
                        builder.AddAttribute(9, "class", "ats-tag");
                        builder.AddAttribute(10, "title", "Shift note: " + note);
                        builder.AddContent(11, "NOTE");
                        builder.CloseElement();
                    }
                    // The staff note tag is left off here for everyone, where the staff column
                    // carries it.
                    if (!all && r.StaffNote is { } staffNoteText)
                    {
                        builder.OpenElement(12, "span");
                        builder.AddAttribute(13, "class", "ats-tag");
                        builder.AddAttribute(14, "data-t", "warn");
                        builder.AddAttribute(15, "title", "Staff note: " + staffNoteText);
                        builder.AddContent(16, "STAFF NOTE");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // The second line appears only when it has text; the check line, if any,
                    // follows in the warning tone.
                    if (!string.IsNullOrEmpty(r.Sub))
                    {
                        builder.OpenElement(17, "span");
                        builder.AddAttribute(18, "class", "ats-s");
                        builder.AddContent(19, r.Sub);
                        builder.CloseElement();
                    }
                    if (r.CheckLine is { } checkLine)
                    {
                        builder.OpenElement(20, "span");
                        builder.AddAttribute(21, "class", "ats-s");
                        builder.AddAttribute(22, "data-t", "warn");
                        builder.AddContent(23, checkLine);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
        };

        // For all staff, after the client they visited.
        if (all)
            list.Add(new GridColumn<TimelineSheet.Line>
            {
                Key = "staff", Label = "Staff", Width = "minmax(120px,1fr)",
                FilterKind = GridFilterKind.Picker, FilterSection = "Who", Groupable = true, Noun = "staff", AllLabel = "Anyone",
                Value = r => r.Staff,
                SortLabels = ("A–Z", "Z–A"),
                ExportAs = periodContext,
                Render = r => builder =>
                {
                    // The staff cell shows a dash for an empty name and puts the manager
                    // underneath when known.
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "ats-two");
                    builder.AddAttribute(2, "title", StaffTip(r));
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "ats-nm");
                    builder.OpenElement(5, "span");
                    builder.AddAttribute(6, "class", "ats-v");
                    builder.AddContent(7, r.Staff.Length > 0 ? r.Staff : "–");
                    builder.CloseElement();
                    if (r.StaffNote is { } staffNoteText)
                    {
                        builder.OpenElement(8, "span");
                        builder.AddAttribute(9, "class", "ats-tag");
                        builder.AddAttribute(10, "data-t", "warn");
                        builder.AddAttribute(11, "title", "Staff note: " + staffNoteText);
                        builder.AddContent(12, "NOTE");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    if (r.Manager is { } manager)
                    {
                        builder.OpenElement(13, "span");
                        builder.AddAttribute(14, "class", "ats-s");
                        builder.AddContent(15, manager);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            });

        list.AddRange(
        [
            new()
            {
                // Filters and groups on the place; the address is the second line and the second
                // export part.
                Key = "addr", Label = "Address", Width = "minmax(110px,1fr)",
                FilterKind = GridFilterKind.Picker, FilterSection = "Where", Groupable = true, Noun = "address",
                Value = r => r.Place,
                Sub = r => r.Address,
                ExportAs = [new("Place", r => r.Place), new("Address", r => r.Address)],
                Render = r => builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "ats-two");
                    // The tooltip adds the address on a new line only when there is one.
                    builder.AddAttribute(2, "title", r.Address is null ? r.Place : r.Place + "\n" + r.Address);
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "ats-v");
                    builder.AddContent(5, r.Place);
                    builder.CloseElement();
                    if (r.Address is { } address)
                    {
                        builder.OpenElement(6, "span");
                        builder.AddAttribute(7, "class", "ats-s");
                        builder.AddContent(8, address);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            },
            new()
            {
                Key = "tvT", Label = "Travel", Width = "84px", Align = "end", Mono = true, Noun = "travel time",
                Groupable = false,
                Value = r => r.TravelText,
                SortValue = r => r.TravelMinutes ?? -1,
                SortLabels = ("Shortest first", "Longest first"),
                Sum = true,
                SumValue = r => r.TravelMinutes ?? 0,
                SumFormat = TravelTotal,
                SumLabel = "Travel",
                ExportAs =
                [
                    new("Travel (min)", r => (object?)r.TravelMinutes),
                    new("Travel by", r => r.TravelBy is "No travel" ? null : r.TravelBy),
                    new("Km", r => r.Km > 0 ? r.Km : null, true),
                    new("HOP card", r => r.Hop ? "Yes" : null)
                ],
                Render = r => builder =>
                {
                    // The minutes first and the line under them; a HOP card trip is tagged beside that line.
                    builder.OpenElement(0, "span");
                    // The travel cell right-aligns; its tooltip comes from the line's travel tip.
                    builder.AddAttribute(1, "class", "ats-two");
                    builder.AddAttribute(2, "data-end", "1");
                    builder.AddAttribute(3, "title", r.TravelTip);
                    builder.OpenElement(4, "span");
                    builder.AddAttribute(5, "class", "ats-v");
                    // Marks a line with no travel minutes, so it can be styled apart from a real
                    // zero.
                    builder.AddAttribute(6, "data-m", r.TravelMinutes is null ? "1" : "0");
                    builder.AddContent(7, r.TravelText);
                    builder.CloseElement();
                    // A HOP card trip puts its second line and the HOP tag in one span; otherwise
                    // the second line shows alone.
                    if (r.Hop)
                    {
                        builder.OpenElement(8, "span");
                        builder.AddAttribute(9, "class", "ats-nm");
                        if (r.TravelSub is { } sub)
                        {
                            builder.OpenElement(10, "span");
                            builder.AddAttribute(11, "class", "ats-s");
                            builder.AddContent(12, sub);
                            builder.CloseElement();
                        }
                        // The tag markup is a fixed string with no line data in it.
                        builder.AddMarkupContent(13, "<span class=\"ats-tag\" title=\"HOP card used during this shift\">HOP</span>");
                        builder.CloseElement();
                    }
                    else if (r.TravelSub is { } km)
                    {
                        builder.OpenElement(14, "span");
                        builder.AddAttribute(15, "class", "ats-s");
                        builder.AddContent(16, km);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            },
            new()
            {
                Key = "kmT", Label = "Km", Mono = true, Noun = "km", FilterOnly = true, Export = false,
                FilterSection = "Travel",
                Groupable = false,
                Value = r => r.Km > 0 ? r.Km.ToString("0.0", CultureInfo.InvariantCulture) : "",
                SortValue = r => r.Km,
                SortLabels = HoursSort,
                Sum = true,
                SumValue = r => r.Km,
                SumLabel = "Mileage",
                SumFormat = km => km.ToString("0.0", CultureInfo.InvariantCulture) + " km"
            },
            new()
            {
                Key = "paidT", Label = "Duration", Width = "92px", Align = "end", Mono = true, Noun = "paid hours",
                Groupable = false,
                Value = r => r.DurationText,
                SortValue = r => r.Paid ?? -1,
                SortLabels = HoursSort,
                // Leave hours are not paid, so they are left out of the paid total.
                Sum = true,
                SumValue = r => r.IsLeave || r.Paid is not > 0 ? 0 : (decimal)r.Paid!.Value,
                SumFormat = h => h.ToString("0.00", CultureInfo.InvariantCulture) + " h",
                SumParts =
                [
                    new("Paid", r => r.IsLeave || r.Paid is not > 0 ? 0 : (decimal)r.Paid!.Value),
                    new("Rostered", TimelineSheet.RosteredTotalHours),
                    new("Cancelled", TimelineSheet.CancelledTotalHours)
                ],
                ExportAs =
                [
                    new("Rostered (h)", r => Hours(r.Rostered), true),
                    new("Paid (h)", r => r.Paid is { } h ? Math.Round(h, 2) : null, true),
                    new("Difference (h)", r => Hours(r.Difference), true)
                ],
                Render = r => builder =>
                {
                    // The hours and the line under them, toned by what it says.
                    builder.OpenElement(0, "span");
                    // Paid hours sort with a missing value as -1, so lines still to be decided
                    // sort below any paid line.
                    builder.AddAttribute(1, "class", "ats-two");
                    builder.AddAttribute(2, "data-end", "1");
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "ats-v");
                    // The hours take the warning tone when the line flags its duration.
                    builder.AddAttribute(5, "data-t", r.DurationWarn ? "warn" : "");
                    builder.AddContent(6, r.DurationText);
                    builder.CloseElement();
                    if (r.DurationSub is { } sub)
                    {
                        builder.OpenElement(7, "span");
                        builder.AddAttribute(8, "class", "ats-s");
                        // A caution tone becomes a warning and a namer tone an accent; any other
                        // tone leaves the line plain.
                        builder.AddAttribute(9, "data-t", r.DurationTone switch
                        {
                            TimelineSheet.Tone.Caution => "warn",
                            TimelineSheet.Tone.Namer => "accent",
                            _ => ""
                        });
                        builder.AddContent(10, sub);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            },
            new()
            {
                Key = "pay", Label = invoice ? "Pay · invoice" : "Pay", Width = "150px", Align = "end",
                FilterKind = GridFilterKind.List, FilterSection = "Pay", Groupable = true, Noun = "payroll", AllLabel = "Any pay state",
                Value = r => r.Pay,
                ExportAs = decisions,
                Render = r => builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "ats-two");
                    builder.AddAttribute(2, "data-end", "1");
                    // The pay tooltip adds the second line on a new line when there is one.
                    builder.AddAttribute(3, "title", r.PaySub is null ? r.Pay : r.Pay + "\n" + r.PaySub);
                    builder.OpenElement(4, "span");
                    builder.AddAttribute(5, "class", "ats-v");
                    builder.AddAttribute(6, "data-t", r.PayWarn ? "warn" : "");
                    builder.AddContent(7, r.Pay);
                    builder.CloseElement();
                    if (r.PaySub is { } paySub)
                    {
                        builder.OpenElement(8, "span");
                        builder.AddAttribute(9, "class", "ats-s");
                        builder.AddContent(10, paySub);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            },
        ]);

        // The pay code, km paid and travel paid columns exist only when some line has a pay line.
        if (pay)
            list.AddRange(
            [
                new GridColumn<TimelineSheet.Line>
                {
                    Key = "payCode", Label = "Code", Width = "minmax(120px,1fr)",
                    FilterKind = GridFilterKind.Picker, FilterSection = "Pay", Groupable = true, Noun = "pay code",
                    AllLabel = "Any pay code",
                    Value = r => r.PayLine is { } p ? PayLineWords.Code(p) : "",
                    Render = r => builder =>
                    {
                        builder.OpenElement(0, "span");
                        builder.AddAttribute(1, "class", "ats-two");
                        builder.AddAttribute(2, "title", r.PayLine is { } p ? PayLineWords.Code(p) : "");
                        builder.OpenElement(3, "span");
                        builder.AddAttribute(4, "class", "ats-v");
                        // The code takes the warning tone when `PayLineWords.CodeWrong` reports
                        // it.
                        builder.AddAttribute(5, "data-t", r.PayLine is { } wrong && PayLineWords.CodeWrong(wrong) ? "warn" : "");
                        builder.AddContent(6, r.PayLine is { } code ? PayLineWords.Code(code) : "");
                        builder.CloseElement();
                        // "Once approved" shows only when the pay line is both approval-dependent
                        // and in the file.
                        if (r.PayLine is { WhenApproved: true, InFile: true })
                            builder.AddMarkupContent(7, "<span class=\"ats-s\">Once approved</span>");
                        builder.CloseElement();
                    }
                },
                new GridColumn<TimelineSheet.Line>
                {
                    Key = "payKm", Label = "Km paid", Width = "84px", Align = "end", Mono = true, Noun = "km paid",
                    Groupable = false,
                    Value = r => r.PayLine is { } p ? PayLineWords.Km(p) : "",
                    SortValue = r => r.PayLine?.Km ?? 0,
                    SortLabels = HoursSort,
                    Sum = true,
                    SumValue = r => r.PayLine?.Km ?? 0,
                    SumLabel = "Km paid",
                    SumFormat = km => km.ToString("0.0", CultureInfo.InvariantCulture) + " km",
                    ExportAs = [new("Km paid", r => r.PayLine is { Km: > 0 } p ? p.Km : null, true)]
                },
                new GridColumn<TimelineSheet.Line>
                {
                    Key = "payTravel", Label = "Travel paid", Width = "84px", Align = "end", Mono = true, Noun = "travel paid",
                    Groupable = false,
                    Value = r => r.PayLine is { } p ? PayLineWords.Travel(p) : "",
                    SortValue = r => r.PayLine?.TravelMinutes ?? 0,
                    SortLabels = HoursSort,
                    Sum = true,
                    SumValue = r => r.PayLine?.TravelMinutes ?? 0,
                    SumLabel = "Travel paid",
                    SumFormat = TravelTotal,
                    ExportAs = [new("Travel paid (min)", r => r.PayLine is { TravelMinutes: > 0 } p ? p.TravelMinutes : null)]
                }
            ]);

        // Start time on its own. Filter-only, so the grid that is scanned is unchanged.
        list.Add(new()
        {
            Key = "startTime", Label = "Start time",
            FilterOnly = true, Export = false,
            FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Time,
            FilterSection = "When", Groupable = false, Noun = "start time",
            Value = r => r.Time,
            RangeValue = r => GridRules.TimeOfDay(r.Start),
            SortValue = r => GridRules.TimeOfDay(r.Start),
            SortLabels = ("Earliest first", "Latest first")
        });
        // Invoice filtering is offered only when some line has an invoice state.
        if (invoice)
            // Filter-only: the invoicing state already shows in the Pay column.
            list.Add(new GridColumn<TimelineSheet.Line>
            {
                Key = "inv", Label = "Invoice", FilterOnly = true, Export = false,
                FilterKind = GridFilterKind.List, FilterSection = "Pay", Groupable = true, Noun = "invoice", AllLabel = "Any invoice state",
                Value = r => r.Invoice ?? ""
            });
        // The status filter is a picker over each line's status text.
        list.Add(new()
        {
            Key = "status", Label = "Status", FilterOnly = true, Export = false,
            FilterKind = GridFilterKind.Picker, FilterSection = "Status", Groupable = true, Noun = "status",
            AllLabel = "Any status",
            Value = r => r.Status
        });
        // The "tocheck" view selects "Awaiting review" in this column. It has no `Export = false`,
        // unlike most filter-only columns here.
        list.Add(new()
        {
            // The review state a row is in, which the Awaiting review view picks.
            Key = "review", Label = "Review", FilterOnly = true,
            FilterKind = GridFilterKind.List, FilterSection = "Status", Groupable = true, Noun = "review", AllLabel = "Any",
            Value = r => r.Review
        });
        // The team and manager above the person, only when they were read for.
        if (all)
        {
            // Team and manager filters exist only for everyone, where worker details are read; a
            // missing value filters as blank.
            list.Add(new GridColumn<TimelineSheet.Line>
            {
                Key = "team", Label = "Team", FilterOnly = true, Export = false,
                FilterKind = GridFilterKind.List, FilterSection = "Who", Groupable = true, Noun = "team",
                AllLabel = "Any team",
                Value = r => r.Team ?? ""
            });
            // Its "manager" key is the group used by the by-manager view.
            list.Add(new GridColumn<TimelineSheet.Line>
            {
                Key = "manager", Label = "Manager", FilterOnly = true, Export = false,
                FilterKind = GridFilterKind.List, FilterSection = "Who", Groupable = true, Noun = "manager",
                AllLabel = "Any manager",
                Value = r => r.Manager ?? "",
                SortLabels = ("A–Z", "Z–A")
            });
        }
        // Filters on how the staff member travelled, under the Travel section.
        list.Add(new()
        {
            Key = "travelBy", Label = "Travel by", FilterOnly = true, Export = false,
            FilterKind = GridFilterKind.List, FilterSection = "Travel", Groupable = true, Noun = "travel",
            AllLabel = "Any travel",
            Value = r => r.TravelBy
        });
        // The "hop" view selects "HOP card" in this column.
        list.Add(new()
        {
            Key = "hopT", Label = "HOP card", FilterOnly = true, Export = false,
            FilterKind = GridFilterKind.List, FilterSection = "Travel", Groupable = true, Noun = "HOP card",
            AllLabel = "Any",
            Value = r => r.Hop ? "HOP card" : "No HOP card"
        });
        // Filters on the line's notes word; the "notes" view works through this column's key.
        list.Add(new()
        {
            Key = "noteT", Label = "Notes", FilterOnly = true,
            FilterKind = GridFilterKind.List, FilterSection = "Notes", Groupable = true, Noun = "notes",
            AllLabel = "Any",
            Value = r => r.NotesWord
        });
        // Shifts and leave side by side, except on one client's sheet.
        if (!forYou)
            list.Add(new GridColumn<TimelineSheet.Line>
            {
                Key = "entry", Label = "Shift or leave",
                FilterOnly = true, Export = false,
                FilterKind = GridFilterKind.List, FilterSection = "What", Groupable = true, Noun = "shift or leave",
                AllLabel = "Shifts and leave",
                Value = r => r.IsLeave ? EntryLeave : EntryShift
            });
        // The shift type filter is a picker under What.
        list.Add(new()
        {
            Key = "kind", Label = "Shift type", FilterOnly = true, Export = false,
            FilterKind = GridFilterKind.Picker, FilterSection = "What", Groupable = true, Noun = "shift type",
            Value = r => r.Kind
        });
        // A missing service line filters as blank.
        list.Add(new()
        {
            Key = "line", Label = "Service line", FilterOnly = true, Export = false,
            FilterKind = GridFilterKind.Picker, FilterSection = "What", Groupable = true, Noun = "service line",
            Value = r => r.ServiceLine ?? ""
        });
        list.Add(new()
        {
            Key = "outcome", Label = "Outcome", FilterOnly = true, Export = false,
            FilterKind = GridFilterKind.Picker, FilterSection = "Status", Groupable = true, Noun = "outcome", AllLabel = "Any outcome",
            Value = r => r.Outcome
        });
        // The "exceptions" view selects "Missed" in this column.
        list.Add(new()
        {
            Key = "checkT", Label = "Check-in", FilterOnly = true,
            FilterKind = GridFilterKind.List, FilterSection = "Exceptions", Noun = "check-in", AllLabel = "Any check-in",
            Value = r => r.CheckWord
        });
        // A band filter over each line's difference band.
        list.Add(new()
        {
            Key = "diffBand", Label = "Difference", FilterOnly = true,
            FilterKind = GridFilterKind.Band, FilterSection = "Pay", Groupable = true, Noun = "difference",
            Value = r => r.DifferenceBand
        });
        // A picker over who approved or declined, under the Pay section.
        list.Add(new()
        {
            // Who approved or declined.
            Key = "by", Label = "Decided by", FilterOnly = true, Export = false,
            FilterKind = GridFilterKind.Picker, FilterSection = "Pay", Noun = "who decided", AllLabel = "Anyone",
            Value = r => r.By
        });
        // Only keys starting with "s" get an ID: "s123" exports as "123", while other keys and
        // leave lines give null.
        list.Add(GridColumn<TimelineSheet.Line>.RecordId(r => r.Key is ['s', .. var tail] ? tail : null, "ID", true));
        return list;
    }

    /// <summary>The client cell's tooltip: who, the lines under it and the shift note.</summary>
    private static string? WhoTip(TimelineSheet.Line r)
    {
        // Joins only the non-empty parts with new lines; a line with none of them gets an empty
        // string.
        return string.Join("\n", new[] { r.Who, r.Sub, r.CheckLine, r.Note is null ? null : "Shift note: " + r.Note }
            .Where(x => !string.IsNullOrEmpty(x)));
    }

    private static string? StaffTip(TimelineSheet.Line r)
    {
        // The staff name, then the manager and the staff note with labels; empty parts are
        // dropped.
        return string.Join("\n", new[] { r.Staff, r.Manager is null ? null : "Manager: " + r.Manager, r.StaffNote is null ? null : "Staff note: " + r.StaffNote }
            .Where(x => !string.IsNullOrEmpty(x)));
    }

    /// <summary>Turns one worker's list into the plain rows of the review table: the status, the paid
    /// hours, the signed difference, who decided and the time.</summary>
    public static IEnumerable<Line> Lines(ApptReviewListDto list, ApptCentreDto centre) =>
        TimelineSheet.Lines(list.Rows, list.Absences, list.Days, null, list.From, list.To, TimelineSheet.Mode.OneWorker,
                centre.Kinds.ToDictionary(k => k.Id),
                centre.Now)
            .Select(l =>
            {
                var status = l.Status;
                // Leave lines show their duration text; shifts show paid hours to two places,
                // "Awaiting review" while still to check, and otherwise nothing.
                var paid = l.IsLeave
                    ? l.DurationText
                    : l.Paid is { } p
                        ? p.ToString("0.00", RosterView.En)
                        : l.ToCheck
                            ? "Awaiting review"
                            : "";
                // The difference is blank below a thousandth of an hour and otherwise signed. For
                // example, -1.5 reads "−1.50" with a typographic minus, and 0.25 reads "+0.25".
                return new Line(
                    status,
                    paid,
                    Math.Abs(l.Difference) < 0.001 ? "" : (l.Difference > 0 ? "+" : "−") + Math.Abs(l.Difference).ToString("0.00", RosterView.En),
                    l.By,
                    l.Time);
            });

    /// <summary>One row of the review table: the decision, the paid hours, the signed difference, who
    /// decided and the time of the shift.</summary>
    public sealed record Line(string Status, string PaidText, string DifferenceText, string By, string Time);

}
