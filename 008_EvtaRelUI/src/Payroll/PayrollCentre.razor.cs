/*
 * Lays out the payroll page at /payroll: a header with the run button, two confirm dialogs for
 * locking the fortnight and ending the run, outcome lines, a tab strip, and a body holding one
 * pane per tab. On start it reads the user's permissions to set its flags and the allowed tabs,
 * picks the starting tab from the query, then loads the fortnight, the runs, the cash-outs and the
 * pay changes into the one PayRunState shared with the run and readiness panes. A pane is built
 * only once its tab has been visited, and is then hidden with display:none rather than removed, so
 * it keeps what it read. A pay run moves from not locked, to locked (LockAndOpenAsync), to file
 * made, to closed (EndRunAsync), which reloads the state onto the next fortnight. Panes report
 * their list counts back through CountChanged, and those counts become the tab strip's badges.
 */
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Payroll;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Linq;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Implements IDisposable so that the freshness registration made in OnInitializedAsync is released
/// when the page is torn down.
/// </summary>
[Layout(typeof(AppLayout))]
[Route("/payroll")]
public class PayrollCentre : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only to pass to NavigationTracker.TabShown in SetTab.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Checked at the start of OpenInitializedAsync: with no UserAccountId the page navigates to
    /// "/" before any permission read or load.
    /// </summary>
    [Inject] private AuthFlow Auth { get; set; } = default!;

    /// <summary>
    /// The default "run" is replaced at start by a valid tab query, or by the first allowed tab
    /// when "run" is not allowed.
    /// </summary>
    private string _tab = "run";

    /// <summary>
    /// Starts as the full tab list and is narrowed by permissions at start; if the permission read
    /// throws, the full list stays.
    /// </summary>
    private IReadOnlyList<PayrollShape.Tab> _tabs = PayrollShape.Tabs;
    /// <summary>
    /// Both start true and are only lowered by a successful permission read, so a failed read
    /// leaves them true.
    /// </summary>
    private bool _viewsPayroll = true;
    private bool _confirmsTerminations = true;

    /// <summary>
    /// These start false and are only raised by a successful permission read, so a failed read
    /// leaves locking, closing and editing switched off.
    /// </summary>
    private bool _canRun;
    private bool _canClose;
    private bool _isAdministrator;

    /// <summary>
    /// Tooltip for End pay run, used only while EndRefusal is null; otherwise the refusal text is
    /// shown.
    /// </summary>
    private const string EndTitle = "Once PaySauce has taken the file: marks the file's expense claims paid, pays off the leave cash-outs and moves the payroll lock date, then opens the next fortnight's run. Asks first.";

    /// <summary>Every tab this has been on keeps what it read, and its place in it.</summary>
    private readonly HashSet<string> _visited = new();

    /// <summary>A group's count, from the pane that knows it. Null until its pane has counted,
    /// so its group shows no count.</summary>
    private readonly Dictionary<string, int?> _counts = new();

    /// <summary>
    /// InRun is true only while this is set and the tab is "run"; LeaveRun clears it for the All
    /// pay runs view, and OpenRun sets it again.
    /// </summary>
    private bool _runOpen = true;

    /// <summary>The fortnight being worked, and what this page has read about it.</summary>
    private readonly PayRunState _run = new();
    /// <summary>
    /// The run pane's current step; OpenRun always resets it to "period".
    /// </summary>
    private string _step = "period";

    /// <summary>
    /// Honoured only at start, and only when it names one of the allowed tabs.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }

    /// <summary>The staff member to open on, carried with the tab.</summary>
    [SupplyParameterFromQuery(Name = "staff")] public int? StaffQuery { get; set; }

    /// <summary>The fortnight to work, carried with the tab.</summary>
    [SupplyParameterFromQuery(Name = "fortnight")] public string? FortnightQuery { get; set; }

    private string _periodLabel => _run.Label;

    /// <summary>
    /// False on every other tab, even while a run is open, so the back button, title and meta line
    /// follow the tab.
    /// </summary>
    private bool InRun => _tab is "run" && _runOpen;
    private string PageTitle => InRun ? "Pay run" : "Payroll";

    /// <summary>
    /// The sequence numbers are fixed literals, as Blazor's render-tree diffing needs; each element
    /// or parameter keeps its own number across renders, including inside the conditional branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "payroll");
        builder.AddComponentParameter(4, "Title", PageTitle);
        // The back button is rendered only while a run is being worked.
        builder.AddComponentParameter(5, "Lead", (RenderFragment)(lead =>
        {
            if (InRun)
            {
                lead.OpenElement(6, "button");
                lead.AddAttribute(7, "type", "button");
                lead.AddAttribute(8, "class", "pay-back");
                lead.AddAttribute(9, "title", "Every pay run, the ended ones too (Alt+←)");
                // LeaveRun only clears _runOpen; the tab stays "run", so the run pane is shown
                // with InRun false.
                lead.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LeaveRun));
                lead.AddMarkupContent(11, "<span aria-hidden=\"true\">‹</span> All pay runs");
                lead.CloseElement();
            }
        }));
        builder.AddComponentParameter(12, "TitleExtra", (RenderFragment)(extra =>
        {
            extra.OpenComponent<PayrollAbout>(13);
            extra.AddComponentParameter(14, "Tab", _tab);
            extra.AddComponentParameter(15, "InRun", InRun);
            extra.CloseComponent();
        }));
        builder.AddComponentParameter(16, "MetaContent", (RenderFragment)(meta =>
        {
            meta.OpenElement(17, "span");
            meta.AddAttribute(18, "data-tour", "payroll-meta");
            meta.AddContent(19, MetaLine);
            meta.CloseElement();
        }));
        // The export menu is always shown; a run button is added only when ShowsRunButton holds.
        builder.AddComponentParameter(20, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<DsExportMenu>(21);
            actions.CloseComponent();
            if (ShowsRunButton)
            {
                // GoTo is chosen when the fortnight on show is not the open run, or when the run
                // tab is showing the runs list; otherwise the button ends the run.
                if (RunButton == RunAct.GoTo)
                {
                    actions.OpenComponent<DsButtonPrimary>(22);
                    actions.AddComponentParameter(23, "Label", "Open pay run");
                    actions.AddComponentParameter(24, "Size", "band");
                    actions.AddComponentParameter(25, "Title", "Goes to the pay run that is open, " + _run.Period?.OpenLabel + ": the fortnight after the last run ended.");
                    actions.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, GoToOpenRunAsync));
                    actions.AddComponentParameter(27, "data-tour", "payroll-new-run");
                    actions.CloseComponent();
                }
                else
                {
                    actions.OpenComponent<DsButtonPrimary>(28);
                    actions.AddComponentParameter(29, "Label", "End pay run");
                    actions.AddComponentParameter(30, "Size", "band");
                    actions.AddComponentParameter(31, "Title", EndRefusal ?? EndTitle);
                    // Disabled while any EndRefusal applies or while the close is in progress;
                    // Busy shows the progress.
                    actions.AddComponentParameter(32, "Disabled", EndRefusal != null || _run.Closing);
                    actions.AddComponentParameter(33, "Busy", _run.Closing);
                    // The click only opens the confirm below; the run ends from its OnConfirm.
                    actions.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create(this, () => _confirmingEnd = true));
                    actions.AddComponentParameter(35, "data-tour", "payroll-new-run");
                    actions.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();

        // Opened by NewRun when the fortnight still needs locking; the text comes from LockTitle
        // and LockWords.
        builder.OpenComponent<DsConfirm>(36);
        builder.AddComponentParameter(37, "Open", _confirmingLock);
        builder.AddComponentParameter(38, "Title", LockTitle);
        builder.AddComponentParameter(39, "Body", LockWords);
        builder.AddComponentParameter(40, "ConfirmLabel", "Lock the fortnight");
        // The same three conditions are checked again at the top of LockAndOpenAsync, so a confirm
        // that slips through does nothing.
        builder.AddComponentParameter(41, "ConfirmDisabled", _locking || !_canClose || TooEarlyToLock);
        builder.AddComponentParameter(42, "Danger", true);
        builder.AddComponentParameter(43, "OnConfirm", EventCallback.Factory.Create(this, LockAndOpenAsync));
        builder.AddComponentParameter(44, "OnCancel", EventCallback.Factory.Create(this, () => _confirmingLock = false));
        builder.CloseComponent();

        // Set only by the catch in LockAndOpenAsync and cleared by NewRun.
        if (_lockError is string lockError)
        {
            builder.OpenComponent<DsStateInlineError>(45);
            builder.AddComponentParameter(46, "Title", "The fortnight was not locked, so the run did not start");
            builder.AddComponentParameter(47, "Message", lockError);
            builder.CloseComponent();
        }

        builder.OpenComponent<DsConfirm>(48);
        builder.AddComponentParameter(49, "Open", _confirmingEnd);
        builder.AddComponentParameter(50, "Title", "End the pay run for " + _periodLabel);
        builder.AddComponentParameter(51, "Body", EndWords);
        builder.AddComponentParameter(52, "ConfirmLabel", "End pay run");
        // Same conditions as the header button's Disabled, checked again here because the state
        // can change while the dialog is open.
        builder.AddComponentParameter(53, "ConfirmDisabled", _run.Closing || EndRefusal != null);
        builder.AddComponentParameter(54, "OnConfirm", EventCallback.Factory.Create(this, EndRunAsync));
        builder.AddComponentParameter(55, "OnCancel", EventCallback.Factory.Create(this, () => _confirmingEnd = false));
        builder.CloseComponent();

        // The close error is held in the shared run state rather than on the page.
        if (_run.CloseError is string closeError)
        {
            builder.OpenComponent<DsStateInlineError>(56);
            builder.AddComponentParameter(57, "Title", "The pay run did not end");
            builder.AddComponentParameter(58, "Message", closeError);
            builder.CloseComponent();
        }

        // Success line written by EndRunAsync; NewRun, EndRunAsync and GoToOpenRunAsync clear it.
        if (_ended is string ended)
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "pay-foot");
            builder.AddAttribute(61, "role", "status");
            builder.AddMarkupContent(62, "<span aria-hidden=\"true\">✓</span>");
            builder.OpenElement(63, "span");
            builder.AddContent(64, ended);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "centre-strip");
        // Tab changes go through SetTab, which records the visit so the pane below is built and
        // then kept.
        builder.OpenComponent<DsTabBar>(67);
        builder.AddComponentParameter(68, "Label", "Payroll centre");
        builder.AddComponentParameter(69, "Tabs", StripTabs);
        builder.AddComponentParameter(70, "Value", _tab);
        builder.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
        builder.AddComponentParameter(72, "Tour", "payroll-tabs");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "centre-body");

        // Each pane follows the same pattern: it is built on the first visit to its tab, then
        // hidden with Show's display:none rather than removed, so leaving and coming back keeps
        // its data and scroll place.
        if (_visited.Contains("readiness"))
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "centre-pane");
            builder.AddAttribute(77, "style", "display:" + Show("readiness"));
            builder.OpenComponent<PayrollReadinessPane>(78);
            // The readiness pane gets the same PayRunState instance as the run pane, so both read
            // one set of loaded data.
            builder.AddComponentParameter(79, "State", _run);
            builder.AddComponentParameter(80, "OnTab", EventCallback.Factory.Create<string>(this, SetTab));
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (_visited.Contains("expenses"))
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "centre-pane");
            builder.AddAttribute(83, "style", "display:" + Show("expenses"));
            builder.OpenComponent<PayrollExpensesPane>(84);
            // The expenses pane reports its count into the "expenses" badge through OnCount.
            builder.AddComponentParameter(85, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnCount("expenses", c)));
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (_visited.Contains("run"))
        {
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "centre-pane");
            builder.AddAttribute(88, "style", "display:" + Show("run"));
            // Everything the run pane shows about the stage, the gate and the lock is worked out
            // here from _run and the permission flags.
            builder.OpenComponent<PayrollRunPane>(89);
            builder.AddComponentParameter(90, "Step", _step);
            builder.AddComponentParameter(91, "InRun", InRun);
            builder.AddComponentParameter(92, "State", _run);
            builder.AddComponentParameter(93, "CanRun", _canRun);
            builder.AddComponentParameter(94, "CanClose", _canClose);
            builder.AddComponentParameter(95, "Gate", Gate);
            builder.AddComponentParameter(96, "LockNeeded", LockNeeded);
            builder.AddComponentParameter(97, "LockRefusal", LockRefusal);
            builder.AddComponentParameter(98, "OnLock", EventCallback.Factory.Create(this, NewRun));
            builder.AddComponentParameter(99, "RunStage", RunStatus);
            builder.AddComponentParameter(100, "RunStageTone", RunTone);
            builder.AddComponentParameter(101, "RunCaption", RunCaption);
            builder.AddComponentParameter(102, "RunNext", RunNext);
            builder.AddComponentParameter(103, "IsAdministrator", _isAdministrator);
            // The pane changes the shared _run itself, so the page only needs to redraw.
            builder.AddComponentParameter(104, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
            builder.AddComponentParameter(105, "OnReadiness", EventCallback.Factory.Create(this, () => SetTab("readiness")));
            builder.AddComponentParameter(106, "OnComparison", EventCallback.Factory.Create(this, () => SetTab("compare")));
            builder.AddComponentParameter(107, "OnOpenRun", EventCallback.Factory.Create<DateTime>(this, OpenRunForAsync));
            builder.AddComponentParameter(108, "OnStepChanged", EventCallback.Factory.Create<string>(this, SetStep));
            builder.AddComponentParameter(109, "OnTab", EventCallback.Factory.Create<string>(this, SetTab));
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (_visited.Contains("changes"))
        {
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "centre-pane");
            builder.AddAttribute(112, "style", "display:" + Show("changes"));
            // The segment switch appears only when the user has more than one changes list.
            if (ChangesViews.Count > 1)
            {
                builder.OpenComponent<DsKindStrip>(113);
                builder.AddComponentParameter(114, "AriaLabel", "Pay changes");
                builder.AddComponentParameter(115, "Segments", ChangesViews);
                builder.AddComponentParameter(116, "Value", _changesView);
                builder.AddComponentParameter(117, "ValueChanged", EventCallback.Factory.Create<string>(this, k => _changesView = k));
                builder.CloseComponent();
            }
            if (_viewsPayroll)
            {
                builder.OpenElement(118, "div");
                // "contents" keeps the wrapper div out of layout when shown; "none" hides it while
                // keeping the pane alive.
                builder.AddAttribute(119, "style", "display:" + (ChangesView == ChangesDetails ? "contents" : "none"));
                builder.OpenComponent<PayrollDetailChangesPane>(120);
                builder.AddComponentParameter(121, "CanTick", _canRun);
                // Passes only the details count by name; the other parameters keep their -1
                // default, which OnChangesCount reads as "not reported here".
                builder.AddComponentParameter(122, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnChangesCount(details: c)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_confirmsTerminations)
            {
                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "style", "display:" + (ChangesView == ChangesTerminations ? "contents" : "none"));
                builder.OpenComponent<PayrollChangesPane>(125);
                builder.AddComponentParameter(126, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnChangesCount(terminations: c)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_viewsPayroll)
            {
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "style", "display:" + (ChangesView == "cashouts" ? "contents" : "none"));
                builder.OpenComponent<PayrollCashOutsPane>(129);
                builder.AddComponentParameter(130, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnChangesCount(cashOuts: c)));
                // The key flips when the paid cash-outs go to or from null, so Blazor discards the
                // pane and builds a new one that reads afresh, for example after a run end pays
                // cash-outs off.
                builder.SetKey(_run.PaidCashOuts is null);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "style", "display:" + (ChangesView == "inadvance" ? "contents" : "none"));
                builder.OpenComponent<PayrollLeaveInAdvancePane>(133);
                builder.AddComponentParameter(134, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnChangesCount(inAdvance: c)));
                // Keyed on the leave processing time, with DateTime.MinValue when none, so a new
                // processing time rebuilds the pane.
                builder.SetKey(_run.LeaveProcessedAt ?? DateTime.MinValue);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        if (_visited.Contains("newstaff"))
        {
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "centre-pane");
            builder.AddAttribute(137, "style", "display:" + Show("newstaff"));
            builder.OpenComponent<PayrollNewStaffPane>(138);
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (_visited.Contains("balances"))
        {
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "centre-pane");
            builder.AddAttribute(141, "style", "display:" + Show("balances"));
            builder.OpenComponent<PayrollLeaveBalancesPane>(142);
            // The staff query is passed as given; the pane decides what to open with it.
            builder.AddComponentParameter(143, "OpenStaffId", StaffQuery);
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (_visited.Contains("locking"))
        {
            builder.OpenElement(144, "div");
            builder.AddAttribute(145, "class", "centre-pane");
            builder.AddAttribute(146, "style", "display:" + Show("locking"));
            builder.OpenComponent<PayrollLockingPane>(147);
            builder.AddComponentParameter(148, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnCount("locking", c)));
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (_visited.Contains("holidays"))
        {
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "centre-pane");
            builder.AddAttribute(151, "style", "display:" + Show("holidays"));
            builder.OpenComponent<PayrollHolidaysPane>(152);
            builder.AddComponentParameter(153, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnCount("holidays", c)));
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (_visited.Contains("compare"))
        {
            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "centre-pane");
            builder.AddAttribute(156, "style", "display:" + Show("compare"));
            builder.OpenComponent<PayrollComparisonPane>(157);
            // Null until the fortnight has been read.
            builder.AddComponentParameter(158, "Start", _run.Period?.Fortnight.Start);
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (_visited.Contains("rates"))
        {
            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "centre-pane");
            builder.AddAttribute(161, "style", "display:" + Show("rates"));
            builder.OpenComponent<PayrollPayRatesPane>(162);
            // Editing rates uses the same PAYROLL_RUN right as running payroll.
            builder.AddComponentParameter(163, "CanChange", _canRun);
            builder.AddComponentParameter(164, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnCount("rates", c)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The checks run in order: Closed wins, then File made, then the lock state. For example, a
    /// locked fortnight with no file reads "Locked".
    /// </summary>
    private string RunStatus => !_run.Closed
        ? !_run.FileOnRecord
            ? FortnightLocked ? "Locked" : "Not locked"
            : "File made"
        : "Closed";

    private string? RunCaption
    {
        get
        {
            if (_run.Period is not { } period) return null;
            if (_run.ClosedAt is DateTime ended)
                return $"Ended {ended.ToString("ddd d MMM", NzCulture.Nz)} · opened from All pay runs";
            return IsOpenRun
                ? $"The open pay run · pay day {period.Fortnight.PayDay.ToString("ddd d MMM", NzCulture.Nz)}"
                : $"Not the open pay run · the open run is {period.OpenLabel}";
        }
    }

    /// <summary>Who made the file on record, where the fortnight has one.</summary>
    private string? FileMadeWords
    {
        get
        {
            // The file record is preferred because it can name who made the file; " by" is added
            // only when MadeBy is non-empty. FileMadeAt alone gives only the date.
            if (_run.Period?.FileMade is PayRunRecordDto record)
                return "File made "
                       + record.MadeAt.ToString("ddd d MMM", NzCulture.Nz)
                       + (string.IsNullOrEmpty(record.MadeBy) ? "" : " by " + record.MadeBy);
            if (_run.FileMadeAt is DateTime made)
                return "File made " + made.ToString("ddd d MMM", NzCulture.Nz);
            return null;
        }
    }

    /// <summary>
    /// Returns the next action for the run's stage: closed, then file made, then for the open run
    /// the lock or export step. A fortnight other than the open one is read only.
    /// </summary>
    private string? RunNext
    {
        get
        {
            if (_run.Period is not { } period) return null;
            if (_run.Closed) return FileMadeWords ?? "Ended";
            if (_run.FileOnRecord) return (FileMadeWords ?? "File made") + " · End pay run once PaySauce has it";
            return IsOpenRun
                ? FortnightLocked ? "Make the file on the Export step" : TooEarlyToLock
                    ? "It can be locked once " + period.Fortnight.End.ToString("ddd d MMM", NzCulture.Nz) + " has passed"
                    : "Lock it on Period to start the file"
                : "Read only: only the open run is worked";
        }
    }

    /// <summary>
    /// Open with no file: "info" when locked, "warn" when not; file made but not closed: "warn";
    /// closed: "good".
    /// </summary>
    private string RunTone => !_run.Closed && !_run.FileOnRecord ? FortnightLocked ? "info" : "warn"
        : !_run.Closed ? "warn" : "good";

    /// <summary>
    /// Null with no period, so MetaLine's "Blocking &gt; 0" is then false.
    /// </summary>
    private int? Blocking => _run.Period is { } countable ? PayRunReadiness.NativeBlocking(countable) : null;

    /// <summary>
    /// Adds the items that hold the file back to holiday shifts on the ordinary type and late
    /// approvals; for example 2 + 1 + 3 gives 6. It is 0 with no period.
    /// </summary>
    private int Outstanding => _run.Period is { } period
        ? PayRunReadiness.NativeBlocking(period) + period.HolidayShiftsOnOrdinaryType + period.ApprovedLate
        : 0;

    /// <summary>
    /// Shown only to payroll viewers, only once an open start is known, and only on the run or
    /// readiness tab.
    /// </summary>
    private bool ShowsRunButton => _viewsPayroll
        && _run.Period?.OpenStart != null
        && _tab is "run" or "readiness";

    /// <summary>Whether the fortnight being worked is the open one.</summary>
    private bool IsOpenRun
        => _run.Period is { OpenStart: { } open, Fortnight: var fortnight } && open == fortnight.Start;

    /// <summary>
    /// A run counts as started once the fortnight is locked or a file is on record.
    /// </summary>
    private bool Started => FortnightLocked || _run.FileOnRecord;

    /// <summary>
    /// On readiness the run is ended from the header whenever the open run is on show; on the run
    /// tab it is ended only while the run itself is open, not from the list.
    /// </summary>
    private RunAct RunButton =>
        IsOpenRun && (_tab is not "run" || _runOpen) ? RunAct.End : RunAct.GoTo;

    /// <summary>Whether Period step has anything to do at all.</summary>
    private bool LockNeeded => IsOpenRun && !Started && !_run.Closed;

    /// <summary>Why the run's Lock the fortnight step cannot be taken: still running, its rights,
    /// or nothing.</summary>
    private string? LockRefusal => TooEarlyToLock
        ? _periodLabel + " is still running: it can be locked once its last day has passed."
        : _canClose ? null : "Locking the fortnight needs the Close pay runs permission.";

    /// <summary>Ending the run needs the fortnight to have been locked and the file made on it.</summary>
    private string? EndRefusal
    {
        // The refusals are checked in order, and the first one found is shown: permission, lock,
        // file, the state's close refusal, then its pay-changes refusal. Null means the run can be
        // ended.
        get
        {
            if (!_canClose) return "Ending the run needs the Close pay runs permission.";
            if (!Started) return "Lock the fortnight on the Period step first, then make the PaySauce file.";
            if (!_run.FileOnRecord) return "Make the PaySauce file on the Export step first: ending the run marks paid the expense claims the file carried.";
            if (_run.CloseRefusal is string refusal) return refusal;
            return _run.PayChangesRefusal;
        }
    }

    /// <summary>How many expense claims the run's file carries, for the words before you end it.</summary>
    private int EndClaims => _run.Lines?.ReimbursementLines ?? 0;

    /// <summary>
    /// Empty when no period is read; otherwise the confirm text for ending the run, built from the
    /// claim count and the lock state.
    /// </summary>
    private string EndWords
    {
        get
        {
            if (_run.Period is not { } p) return "";
            // N0 formatting and "claim" versus "claims" track the count, so 1 gives "1 expense
            // claim" and 12 gives "12 expense claims".
            string claims = $"Ending marks {EndClaims:N0} expense {(EndClaims == 1 ? "claim" : "claims")} on this run's file paid with today's date"
                + " and pays off the approved leave cash-outs. ";
            // FortnightLocked is true only when PayrollLockDate has a value, which the ! here
            // relies on.
            string lockLine = FortnightLocked
                ? $"The payroll lock date already covers this pay period, so it stays at {p.PayrollLockDate!.Value.ToString("d MMM yy", NzCulture.Nz)}. "
                : $"The payroll lock date moves to {p.Fortnight.End.ToString("d MMM yy", NzCulture.Nz)} 11:59:59 pm. ";
            return claims + lockLine
                + "The run then reads Closed, and the next fortnight's run opens."
                + " A correction after this is made in PaySauce.";
        }
    }

    /// <summary>
    /// Null means nothing blocks the work: no period, a closed run, or an open run already started.
    /// </summary>
    private string? Gate
    {
        get
        {
            if (_run.Period is not { } period || _run.Closed) return null;
            if (!IsOpenRun)
                return "This is not the open pay run. The open run is " + period.OpenLabel
                       + ": a fortnight's run opens when the one before it ends.";
            return Started ? null
                : TooEarlyToLock
                    ? _periodLabel + " runs until " + period.Fortnight.End.ToString("ddd d MMM", NzCulture.Nz)
                      + ". Once its last day has passed, Lock the fortnight on the Period step starts the run."
                    : "Lock the fortnight on the Period step first: it is step one, and starts the run.";
        }
    }

    /// <summary>
    /// Off the run, readiness with a period shows a summary of what is outstanding. For example,
    /// Outstanding 6 and Blocking 2 gives "label: 6 to look at before the run · 2 hold the file
    /// back". Other tabs take their line from PayrollShape.
    /// </summary>
    private string MetaLine => !InRun
        ? _tab != "readiness" || _run.Period is null ? PayrollShape.MetaLine(_tab, Blocking, _periodLabel)
            : Outstanding == 0 ? _periodLabel + " is clear to run"
            : Blocking > 0 ? _periodLabel + ": " + Outstanding + " to look at before the run · "
              + Blocking + " hold the file back"
            : _periodLabel + ": " + Outstanding + " to look at before the run · none of them holds it back"
        : _run.Period is not null ? "The PaySauce file for the fortnight · the approved shifts, as Variance review pays them · Raldalio does not work out the pay: PaySauce does"
            : _run.PeriodError is not null ? "The PaySauce file for the fortnight" : "Reading the fortnight";

    /// <summary>
    /// Used for the display value of each pane wrapper: only the active tab's pane is "flex".
    /// </summary>
    private string Show(string key) => _tab == key ? "flex" : "none";

    /// <summary>
    /// A badge is shown only when a count has been reported and is an int; a null or missing count
    /// gives no badge.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> StripTabs =>
        _tabs
            .Select(t => new DsTabBar.Tab(
                t.Key,
                t.Label,
                _counts.TryGetValue(t.Key, out var count) && count is int n ? n.ToString() : null,
                Glyph: t.Glyph))
            .ToList();

    /// <summary>Re-reads the fortnight shown, and redoes the file where one was generated but
    /// not yet made.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Created once in OnInitializedAsync when a FreshnessTracker cascades in; it stays null
    /// otherwise.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// The freshness refresh re-reads the same fortnight rather than the current one. Cash-outs are
    /// loaded only if none are held yet, and the file is regenerated only when it was generated but
    /// not yet made.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        if (!_viewsPayroll) return;
        await _run.LoadPeriodAsync(Api, _run.Period?.Fortnight.Start);
        await _run.LoadRunsAsync(Api);
        if (_run.PaidCashOuts is null) await _run.LoadCashOutsAsync(Api);
        await _run.LoadPayChangesAsync(Api);
        if (_run.Generated && !_run.FileMade) await _run.GenerateAsync(Api);
        // The source is told the data is loaded only when a period was read.
        if (_run.Period is not null) _freshnessSource?.Loaded();
        // InvokeAsync is used because the refresh can be triggered from outside the component's
        // render context.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnInitializedAsync()
    {
        // ??= keeps a second initialisation from registering a second refresh.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        if (Auth.UserAccountId is null) { Nav.NavigateTo("/"); return; }

        // A failed permission read is swallowed, and the defaults set on the fields stand.
        try
        {
            UserPermissionsDto perms = await Api.GetCurrentUserPermissionsAsync();
            bool admin = perms.IsAdministrator;
            _canRun = admin || perms.HasPermission("PAYROLL_RUN");
            _canClose = admin || perms.HasPermission("PAYROLL_CLOSE");
            _isAdministrator = admin;
            _viewsPayroll = admin || perms.HasPermission("PAYROLL_VIEW_ALL");
            _confirmsTerminations = admin || perms.HasPermission("PAYROLL_CONFIRM_TERMINATIONS");
            // The shared state is told whether to read terminations, matching the permission that
            // shows that list.
            _run.ReadsTerminations = _confirmsTerminations;
            _tabs = PayrollShape.TabsFor(_viewsPayroll,
                perms.HasPermission("PAYROLL_VIEW_EXPENSES"),
                admin || perms.HasPermission("FORMS_SEND_OUTSIDE"),
                _confirmsTerminations,
                Raldalio.Client.Modules.ModuleSurfaces.SetOf(perms));
        }
        catch { /* never block on this */ }

        // A tab query is used only when it names an allowed tab. Otherwise the current tab is kept
        // if it is allowed, else the first allowed tab is chosen. For example, ?tab=rates for a
        // user without that tab leaves "run" when "run" is allowed.
        if (TabQuery is { Length: > 0 } wanted && _tabs.Any(t => t.Key == wanted)) _tab = wanted;
        else if (_tabs.All(t => t.Key != _tab) && _tabs.Count > 0) _tab = _tabs[0].Key;
        // The starting tab is marked visited so its pane is built on the first render.
        _visited.Add(_tab);

        // Users without payroll view load nothing more; their tabs load their own data.
        if (!_viewsPayroll) return;

        // The three reads run in parallel. The fortnight query must be yyyy-MM-dd in the invariant
        // culture; a missing or unparseable value passes null, and ShownAsync redraws while the
        // period read progresses.
        await Task.WhenAll(
            _run.LoadPeriodAsync(Api, DateTime.TryParseExact(FortnightQuery, "yyyy-MM-dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var start) ? start : null,
                ShownAsync),
            _run.LoadRunsAsync(Api),
            _run.LoadCashOutsAsync(Api));
        // Pay changes are read only after the parallel loads have finished.
        await _run.LoadPayChangesAsync(Api);
        if (_run.Period is not null) _freshnessSource?.Loaded();
    }

    /// <summary>
    /// The tracker is called before _tab changes, so it receives both the old tab and the new one.
    /// </summary>
    private void SetTab(string key)
    {
        NavigationTracker.TabShown(Provider, "/payroll", _tab, key);
        _tab = key;
        _visited.Add(key);
        if (key == "run" && _viewsPayroll)
        {
            // Entering the run tab re-reads pay changes in the background and redraws when done;
            // the task is discarded, so SetTab returns at once.
            _ = InvokeAsync(async () =>
            {
                await _run.LoadPayChangesAsync(Api);
                StateHasChanged();
            });
        }
    }

    private void SetStep(string key) => _step = key;

    /// <summary>
    /// Locked when the lock date's day is on or after the fortnight's last day; times of day are
    /// ignored.
    /// </summary>
    private bool FortnightLocked =>
        _run.Period is { PayrollLockDate: DateTime lockDate } countable && lockDate.Date >= countable.Fortnight.End.Date;

    /// <summary>The fortnight's own last day has not passed yet.</summary>
    private bool TooEarlyToLock => !FortnightLocked
                                   && _run.Period is { } countable
                                   && LockingRules.StillRunning(countable.Fortnight.End, NzClock.Today);

    /// <summary>
    /// The dialog title changes to say the fortnight is still running when it cannot be locked yet.
    /// </summary>
    private string LockTitle => TooEarlyToLock ? _periodLabel + " is still running" : "Lock " + _periodLabel;

    /// <summary>Asks before the lock is taken; a fortnight already locked opens the run straight away.</summary>
    private void NewRun()
    {
        // Earlier lock errors and end messages are cleared before any new attempt.
        _lockError = null;
        _ended = null;
        // With no period or an already locked fortnight there is nothing to confirm, so the run
        // opens at once.
        if (_run.Period is null || FortnightLocked) OpenRun();
        else _confirmingLock = true;
    }

    /// <summary>
    /// Together these drive the two confirm dialogs and the messages after them; see
    /// LockAndOpenAsync and EndRunAsync.
    /// </summary>
    private bool _confirmingLock;
    private bool _confirmingEnd;
    private string? _ended;
    private bool _locking;
    private string? _lockError;

    /// <summary>
    /// Empty with no period. Too early and no permission each return their own short text.
    /// Otherwise the text explains the lock, with a count of shifts still awaiting review when
    /// there are any.
    /// </summary>
    private string LockWords
    {
        get
        {
            if (_run.Period is not { } p) return "";
            if (TooEarlyToLock) return _periodLabel + " has not ended yet, so it cannot be locked. It can be locked once its last day has passed.";
            if (!_canClose) return "Locking " + _periodLabel + " needs the Close pay runs permission. Ask someone who has it to lock it.";
            return $"Locking moves the payroll lock date to {p.Fortnight.End.ToString("ddd d MMM yyyy", NzCulture.Nz)}. "
                + "From then nobody can change the fortnight's shifts on the roster except as a change in the closed pay period, with a reason, and Variance review can no longer approve them into this pay: anything decided afterwards is paid late, in the next run. "
                + (p.AcceptedNotLocked > 0
                    ? $"{p.AcceptedNotLocked:N0} {(p.AcceptedNotLocked == 1 ? "shift is" : "shifts are")} still awaiting review; approve {(p.AcceptedNotLocked == 1 ? "it" : "them")} in Variance review first to pay {(p.AcceptedNotLocked == 1 ? "it" : "them")} in this run. "
                    : "")
                + "The lock date is never moved back.";
        }
    }

    /// <summary>Moves the payroll lock date to the fortnight's end, and opens the run on this
    /// fortnight.</summary>
    private async Task LockAndOpenAsync()
    {
        // The guard repeats the dialog's disabled conditions, so a call without period, right or
        // timing returns without setting _locking.
        if (_run.Period is not { } p || !_canClose || TooEarlyToLock) return;
        _locking = true;
        try
        {
            // The lock date is set to the fortnight's end date, and the period is then re-read so
            // FortnightLocked and Started see the new lock.
            await Api.SetPayrollLockDateAsync(p.Fortnight.End.Date);
            await _run.LoadPeriodAsync(Api, p.Fortnight.Start);
            // The dialog closes before OpenRun so the run opens without it.
            _confirmingLock = false;
            OpenRun();
        }
        catch (Exception ex)
        {
            // On failure the dialog also closes and the run is not opened; the message shows in
            // the inline error.
            _confirmingLock = false;
            _lockError = ex.ToUserMessage();
        }
        finally
        {
            _locking = false;
        }
    }

    /// <summary>Ends the run, reads the next fortnight afresh and says what ending it paid off.</summary>
    private async Task EndRunAsync()
    {
        // The label is captured before the reload because _periodLabel follows the fortnight,
        // which becomes the next one after the run ends.
        _ended = null;
        string label = _periodLabel;
        await _run.CloseAsync(Api);
        _confirmingEnd = false;
        // A close that did not succeed leaves its error in _run.CloseError and stops here, with no
        // reload.
        if (!_run.Closed) return;

        // These paid counts are read before the reloads below; any count not set is taken as 0.
        int paid = _run.Paid?.NextPaid ?? 0;
        int cashOuts = _run.PaidCashOuts?.Paid ?? 0;
        int carried = _run.LateCarried ?? 0;

        // The run reads fresh: a new fortnight, with the file not yet made and nothing locked.
        await _run.LoadPeriodAsync(Api);
        await _run.LoadRunsAsync(Api);
        await _run.LoadCashOutsAsync(Api);
        await _run.LoadPayChangesAsync(Api);

        // The cash-out and late-shift clauses are added only for counts above 0; the closing
        // sentence names the newly loaded fortnight.
        _ended = $"The pay run for {label} ended: {paid:N0} expense {(paid == 1 ? "claim" : "claims")} marked paid"
                 + (cashOuts > 0 ? $", {cashOuts:N0} leave {(cashOuts == 1 ? "cash-out" : "cash-outs")} paid off" : "")
                 + (carried > 0 ? $", {carried:N0} {(carried == 1 ? "shift" : "shifts")} approved late and not ticked as keyed into PaySauce moved to the next run" : "")
                 + ". The run for " + (_periodLabel ?? "the next fortnight") + " is open.";
        OpenRun();
    }

    /// <summary>Goes to the pay run that is open. Where the fortnight already on show is it, the
    /// work is still there; otherwise the open run is read and worked from Period.</summary>
    private async Task GoToOpenRunAsync()
    {
        // On the open run already the loaded work is kept and the run simply opens; otherwise the
        // open start is read first and the period loaded for it.
        _ended = null;
        if (IsOpenRun)
        {
            OpenRun();
            return;
        }
        DateTime? open = _run.Period?.OpenStart;
        // The opening is started and the run opened before the load, with ShownAsync redrawing as
        // the read comes in.
        _run.BeginOpening(open);
        OpenRun();
        await _run.LoadPeriodAsync(Api, open, ShownAsync);
    }

    /// <summary>Redraws as a read brings its work in.</summary>
    private Task ShownAsync() => InvokeAsync(StateHasChanged);

    /// <summary>Opens the pay run for the fortnight starting on the given day.</summary>
    private async Task OpenRunForAsync(DateTime start)
    {
        // Ignored for users without payroll view, since they have no run state to load.
        if (!_viewsPayroll) return;
        _run.BeginOpening(start);
        OpenRun();
        await _run.LoadPeriodAsync(Api, start, ShownAsync);
    }

    /// <summary>
    /// Going through SetTab records the visit and triggers the pay-changes reload; the step always
    /// restarts at Period.
    /// </summary>
    private void OpenRun() { _runOpen = true; _step = "period"; SetTab("run"); }
    /// <summary>
    /// Leaves the tab on "run", so the run pane shows its list view.
    /// </summary>
    private void LeaveRun() => _runOpen = false;

    private const string ChangesDetails = "details";
    private const string ChangesTerminations = "terminations";
    /// <summary>
    /// Without payroll view, terminations is the only list that can show, so it is forced whatever
    /// _changesView holds.
    /// </summary>
    private string ChangesView => _viewsPayroll ? _changesView : ChangesTerminations;
    private string _changesView = ChangesDetails;

    /// <summary>
    /// Any key other than the three named ones is treated as leave in advance.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> ChangesViews =>
        PayrollShape.ChangesListsFor(_viewsPayroll, _confirmsTerminations).Select(key => key switch
        {
            ChangesDetails => new DsSegmentScope.Segment(key, "Payroll details changed", _detailsWaiting),
            ChangesTerminations => new DsSegmentScope.Segment(key, "Terminations", _terminationsWaiting),
            "cashouts" => new DsSegmentScope.Segment(key, "Leave cash-outs", _cashOutsWaiting),
            _ => new DsSegmentScope.Segment(key, "Leave in advance", _inAdvanceWaiting),
        }).ToList();

    /// <summary>
    /// Each stays null until its pane reports, which keeps the changes badge hidden.
    /// </summary>
    private int? _detailsWaiting, _terminationsWaiting, _cashOutsWaiting, _inAdvanceWaiting;

    /// <summary>
    /// -1 marks a parameter as not passed, so null can still mean "count not known" when a pane
    /// sends it.
    /// </summary>
    private void OnChangesCount(int? details = -1, int? terminations = -1, int? cashOuts = -1,
        int? inAdvance = -1)
    {
        if (details != -1) _detailsWaiting = details;
        if (terminations != -1) _terminationsWaiting = terminations;
        if (cashOuts != -1) _cashOutsWaiting = cashOuts;
        if (inAdvance != -1) _inAdvanceWaiting = inAdvance;
        // The total is null unless every list the user can see has reported an int; lists the user
        // cannot see count as 0. For example, 2 + 1 + 0 + 3 gives 6, but if cash-outs is still
        // null the total is null and no badge shows.
        int? total = (_viewsPayroll ? _detailsWaiting : 0) is int d
                     && (_confirmsTerminations ? _terminationsWaiting : 0) is int t
                     && (_viewsPayroll ? _cashOutsWaiting : 0) is int c
                     && (_viewsPayroll ? _inAdvanceWaiting : 0) is int a
            ? d + t + c + a : null;
        OnCount("changes", total);
        StateHasChanged();
    }

    // A pane calls this when its list is known: the centre re-renders only on a real change of
    // the strip's counts, not on every load some other pane does.
    private void OnCount(string key, int? count)
    {
        // Returns early when the count is unchanged, so a pane reloading with the same number
        // causes no re-render.
        if (_counts.TryGetValue(key, out var current) && current == count) return;
        _counts[key] = count;
        StateHasChanged();
    }

    /// <summary>
    /// The two things the header's run button can do; RunButton chooses between them.
    /// </summary>
    private enum RunAct
    {
        GoTo = 0,
        End = 1,
    }
}
