/*
 * Renders the pay run pane as a hand-built Blazor render tree with two modes. Outside a run it
 * lists every pay file made in a grid, with a switch for replaced files and, for those who may run
 * pay, a button to download a file again. Inside a run it shows a stage strip over
 * PayrollShape.Steps and, below it, the pane for the selected step. All run data lives in the
 * PayRunState parameter: the pane calls its async methods with the injected API client, then
 * raises OnChanged so the parent reads the run again. The fields below hold only screen state,
 * such as which confirm dialog is open, the picked leave row and the open expense claim.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core;
using Raldalio.Core.Payroll;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Drives one fortnight through its steps, in order. Outside a run it lists the pay files
/// made, one row a pay run.
/// </summary>
public partial class PayrollRunPane : ComponentBase
{
    /// <summary>
    /// The culture passed to every date and number format in this pane, so month names, weekday
    /// names and digit grouping come from NzCulture.Nz and not from whatever culture the process
    /// happens to run under.
    /// </summary>
    private static readonly CultureInfo Nz = NzCulture.Nz;

    /// <summary>Nothing for the header card's links.</summary>
    private static readonly RenderFragment NoLinks = _ => { };

    /// <summary>The steps whose figures sit on their own bar rather than above the pane.</summary>
    private static readonly HashSet<string> FiguresOnBar = ["period", "leave", "generate"];

    /// <summary>
    /// Quick filter tiles for the leave grid, keyed on its filter-only "standing" column, whose
    /// value comes from LeaveRowWords.Tile. The tile order is LeaveRowWords.TileOrder, and the "Not
    /// enough leave" tile is flagged for attention.
    /// </summary>
    private static readonly GridTiles<PayRunState.LeaveRow> _leaveTiles = new()
    {
        Column = "standing",
        Label = "Which rows",
        AllLabel = "Every row",
        Order = LeaveRowWords.TileOrder,
        Attention = ["Not enough leave"],
        Noun = "a kind of row",
    };

    /// <summary>
    /// Tiles for the pay line grids, keyed on the "kind" column, whose values come from KindWord.
    /// The Order list must name KindWord's outputs exactly, or a kind falls outside the ordered
    /// tiles. LabelFor plurals two of them by count: 1 gives "Expense claim" and 3 gives "Expense
    /// claims". Every other value is shown as it stands.
    /// </summary>
    private static readonly GridTiles<PayLineDto> LineTiles = new()
    {
        Column = "kind",
        Order = ["Work", "Leave", "Allowance", "Pay arrears", "Expense claim"],
        LabelFor = static (v, n) => v switch
        {
            "Expense claim" => n == 1 ? "Expense claim" : "Expense claims",
            "Allowance" => n == 1 ? "Allowance" : "Allowances",
            _ => v
        },
    };

    /// <summary>
    /// Armed by the first press of Make the file while FileRules hold the run back. While it is
    /// set, the export step shows Make the file anyway and Cancel in place of the normal button. It
    /// is cleared by Cancel, or by MakeFileAsync once a file is made.
    /// </summary>
    private bool _confirmingOverride;
    /// <summary>
    /// Which leave dialog is open: "accrued", "fix-one", "fix", "process", or null for none. Each
    /// DsConfirm in LeaveStep opens only on its own value, so at most one can be open. LeaveNext
    /// also reads it, and shows Calculate as busy only while no dialog is open.
    /// </summary>
    private string? _confirmingLeave;
    /// <summary>
    /// The row the Fix just this row dialog acts on. It is set together with _confirmingLeave
    /// "fix-one", and cleared by Cancel or at the end of DoLeaveAsync.
    /// </summary>
    private PayRunState.LeaveRow? _fixOne;
    /// <summary>
    /// The leave fix whose undo is waiting to be confirmed. A non-null value opens the undo dialog,
    /// and UndoFixAsync clears it before calling the server, so the dialog closes whatever the call
    /// returns.
    /// </summary>
    private PayRunLeaveFixDto? _undoFix;
    /// <summary>
    /// The Index of the row picked in the Not enough leave select. When it is null, or names a row
    /// no longer short of leave, LeaveStep falls back to the first short row by name.
    /// </summary>
    private int? _oneRow;
    /// <summary>
    /// The row and the approver note for the Use accrued leave dialog. The note is reset to empty
    /// each time the dialog opens, and the confirm stays disabled while the note is blank.
    /// </summary>
    private PayRunState.LeaveRow? _accruedFor;
    private string _accruedNote = "";
    /// <summary>
    /// References captured when the grids render, so ExportListAsync can ask a grid to save its
    /// filtered rows. They stay null until that grid has rendered, and then Export does nothing.
    /// </summary>
    private DsDataGrid<PayRunState.LeaveRow>? _leaveGrid;
    private DsDataGrid<PayLineDto>? _linesGrid;
    /// <summary>
    /// Export status shared by the leave and pay line bars. _exporting disables both Export buttons
    /// during a save, and _exportSaid holds the outcome message. _exportSaidOn names the step
    /// ("leave" or "generate") whose bar shows that message, so one grid's result never appears on
    /// the other's bar.
    /// </summary>
    private bool _exporting;
    private string? _exportSaid;
    private string? _exportSaidOn;
    /// <summary>
    /// The id of an expense claim opened in place on the Generate or Expenses step. While it is
    /// set, that step's grid is hidden, not removed. OnStep clears it, so a claim never stays open
    /// on a step the person moves to.
    /// </summary>
    private int? _openClaim;

    /// <summary>
    /// Handed to State's download and make-file calls, which save the file bytes.
    /// </summary>
    [Inject]
    private IDownloadSaver Files { get; set; } = null!;

    /// <summary>
    /// Passed into every State call that reads or writes the run.
    /// </summary>
    [Inject]
    private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The step the rail is on.</summary>
    [Parameter]
    public string? Step { get; set; }

    /// <summary>Shows the run's steps rather than the files made.</summary>
    [Parameter]
    public bool InRun { get; set; }

    /// <summary>Everything the run owns.</summary>
    [Parameter, EditorRequired]
    public PayRunState State { get; set; } = null!;

    /// <summary>Whether the person may run pay runs.</summary>
    [Parameter]
    public bool CanRun { get; set; }

    /// <summary>Why the steps that write anything are refused, or <c>null</c>.</summary>
    [Parameter]
    public string? Gate { get; set; }

    /// <summary>Whether the fortnight still has to be locked.</summary>
    [Parameter]
    public bool LockNeeded { get; set; }

    /// <summary>The one reason the lock is refused, already worded for its tooltip.</summary>
    [Parameter]
    public string? LockRefusal { get; set; }

    /// <summary>Moves the lock.</summary>
    [Parameter]
    public EventCallback OnLock { get; set; }

    /// <summary>Whether the person may decide pay queries.</summary>
    [Parameter]
    public bool CanClose { get; set; }

    /// <summary>Whether the person is an administrator, who may make the file over readiness.</summary>
    [Parameter]
    public bool IsAdministrator { get; set; }

    /// <summary>The stage the run is written as being on, <c>null</c> before anything has been written.</summary>
    [Parameter]
    public string? RunStage { get; set; }

    /// <summary>The colour family for <see cref="RunStage"/>.</summary>
    [Parameter]
    public string? RunStageTone { get; set; }

    /// <summary>The run's own word for where it stands. Empty when no run exists.</summary>
    [Parameter]
    public string? RunCaption { get; set; }

    /// <summary>What the stages amount to next.</summary>
    [Parameter]
    public string? RunNext { get; set; }

    /// <summary>Fires after anything this pane wrote, so the run is read again rather than guessed.</summary>
    [Parameter]
    public EventCallback OnChanged { get; set; }

    /// <summary>Asks for Readiness to be shown.</summary>
    [Parameter]
    public EventCallback OnReadiness { get; set; }

    /// <summary>Asks for the comparison from the PaySauce checklist.</summary>
    [Parameter]
    public EventCallback OnComparison { get; set; }

    /// <summary>Opens a past pay run, by the start of its period.</summary>
    [Parameter]
    public EventCallback<DateTime> OnOpenRun { get; set; }

    /// <summary>Asks for one of the run's lists.</summary>
    [Parameter]
    public EventCallback<string> OnTab { get; set; }

    /// <summary>Moves the run's selected step.</summary>
    [Parameter]
    public EventCallback<string> OnStepChanged { get; set; }

    /// <summary>
    /// Builds the whole pane by hand, not from markup. Each sequence number is a fixed literal, so
    /// Blazor's diff can match frames between renders; numbers must stay unique and constant, never
    /// computed. The outer div holds either the history branch or the run branch, chosen by InRun.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pay-pane");
        // History mode: the files made, one row a run, and no step rail.
        if (!InRun)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pay-runs");
            builder.AddAttribute(4, "data-tour", "payroll-files");
            // Load and download errors are checked separately, so both can show above the grid at
            // once.
            if (State.RunsError is { } runsError)
            {
                builder.OpenComponent<DsStateInlineError>(5);
                builder.AddComponentParameter(6, "Title", "The files made did not load");
                builder.AddComponentParameter(7, "Message", runsError);
                builder.CloseComponent();
            }
            if (State.DownloadError is { } downloadError)
            {
                builder.OpenComponent<DsStateInlineError>(8);
                builder.AddComponentParameter(9, "Title", "The file was not downloaded again");
                builder.AddComponentParameter(10, "Message", downloadError);
                builder.CloseComponent();
            }
            // The grid appears once Runs is loaded. The loading placeholder shows only while
            // neither Runs nor RunsError is set, so a failed load shows its error alone and never
            // a loader that never ends.
            if (State.Runs is not null)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "pay-grid");
                builder.OpenComponent<DsDataGrid<PayRunRecordDto>>(13);
                builder.AddComponentParameter(14, "StateKey", "payroll.run.history");
                builder.AddComponentParameter(15, "Columns", HistoryColumns);
                builder.AddComponentParameter(16, "Rows", HistoryRows);
                builder.AddComponentParameter(17, "BarToggles", HistoryToggles);
                // Rows are keyed by record Id, so a re-render with a new list keeps each row's
                // place and selection.
                builder.AddComponentParameter(18, "RowKey", (Func<PayRunRecordDto, object>)(r => r.Id));
                // A row click raises OnOpenRun with that run's PeriodStart; the parent, not this
                // pane, opens the run.
                builder.AddComponentParameter(19, "OnRowClick", EventCallback.Factory.Create<PayRunRecordDto>(this, r => OnOpenRun.InvokeAsync(r.PeriodStart)));
                builder.AddComponentParameter(20, "SearchPlaceholder", "Search a pay period, a file or who made it");
                builder.AddComponentParameter(21, "CountNoun", new GridCountNoun("file made", "files made"));
                builder.AddComponentParameter(22, "Note", "One row a pay run: the file it made. Newest first. Open a row to go back into its pay run. Download again gives the file byte for byte as it was made. Show replaced files adds the files a run made before its current one. Files made before Raldalio began keeping them are not here.");
                builder.AddComponentParameter(23, "EmptyTitle", "No file made yet");
                builder.AddComponentParameter(24, "EmptyNote", "New pay run, above, opens the fortnight just ended. The file it makes is kept here.");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (State.RunsError is null)
            {
                builder.OpenComponent<DsStateLoading>(25);
                builder.AddComponentParameter(26, "Lines", 3);
                builder.AddComponentParameter(27, "Label", "Reading the files made");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        else
        {
            // The step is read once, so the strip, the figures and the pane all agree on it. A
            // Step value that matches no step falls back to the first step.
            var current = Current;
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "pay-stages");
            builder.AddAttribute(30, "data-tour", "payroll-steps");
            builder.OpenComponent<DsStageStrip>(31);
            builder.AddComponentParameter(32, "AriaLabel", "Pay run steps");
            builder.AddComponentParameter(33, "Stages", StageList);
            builder.AddComponentParameter(34, "Value", current.Key);
            // A stage picked on the strip goes through OnStep, which also closes any open claim
            // before the parent moves Step.
            builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, OnStep));
            // Does gives an empty string for steps without a sentence of their own, and
            // NullIfEmpty turns that into null, so the strip shows no about text for those steps.
            builder.AddComponentParameter(36, "About", NullIfEmpty(Does(current.Key)));
            builder.AddComponentParameter(37, "Head", PeriodHead);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "pay-step-pane");
            // Figures above the pane only once the fortnight is read, and only for steps not in
            // FiguresOnBar; those steps put their figures in their own bar through PeriodBar,
            // LeaveBar or GenerateBar.
            if (!Reading && !FiguresOnBar.Contains(current.Key))
            {
                var figures = FiguresFor(current.Key);
                // A null or empty figure list renders nothing, so a step with nothing to report
                // leaves no empty bar.
                if (figures is { Count: > 0 })
                {
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "pay-step-figs");
                    builder.OpenComponent<DsFigures>(42);
                    builder.AddComponentParameter(43, "Items", figures);
                    builder.AddComponentParameter(44, "Bar", true);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }

            var key = current.Key;
            // While the fortnight is still being read for the first time, every step but the
            // period shows a loader. The period step handles its own loading and error.
            if (key is not null && Reading && key != "period")
            {
                builder.OpenComponent<DsStateLoading>(45);
                builder.AddComponentParameter(46, "Lines", 4);
                builder.AddComponentParameter(47, "Label", "Reading the fortnight");
                builder.CloseComponent();
            }
            else
            {
                switch (key)
                {
                    case "period":
                        builder.AddContent(48, PeriodStep);
                        break;
                    case "newstaff":
                        // The new staff list is offered only to those who may run pay runs;
                        // everyone else gets a note naming the permission.
                        if (CanRun)
                        {
                            builder.OpenComponent<PayrollNewStaffForPaySauce>(49);
                            builder.AddComponentParameter(50, "Start", State.Start);
                            builder.AddComponentParameter(51, "End", State.End);
                            // When the child reports what it read, NewStaffReadAsync stores the
                            // rows on State and raises OnChanged.
                            builder.AddComponentParameter(52, "OnRead", EventCallback.Factory.Create<IReadOnlyList<PayRunNewStaffDto>>(this, NewStaffReadAsync));
                            builder.CloseComponent();
                        }
                        else
                        {
                            builder.AddMarkupContent(53, "<p class=\"pay-note\">The new staff's details are for the people who run the pay (Run pay runs).</p>");
                        }
                        break;
                    case "leave":
                        builder.AddContent(54, LeaveStep);
                        break;
                    case "adjustments":
                        builder.AddContent(55, AdjustmentsStep);
                        break;
                    case "timesheets":
                        builder.OpenComponent<PayrollTimesheets>(56);
                        builder.AddComponentParameter(57, "Start", State.Start);
                        builder.AddComponentParameter(58, "End", State.End);
                        builder.AddComponentParameter(59, "State", State);
                        // The timesheets child calls back once it has read, and
                        // TimesheetsReadAsync marks that on State.
                        builder.AddComponentParameter(60, "OnRead", EventCallback.Factory.Create(this, TimesheetsReadAsync));
                        builder.CloseComponent();
                        break;
                    case "expenses":
                        builder.AddContent(61, ExpensesStep);
                        break;
                    case "generate":
                        builder.AddContent(62, GenerateStep);
                        break;
                    case "export":
                        builder.AddContent(63, ExportStep);
                        break;
                    case "paysauce":
                        builder.OpenComponent<PayrollPaySauceChecklist>(64);
                        builder.AddComponentParameter(65, "State", State);
                        builder.AddComponentParameter(66, "CanTick", CanRun);
                        // The checklist gets the parent's OnChanged and OnComparison as they are,
                        // so its ticks and comparison requests go straight to the parent.
                        builder.AddComponentParameter(67, "OnChanged", OnChanged);
                        builder.AddComponentParameter(68, "OnComparison", OnComparison);
                        builder.CloseComponent();
                        break;
                    // Any step key without a case of its own shows the text Waiting gives for that
                    // key.
                    default:
                        builder.OpenElement(69, "div");
                        builder.AddAttribute(70, "class", "pay-foot");
                        builder.AddMarkupContent(71, "<span aria-hidden=\"true\">↗</span>\n");
                        builder.OpenElement(72, "span");
                        builder.AddContent(73, Waiting(current.Key));
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                }
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    // ── File rules ────────────────────────────────────────────────────────────

    /// <summary>The run's pay-file preconditions.</summary>
    private IReadOnlyList<string> FileRules => State.Period is { } period ? PayRunChecks.FileRules(period) : [];

    /// <summary>The run's pay-code preconditions alone.</summary>
    private IReadOnlyList<string> CodeRules => State.Period is { } period ? PayRunChecks.CodeRules(period) : [];

    /// <summary>One sentence for why the pay codes hold the run back, or <c>null</c> when they do not.</summary>
    private string? CodesRefusal => State.CodesRefused ?? (CodeRules.Count > 0 ? PayRunChecks.CodeRefusal(CodeRules) : null);

    /// <summary>The pay-code refusal and its way on, as one foot.</summary>
    private RenderFragment CodesFoot => builder =>
    {
        // State.CodesRefused, when set, is used ahead of a refusal built from CodeRules. When both
        // are absent nothing is rendered. Sequence numbers start again at 0 because each
        // RenderFragment added as content is its own region of the tree.
        var refusal = CodesRefusal;
        if (refusal is not null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pay-foot");
            builder.AddAttribute(2, "data-tone", "warn");
            builder.AddAttribute(3, "role", "status");
            builder.AddMarkupContent(4, "<span aria-hidden=\"true\">▲</span>\n");
            builder.OpenElement(5, "span");
            builder.AddContent(6, refusal);
            builder.AddContent(7, " ");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "pctl");
            // The button raises OnReadiness, so the parent can show Readiness, where the pay codes
            // are put right.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReadiness));
            builder.AddContent(12, "Open Readiness");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    };

    // ── The run: its files, its history ──────────────────────────────────────

    /// <summary>
    /// Every pay run's file, as the grid's rows. Cached against the list the state holds and
    /// rebuilt only when that list or the replaced switch changes.
    /// </summary>
    private IReadOnlyList<PayRunRecordDto>? _historyRows;
    /// <summary>
    /// The Runs list instance that _historyRows was filtered from. It is compared by reference, not
    /// by content.
    /// </summary>
    private IReadOnlyList<PayRunRecordDto>? _historyFrom;
    /// <summary>
    /// The state of the replaced switch when _historyRows was last built.
    /// </summary>
    private bool _historyReplaced;
    /// <summary>
    /// The live state of the Show replaced files switch, flipped by the toggle in HistoryToggles.
    /// </summary>
    private bool _showReplaced;
    /// <summary>
    /// Column sets cached per permission: _historyRun carries the download column and _historyView
    /// does not. Each is built once, on first use.
    /// </summary>
    private IReadOnlyList<GridColumn<PayRunRecordDto>>? _historyRun;
    private IReadOnlyList<GridColumn<PayRunRecordDto>>? _historyView;

    /// <summary>
    /// Filters Runs once and hands the grid the same list instance until something changes, so the
    /// grid does not see new rows on every render. It rebuilds on first read, when State supplies a
    /// different Runs list, or when the switch moves. Example: 5 records, 2 of them with ReplacedAt
    /// set. With the switch off the grid gets 3 rows; turning it on makes the stored switch state
    /// differ from the live one, so the list is rebuilt with all 5.
    /// </summary>
    private IReadOnlyList<PayRunRecordDto> HistoryRows
    {
        get
        {
            // A null Runs is treated as no records, so the grid gets an empty list and not null.
            var from = State.Runs ?? [];
            if (_historyRows is null || !ReferenceEquals(_historyFrom, from) || _historyReplaced != _showReplaced)
            {
                // Replaced files only once the person has asked for them.
                _historyRows = from.Where(r => _showReplaced || r.ReplacedAt is null).ToList();
                _historyFrom = from;
                _historyReplaced = _showReplaced;
            }
            return _historyRows;
        }
    }

    /// <summary><c>Show replaced files</c>, in the grid's own bar.</summary>
    private IReadOnlyList<GridToggle> HistoryToggles =>
    [
        new GridToggle(
            "Show replaced files",
            _showReplaced,
            EventCallback.Factory.Create(this, () => { _showReplaced = !_showReplaced; }),
            (State.Runs ?? []).Count(r => r.ReplacedAt is not null),
            "Adds the files each pay run made before its current one")
    ];

    /// <summary>The history's columns; the download column only for those who may run pay.</summary>
    private IReadOnlyList<GridColumn<PayRunRecordDto>> HistoryColumns
        => CanRun ? (_historyRun ??= HistoryColumnsFor(canDownload: true)) : (_historyView ??= HistoryColumnsFor(canDownload: false));

    /// <summary>The pay file's own wording of a pay period, both ends of it.</summary>
    private static string PeriodOf(PayRunRecordDto r)
        => $"{r.PeriodStart.ToString("d MMM", Nz)} – {r.PeriodEnd.ToString("d MMM yy", Nz)}";

    /// <summary>The status with its date.</summary>
    private static string StatusOf(PayRunRecordDto r)
        => r.ReplacedAt is { } replaced ? $"Replaced {replaced.ToString("d MMM yy", Nz)}"
            : r.ClosedAt is { } closed ? $"Closed {closed.ToString("d MMM yy", Nz)}"
            : "Open";

    /// <summary>The status's own word, for filtering, grouping and copying out.</summary>
    private static string StatusWord(PayRunRecordDto r)
        => r.ReplacedAt is not null ? "Replaced" : r.ClosedAt is not null ? "Closed" : "Open";

    /// <summary>
    /// Builds the history columns for one permission; HistoryColumns caches the result. Every value
    /// lambda is static except the download column's Render, which needs this pane to call
    /// DownloadAsync. The RecordId column is always added last, after the optional download column.
    /// </summary>
    private List<GridColumn<PayRunRecordDto>> HistoryColumnsFor(bool canDownload)
    {
        var columns = new List<GridColumn<PayRunRecordDto>>
        {
            new()
            {
                // The period column shows PeriodOf's text with the file name beneath it, but sorts
                // on PeriodStart, so runs order by date and not by the text of their month names.
                Key = "period",
                FilterSection = "When",
                Label = "Pay period",
                Width = "minmax(180px,1fr)",
                Filter = true,
                Groupable = true,
                Noun = "pay period",
                Value = static r => PeriodOf(r),
                Sub = static r => r.FileName,
                SortValue = static r => r.PeriodStart,
                SortLabels = ("earliest first", "latest first"),
            },
            new()
            {
                Key = "made",
                Label = "Made",
                Width = "minmax(180px,1fr)",
                Noun = "when it was made",
                Value = static r => r.MadeAt.ToString("d MMM yy h:mm tt", Nz),
                Sub = static r => (r.MadeBy ?? "Who made it is not recorded")
                    + (r.MadeOverReadiness is null ? "" : " · made although Readiness was holding it back"),
                SortValue = static r => r.MadeAt,
                SortLabels = ("oldest first", "newest first"),
            },
            new()
            {
                Key = "from",
                FilterSection = "What",
                Label = "Read from",
                Width = "150px",
                Filter = true,
                Groupable = true,
                Noun = "where it read from",
                Value = static r => r.ReadsAppointmentCentre ? "The roster" : "The old system",
            },
            new()
            {
                Key = "lines",
                Label = "Lines",
                Width = "110px",
                Align = "end",
                Mono = true,
                Noun = "lines",
                Value = static r => r.Lines.ToString("N0", Nz),
                Sub = static r => $"{r.StaffPaid.ToString("N0", Nz)} staff",
                SortValue = static r => r.Lines,
                SortLabels = ("fewest first", "most first"),
            },
            new()
            {
                Key = "hours",
                Label = "Hours",
                Width = "120px",
                Align = "end",
                Mono = true,
                Noun = "hours",
                Value = static r => r.Hours.ToString("N2", Nz),
                Sub = static r => r.Km > 0 ? $"{r.Km.ToString("#,##0.#", Nz)} km" : null,
                SortValue = static r => r.Hours,
                SortLabels = ("fewest first", "most first"),
            },
            new()
            {
                Key = "expenses",
                Label = "Expense claims",
                Width = "140px",
                Align = "end",
                Mono = true,
                Noun = "expense claims",
                // Sorted on the amount, not on its text.
                Value = static r => FundingText.Cents(r.Reimbursements),
                SortValue = static r => r.Reimbursements,
                SortLabels = ("smallest first", "largest first"),
            },
            new()
            {
                Key = "status",
                FilterSection = "Status",
                Label = "Status",
                Width = "150px",
                Filter = true,
                Groupable = true,
                Noun = "status",
                Value = static r => StatusWord(r),
                Render = static r => builder =>
                {
                    // The status chip labels the status with its date through StatusOf. Its tone
                    // is neutral when replaced, good when closed, and info when open. ReplacedAt
                    // is tested before ClosedAt, so a replaced run that was also closed reads
                    // Replaced. The column's Value uses StatusWord, which has no date, so
                    // filtering and grouping put all Closed rows together.
                    builder.OpenComponent<DsChip>(0);
                    builder.AddComponentParameter(1, "Label", StatusOf(r));
                    builder.AddComponentParameter(2, "Tone", r.ReplacedAt is not null ? "neutral" : r.ClosedAt is not null ? "good" : "info");
                    builder.CloseComponent();
                    builder.AddContent(3, " ");
                },
            },
        };
        // The download column exists only for those who may run pay. It has no label and an empty
        // value, and it is left out of sorting, grouping, copying and export.
        if (canDownload)
        {
            columns.Add(new GridColumn<PayRunRecordDto>
            {
                Key = "download",
                Label = "",
                Width = "160px",
                Sortable = false,
                Groupable = false,
                Copy = false,
                Export = false,
                Value = static _ => "",
                Render = r => builder =>
                {
                    builder.OpenComponent<DsButtonGhost>(0);
                    builder.AddComponentParameter(1, "Label", "Download again");
                    builder.AddComponentParameter(2, "Small", true);
                    // The record's Id goes to DownloadAsync; each button captures its own row.
                    builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, () => DownloadAsync(r.Id)));
                    builder.CloseComponent();
                },
            });
        }
        // The record id column closes both column sets.
        columns.Add(GridColumn<PayRunRecordDto>.RecordId(static r => r.Id, "ID", true));
        return columns;
    }

    /// <summary>A past run's own pay file, downloaded again.</summary>
    private async Task DownloadAsync(int id)
    {
        // Downloads through State, then raises OnChanged so the parent reads the run again. The
        // history view shows any State.DownloadError above the grid.
        await State.DownloadRunAsync(Api, Files, id);
        await OnChanged.InvokeAsync();
    }

    // ── Rendering ────────────────────────────────────────────────────────────

    /// <summary>The step the rail has selected, defaulting to the first.</summary>
    private PayrollShape.Step Current =>
        PayrollShape.Steps.FirstOrDefault(s => s.Key == Step) ?? PayrollShape.Steps[0];

    /// <summary>The fortnight's dates and the run's caption, with its stage on the right.</summary>
    private RenderFragment PeriodHead => builder =>
    {
        // The header card is shown flat, with no arrows and no links. Its date label is the
        // fortnight's two ends, or "Reading the fortnight" until Period has loaded.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pay-period-head");
        builder.AddAttribute(2, "data-tour", "payroll-run-state");
        builder.OpenComponent<RosterHeaderCard>(3);
        builder.AddComponentParameter(4, "Arrows", false);
        builder.AddComponentParameter(5, "Links", NoLinks);
        builder.AddComponentParameter(6, "Flat", true);
        builder.AddComponentParameter(7, "DateLabel", State.Period is { } p ? $"{p.Fortnight.Start.ToString("d MMM", Nz)} – {p.Fortnight.End.ToString("d MMM", Nz)}" : "Reading the fortnight");
        builder.AddComponentParameter(8, "Caption", RunCaption);
        builder.AddComponentParameter(9, "Right", PeriodRight);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>The run's stage chip and what comes next.</summary>
    private RenderFragment PeriodRight => builder =>
    {
        // Nothing shows on the right while the fortnight is first read. The chip appears only when
        // RunStage has text, with a neutral tone when no tone is given, and RunNext is shown only
        // beside a chip.
        if (!Reading)
        {
            if (!string.IsNullOrEmpty(RunStage))
            {
                builder.OpenComponent<DsChip>(0);
                builder.AddComponentParameter(1, "Label", RunStage);
                builder.AddComponentParameter(2, "Tone", RunStageTone ?? "neutral");
                builder.CloseComponent();
                if (!string.IsNullOrEmpty(RunNext))
                {
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "ds-datebar-k");
                    builder.AddContent(5, RunNext);
                    builder.CloseElement();
                }
            }
        }
    };

    /// <summary>The state word for a step.</summary>
    private string StateWord(string key) => key switch
    {
        "period" => State.Period is null ? (State.PeriodError is null ? "Reading" : "Not read") : "Fixed",
        "leave" => State.LeaveProcessedAt is not null ? "Processed"
            : State.LeaveRows is not null ? (State.NotEnoughLeave > 0 ? $"{State.NotEnoughLeave} not covered"
                : State.LeaveFixed ? "Fixed, not processed" : "Calculated")
            : "Not run",
        "adjustments" => State.PaidCashOuts is { } paid ? $"{paid.Paid:N0} paid out"
            : State.CashOuts is null ? (State.CashOutsError is null ? "Reading" : "Not read")
            : State.CashOutsOnRun.Count == 0 ? "No cash-outs" : CashOutCount(State.CashOutsOnRun.Count),
        "expenses" => ExpensesWord,
        "generate" => State.Generated ? $"{State.Lines!.Lines.Count:N0} lines"
            : State.ReadingFileLines ? "Reading" : "Not generated",
        "export" => State.Closed ? "Closed" : State.FileBeforeFix ? "Made before the leave"
            : State.FileOnRecord ? "File made" : "Not made",
        "paysauce" => PayChangesOpen > 0
            ? (PayChangesOpen == 1 ? "1 pay change to do" : $"{PayChangesOpen:N0} pay changes to do")
            : $"{PayrollPaySauceChecklist.Keys.Count(State.IsPaySauceDone)} of {PayrollPaySauceChecklist.Keys.Count} done",
        "timesheets" => State.TimesheetsReadAt is not null ? "Read" : "Not read",
        "newstaff" => State.NewStaff is { } ns
            ? (ns.Total == 0 ? "Nobody new" : ns.WithAGap > 0 ? $"{ns.WithAGap:N0} missing details" : ns.Total == 1 ? "1 to add" : $"{ns.Total:N0} to add")
            : "Not read",
        _ => "Not built"
    };

    /// <summary>The colour family for the state word.</summary>
    private string StateTone(string key) => key switch
    {
        "period" => State.Period is null ? "warn" : "good",
        "leave" => State.LeaveProcessedAt is not null ? "good" : State.NotEnoughLeave > 0 ? "bad" : State.LeaveRows is not null ? "info" : "warn",
        "adjustments" => State.PaidCashOuts is { NotPaid.Count: > 0 } ? "bad"
            : State.PaidCashOuts is not null || State.CashOutsOnRun is { Count: 0 } ? "good"
            : State.CashOuts is not null ? "info" : "warn",
        "expenses" => State.Closed ? "good" : "info",
        "generate" => State.Generated ? "good" : "warn",
        "timesheets" => State.TimesheetsReadAt is not null ? "good" : "warn",
        "newstaff" => State.NewStaff is { } ns ? (ns.WithAGap > 0 ? "bad" : ns.Total > 0 ? "info" : "good") : "warn",
        "export" => State.Closed ? "good" : State.FileBeforeFix ? "bad" : State.FileOnRecord ? "info" : "warn",
        "paysauce" => PayChangesOpen > 0 ? "bad"
            : PayrollPaySauceChecklist.Keys.All(State.IsPaySauceDone) ? "good" : "warn",
        _ => "warn"
    };

    /// <summary>When a step's own work was last done, or the step's note.</summary>
    private string? RightNote(string key) => key switch
    {
        "leave" when State.LeaveCalculatedAt is { } calculated => $"Calculated {calculated.ToString("d MMM yy h:mm tt", Nz)}",
        "generate" when State.LinesAreTheFile => $"The file's lines, made {State.Lines!.GeneratedAt.ToString("d MMM yy h:mm tt", Nz)}",
        "generate" when State.Lines is { } lines => $"Generated {lines.GeneratedAt.ToString("d MMM yy h:mm tt", Nz)}",
        "export" when (State.FileMadeAt ?? State.Period?.FileMade?.MadeAt) is { } made => $"File made {made.ToString("d MMM yy h:mm tt", Nz)}",
        _ => Current.Note
    };

    /// <summary>The period step: the fortnight's readiness, or why it did not load.</summary>
    private RenderFragment PeriodStep => builder =>
    {
        // The error is checked before Period, so after a failed load the error and Try again stay
        // up until a reload clears PeriodError. With neither an error nor a Period, a loader
        // shows.
        if (State.PeriodError is { } error)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The fortnight did not load");
            builder.AddComponentParameter(2, "Message", error);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n");
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "pctl pay-retry");
            // Try again reloads the same fortnight through ReloadPeriodAsync.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadPeriodAsync));
            builder.AddContent(8, "Try again");
            builder.CloseElement();
        }
        else if (State.Period is not { } period)
        {
            builder.OpenComponent<DsStateLoading>(9);
            builder.AddComponentParameter(10, "Lines", 4);
            builder.AddComponentParameter(11, "Label", "Reading the fortnight");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PayRunReadiness>(12);
            builder.AddComponentParameter(13, "Period", period);
            builder.AddComponentParameter(14, "Figures", PeriodBar);
            // Writes made inside Readiness call ReloadPeriodAsync, so the period is read again and
            // the parent is told.
            builder.AddComponentParameter(15, "OnChanged", EventCallback.Factory.Create(this, ReloadPeriodAsync));
            // Readiness can move the run to another step; it goes through OnStep like a strip
            // click, which also closes any open claim.
            builder.AddComponentParameter(16, "OnStep", EventCallback.Factory.Create<string>(this, OnStep));
            builder.AddComponentParameter(17, "OnTab", OnTab);
            builder.CloseComponent();
        }
    };

    /// <summary>The steps as the stage strip shows them.</summary>
    private IReadOnlyList<DsStageStrip.Stage> StageList =>
        PayrollShape.Steps.Select(s => new DsStageStrip.Stage(s.Key, s.Label, StepDone(s.Key), LineOf(s.Key), LineTone(s.Key), s.Note)).ToList();

    /// <summary>Whether the fortnight is still being read for the first time.</summary>
    private bool Reading => State.Period is null && State.PeriodError is null;

    /// <summary>A step is done on the stage strip once its state reads good.</summary>
    private bool StepDone(string key) => !Reading && StateTone(key) == "good";

    /// <summary>A step's line on the stage strip.</summary>
    private string LineOf(string key)
    {
        // For any step but the period, or before Period has loaded, the line is StateWord's. For
        // the period the first match wins: the lock, then accepted but not locked, then not
        // accepted, then missing pay codes, then the fortnight's dates. Example: lock done,
        // AcceptedNotLocked 3 and NotAccepted 2 gives "3 awaiting review".
        if (Reading) return "Reading";
        if (key != "period" || State.Period is not { } period) return StateWord(key);
        if (LockNeeded) return "Not locked yet";
        if (period.AcceptedNotLocked > 0) return $"{period.AcceptedNotLocked:N0} awaiting review";
        if (period.NotAccepted > 0) return $"{period.NotAccepted:N0} still to happen";
        if (CodeRules.Count > 0) return "Pay codes missing";
        return $"{period.Fortnight.Start.ToString("d MMM", Nz)} – {period.Fortnight.End.ToString("d MMM", Nz)}";
    }

    /// <summary>The pay changes still to do: details to enter and pending terminations.</summary>
    private int PayChangesOpen =>
        State.DetailsToEnter.GetValueOrDefault() + (State.ReadsTerminations ? State.Terminations?.Count ?? 0 : 0);

    /// <summary>The colour family of a step's line on the stage strip.</summary>
    private string? LineTone(string key)
    {
        // Gives the tone for the line LineOf shows, with the same guards, but it joins missing pay
        // codes with awaiting review. Example: NotAccepted 2 with a pay code rule open reads "2
        // still to happen" in the bad tone. Once only the dates show the tone is null, and during
        // the first read every step gets null.
        if (Reading) return null;
        if (key != "period" || State.Period is not { } period) return StateTone(key);
        if (LockNeeded) return "warn";
        if (period.AcceptedNotLocked > 0 || CodeRules.Count > 0) return "bad";
        return period.NotAccepted > 0 ? "warn" : null;
    }

    /// <summary>
    /// Closes any open claim first, so the step moved to does not open with its grid hidden, then
    /// leaves Step to the parent through OnStepChanged.
    /// </summary>
    private Task OnStep(string key)
    {
        _openClaim = null;
        return OnStepChanged.InvokeAsync(key);
    }

    /// <summary>
    /// Empty and null both come back as null, so a component parameter gets no text instead of an
    /// empty string.
    /// </summary>
    private static string? NullIfEmpty(string? text) => string.IsNullOrEmpty(text) ? null : text;

    /// <summary>The line under a step's name: the fortnight and its pay day, or the step's note.</summary>
    private string? SubLine(string key)
    {
        // For the period step, once Period has loaded, gives both ends of the fortnight with their
        // weekdays and the pay day with its year. Every other case takes RightNote's text.
        if (key == "period" && State.Period is { } period)
        {
            return $"{period.Fortnight.Start.ToString("ddd d MMM", Nz)} to {period.Fortnight.End.ToString("ddd d MMM", Nz)} · pay day {period.Fortnight.PayDay.ToString("ddd d MMM yyyy", Nz)}";
        }
        return RightNote(key);
    }

    /// <summary>The step's own sentence about itself.</summary>
    private static string Does(string key) => key switch
    {
        "paysauce" => "Once the file is imported into PaySauce, what is done there by hand, in order. Tick each as it is done.",
        "leave" => "The leave run, over the fortnight: calculate the adjustments and read them first; apply the fix to any leave a balance does not cover — the shift turned unpaid, to the quarter hour; then process, which writes the adjustments to the ledger and moves the balances.",
        "newstaff" => "Everyone this run pays who starts in the fortnight, with what PaySauce asks for a new staff member, in its order: name, gender, personal email, IRD number, bank account, start date, job title, KiwiSaver and tax code. Add them to PaySauce before the file is made, or their lines will not match anyone there. Anything missing is filled on their profile.",
        "timesheets" => "The staff and leave timesheets for the fortnight: every shift and every day of leave of everyone this file pays, as Roster › Timesheets shows them, with its filters. Export at the top of the page saves the Staff timesheet and the Leave timesheet as their own files, or the whole sheet.",
        "adjustments" => "The approved leave cash-outs, keyed into PaySauce with the run and taken off the balances when it is closed; and the approved pay queries, each put right and marked done, or declined, on its own.",
        "expenses" => "The expense claims this run pays. Before the pay lines are made, the claims approved and waiting for the run; once they are made, the claim lines in them, which the file carries and the run marks paid when it ends. Each opens in place.",
        _ => string.Empty
    };

    /// <summary>What a step without a pane of its own says instead.</summary>
    private static string Waiting(string key) => key switch
    {
        "adjustments" => "Waiting on somewhere to keep an adjustment. Key corrections straight into PaySauce for now.",
        _ => string.Empty
    };

    /// <summary>The fortnight in figures, with the lock while it is still needed.</summary>
    private RenderFragment PeriodBar => builder =>
    {
        // The period's own figures come first. The lock button follows only while LockNeeded is
        // true.
        builder.AddContent(0, BarFigures("period"));
        if (LockNeeded)
        {
            builder.OpenElement(1, "span");
            builder.AddAttribute(2, "class", "pay-bar-acts");
            builder.OpenComponent<DsButtonPrimary>(3);
            builder.AddComponentParameter(4, "Label", "Lock the fortnight");
            // A LockRefusal disables the button and doubles as its tooltip. Without one, the
            // tooltip explains what locking does. The click goes to the parent's OnLock.
            builder.AddComponentParameter(5, "Disabled", LockRefusal is not null);
            builder.AddComponentParameter(6, "Title", LockRefusal ?? "Step one: moves the payroll lock date to the fortnight's Sunday, so its shifts can no longer be changed on the roster, and starts the run. Every step can be read before then; the leave fix and processing, the file and deciding a pay query wait for the lock. Asks first.");
            builder.AddComponentParameter(7, "OnClick", OnLock);
            builder.CloseComponent();
            builder.CloseElement();
        }
    };

    /// <summary>One step's figures, on its own stat bar. Nothing where a step has nothing to report yet.</summary>
    private RenderFragment? BarFigures(string key)
    {
        // Returns null when there is nothing to show, so AddContent adds nothing to the bar. The
        // period's figures are capped at 3, or 1 when narrow, and labelled "The fortnight". Every
        // other step shows all its figures compactly. The two fragments use different sequence
        // ranges.
        var figures = FiguresFor(key);
        if (figures is not { Count: > 0 }) return null;
        return key is not "period"
            ? builder =>
            {
                builder.OpenComponent<DsFigures>(0);
                builder.AddComponentParameter(1, "Items", figures);
                builder.AddComponentParameter(2, "Compact", true);
                builder.CloseComponent();
                builder.AddMarkupContent(3, "\n");
            }
            : builder =>
            {
                builder.OpenComponent<DsFigures>(4);
                builder.AddComponentParameter(5, "Items", figures);
                builder.AddComponentParameter(6, "Compact", true);
                builder.AddComponentParameter(7, "Max", (int?)3);
                builder.AddComponentParameter(8, "NarrowMax", (int?)1);
                builder.AddComponentParameter(9, "Of", "The fortnight");
                builder.CloseComponent();
                builder.AddMarkupContent(10, "\n");
            };
    }

    /// <summary>What a step's own run state is worth, as the bar's figures.</summary>
    private IReadOnlyList<DsFigures.Figure>? FiguresFor(string key)
    {
        // Each case's when guard falls through to default, which returns an empty list, when its
        // data is missing: "period" without Period and "generate" without Lines. "leave" has its
        // own empty case after its guarded one. "export" always returns figures, even before
        // anything is made.
        switch (key)
        {
            // Expense claims reads "None" when no claim is waiting, and otherwise the count with
            // the approved total. Public holidays lists each name with its day. The lock date
            // shows its time beneath it.
            case "period" when State.Period is { } period:
                return
                [
                    new DsFigures.Figure("Pay day", period.Fortnight.PayDay.ToString("ddd d MMM", Nz)),
                    new DsFigures.Figure("Staff in scope", period.StaffInScope.ToString("N0", Nz)),
                    period.NextReimbursements is 0
                        ? new DsFigures.Figure("Expense claims", "None", "approved and waiting")
                        : new DsFigures.Figure("Expense claims", period.NextReimbursements.ToString("N0", Nz), $"{FundingText.Cents(period.NextReimbursementTotal)} approved"),
                    new DsFigures.Figure("Time period", $"Fortnight {period.Fortnight.Half} of 2", $"claim period {period.Fortnight.PeriodStart.ToString("d MMM", Nz)} – {period.Fortnight.PeriodEnd.ToString("d MMM", Nz)}"),
                    new DsFigures.Figure("Salaried", period.Salaried.ToString("N0", Nz), "leave only"),
                    new DsFigures.Figure("On a phone plan", period.OnPhonePlan.ToString("N0", Nz)),
                    period.PublicHolidays.Count == 0
                        ? new DsFigures.Figure("Public holidays", "None")
                        : new DsFigures.Figure("Public holidays", period.PublicHolidays.Count.ToString("N0", Nz), string.Join(", ", period.PublicHolidays.Select(h => $"{h.Name} {h.Date.ToString("d MMM", Nz)}"))),
                    period.PayrollLockDate is { } locked
                        ? new DsFigures.Figure("Payroll lock date", locked.ToString("d MMM yy", Nz), locked.ToString("h:mm:ss tt", Nz))
                        : new DsFigures.Figure("Payroll lock date", "Not set")
                ];

            // The leave figures show once any of rows, a fix time or a processed time exists.
            // After processing, the rows may be gone while the Fix and Processed figures still
            // show.
            case "leave" when State.LeaveRows is not null || State.LeaveFixedAt is not null || State.LeaveProcessedAt is not null:
            {
                var figures = new List<DsFigures.Figure>();
                if (State.LeaveRows is { } rows)
                {
                    // The sub line counts only the three types named in it, so its parts add up to
                    // the total only when every row is one of those types.
                    figures.Add(new DsFigures.Figure("Rows", rows.Count.ToString("N0", Nz),
                        $"annual {rows.Count(r => r.Row.Type == LeaveBalanceType.AL4W):N0} · sick {rows.Count(r => r.Row.Type == LeaveBalanceType.SICK):N0} · alternative {rows.Count(r => r.Row.Type == LeaveBalanceType.ALTHOL):N0}"));
                    // Short rows are counted together with the distinct people behind them.
                    // Example: 4 short rows over 3 people gives "4" and "rows · 3 people", in the
                    // warn tone.
                    var notEnough = rows.Where(r => r.Row.NotEnoughLeave).ToList();
                    figures.Add(notEnough.Count != 0
                        ? new DsFigures.Figure("Not enough leave", notEnough.Count.ToString("N0", Nz), $"rows · {notEnough.Select(r => r.Row.UserId).Distinct().Count():N0} people", Tone: "warn")
                        : new DsFigures.Figure("Not enough leave", "None", "every leave shift is covered", Tone: "good"));
                }
                // With no fix applied, the Fix figure reads "Not applied" while any row is short
                // of leave, and "Nothing to fix" otherwise.
                figures.Add(State.LeaveFixedAt is { } fixedAt
                    ? new DsFigures.Figure("Fix", "Applied", $"{fixedAt.ToString("d MMM yy h:mm tt", Nz)} · {State.LeaveFixChanged:N0} leave shifts changed")
                    : new DsFigures.Figure("Fix", State.NotEnoughLeave > 0 ? "Not applied" : "Nothing to fix"));
                figures.Add(State.LeaveProcessedAt is { } processed
                    ? new DsFigures.Figure("Processed", $"{State.LeaveProcessedCount:N0} rows", processed.ToString("d MMM yy h:mm tt", Nz))
                    : new DsFigures.Figure("Processed", "Not yet"));
                return figures;
            }

            case "leave":
                return [];

            // Allowance lines add the CELL and mileage lines. Example: 12 CELL and 5 mileage gives
            // 17, with each part and the km listed beneath.
            case "generate" when State.Lines is { } lines:
                return
                [
                    new DsFigures.Figure("Shift lines", lines.ShiftLines.ToString("N0", Nz), $"{lines.ShiftHours.ToString("N2", Nz)} h"),
                    new DsFigures.Figure("Allowance lines", (lines.CellLines + lines.MileageLines).ToString("N0", Nz), $"CELL {lines.CellLines:N0} · mileage {lines.MileageLines:N0} · {lines.MileageKm.ToString("#,##0.#", Nz)} km"),
                    new DsFigures.Figure("Expense claims", lines.ReimbursementLines.ToString("N0", Nz), FundingText.Cents(lines.ReimbursementTotal)),
                    new DsFigures.Figure("Parental leave dropped", lines.ParentalLeaveDropped.ToString("N0", Nz), "paid by IRD"),
                    new DsFigures.Figure("Pay codes used", lines.PayCodesUsed.ToString("N0", Nz)),
                    new DsFigures.Figure("Staff paid", lines.StaffPaid.ToString("N0", Nz))
                ];

            // The line count comes from the first source that has one: the file made in this
            // session, then the period's record of a file made, then the generated lines, and
            // otherwise "None yet".
            case "export":
            {
                string fileLines;
                if (State.FileMade)
                {
                    fileLines = State.FileLineCount.ToString("N0", Nz);
                }
                else if (State.Period?.FileMade is { } onFile)
                {
                    fileLines = onFile.Lines.ToString("N0", Nz);
                }
                else
                {
                    fileLines = State.Lines is { } generated ? generated.Lines.Count.ToString("N0", Nz) : "None yet";
                }
                // Format and file come first. The lock date prefers LockMovedTo, labelled "moved
                // on closing", over the period's own lock date.
                return
                [
                    new DsFigures.Figure("Format", "CSV", "PaySauce · 11 columns"),
                    new DsFigures.Figure("File", State.FileName ?? State.Period?.FileMade?.FileName ?? "Not made yet"),
                    new DsFigures.Figure("Lines", fileLines),
                    State.Lines is { } forClaims
                        ? new DsFigures.Figure("Expense claims", forClaims.ReimbursementLines.ToString("N0", Nz), $"{FundingText.Cents(forClaims.ReimbursementTotal)} · {(State.Closed ? "marked paid" : "paid when the run ends")}")
                        : new DsFigures.Figure("Expense claims", "Not yet", "generate the lines to see them"),
                    State.LockMovedTo is { } moved
                        ? new DsFigures.Figure("Payroll lock date", moved.ToString("d MMM yy", Nz), "moved on closing")
                        : State.Period?.PayrollLockDate is { } lockDate
                            ? new DsFigures.Figure("Payroll lock date", lockDate.ToString("d MMM yy", Nz), lockDate.ToString("h:mm:ss tt", Nz))
                            : new DsFigures.Figure("Payroll lock date", "Not set")
                ];
            }

            default:
                return [];
        }
    }

    /// <summary>
    /// Reads the period again for the same fortnight start, or with null when Period never loaded,
    /// then raises OnChanged so the parent reads the run too.
    /// </summary>
    private async Task ReloadPeriodAsync()
    {
        await State.LoadPeriodAsync(Api, State.Period?.Fortnight.Start, null);
        await OnChanged.InvokeAsync();
    }

    // ── Leave ────────────────────────────────────────────────────────────────

    private string FixWhen(PayRunLeaveFixDto fix)
        => fix.At.ToString("d MMM h:mm tt", Nz) + (string.IsNullOrEmpty(fix.ByName) ? "" : " · " + fix.ByName);

    /// <summary>
    /// Names at most two people. Example: 0 people gives "nobody named", 2 gives both joined by
    /// "and", and 4 gives the first name with "and 3 more".
    /// </summary>
    private static string FixWho(PayRunLeaveFixDto fix)
    {
        var count = fix.People.Count;
        if (count == 0) return "nobody named";
        if (count <= 2) return string.Join(" and ", fix.People);
        return $"{fix.People[0]} and {count - 1:N0} more";
    }

    /// <summary>
    /// Example: Changed 3 and SplitOff 1 gives "3 shifts changed · 1 split off". With SplitOff 0
    /// the part after the dot is left out.
    /// </summary>
    private static string FixShort(PayRunLeaveFixDto fix)
        => (fix.Changed == 1 ? "1 shift changed" : $"{fix.Changed:N0} shifts changed") + (fix.SplitOff > 0 ? $" · {fix.SplitOff:N0} split off" : "");

    /// <summary>
    /// The hover tail says when the fix was undone, or else why it cannot be undone, or else just
    /// ends the sentence. Undone is tested first, so an undone fix never shows a blocked reason.
    /// </summary>
    private string FixHover(PayRunLeaveFixDto fix)
    {
        var tail = fix.UndoneAt is { } undone ? ". Undone " + undone.ToString("d MMM h:mm tt", Nz) + "."
            : fix.Blocked is { } blocked ? ". Cannot be undone: " + blocked
            : ".";
        return FixWords(fix) + ": " + string.Join(", ", fix.People) + tail;
    }

    /// <summary>
    /// Example: Changed 1 and SplitOff 2 gives "1 leave shift made unpaid or shortened, 2 pieces
    /// split off".
    /// </summary>
    private static string FixWords(PayRunLeaveFixDto fix)
    {
        var changed = fix.Changed == 1 ? "1 leave shift made unpaid or shortened" : $"{fix.Changed:N0} leave shifts made unpaid or shortened";
        var split = fix.SplitOff switch
        {
            0 => "",
            1 => ", 1 piece split off",
            var n => $", {n:N0} pieces split off"
        };
        return changed + split;
    }

    /// <summary>
    /// Empty when no undo is pending. The last sentence is added only when pay lines have been
    /// generated.
    /// </summary>
    private string UndoFixConfirm => _undoFix is { } fix
        ? "Undoing this fix puts the leave shifts it changed for " + string.Join(", ", fix.People) + " back as they were before it, paid as leave, "
            + (fix.SplitOff > 0 ? "and removes the unpaid pieces it split off. " : "")
            + "Nothing else is changed. The leave is calculated again afterwards, so any row the balance does not cover shows Not enough leave again."
            + (State.Generated ? " The pay lines were made before it, so they are made again." : "")
        : "";

    /// <summary>
    /// Clears _undoFix before the call so the dialog closes at once. The pay lines are made again
    /// only when the undo left no LeaveError and State says the lines were made before the fix.
    /// OnChanged is raised in every case.
    /// </summary>
    private async Task UndoFixAsync()
    {
        if (_undoFix is not { } fix) return;
        _undoFix = null;
        await State.UndoLeaveFixAsync(Api, fix.OperationId);
        if (State.LeaveError is null && State.LinesBeforeFix)
        {
            await State.GenerateAsync(Api);
        }
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Returns no actions for everyone without the run permission, while leave work is busy, or
    /// after processing. Annual here means AL4W and not an entitlement row. Such a row already
    /// using accrued leave gets Stop; a short one with accrued opening balance above 0 gets Use.
    /// Every short row gets Fix just this row. Each item carries Gate as its disabled reason.
    /// </summary>
    private IReadOnlyList<GridMenuItem> LeaveActs(PayRunState.LeaveRow r)
    {
        if (!CanRun || State.LeaveBusy || State.LeaveProcessedAt is not null) return [];
        var acts = new List<GridMenuItem>();
        var annual = r.Row.Type == LeaveBalanceType.AL4W && !r.Row.Entitlement;
        if (annual && State.UseAccrued.ContainsKey(r.Row.LeaveBalanceId))
        {
            // The menu item takes a plain action, so the task is started and not awaited;
            // StopAccruedAsync raises OnChanged itself when it ends.
            acts.Add(new GridMenuItem("Stop using accrued leave", () => { _ = StopAccruedAsync(r); }, false, Gate));
        }
        else if (annual && r.Row.NotEnoughLeave && r.Row.AccruedOpeningBalance > 0)
        {
            // Opening the dialog only sets fields: the row, an empty note and the "accrued" mode.
            // StateHasChanged asks this pane to render so the dialog appears.
            acts.Add(new GridMenuItem("Use accrued leave…", () =>
            {
                _accruedFor = r;
                _accruedNote = "";
                _confirmingLeave = "accrued";
                StateHasChanged();
            }, false, Gate));
        }
        if (r.Row.NotEnoughLeave)
        {
            // This stores the row and opens the "fix-one" dialog; nothing is written until it is
            // confirmed.
            acts.Add(new GridMenuItem("Fix just this row…", () =>
            {
                _fixOne = r;
                _confirmingLeave = "fix-one";
                StateHasChanged();
            }, false, Gate));
        }
        return acts;
    }

    /// <summary>
    /// Renders, in order: the leave error, the undo dialog, the strip for short rows, the grid with
    /// the fixes panel beside it, then the three leave dialogs and a permission note. The dialogs
    /// are always in the tree and open through their Open flags.
    /// </summary>
    private RenderFragment LeaveStep => builder =>
    {
        if (State.LeaveError is { } error)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The leave step did not finish");
            builder.AddComponentParameter(2, "Message", error);
            builder.CloseComponent();
        }
        // Null until the leave is calculated. LeaveEmptyTitle and LeaveNext also read a null list
        // with LeaveProcessedAt set as processed.
        var rows = State.LeaveRows;

        builder.OpenComponent<DsConfirm>(3);
        builder.AddComponentParameter(4, "Open", _undoFix is not null);
        builder.AddComponentParameter(5, "Title", "Undo this leave fix");
        builder.AddComponentParameter(6, "Body", UndoFixConfirm);
        builder.AddComponentParameter(7, "ConfirmLabel", "Undo the fix");
        builder.AddComponentParameter(8, "ConfirmDisabled", State.LeaveBusy);
        builder.AddComponentParameter(9, "OnConfirm", EventCallback.Factory.Create(this, UndoFixAsync));
        builder.AddComponentParameter(10, "OnCancel", EventCallback.Factory.Create(this, () => { _undoFix = null; }));
        builder.CloseComponent();

        if (rows is not null)
        {
            // Short rows are sorted by name. The strip shows only when the first one has actions.
            // LeaveActs refuses all rows alike and gives every short row at least Fix just this
            // row, so the first row stands for them all.
            var notEnough = rows.Where(r => r.Row.NotEnoughLeave).OrderBy(r => r.Row.FullName).ToList();
            if (notEnough.Count > 0 && LeaveActs(notEnough[0]).Count > 0)
            {
                // The picked row when it is still short of leave, otherwise the first by name.
                var one = notEnough.FirstOrDefault(r => r.Index == _oneRow) ?? notEnough[0];
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "pay-acts");
                builder.AddMarkupContent(13, "<label class=\"ds-field-label\" for=\"pay-leave-one\">Not enough leave</label>\n");
                builder.OpenElement(14, "select");
                builder.AddAttribute(15, "id", "pay-leave-one");
                builder.AddAttribute(16, "class", "ds-input pay-leave-one");
                // Options and the select carry row Index values, so the choice survives a reorder
                // of rows.
                builder.AddAttribute(17, "value", one.Index);
                builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    // A value that is not a number clears the pick, and the first short row is
                    // used.
                    _oneRow = int.TryParse(e.Value?.ToString(), out var index) ? index : null;
                }));
                foreach (var k in notEnough)
                {
                    builder.OpenElement(19, "option");
                    builder.AddAttribute(20, "value", k.Index);
                    // The option shows the name and the part of LeaveType before " · ", such as
                    // "Annual leave".
                    builder.AddContent(21, k.Row.FullName + " · " + LeaveType(k.Row.Type).Split(" · ")[0]);
                    builder.CloseElement();
                }
                builder.CloseElement();
                // The buttons for the picked row are the same items as its row menu. A set Off
                // (the Gate) disables a button and becomes its tooltip.
                foreach (var m in LeaveActs(one))
                {
                    builder.OpenElement(22, "button");
                    builder.AddAttribute(23, "type", "button");
                    builder.AddAttribute(24, "class", "pctl");
                    builder.AddAttribute(25, "disabled", m.Off is not null);
                    builder.AddAttribute(26, "title", m.Off);
                    builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, m.Run));
                    builder.AddContent(28, m.Label);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "rost pay-rost");
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "body");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "pay-grid");
        builder.OpenComponent<DsDataGrid<PayRunState.LeaveRow>>(35);
        builder.AddComponentParameter(36, "StateKey", "payroll.run.leave");
        builder.AddComponentParameter(37, "Tiles", _leaveTiles);
        builder.AddComponentParameter(38, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(39, "BarExtras", LeaveBar);
        // The export file name depends on whether the leave fix has been applied.
        builder.AddComponentParameter(40, "ExportRows", new GridExportOptions(PayrollShape.LeaveExportName(State.LeaveFixed), "Leave adjustments", null));
        builder.AddComponentParameter(41, "Columns", _leaveColumns);
        builder.AddComponentParameter(42, "Rows", rows ?? Array.Empty<PayRunState.LeaveRow>());
        // The loader shows only when there are no rows yet and work is running. A recalculation
        // over rows already shown keeps them visible.
        builder.AddComponentParameter(43, "Loading", rows is null && State.LeaveBusy ? new GridLoading("Calculating the leave", null) : null);
        builder.AddComponentParameter(44, "RowKey", (Func<PayRunState.LeaveRow, object>)(r => r.Index));
        // Every row can be ticked by those who may run pay. The ticks are State.LeaveKept, and a
        // change goes through KeepLeaveAsync to State.KeepLeave.
        builder.AddComponentParameter(45, "Selectable", (Func<PayRunState.LeaveRow, bool>)(_ => CanRun));
        builder.AddComponentParameter(46, "SelectedKeys", (IReadOnlyCollection<object>)State.LeaveKept);
        builder.AddComponentParameter(47, "SelectedKeysChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, KeepLeaveAsync));
        // The inline actions and the row menu both take LeaveActs, so they always offer the same
        // items.
        builder.AddComponentParameter(48, "RowActions", (Func<PayRunState.LeaveRow, IReadOnlyList<GridMenuItem>>)LeaveActs);
        builder.AddComponentParameter(49, "RowMenu", (Func<PayRunState.LeaveRow, IReadOnlyList<GridMenuItem>>)LeaveActs);
        builder.AddComponentParameter(50, "SearchPlaceholder", "Search a staff member or a description");
        builder.AddComponentParameter(51, "CountNoun", new GridCountNoun("adjustment", "adjustments"));
        builder.AddComponentParameter(52, "Note", "Each row is one change to one balance over the dates shown: leave added (accrual, rollover, sick leave grant, alternative day for a worked holiday), or all the leave of that type taken in those dates, added up. Accrued is annual leave building up week by week, not yet able to be taken; it moves into Entitled on the work anniversary. Entitled is what can be taken. The bold number is the balance after the row, and the line under it what it was and what changed. Annual leave counts in weeks, sick and alternative leave in days. A ticked row is written when the balances are processed; untick any you are keeping back.");
        builder.AddComponentParameter(53, "EmptyTitle", LeaveEmptyTitle);
        builder.AddComponentParameter(54, "EmptyNote", LeaveEmptyNote);
        // Keeps the grid reference for ExportListAsync.
        builder.AddComponentReferenceCapture(55, value => _leaveGrid = (DsDataGrid<PayRunState.LeaveRow>)value);
        builder.CloseComponent();
        builder.CloseElement();

        // The fixes panel appears only once at least one fix exists, listed in the order State
        // holds them.
        if (State.LeaveFixes is { Count: > 0 } fixes)
        {
            builder.OpenElement(56, "aside");
            builder.AddAttribute(57, "class", "hp pay-side");
            builder.AddAttribute(58, "data-c", "wide");
            builder.AddAttribute(59, "aria-label", "Leave fixes made");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "hp-v");
            builder.AddAttribute(62, "data-sz", "panel");
            builder.AddMarkupContent(63, "<div class=\"hp-hd\"><div class=\"hp-hr\"><span class=\"hp-ttl\">Leave fixes made</span></div></div>\n");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "hp-bd");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "hp-card");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "hp-ct");
            builder.OpenElement(70, "b");
            builder.AddContent(71, fixes.Count == 1 ? "1 fix" : $"{fixes.Count:N0} fixes");
            builder.CloseElement();
            builder.AddMarkupContent(72, "<span class=\"hp-k\">Newest first</span>");
            builder.CloseElement();
            builder.AddMarkupContent(73, "\n");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "hp-sec");
            foreach (var fix in fixes)
            {
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "hp-row pay-fix-row");
                builder.AddAttribute(78, "title", FixHover(fix));
                builder.AddMarkupContent(79, "<i aria-hidden=\"true\"></i>\n");
                builder.OpenElement(80, "span");
                builder.AddContent(81, FixWhen(fix));
                builder.OpenElement(82, "small");
                builder.AddContent(83, FixShort(fix));
                builder.AddMarkupContent(84, " · ");
                builder.AddContent(85, FixWho(fix));
                builder.CloseElement();
                builder.CloseElement();
                // Undo is offered only on fixes neither undone nor blocked, to those who may run
                // pay, and before processing. Any other fix shows "Undone" if it was undone and
                // "Kept" otherwise.
                if (fix.UndoneAt is null && fix.Blocked is null && CanRun && State.LeaveProcessedAt is null)
                {
                    builder.OpenElement(86, "b");
                    builder.OpenElement(87, "button");
                    builder.AddAttribute(88, "type", "button");
                    builder.AddAttribute(89, "class", "ds-btn-text");
                    // Disabled while leave work runs, so an undo cannot start over another leave
                    // call.
                    builder.AddAttribute(90, "disabled", State.LeaveBusy);
                    // The click only stores the fix; the undo dialog does the work.
                    builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _undoFix = fix; }));
                    builder.AddAttribute(92, "aria-label", "Undo the fix of " + FixWhen(fix));
                    builder.AddMarkupContent(93, "Undo…");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(94, "b");
                    builder.AddAttribute(95, "class", "pay-fix-state");
                    builder.AddContent(96, fix.UndoneAt is not null ? "Undone" : "Kept");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<DsConfirm>(97);
        // Opens only in "accrued" mode with a row stored and rows loaded, so the dialog closes if
        // the rows are cleared.
        builder.AddComponentParameter(98, "Open", _confirmingLeave == "accrued" && _accruedFor is not null && rows is not null);
        builder.AddComponentParameter(99, "Title", "Use accrued leave for " + _accruedFor?.Row.FullName);
        builder.AddComponentParameter(100, "Body", _accruedFor is { } accruedFor ? AccruedConfirm(accruedFor) : "");
        builder.AddComponentParameter(101, "ConfirmLabel", "Use accrued leave");
        // Blank or whitespace notes keep confirm disabled; UseAccruedAsync checks the note again.
        builder.AddComponentParameter(102, "ConfirmDisabled", State.LeaveBusy || string.IsNullOrWhiteSpace(_accruedNote));
        builder.AddComponentParameter(103, "OnConfirm", EventCallback.Factory.Create(this, UseAccruedAsync));
        builder.AddComponentParameter(104, "OnCancel", EventCallback.Factory.Create(this, () =>
        {
            _confirmingLeave = null;
            _accruedFor = null;
        }));
        builder.AddComponentParameter(105, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(106, "div");
            content.AddAttribute(107, "class", "ds-field");
            content.AddMarkupContent(108, "<label class=\"ds-field-label\" for=\"pay-accrued-note\">Who approved it<span class=\"ds-field-required\" aria-hidden=\"true\">*</span></label>\n");
            content.OpenElement(109, "input");
            content.AddAttribute(110, "id", "pay-accrued-note");
            content.AddAttribute(111, "class", "ds-input");
            // Caps the approver note at 120 characters.
            content.AddAttribute(112, "maxlength", "120");
            content.AddAttribute(113, "autocomplete", "off");
            content.AddAttribute(114, "aria-required", "true");
            content.AddAttribute(115, "aria-describedby", "pay-accrued-help");
            content.AddAttribute(116, "disabled", State.LeaveBusy);
            content.AddAttribute(117, "value", BindConverter.FormatValue(_accruedNote));
            // A two-way binder on input: each keystroke updates _accruedNote, with null taken as
            // empty. SetUpdatesAttributeName tells the renderer the browser has already changed
            // value, so it is not written back mid-typing.
            content.AddAttribute(118, "oninput", EventCallback.Factory.CreateBinder(this, value => _accruedNote = value ?? "", _accruedNote));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
            content.AddMarkupContent(119, "\n");
            content.AddMarkupContent(120, "<span class=\"ds-field-message\" id=\"pay-accrued-help\">For example \"Payroll manager, 27 Oct\". It goes on the leave ledger with the row when the balances are processed.</span>");
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(121, "\n");

        builder.OpenComponent<DsConfirm>(122);
        // Opens only in "fix-one" mode with a row stored and rows loaded.
        builder.AddComponentParameter(123, "Open", _confirmingLeave == "fix-one" && _fixOne is not null && rows is not null);
        builder.AddComponentParameter(124, "Title", "Fix " + _fixOne?.Row.FullName + "'s row");
        builder.AddComponentParameter(125, "Body", FixOneConfirm);
        builder.AddComponentParameter(126, "ConfirmLabel", "Fix this row");
        builder.AddComponentParameter(127, "ConfirmDisabled", State.LeaveBusy);
        // Confirming fixes the stored row alone, through DoLeaveAsync("fix-one").
        builder.AddComponentParameter(128, "OnConfirm", EventCallback.Factory.Create(this, () => DoLeaveAsync("fix-one")));
        builder.AddComponentParameter(129, "OnCancel", EventCallback.Factory.Create(this, () =>
        {
            _confirmingLeave = null;
            _fixOne = null;
        }));
        builder.CloseComponent();

        builder.OpenComponent<DsConfirm>(130);
        // The fix dialog acts on every row in State.FixTicked, through DoLeaveAsync("fix").
        builder.AddComponentParameter(131, "Open", _confirmingLeave == "fix" && rows is not null);
        builder.AddComponentParameter(132, "Title", "Apply the leave fix");
        builder.AddComponentParameter(133, "Body", FixConfirm);
        builder.AddComponentParameter(134, "ConfirmLabel", "Apply the fix");
        builder.AddComponentParameter(135, "ConfirmDisabled", State.LeaveBusy);
        builder.AddComponentParameter(136, "OnConfirm", EventCallback.Factory.Create(this, () => DoLeaveAsync("fix")));
        builder.AddComponentParameter(137, "OnCancel", EventCallback.Factory.Create(this, () => { _confirmingLeave = null; }));
        builder.CloseComponent();
        builder.AddMarkupContent(138, "\n");

        builder.OpenComponent<DsConfirm>(139);
        builder.AddComponentParameter(140, "Open", _confirmingLeave == "process" && rows is not null);
        builder.AddComponentParameter(141, "Title", "Process the balances");
        // ProcessShortWords warns first when ticked rows are still short of leave; it is empty
        // when none are.
        builder.AddComponentParameter(142, "Body", ProcessShortWords + ProcessConfirm);
        builder.AddComponentParameter(143, "ConfirmLabel", "Process the balances");
        builder.AddComponentParameter(144, "ConfirmDisabled", State.LeaveBusy);
        builder.AddComponentParameter(145, "OnConfirm", EventCallback.Factory.Create(this, () => DoLeaveAsync("process")));
        builder.AddComponentParameter(146, "OnCancel", EventCallback.Factory.Create(this, () => { _confirmingLeave = null; }));
        builder.CloseComponent();

        // People without the run permission still see the grid, with nothing to tick and no row
        // actions, plus this note.
        if (!CanRun)
        {
            builder.AddMarkupContent(147, "<p class=\"pay-note\">Working the leave needs the Run pay runs permission.</p>");
        }
    };

    /// <summary>
    /// An empty row list means nothing moves this fortnight, while a null list means processed or
    /// not yet calculated.
    /// </summary>
    private string LeaveEmptyTitle => State.LeaveRows is not null ? "No leave to adjust"
        : State.LeaveProcessedAt is not null ? "The leave is processed"
        : "The leave is not calculated yet";

    /// <summary>
    /// The same three states as LeaveEmptyTitle, with the processed time in the middle case.
    /// </summary>
    private string LeaveEmptyNote => State.LeaveRows is not null ? "Nobody's balances move in this fortnight."
        : State.LeaveProcessedAt is { } processed ? "Processed " + processed.ToString("d MMM yy h:mm tt", Nz) + ". The rows clear once they are written, so they cannot be written twice."
        : "Calculate the leave, at the right of the bar above, to see each balance that moves in this fortnight. It creates any missing balance row; nothing else is written.";

    /// <summary>
    /// Renders the bar: figures, then any export message for this step, Calculate again, Export,
    /// and the next main action.
    /// </summary>
    private RenderFragment LeaveBar => builder =>
    {
        builder.AddContent(0, BarFigures("leave"));
        var rows = State.LeaveRows;
        builder.OpenElement(1, "span");
        builder.AddAttribute(2, "class", "pay-bar-acts");
        if (_exportSaid is { } said && _exportSaidOn == "leave")
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "pay-said");
            builder.AddAttribute(5, "role", "status");
            builder.AddContent(6, said);
            builder.CloseElement();
        }
        // Calculate again is offered only after a calculation or processing, before the run
        // closes, and to those who may run pay.
        if (CanRun && !State.Closed && (rows is not null || State.LeaveProcessedAt is not null))
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "pctl");
            builder.AddAttribute(10, "disabled", State.LeaveBusy || State.Period is null);
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CalculateLeaveAsync));
            builder.AddAttribute(12, "title", "Reads the fortnight's leave again. It creates any missing balance row; nothing else is written.");
            builder.AddContent(13, "Calculate again");
            builder.CloseElement();
        }
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", "pctl");
        // Export needs at least one row and no save already running.
        builder.AddAttribute(17, "disabled", rows is not { Count: > 0 } || _exporting);
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportListAsync(_leaveGrid, "leave")));
        builder.AddAttribute(19, "title", rows is not { Count: > 0 } ? "Calculate the leave first" : "Saves the leave rows as they are filtered, to Excel.");
        builder.AddContent(20, "Export");
        builder.CloseElement();
        // The main action is hidden once the run is closed, and for those without the run
        // permission.
        if (CanRun && !State.Closed)
        {
            builder.AddContent(21, LeaveNext(rows));
        }
        builder.CloseElement();
    };

    /// <summary>The leave step's next press: calculate, fix, or process.</summary>
    private RenderFragment LeaveNext(IReadOnlyList<PayRunState.LeaveRow>? rows) => builder =>
    {
        // The first match wins: no rows after processing shows a disabled Processed; no rows shows
        // Calculate; ticked short rows before any fix shows Apply the fix; ticked short rows after
        // a fix adds Apply the fix again beside Process; otherwise only Process shows.
        var busy = State.LeaveBusy;
        var ticked = State.FixTicked.Count;
        if (rows is null && State.LeaveProcessedAt is { } processed)
        {
            builder.OpenComponent<DsButtonPrimary>(0);
            builder.AddComponentParameter(1, "Label", "Processed");
            builder.AddComponentParameter(2, "Disabled", true);
            builder.AddComponentParameter(3, "Title", "Processed " + processed.ToString("d MMM h:mm tt", Nz) + ". Calculate again to see anything still to write.");
            builder.CloseComponent();
            return;
        }
        if (rows is null)
        {
            builder.OpenComponent<DsButtonPrimary>(4);
            builder.AddComponentParameter(5, "Label", "Calculate the leave");
            // The spinner shows only with no dialog open, so it marks a calculation and not a
            // dialog's own work.
            builder.AddComponentParameter(6, "Busy", busy && _confirmingLeave is null);
            builder.AddComponentParameter(7, "Disabled", busy || State.Period is null);
            builder.AddComponentParameter(8, "Title", "Works out the leave adjustments over the fortnight. It creates any missing balance row; nothing else is written.");
            builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create(this, CalculateLeaveAsync));
            builder.CloseComponent();
            return;
        }
        if (ticked > 0 && !State.LeaveFixed)
        {
            // A Gate disables the fix button and becomes its tooltip.
            var gate = Gate;
            builder.OpenComponent<DsButtonPrimary>(10);
            builder.AddComponentParameter(11, "Label", FixLabel(ticked));
            builder.AddComponentParameter(12, "Disabled", busy || gate is not null);
            builder.AddComponentParameter(13, "Title", gate ?? "Turns the leave shifts the ticked Not enough leave rows over-draw into unpaid leave. Apply it before generating the pay lines, then Process. Asks first.");
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, () => { _confirmingLeave = "fix"; }));
            builder.CloseComponent();
            return;
        }
        if (ticked > 0)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "pctl");
            builder.AddAttribute(18, "disabled", busy || Gate is not null);
            builder.AddAttribute(19, "title", Gate ?? "Turns the leave shifts the ticked Not enough leave rows over-draw into unpaid leave, again. Asks first.");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmingLeave = "fix"; }));
            builder.AddContent(21, "Apply the fix again");
            builder.CloseElement();
        }
        // Process is refused by the Gate, or when no row is ticked.
        var refusal = Gate ?? (State.LeaveKept.Count == 0 ? "Tick the rows to process" : null);
        builder.OpenComponent<DsButtonPrimary>(22);
        // With nothing ticked the label is just "Process", and the button is disabled anyway.
        builder.AddComponentParameter(23, "Label", State.LeaveKept.Count == 0 ? "Process" : ProcessLabel);
        builder.AddComponentParameter(24, "Disabled", busy || refusal is not null);
        builder.AddComponentParameter(25, "Title", refusal ?? "Writes the ticked rows to the leave ledger and moves the balances; untick any to keep them back. Asks first.");
        builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, () => { _confirmingLeave = "process"; }));
        builder.CloseComponent();
    };

    /// <summary>Saves a grid's rows as they are filtered, to Excel, and says what came of it.</summary>
    private async Task ExportListAsync<TRow>(DsDataGrid<TRow>? grid, string step)
    {
        // Without a captured grid nothing happens. The message is cleared and the step recorded
        // before saving. A cancelled save leaves no message, and any other error becomes a message
        // for the person. The finally always releases the Export buttons.
        if (grid is null) return;
        _exporting = true;
        _exportSaid = null;
        _exportSaidOn = step;
        try
        {
            _exportSaid = await grid.SaveListAsync();
        }
        catch (SaveCancelledException)
        {
        }
        catch (Exception ex)
        {
            _exportSaid = ex.ToUserMessage();
        }
        finally
        {
            _exporting = false;
        }
    }

    /// <summary>
    /// Example: 1 kept row gives "Process 1 row…" and 12 give "Process 12 rows…".
    /// </summary>
    private string ProcessLabel => State.LeaveKept.Count == 1 ? "Process 1 row…" : $"Process {State.LeaveKept.Count:N0} rows…";

    /// <summary>
    /// Example: 3 ticked out of 3 short rows gives "Apply the fix to 3 rows…", while 2 of 5 gives
    /// "Apply the fix to 2 ticked rows of 5…".
    /// </summary>
    private string FixLabel(int ticked) => ticked == State.NotEnoughLeave
        ? $"Apply the fix to {ticked} {(ticked == 1 ? "row" : "rows")}…"
        : $"Apply the fix to {ticked} ticked {(ticked == 1 ? "row" : "rows")} of {State.NotEnoughLeave}…";

    private string FixConfirm
    {
        get
        {
            // Left counts the short rows not ticked. Example: 5 short and 2 ticked leaves 3, so
            // the body ends with "The 3 Not enough leave rows not ticked are left as they are."
            // The name is used only when exactly one row is ticked.
            var ticked = State.FixTicked;
            var left = State.NotEnoughLeave - ticked.Count;
            var which = ticked.Count == 1 ? ticked[0].Row.FullName + "'s row" : $"the {ticked.Count} ticked rows";
            return "Applying the fix turns the leave shifts that " + which
                + " over-draw into unpaid leave — annual and alternative leave to Unpaid Leave, sick leave to its unpaid sick type — splitting a shift at the quarter hour where only part of it is covered. The leave is calculated again afterwards, which ticks every row again."
                + (left > 0 ? $" The {left} Not enough leave {(left == 1 ? "row" : "rows")} not ticked {(left == 1 ? "is" : "are")} left as {(left == 1 ? "it is" : "they are")}." : "")
                + (State.Generated ? " The pay lines were made before it, so they are made again." : "");
        }
    }

    /// <summary>
    /// The leave type word is lowered, for example "annual leave", to fit the sentence. The text is
    /// empty when no row is stored.
    /// </summary>
    private string FixOneConfirm => _fixOne is { } one
        ? $"Fixing this row turns the {LeaveType(one.Row.Type).Split(" · ")[0].ToLowerInvariant()} that {one.Row.FullName} took and did not have into unpaid leave, splitting a shift at the quarter hour where only part of it is covered. Every other row is left as it is, and the leave is calculated again afterwards, so you can look at the roster before fixing the rest."
            + (State.Generated ? " The pay lines were made before it, so they are made again." : "")
        : "";

    /// <summary>
    /// The accrued weeks use the leave grid's own number format, through Units.
    /// </summary>
    private static string AccruedConfirm(PayRunState.LeaveRow r)
        => r.Row.FullName + " does not have enough annual leave. Using accrued leave pays it from the " + Units(r.Row.AccruedOpeningBalance) + " weeks accrued, down to none, as well as from what is entitled. This is never done unless a request to use it was approved. The leave is calculated again; anything still not covered stays as Not enough leave.";

    /// <summary>
    /// The row and note are checked again. The dialog is closed once the call returns, whatever its
    /// outcome, and OnChanged is raised.
    /// </summary>
    private async Task UseAccruedAsync()
    {
        if (_accruedFor is not { } row || string.IsNullOrWhiteSpace(_accruedNote)) return;
        await State.SetUseAccruedAsync(Api, row.Row.LeaveBalanceId, _accruedNote);
        _confirmingLeave = null;
        _accruedFor = null;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// A null note stops using accrued leave for that balance.
    /// </summary>
    private async Task StopAccruedAsync(PayRunState.LeaveRow r)
    {
        await State.SetUseAccruedAsync(Api, r.Row.LeaveBalanceId, null);
        await OnChanged.InvokeAsync();
    }

    private string ProcessShortWords
    {
        get
        {
            // Empty when no ticked row is short of leave. Example: 2 gives "2 ticked rows still
            // read Not enough leave after the fix…", with the wording made plural throughout.
            var n = State.FixTicked.Count;
            if (n <= 0) return "";
            return $"{(n == 1 ? "1 ticked row still reads" : $"{n} ticked rows still read")} Not enough leave after the fix, and {(n == 1 ? "is" : "are")} processed as {(n == 1 ? "it reads" : "they read")}: the leave is taken off Entitled, which goes below nothing. Untick {(n == 1 ? "it" : "them")} to keep {(n == 1 ? "it" : "them")} back. ";
        }
    }

    /// <summary>
    /// The count is the rows ticked to keep, which are the ones written.
    /// </summary>
    private string ProcessConfirm =>
        $"Processing writes {State.LeaveKept.Count} adjustments to the leave ledger and moves each balance, and where it is accurate to, to the end of the fortnight. It cannot be undone here, and the rows clear once it is done so they cannot be written twice.";

    /// <summary>
    /// Stores what the new staff step read on State, then tells the parent.
    /// </summary>
    private Task NewStaffReadAsync(IReadOnlyList<PayRunNewStaffDto> rows)
    {
        State.NewStaffRead(rows);
        return OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Marks the timesheets as read on State, then tells the parent.
    /// </summary>
    private Task TimesheetsReadAsync()
    {
        State.TimesheetsRead();
        return OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Calculates through State, then tells the parent to read the run again.
    /// </summary>
    private async Task CalculateLeaveAsync()
    {
        await State.CalculateLeaveAsync(Api);
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// "fix-one" acts on _fixOne alone, falling back to FixTicked when no row is stored, and "fix"
    /// acts on FixTicked. After either, the lines are made again when there was no error and they
    /// predate the fix. Any other act processes. The dialog and the stored row are cleared
    /// afterwards.
    /// </summary>
    private async Task DoLeaveAsync(string act)
    {
        if (act is "fix" or "fix-one")
        {
            IReadOnlyList<PayRunState.LeaveRow> rows = act == "fix-one" && _fixOne is { } one ? new[] { one } : State.FixTicked;
            await State.FixLeaveAsync(Api, rows);
            if (State.LeaveError is null && State.LinesBeforeFix)
            {
                await State.GenerateAsync(Api);
            }
        }
        else
        {
            await State.ProcessLeaveAsync(Api);
        }
        _confirmingLeave = null;
        _fixOne = null;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Hands the grid's ticked keys, which are row Index values, to State.
    /// </summary>
    private Task KeepLeaveAsync(IReadOnlyList<object> keys)
    {
        State.KeepLeave(keys);
        return OnChanged.InvokeAsync();
    }

    /// <summary>
    /// The part before " · " names the type in the select and in FixOneConfirm. Unlisted types show
    /// their enum name.
    /// </summary>
    private static string LeaveType(LeaveBalanceType t) => t switch
    {
        LeaveBalanceType.AL4W => "Annual leave · weeks",
        LeaveBalanceType.ALTHOL => "Alternative leave · days",
        LeaveBalanceType.SICK => "Sick leave · days",
        _ => t.ToString()
    };

    /// <summary>
    /// Leave figures use LeaveRowWords.Figure, the same format as the grid.
    /// </summary>
    private static string Units(double v) => LeaveRowWords.Figure(v);

    /// <summary>
    /// Every lambda in these columns is static. "standing" is filter-only: it feeds _leaveTiles and
    /// is not exported. Window runs from LastUpdated to UpdatedTo. Accrued and Entitled show
    /// closing balances and sort on the numbers.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<PayRunState.LeaveRow>> _leaveColumns =
    [
        new()
        {
            Key = "standing",
            FilterSection = "Status",
            Label = "Which rows",
            FilterOnly = true,
            Export = false,
            Value = static r => LeaveRowWords.Tile(r.Row),
            FilterKind = GridFilterKind.List,
            Groupable = true,
            Noun = "kind of row",
            AllLabel = "Every row",
        },
        new()
        {
            Key = "name",
            FilterSection = "Who",
            Label = "Staff member",
            Width = "minmax(170px,1fr)",
            Filter = true,
            Groupable = true,
            Noun = "staff member",
            Value = static r => r.Row.FullName ?? "",
            Sub = static r => LeaveType(r.Row.Type),
        },
        new()
        {
            Key = "window",
            Label = "Window",
            Width = "170px",
            Mono = true,
            Noun = "window",
            Value = static r => $"{r.Row.LastUpdated.ToString("d MMM", Nz)} – {r.Row.UpdatedTo.ToString("d MMM yy", Nz)}",
            Sub = static r => LeaveRowWords.WindowSub(r.Row),
            SortValue = static r => r.Row.LastUpdated,
        },
        new()
        {
            Key = "accrued",
            Label = "Accrued",
            Width = "260px",
            Align = "end",
            Mono = true,
            Noun = "accrued balance",
            Value = static r => Units(r.Row.AccruedClosingBalance),
            Sub = static r => LeaveRowWords.AccruedSub(r.Row),
            SortValue = static r => r.Row.AccruedClosingBalance,
        },
        new()
        {
            Key = "earned",
            Label = "Entitled",
            Width = "260px",
            Align = "end",
            Mono = true,
            Noun = "entitled balance",
            Value = static r => Units(r.Row.EarnedClosingBalance),
            Sub = static r => LeaveRowWords.EntitledSub(r.Row),
            SortValue = static r => r.Row.EarnedClosingBalance,
        },
        new()
        {
            Key = "desc",
            Label = "Description",
            Width = "minmax(220px,1.4fr)",
            Sortable = false,
            Noun = "description",
            Value = static r => r.Row.Description ?? "—",
        },
        new()
        {
            Key = "covered",
            FilterSection = "Status",
            Label = "Covered",
            Width = "150px",
            Filter = true,
            Groupable = true,
            Noun = "whether it is covered",
            Value = static r => r.Row.NotEnoughLeave ? "Not enough leave" : "Covered",
            Render = static r => builder =>
            {
                // Short rows get the bad tone; for the rest the attribute is null, which Blazor
                // leaves out.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "pay-covered");
                builder.AddAttribute(2, "data-tone", r.Row.NotEnoughLeave ? "bad" : null);
                builder.AddContent(3, r.Row.NotEnoughLeave ? "Not enough leave" : "Covered");
                builder.CloseElement();
                builder.AddContent(4, " ");
            },
        },
    ];

    // ── Pay lines ────────────────────────────────────────────────────────────

    private RenderFragment GenerateStep => builder =>
    {
        // Renders, in order: the error, the pay-code foot, a warning for lines made before the
        // fix, a note when the lines are the made file's, an open claim if any, then the grid.
        if (State.LinesError is { } error)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The pay lines were not made");
            builder.AddComponentParameter(2, "Message", error);
            builder.CloseComponent();
        }
        builder.AddContent(3, CodesFoot);
        if (State.LinesBeforeFix)
        {
            builder.AddMarkupContent(4, "<div class=\"pay-foot\" data-tone=\"warn\"><span aria-hidden=\"true\">▲</span>\n<span>These lines were made before the leave was fixed, so they still pay leave the fix turned unpaid. Generate them again.</span></div>");
        }
        // Shown when the lines are the ones the file was made from, with the time they were
        // generated.
        if (State.LinesAreTheFile)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "pay-foot");
            builder.AddAttribute(7, "role", "status");
            builder.AddMarkupContent(8, "<span aria-hidden=\"true\">↗</span>\n");
            builder.OpenElement(9, "span");
            builder.AddContent(10, "These are the lines of the file made " + State.Lines!.GeneratedAt.ToString("d MMM yy h:mm tt", Nz) + ", as they were then. Generate again reads the fortnight as it is now; the file stays as it is until it is made again.");
            builder.CloseElement();
            builder.CloseElement();
        }
        var lines = State.Lines;
        // The claim view is keyed by claim id, so opening another claim through OnOpen builds a
        // new view instead of reusing the old one.
        if (_openClaim is { } claim)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "pay-claim");
            builder.OpenComponent<FormRecordView>(13);
            builder.AddComponentParameter(14, "Id", claim);
            builder.AddComponentParameter(15, "BackTo", "Pay lines");
            builder.AddComponentParameter(16, "OnBack", EventCallback.Factory.Create(this, () => { _openClaim = null; }));
            builder.AddComponentParameter(17, "OnOpen", EventCallback.Factory.Create<int>(this, (int id) => { _openClaim = id; }));
            builder.SetKey(claim);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "pay-grid");
        // The grid is hidden, not removed, while a claim is open, so the grid component and
        // whatever it holds stay alive.
        builder.AddAttribute(20, "style", _openClaim is null ? null : "display:none");
        builder.OpenComponent<DsDataGrid<PayLineDto>>(21);
        builder.AddComponentParameter(22, "StateKey", "payroll.run.lines");
        builder.AddComponentParameter(23, "Columns", _lineColumns);
        builder.AddComponentParameter(24, "Rows", (IReadOnlyList<PayLineDto>)(lines?.Lines ?? new List<PayLineDto>()));
        // Before any lines exist the loader tells reading the file's lines apart from generating;
        // with neither running there is no loader.
        builder.AddComponentParameter(25, "Loading", lines is not null ? null
            : State.ReadingFileLines ? new GridLoading("Reading the file's lines", null)
            : State.Generating ? new GridLoading("Making the pay lines", null) : null);
        // LineKey gives each line a key that stays stable across kinds.
        builder.AddComponentParameter(26, "RowKey", (Func<PayLineDto, object>)LineKey);
        builder.AddComponentParameter(27, "Tiles", LineTiles);
        builder.AddComponentParameter(28, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(29, "BarExtras", GenerateBar);
        builder.AddComponentParameter(30, "ExportRows", new GridExportOptions(PayrollShape.Pc3Name("Paysauce Report"), "Paysauce report", null));
        // A click opens only claims made in this system, as ClaimOf decides; other lines do
        // nothing.
        builder.AddComponentParameter(31, "OnRowClick", EventCallback.Factory.Create<PayLineDto>(this, OpenLine));
        builder.AddComponentParameter(32, "RowActions", (Func<PayLineDto, IReadOnlyList<GridMenuItem>>)LineActs);
        builder.AddComponentParameter(33, "RowMenu", (Func<PayLineDto, IReadOnlyList<GridMenuItem>>)LineActs);
        builder.AddComponentParameter(34, "SearchPlaceholder", "Search a staff member, a code or a factor");
        builder.AddComponentParameter(35, "CountNoun", new GridCountNoun("pay line", "pay lines"));
        builder.AddComponentParameter(36, "Note", "In the file's own order: staff by code, each person's days in order, then their CELL and mileage, then every expense claim.");
        builder.AddComponentParameter(37, "EmptyTitle", lines is null ? "The pay lines are not made yet" : "Nothing to pay");
        builder.AddComponentParameter(38, "EmptyNote", lines is null ? "Generate the pay lines, at the right of the bar above. Making them writes nothing." : "No locked shifts to be paid and no approved expense claims for this fortnight.");
        builder.AddComponentReferenceCapture(39, value => _linesGrid = (DsDataGrid<PayLineDto>)value);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// Renders the bar: figures, any export message for this step, Export, and Generate.
    /// </summary>
    private RenderFragment GenerateBar => builder =>
    {
        builder.AddContent(0, BarFigures("generate"));
        builder.OpenElement(1, "span");
        builder.AddAttribute(2, "class", "pay-bar-acts");
        if (_exportSaid is { } said && _exportSaidOn == "generate")
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "pay-said");
            builder.AddAttribute(5, "role", "status");
            builder.AddContent(6, said);
            builder.CloseElement();
        }
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "pctl");
        // Export needs at least one line and no save already running.
        builder.AddAttribute(10, "disabled", State.Lines?.Lines is not { Count: > 0 } || _exporting);
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportListAsync(_linesGrid, "generate")));
        builder.AddAttribute(12, "title", State.Lines is null ? "Generate the pay lines first" : "Saves the pay lines as they are filtered, to Excel. The PaySauce file itself is made on the Export step.");
        builder.AddContent(13, "Export");
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n");
        builder.OpenComponent<DsButtonPrimary>(15);
        builder.AddComponentParameter(16, "Label", State.Generated ? "Generate again" : "Generate the pay lines");
        builder.AddComponentParameter(17, "Busy", State.Generating);
        // Generate is disabled while generating or reading the file's lines, before the period
        // loads, and while any pay code rule is open. The tooltip puts the pay codes first.
        builder.AddComponentParameter(18, "Disabled", State.Generating || State.ReadingFileLines || State.Period is null || CodeRules.Count > 0);
        builder.AddComponentParameter(19, "Title", CodeRules.Count > 0 ? "The pay codes are not ready: Readiness lists what to put right"
            : State.Generated ? "Reads the period as it is now. Nothing is written."
            : "Reads the period's locked shifts and approved expense claims into pay lines. Nothing is written.");
        builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create(this, GenerateAsync));
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>The expense claim lines in the run's pay lines, or <c>null</c> before they are made.</summary>
    private List<PayLineDto>? RunClaims => State.Lines?.Lines.Where(x => x.Kind == "Reimbursement").ToList();

    /// <summary>
    /// Before lines exist this describes the claims waiting on the period, or "Not read". After, it
    /// counts the claim lines. Example: 2 lines gives "2 claims" with ReimbursementTotal in cents.
    /// </summary>
    private string ExpensesWord
    {
        get
        {
            var claims = RunClaims;
            if (claims is null)
            {
                if (State.Period is not { } period) return "Not read";
                return period.NextReimbursements != 0
                    ? $"{period.NextReimbursements:N0} to pay · {FundingText.Cents(period.NextReimbursementTotal)}"
                    : "None to pay";
            }
            if (claims.Count == 0) return "No claims";
            return (claims.Count == 1 ? "1 claim" : $"{claims.Count:N0} claims") + " · " + FundingText.Cents(State.Lines!.ReimbursementTotal);
        }
    }

    /// <summary>
    /// Once lines exist this shows only their claim lines, sharing _openClaim with the Generate
    /// step. Before that it shows the expenses pane limited to claims to be paid.
    /// </summary>
    private RenderFragment ExpensesStep => builder =>
    {
        var claims = RunClaims;
        if (claims is not null)
        {
            if (_openClaim is { } claim)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "pay-claim");
                builder.OpenComponent<FormRecordView>(2);
                builder.AddComponentParameter(3, "Id", claim);
                builder.AddComponentParameter(4, "BackTo", "Expense claims");
                builder.AddComponentParameter(5, "OnBack", EventCallback.Factory.Create(this, () => { _openClaim = null; }));
                builder.AddComponentParameter(6, "OnOpen", EventCallback.Factory.Create<int>(this, (int id) => { _openClaim = id; }));
                builder.SetKey(claim);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "pay-grid");
            builder.AddAttribute(9, "style", _openClaim is null ? null : "display:none");
            builder.OpenComponent<DsDataGrid<PayLineDto>>(10);
            builder.AddComponentParameter(11, "StateKey", "payroll.run.expenses");
            builder.AddComponentParameter(12, "Columns", _lineColumns);
            builder.AddComponentParameter(13, "Rows", (IReadOnlyList<PayLineDto>)claims);
            builder.AddComponentParameter(14, "RowKey", (Func<PayLineDto, object>)LineKey);
            builder.AddComponentParameter(15, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(16, "OnRowClick", EventCallback.Factory.Create<PayLineDto>(this, OpenLine));
            builder.AddComponentParameter(17, "RowActions", (Func<PayLineDto, IReadOnlyList<GridMenuItem>>)LineActs);
            builder.AddComponentParameter(18, "RowMenu", (Func<PayLineDto, IReadOnlyList<GridMenuItem>>)LineActs);
            builder.AddComponentParameter(19, "SearchPlaceholder", "Search a staff member or a claim");
            builder.AddComponentParameter(20, "CountNoun", new GridCountNoun("expense claim", "expense claims"));
            // The note is worded for a closed run or an open one.
            builder.AddComponentParameter(21, "Note", State.Closed ? "The expense claims this run paid, from its file's lines." : "The expense claims in this run's pay lines: what the file pays. They are marked paid when the run ends.");
            builder.AddComponentParameter(22, "EmptyTitle", "No expense claims in this run");
            builder.AddComponentParameter(23, "EmptyNote", "No approved expense claim was waiting when the lines were made.");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }
        builder.OpenComponent<PayrollExpensesPane>(24);
        builder.AddComponentParameter(25, "ToBePaidOnly", true);
        builder.CloseComponent();
    };

    /// <summary>
    /// Generates through State, then tells the parent to read the run again.
    /// </summary>
    private async Task GenerateAsync()
    {
        await State.GenerateAsync(Api);
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Prefixes keep kinds apart when ids repeat. Example: a shift with ShiftId 7 is "S7", while a
    /// claim is "R" followed by its source and id. Any other kind is keyed by kind and staff, so
    /// one person's Cell and Mileage lines differ.
    /// </summary>
    private static object LineKey(PayLineDto l) => l.Kind switch
    {
        "Shift" => $"S{l.ShiftId}",
        "Reimbursement" => $"R{l.ExpenseSource}{l.ExpenseId}",
        "Arrears" => "A" + l.VisitKey,
        _ => $"{l.Kind}{l.StaffId}"
    };

    /// <summary>
    /// A shift carrying the zero-rated allowance is shown as salaried leave; other shifts say
    /// whether the code came from the service type or the shift type.
    /// </summary>
    private static string Source(PayLineDto l) => l.Kind switch
    {
        "Shift" when l.Allowance == "Zero-rated timesheet" => "Salaried — leave only",
        "Shift" => l.CodeFromServiceType ? "Service type" : "Shift type",
        "Cell" => "Phone plan",
        "Mileage" => "Approved km",
        "Reimbursement" => l.ExpenseSource == "Next" ? "Expense form" : "Expense form (the old system or the phone)",
        "Arrears" => "Shift approved late",
        _ => ""
    };

    /// <summary>
    /// Each kind is shown in its unit. Cell shows "1 unit" only for exactly 1. Money is rounded to
    /// 2 places, then cast to decimal for FundingText.Cents.
    /// </summary>
    private static string Total(PayLineDto l) => l.Kind switch
    {
        "Shift" => l.Total.ToString("0.##", Nz) + " h",
        "Cell" => l.Total != 1 ? l.Total.ToString("0", Nz) + " units" : "1 unit",
        "Mileage" => l.Total.ToString("0.#", Nz) + " km",
        "Reimbursement" or "Arrears" => FundingText.Cents((decimal)Math.Round(l.Total, 2)),
        _ => l.Total.ToString("0.##", Nz)
    };

    /// <summary>
    /// These words must match the Order in LineTiles. A zero-rated shift counts as Leave.
    /// </summary>
    private static string KindWord(PayLineDto l) => l.Kind switch
    {
        "Shift" => l.Allowance == "Zero-rated timesheet" ? "Leave" : "Work",
        "Cell" or "Mileage" => "Allowance",
        "Reimbursement" => "Expense claim",
        "Arrears" => "Pay arrears",
        _ => l.Kind
    };

    /// <summary>The claim a line opens, for claims made in this system.</summary>
    private static int? ClaimOf(PayLineDto l)
        => l.Kind == "Reimbursement" && l.ExpenseSource == "Next" ? l.ExpenseId : null;

    /// <summary>
    /// Only lines ClaimOf recognises set _openClaim; the grid then hides in its favour.
    /// </summary>
    private void OpenLine(PayLineDto l)
    {
        if (ClaimOf(l) is { } id)
        {
            _openClaim = id;
        }
    }

    /// <summary>
    /// Only claim lines get an action. StateHasChanged is called so the claim opens at once.
    /// </summary>
    private IReadOnlyList<GridMenuItem> LineActs(PayLineDto l)
    {
        if (ClaimOf(l) is not { } id) return [];
        return [new GridMenuItem("Open the claim", () => { _openClaim = id; StateHasChanged(); }, false, null)];
    }

    /// <summary>
    /// Four cases. Example: bank 7.5 and RatePhw 0 gives "bank 7.5 h". Both at 0 gives null, so no
    /// sub line shows.
    /// </summary>
    private static string? HolidayPart(PayLineDto l)
    {
        var bank = l.BankHours;
        var phw = l.RatePhw;
        if (bank == 0 && phw == 0) return null;
        if (bank == 0 && phw > 0) return "PH sleepover " + FundingText.Cents((decimal)phw);
        if (bank > 0 && phw == 0) return "bank " + bank.ToString("0.##", Nz) + " h";
        return "bank " + bank.ToString("0.##", Nz) + " h · PH sleepover " + FundingText.Cents((decimal)phw);
    }

    /// <summary>
    /// The Generate and Expenses grids share these columns, while each keeps its own StateKey.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<PayLineDto>> _lineColumns =
    [
        new()
        {
            // The date is shown as text but sorted on the date value.
            Key = "date",
            Label = "Date",
            Width = "110px",
            Mono = true,
            Noun = "date",
            Value = static l => l.Date.ToString("d MMM yy", Nz),
            SortValue = static l => l.Date,
            SortLabels = ("earliest first", "latest first"),
        },
        new()
        {
            Key = "name",
            FilterSection = "Who",
            Label = "Staff member",
            Width = "minmax(170px,1.1fr)",
            Filter = true,
            Groupable = true,
            Noun = "staff member",
            Value = static l => l.Name ?? "No claimant",
            Sub = static l => l.Irdno,
        },
        new()
        {
            Key = "factor",
            FilterSection = "Money",
            Label = "Factor",
            Width = "minmax(190px,1.2fr)",
            Filter = true,
            Groupable = true,
            Noun = "factor",
            Value = static l => !string.IsNullOrEmpty(l.Factor) ? l.Factor : l.PayrollCode ?? "",
            Sub = Source,
        },
        new()
        {
            Key = "kind",
            FilterSection = "What",
            Label = "Kind",
            Width = "130px",
            Filter = true,
            Groupable = true,
            Noun = "kind",
            Value = KindWord,
        },
        new()
        {
            Key = "total",
            Label = "Total",
            Width = "140px",
            Align = "end",
            Mono = true,
            Noun = "total",
            Value = Total,
            Sub = HolidayPart,
            SortValue = static l => l.Total,
            SortLabels = ("smallest first", "largest first"),
        },
        new()
        {
            Key = "allowance",
            FilterSection = "Money",
            Label = "Allowance code",
            Width = "170px",
            Filter = true,
            Tone = "muted",
            Noun = "allowance code",
            Value = static l => string.IsNullOrEmpty(l.Allowance) ? "—" : l.Allowance,
        },
    ];

    // ── Export and closing ───────────────────────────────────────────────────

    private RenderFragment ExportStep => new RenderFragment(RenderExportStep);

    /// <summary>The export step: what making the file does or why it cannot be made, the button that
    /// makes it (asking first where only an administrator's override would let it through), and
    /// once the run is closed, what closing did.</summary>
    private void RenderExportStep(RenderTreeBuilder builder)
    {
        // A closed run shows only what closing did, with no button.
        if (State.Closed)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pay-foot");
            builder.AddAttribute(2, "role", "status");
            builder.AddContent(3, ClosedWords);
            builder.CloseElement();
            return;
        }
        // Refused means nobody may make the file: no permission, a Gate, or open pay code rules.
        // Overriding means only the readiness rules stand. Example: with the run permission, no
        // Gate and no code rules, but 2 FileRules, the file is made only by an administrator who
        // confirms.
        var refused = !CanRun || Gate is not null || CodeRules.Count > 0;
        var overriding = !refused && FileRules.Count > 0;
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pay-foot");
        builder.OpenElement(6, "span");
        builder.AddContent(7, ExportNote);
        builder.CloseElement();
        // The second stage of an override: the administrator confirms or cancels.
        if (_confirmingOverride && overriding && IsAdministrator)
        {
            builder.OpenComponent<DsButtonPrimary>(8);
            builder.AddComponentParameter(9, "Label", "Make the file anyway");
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, () => MakeFileAsync(true)));
            builder.CloseComponent();
            builder.OpenComponent<DsButtonControl>(11);
            builder.AddComponentParameter(12, "Label", "Cancel");
            builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create(this, () => { _confirmingOverride = false; }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsButtonPrimary>(14);
            builder.AddComponentParameter(15, "Label", MadeBefore ? "Make the file again" : "Make the file");
            // Disabled when refused, or when the override is needed and the person is not an
            // administrator.
            builder.AddComponentParameter(16, "Disabled", refused || (overriding && !IsAdministrator));
            // When overriding, the first press only arms the confirm; otherwise it makes the file
            // with no override.
            builder.AddComponentParameter(17, "OnClick", overriding
                ? EventCallback.Factory.Create(this, () => { _confirmingOverride = true; })
                : EventCallback.Factory.Create(this, () => MakeFileAsync(false)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>Whether a file has been made for this fortnight, now or before.</summary>
    private bool MadeBefore => State.FileMade || State.Period?.FileMade is not null;

    /// <summary>Why the file cannot be made, or what making it does.</summary>
    private string ExportNote
    {
        // Checked in the same order as refused and overriding in RenderExportStep, so the note
        // gives the reason the button shows.
        get
        {
            if (!CanRun) return "Making the file needs the Run pay runs permission";
            if (Gate is { } gate) return gate;
            if (CodeRules.Count > 0) return "Put the pay codes right on Readiness first; nobody can make the file over them";
            if (FileRules.Count > 0 && !IsAdministrator) return "Clear readiness first; an administrator can make it anyway";
            return State.Period?.FileMade is not null
                ? "End pay run, above, once PaySauce has taken the file"
                : "Making it pays nobody: the file is imported into PaySauce";
        }
    }

    /// <summary>
    /// The confirm stays armed unless a file was made, so a failed override leaves Make the file
    /// anyway on screen.
    /// </summary>
    private async Task MakeFileAsync(bool overrideRules)
    {
        await State.MakeFileAsync(Api, Files, overrideRules);
        if (State.FileMade)
        {
            _confirmingOverride = false;
        }
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Example: 1 gives "1 cash-out" and 4 give "4 cash-outs".
    /// </summary>
    private static string CashOutCount(int n) => n == 1 ? "1 cash-out" : $"{n:N0} cash-outs";

    /// <summary>What closing the run did, or what it did when it closed.</summary>
    private string ClosedWords
    {
        // When State.Paid is set, this details what closing did: claims paid, cash-outs and late
        // shifts. Otherwise it gives a general sentence with the close time and who closed it. The
        // lock date prefers LockMovedTo.
        get
        {
            var lockDate = State.LockMovedTo ?? State.Period?.PayrollLockDate;
            var lockWords = lockDate is { } date ? date.ToString("d MMM yy h:mm:ss tt", Nz) : "not set";
            if (State.Paid is { } paid)
            {
                return $"Closed. {paid.NextPaid:N0} expense claims marked paid; {CashOutsClosedWords}{LateCarriedWords} the payroll lock date is now {lockWords}. A correction now is made in PaySauce.";
            }
            var when = State.ClosedAt is { } closedAt ? " " + closedAt.ToString("d MMM yy h:mm tt", Nz) : "";
            var by = State.Period?.FileMade?.ClosedBy is { } who ? " by " + who : "";
            return $"Closed{when}{by}. When it closed, its expense claims were marked paid and any leave cash-outs paid out. The payroll lock date is {lockWords}. A correction now is made in PaySauce.";
        }
    }

    /// <summary>
    /// Null and 0 give nothing; 1 is singular and more is plural. Each text ends in a semicolon to
    /// fit into ClosedWords.
    /// </summary>
    private string LateCarriedWords => State.LateCarried switch
    {
        null or 0 => "",
        1 => " 1 shift approved late and not ticked as keyed into PaySauce moved to the next run's list;",
        { } n => $" {n:N0} shifts approved late and not ticked as keyed into PaySauce moved to the next run's list;"
    };

    /// <summary>
    /// Ends in a semicolon, the same way, to fit into ClosedWords.
    /// </summary>
    private string CashOutsClosedWords => State.PaidCashOuts is { } paid
        ? CashOutCount(paid.Paid) + " of leave paid out, each off its balance and its form closed;"
        : "no leave cash-outs were waiting;";

    // ── Adjustments ──────────────────────────────────────────────────────────

    private RenderFragment AdjustmentsStep => builder =>
    {
        // Renders, in order: the load error, any cash-outs not paid out, a notice for cash-outs
        // that wait for the next run while the run is open, then the pay queries. Queries take the
        // run's cash-outs and whether they failed, CanClose to decide, and the Gate as the reason
        // deciding is off.
        if (State.CashOutsError is { } error)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The leave cash-outs did not load");
            builder.AddComponentParameter(2, "Message", error);
            builder.CloseComponent();
        }
        if (State.PaidCashOuts is { NotPaid.Count: > 0 } noted)
        {
            builder.OpenComponent<DsStateInlineError>(3);
            builder.AddComponentParameter(4, "Title", CashOutCount(noted.NotPaid.Count) + " not paid out");
            builder.AddComponentParameter(5, "Message", string.Join(" ", noted.NotPaid));
            builder.CloseComponent();
        }
        if (State.CashOutsForNextRun > 0 && !State.Closed)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "pay-foot");
            builder.AddAttribute(8, "role", "status");
            builder.AddMarkupContent(9, "<span aria-hidden=\"true\">↗</span>\n");
            builder.OpenElement(10, "span");
            builder.AddContent(11, $"{CashOutCount(State.CashOutsForNextRun)} approved after this run's file was made {(State.CashOutsForNextRun == 1 ? "waits" : "wait")} for the next run: key {(State.CashOutsForNextRun == 1 ? "it" : "them")} into PaySauce with that run, not this one.");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenComponent<PayrollPayQueries>(12);
        builder.AddComponentParameter(13, "Start", State.Start);
        builder.AddComponentParameter(14, "End", State.End);
        builder.AddComponentParameter(15, "CanDecide", CanClose);
        builder.AddComponentParameter(16, "DecideOff", Gate);
        builder.AddComponentParameter(17, "CashOuts", State.CashOutsOnRun);
        builder.AddComponentParameter(18, "CashOutsFailed", State.CashOutsError is not null);
        builder.CloseComponent();
    };
}
