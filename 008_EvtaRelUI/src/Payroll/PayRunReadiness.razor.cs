/*
 * Builds the pay run's readiness list from the fortnight handed in as Period. Each check becomes a
 * grid row, using the period's counts and the server's problem rows for that check. Clicking a row
 * opens a drawer for it. The drawer shows one of three things: the Variance review queue, which
 * loads the appointment centre on first need; the check's own shifts, with buttons to open, go to
 * the roster or approve for pay; or a note naming where the check is put right. Approving goes
 * through a confirm dialog and the API. Approving, and shift edits made in the roster slide-outs,
 * raise OnChanged so the host re-fetches. A new Period instance rebuilds the cached rows.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Renders entirely through BuildRenderTree with fixed sequence numbers. It keeps its open check,
/// pending approval, slide-out request and appointment centre in private fields across renders.
/// </summary>
public class PayRunReadiness : ComponentBase
{
    /// <summary>Where a check is put right.</summary>
    private enum Fix
    {
        /// <summary>
        /// The default for a check. FixWords shows "Nothing to fix here" and FixAct returns null,
        /// so the drawer offers no button.
        /// </summary>
        None = 0,
        /// <summary>
        /// Has no FixAct case, so only its words appear in the Fix it in column and the drawer has
        /// no button.
        /// </summary>
        Wait = 1,
        VarianceReview = 2,
        /// <summary>
        /// Has no FixAct case. Such checks are reached through each listed shift's own Open the
        /// shift and Their roster buttons.
        /// </summary>
        EachShift = 3,
        Holidays = 4,
        /// <summary>
        /// Goes to a route whose page handles the fix, with no host callback involved.
        /// </summary>
        Reference = 5,
        /// <summary>
        /// Offered as a button only when the host supplies OnStep. Otherwise FixAct returns null.
        /// </summary>
        LeaveStep = 6,
        /// <summary>
        /// Like LeaveStep, this is offered only when the host supplies OnStep.
        /// </summary>
        PaySauceStep = 7,
        /// <summary>
        /// Uses the host's OnTab when it has a delegate, and otherwise navigates to the payroll
        /// page's rates tab.
        /// </summary>
        PayRates = 8,
    }

    /// <summary>The drawer's button: its words and what it does.</summary>
    private sealed record FixGo(string Words, Func<Task> Run);

    // One row of the grid: a check, why it matters, whether it holds the
    // file back, and how many it counted (null where it was not counted).
    private sealed record Check(string What, string Why, bool Blocks, int? Count) { public string Short { get; init; } = ""; public Fix Fix { get; init; } = Fix.None; public bool Refuses { get; init; } public IReadOnlyList<PayRunProblemDto> Problems { get; init; } = []; }

    /// <summary>
    /// Static, so every instance shares it. The tiles filter on the "state" column, shown as To do
    /// then Done, and the grid starts on To do so outstanding checks show first. UncountedWord is
    /// not one of the tiles.
    /// </summary>
    private static readonly GridTiles<Check> _tiles = new()
    {
        Column = "state",
        Label = "Which checks",
        AllLabel = "All",
        Order = [ToDoWord, DoneWord],
        Initial = ToDoWord,
        Noun = "which checks",
    };

    /// <summary>
    /// Static column set shared by every instance. Each Value and Render reads only the Check
    /// passed in, never instance state.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<Check>> _columns =
    [
        new GridColumn<Check>
        {
            // Filter-only and left out of export. It exists to feed the tiles and the Status
            // filter with StateOf's label.
            Key = "state",
            FilterSection = "Status",
            Label = "Which checks",
            FilterOnly = true,
            Export = false,
            Value = StateOf,
            FilterKind = GridFilterKind.List,
            Noun = "which checks",
            AllLabel = "All",
        },
        new GridColumn<Check>
        {
            Key = "count",
            Label = "Count",
            Width = "90px",
            Align = "end",
            Mono = true,
            Rank = 1,
            Noun = "count",
            Value = c => c.Count is { } n ? n.ToString("N0", Raldalio.Core.NzCulture.Nz) : "—",
            SortValue = c => c.Count.GetValueOrDefault(-1),
            SortLabels = ("fewest first", "most first"),
        },
        new GridColumn<Check>
        {
            Key = "check",
            Label = "Check",
            Width = "minmax(260px,2fr)",
            Rank = 0,
            Noun = "check",
            Value = c => c.What,
            Sub = c => c.Short,
            Render = c => builder =>
            {
                // Builds the name span, which holds the info tip, then a second span with the
                // short line underneath. The title attributes give the full text on hover where
                // the cell cuts it off.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "dsg-v pay-check-name");
                builder.AddAttribute(2, "title", c.What);
                builder.AddContent(3, c.What);
                builder.OpenElement(4, "span");
                // Stopping click and double-click from bubbling means pressing the info tip does
                // not also reach the row's click and open the drawer.
                builder.AddEventStopPropagationAttribute(5, "onclick", true);
                builder.AddEventStopPropagationAttribute(6, "ondblclick", true);
                builder.OpenComponent<DsInfoTip>(7);
                builder.AddComponentParameter(8, "Label", "About " + c.What);
                builder.AddComponentParameter(9, "Text", c.Why);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "dsg-k");
                builder.AddAttribute(12, "title", c.Short);
                builder.AddContent(13, c.Short);
                builder.CloseElement();
            },
        },
        new GridColumn<Check>
        {
            Key = "fix",
            Label = "Fix it in",
            Width = "minmax(170px,1fr)",
            Rank = 3,
            Filter = true,
            Noun = "where it is fixed",
            Value = c => FixWords(c.Fix),
        },
        new GridColumn<Check>
        {
            Key = "effect",
            Label = "Effect",
            Width = "170px",
            Rank = 2,
            Filter = true,
            Noun = "effect",
            Value = EffectOf,
            SortValue = c => c.Count is > 0 ? c.Refuses ? 0 : c.Blocks ? 1 : 2 : 3,
            SortLabels = ("worst first", "clearest first"),
            Render = c => builder =>
            {
                // A tone dot labelled with the effect, then a space as separate content after it.
                builder.OpenComponent<DsStatusDot>(0);
                builder.AddComponentParameter(1, "Tone", ToneOf(c));
                builder.AddComponentParameter(2, "Label", EffectOf(c));
                builder.CloseComponent();
                builder.AddContent(3, " ");
            },
        },
    ];

    /// <summary>
    /// The problem row waiting in the confirm dialog. While it is not null the dialog is open;
    /// cancelling or finishing ApproveAsync sets it back to null.
    /// </summary>
    private PayRunProblemDto? _approving;

    /// <summary>
    /// True only while the approve call runs. It disables the confirm button so a second press
    /// cannot send the same key again.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// The outcome of the last approval, shown at the top of the drawer. OpenCheckAsync clears it
    /// so an old result does not show on another check.
    /// </summary>
    private string? _approved;

    /// <summary>
    /// Loaded at most once, either by OpenCheckAsync or OpenShiftAsync, and then reused. Until it
    /// is loaded, neither the queue nor the roster slide-outs are rendered.
    /// </summary>
    private ApptCentreDto? _apptCentre;

    /// <summary>
    /// The slide-out currently requested from RosterSlideouts. While it is set, RequestCloseCheck
    /// keeps the drawer open.
    /// </summary>
    private RosterSlide? _slide;

    /// <summary>
    /// The open check is held by its What text, not by the object, so it still resolves after
    /// Checks is rebuilt for a new Period.
    /// </summary>
    private string? _openWhat;

    /// <summary>
    /// The load error's message, shown in place of the queue. A later successful load clears it.
    /// </summary>
    private string? _centreError;

    /// <summary>
    /// Passed to VarianceList as Version. ShiftChangedAsync increments it so the queue reads again
    /// after a shift saved from the slide-out.
    /// </summary>
    private int _queueVersion;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The fortnight handed in by the PayRun page.</summary>
    [Parameter][EditorRequired] public required PayRunPeriodDto Period { get; set; }

    /// <summary>Raised after a fix changed a shift, so the page re-fetches.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>Extra content shown in the grid's bar.</summary>
    [Parameter]
    public RenderFragment? Figures { get; set; }

    /// <summary>
    /// An empty string when nothing awaits approval. The date is shown as weekday, day and short
    /// month in the Nz culture.
    /// </summary>
    private string ApproveBody => _approving is { } b ? $"{b.StaffName}'s shift on {b.Start.ToString("ddd d MMM", Raldalio.Core.NzCulture.Nz)} is approved as Variance review suggests where it suggests a decision, and otherwise paid as rostered. Its own fortnight's pay has started, so it is paid late: it is listed under Approved late, for this run: on its file as pay arrears where it can be, or to key into PaySauce by hand. Its History names you and says it was approved from payroll." : string.Empty;

    /// <summary>
    /// Renders in a fixed order: the grid, the drawer only while a check is open, the confirm
    /// dialog (always present and opened by its Open flag), and the slide-outs once the centre has
    /// loaded.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pay-grid pay-checks-grid");
        builder.OpenComponent<DsDataGrid<Check>>(2);
        builder.AddComponentParameter(3, "StateKey", "payroll.run.checks");
        builder.AddComponentParameter(4, "Tiles", _tiles);
        builder.AddComponentParameter(5, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(6, "BarExtras", Figures);
        builder.AddComponentParameter(7, "Columns", _columns);
        builder.AddComponentParameter(8, "Rows", Checks);
        // Rows are keyed by What, so the check wording must stay unique. Opened finds the open
        // check by the same text.
        builder.AddComponentParameter(9, "RowKey", new Func<Check, object>(c => c.What));
        builder.AddComponentParameter(10, "OnRowClick", EventCallback.Factory.Create<Check>(this, OpenCheckAsync));
        builder.AddComponentParameter(11, "CountNoun", new GridCountNoun("check", "checks"));
        builder.AddComponentParameter(12, "Note", ListNote);
        builder.AddComponentParameter(13, "EmptyTitle", "Nothing to do");
        builder.AddComponentParameter(14, "EmptyNote", "Every check is clear. Done lists them, and All every check.");
        builder.CloseComponent();
        builder.CloseElement();

        // Opened is worked out again on every render from _openWhat, so the drawer shows the
        // current list's version of the check.
        if (Opened is { } open)
        {
            builder.OpenComponent<DsDrawer>(15);
            builder.AddComponentParameter(16, "Open", true);
            builder.AddComponentParameter(17, "OnClose", EventCallback.Factory.Create(this, RequestCloseCheck));
            builder.AddComponentParameter(18, "Kicker", "Pay run · " + EffectOf(open));
            builder.AddComponentParameter(19, "Title", open.What);
            builder.AddComponentParameter(20, "Subtitle", CountWords(open) + " · " + open.Short);
            // The queue view takes the wider drawer to make room for the Variance review list.
            builder.AddComponentParameter(21, "Wide", ShowsQueue(open) ? 2 : 1);
            builder.AddComponentParameter(22, "CancelLabel", "Close");
            // Passes null as the label when FixAct has no action for this check.
            builder.AddComponentParameter(23, "SaveLabel", FixAct(open) is { } go ? "Go to " + go.Words : null);
            // FixAct is called again when the button is pressed. If it has no action, the press
            // completes without doing anything.
            builder.AddComponentParameter(24, "OnSave", EventCallback.Factory.Create(this, new Func<Task>(() => FixAct(open)?.Run() ?? Task.CompletedTask)));
            builder.AddComponentParameter(25, "ChildContent", (RenderFragment)(body => RenderCheck(body, open)));
            builder.CloseComponent();
        }

        builder.OpenComponent<DsConfirm>(26);
        builder.AddComponentParameter(27, "Open", _approving is not null);
        builder.AddComponentParameter(28, "Title", "Approve for pay?");
        builder.AddComponentParameter(29, "Body", ApproveBody);
        builder.AddComponentParameter(30, "ConfirmLabel", "Approve for pay");
        builder.AddComponentParameter(31, "ConfirmDisabled", _busy);
        builder.AddComponentParameter(32, "OnConfirm", EventCallback.Factory.Create(this, ApproveAsync));
        // Clearing _approving closes the dialog without calling the API.
        builder.AddComponentParameter(33, "OnCancel", EventCallback.Factory.Create(this, () => _approving = null));
        builder.CloseComponent();

        // The queue and the shift buttons both set _slide; only this component hosts them, and it
        // does so only after the centre has loaded.
        if (_apptCentre is { } centre)
        {
            builder.OpenComponent<RosterSlideouts>(34);
            builder.AddComponentParameter(35, "Request", _slide);
            builder.AddComponentParameter(36, "Centre", centre);
            builder.AddComponentParameter(37, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, s => _slide = s));
            builder.AddComponentParameter(38, "OnChanged", EventCallback.Factory.Create(this, ShiftChangedAsync));
            builder.CloseComponent();
        }
    }

    /// <summary>The drawer's body for one check: its words, then the
    /// Variance review queue, its shifts, or where it is put right.</summary>
    private void RenderCheck(RenderTreeBuilder builder, Check open)
    {
        // The check's Why text always comes first, whichever body follows.
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "dnote");
        builder.AddContent(2, open.Why);
        builder.CloseElement();

        // role=status lets assistive technology announce the approval result when it appears.
        if (_approved is { } approved)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "dnote");
            builder.AddAttribute(5, "role", "status");
            builder.AddContent(6, approved);
            builder.CloseElement();
        }

        // The queue view returns early, so problem rows and the fix note are never shown with it.
        // It has three states: the list once the centre has loaded, the error if loading failed,
        // and otherwise a loading placeholder.
        if (ShowsQueue(open))
        {
            builder.AddMarkupContent(7, "<div class=\"dgroup\"><span>Variance review</span><span>Every shift waiting, as a manager decides them</span></div>");

            if (_apptCentre is { } centre)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "pay-check-queue");
                builder.OpenComponent<VarianceList>(10);
                builder.AddComponentParameter(11, "Centre", centre);
                builder.AddComponentParameter(12, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, s => _slide = s));
                builder.AddComponentParameter(13, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
                // Opens the worker's profile at the start of this fortnight.
                builder.AddComponentParameter(14, "OnWorker", EventCallback.Factory.Create<int>(this, w => Go(RosterLinks.Profile(w, Period.Fortnight.Start))));
                builder.AddComponentParameter(15, "Version", _queueVersion);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_centreError is { } error)
            {
                builder.OpenComponent<DsStateInlineError>(16);
                builder.AddComponentParameter(17, "Title", "Variance review did not load here");
                builder.AddComponentParameter(18, "Message", error);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsStateLoading>(19);
                builder.AddComponentParameter(20, "Lines", 4);
                builder.AddComponentParameter(21, "Label", "Reading Variance review");
                builder.CloseComponent();
            }

            return;
        }

        // Lists the server's rows for this check. Each button appears only when its row carries
        // what that button needs.
        if (open.Problems.Count > 0)
        {
            builder.AddMarkupContent(22, "<div class=\"dgroup\"><span>The shifts</span><span>Open one to change it here; Their roster goes to the person's own roster</span></div>");
            builder.OpenElement(23, "ul");
            builder.AddAttribute(24, "class", "pay-check-shifts");

            foreach (PayRunProblemDto row in open.Problems)
            {
                // The tt designator is lowered after formatting, for example "9:30PM" becomes
                // "9:30pm".
                string when = row.Start.ToString("ddd d MMM h:mmtt", Raldalio.Core.NzCulture.Nz).Replace("AM", "am").Replace("PM", "pm");

                builder.OpenElement(25, "li");
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "pay-check-shift");
                builder.OpenElement(28, "b");
                builder.AddContent(29, when);
                builder.AddContent(30, " · ");
                builder.AddContent(31, row.StaffName);
                builder.CloseElement();
                builder.OpenElement(32, "span");
                builder.AddContent(33, row.What);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "pay-check-acts");

                // A row with an empty key has no shift to open, so it gets no Open the shift
                // button.
                if (row.Key.Length > 0)
                {
                    builder.OpenElement(36, "button");
                    builder.AddAttribute(37, "type", "button");
                    builder.AddAttribute(38, "class", "ds-btn-text");
                    // The foreach variable is new on each pass, so each button captures its own
                    // row's key.
                    builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OpenShiftAsync(row.Key))));
                    builder.AddContent(40, "Open the shift");
                    builder.CloseElement();
                }

                // Staff ids of zero or less get no roster button.
                if (row.StaffId > 0)
                {
                    builder.OpenElement(41, "button");
                    builder.AddAttribute(42, "type", "button");
                    builder.AddAttribute(43, "class", "ds-btn-text");
                    builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(RosterLinks.Profile(row.StaffId, row.Start))));
                    builder.AddContent(45, "Their roster");
                    builder.CloseElement();
                }

                // The server decides which rows may be approved. Pressing the button only sets
                // _approving, which opens the confirm dialog.
                if (row.CanApproveForPay)
                {
                    builder.OpenElement(46, "button");
                    builder.AddAttribute(47, "type", "button");
                    builder.AddAttribute(48, "class", "ds-btn-text");
                    builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _approving = row));
                    builder.AddContent(50, "Approve for pay");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            return;
        }

        // Reached only when the check has no problem rows and no queue. The note is shown only
        // when something was counted.
        if (open.Count is > 0)
        {
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "dnote");
            builder.AddContent(53, "This check has no list of shifts of its own. ");
            // Capitalises the first letter of the fix's words, so "the Leave step" gives "The
            // Leave step puts it right." An empty string is added when there is no action.
            builder.AddContent(54, FixAct(open) is { } go ? char.ToUpperInvariant(go.Words[0]) + go.Words[1..] + " puts it right." : "");
            builder.CloseElement();
        }
    }

    /// <summary>Raised after a shift opened from here was changed.</summary>
    private async Task ShiftChangedAsync()
    {
        // The open Variance review reads again on a new version.
        _queueVersion++;

        // The host re-fetches the period; a new Period instance then rebuilds Checks.
        await OnChanged.InvokeAsync();
    }

    private async Task ApproveAsync()
    {
        // Guards against a confirm arriving after the dialog was cleared.
        if (_approving is not { } p)
        {
            return;
        }

        _busy = true;
        try
        {
            // Sends just this one shift's key, with the choice that approves it as paid late.
            ApptApproveSuggestedResultDto done = await Api.PayrollApproveAsync(new()
            {
                Keys = [p.Key],
                Choice = PayrollApproveChoice.LateUnlocked,
            });
            // Success means at least one key came back approved. Otherwise the server's refusal
            // reasons are joined with "; ".
            _approved = done.Approved.Count > 0
                ? $"{p.StaffName}'s shift on {p.Start.ToString("ddd d MMM", Raldalio.Core.NzCulture.Nz)} is approved and paid late."
                : "Not approved: " + string.Join("; ", done.Refused);
        }
        catch (Exception e)
        {
            // A failed call is shown in the drawer rather than thrown.
            _approved = "Not approved: " + e.ToUserMessage();
        }
        finally
        {
            // Runs on success and failure alike, closing the dialog and enabling the button again.
            _approving = null;
            _busy = false;
        }

        // Raised whatever the outcome, so the host reloads the counts and problem rows.
        await OnChanged.InvokeAsync();
    }

    /// <summary>Opens a shift in the roster slide-out over this card. If the
    /// appointment centre cannot load, goes to the shift's own route.</summary>
    private async Task OpenShiftAsync(string key)
    {
        try
        {
            // Loads the centre only on first use; later calls reuse it.
            _apptCentre ??= await Api.GetAppointmentCentreAsync();
        }
        catch (Exception)
        { // Offline: the route resolves the shift itself.
            Nav.NavigateTo(RosterLinks.Shift(key));

            return;
        }

        // Setting _slide makes RosterSlideouts, now mounted because the centre is loaded, open
        // this shift.
        _slide = new VisitSlide(key);
    }

    /// <summary>
    /// How many checks hold the file back, by the server's file rules.
    /// </summary>
    public static int NativeBlocking(PayRunPeriodDto p) => PayRunChecks.FileRules(p).Count;

    /// <summary>
    /// How many checks refuse the run, by the server's code rules.
    /// </summary>
    public static int Refusing(PayRunPeriodDto p) => PayRunChecks.CodeRules(p).Count;

    /// <summary>
    /// Cached rows, rebuilt only when the Period instance changes.
    /// </summary>
    private IReadOnlyList<Check>? _checks;

    /// <summary>
    /// The Period instance _checks was built from, compared by reference.
    /// </summary>
    private PayRunPeriodDto? _checksOf;

    // The state labels the tiles filter on.
    private const string ToDoWord = "To do";

    private const string DoneWord = "Done";
    /// <summary>
    /// Used where a count is null. In NativeChecks only the Leave step check can be null, when
    /// LeaveProcessedRows is null.
    /// </summary>
    private const string UncountedWord = "Not counted";

    /// <summary>
    /// Changes inside the same Period object do not rebuild the list; only a new instance does.
    /// </summary>
    private IReadOnlyList<Check> Checks
    {
        get
        {
            if (_checks is null || !ReferenceEquals(_checksOf, Period))
            {
                // Counted checks that block or refuse sort first (0), other counted checks next
                // (1), and clear or uncounted ones last (2). OrderBy is stable, so each group
                // keeps NativeChecks' order. For example, Duplicate pay codes with 3 rows comes
                // after any blocking check with a count.
                _checks = [.. NativeChecks.OrderBy(c => c.Count is > 0 ? c.Refuses || c.Blocks ? 0 : 1 : 2)];
                _checksOf = Period;
            }

            return _checks;
        }
    }

    /// <summary>
    /// Counts above zero are To do, zero is Done and null is Not counted.
    /// </summary>
    private static string StateOf(Check c) => c.Count is > 0 ? ToDoWord : c.Count == 0 ? DoneWord : UncountedWord;

    /// <summary>
    /// Refusing outranks blocking. For example, Count 2, Refuses false and Blocks true gives
    /// "Blocks the file"; Count 0 is "Clear" whatever the flags say.
    /// </summary>
    private static string EffectOf(Check c) => c.Count is null ? UncountedWord : c.Count == 0 ? "Clear" : !c.Refuses ? !c.Blocks ? "Yours to decide" : "Blocks the file" : "Refuses the run";

    /// <summary>The effect's tone: bad where it holds the file back, muted
    /// where the server did not count it.</summary>
    private static string ToneOf(Check c) => c.Count is null ? "muted" : c.Count == 0 ? "good" : !c.Blocks ? "warn" : "bad";

    /// <summary>
    /// Formats with group separators in the Nz culture, so 1234 becomes "1,234 to look at"; zero
    /// reads "Clear".
    /// </summary>
    private static string CountWords(Check c) => c.Count is { } n ? n == 0 ? "Clear" : $"{n.ToString("N0", Raldalio.Core.NzCulture.Nz)} to look at" : UncountedWord;

    /// <summary>
    /// Fix.None and any value not listed fall to the default wording.
    /// </summary>
    private static string FixWords(Fix f) => f switch
    {
        Fix.VarianceReview => "Variance review",
        Fix.EachShift => "Each shift, on the roster",
        Fix.Holidays => "Public holidays tab",
        Fix.Reference => "Admin › Reference",
        Fix.LeaveStep => "Leave step",
        Fix.PaySauceStep => "In PaySauce step",
        Fix.PayRates => "Pay rates tab",
        Fix.Wait => "Waits for the fortnight to end",
        _ => "Nothing to fix here",
    };

    /// <summary>
    /// Only checks with a positive count are counted. Every refusing check in NativeChecks also has
    /// Blocks set, so it is counted under hold.
    /// </summary>
    private string ListNote
    {
        get
        {
            // For example, 5 awaiting review and 2 duplicate-code lines, with everything else
            // zero, gives "Hold the file back 1 · yours to decide 1".
            int hold = Checks.Count(c => c.Count is > 0 && c.Blocks);
            int ask = Checks.Count(c => c.Count is > 0 && !c.Blocks);
            return $"Hold the file back {hold:N0} · yours to decide {ask:N0}. Open a check to put it right here; the full words are behind its i.";
        }
    }

    /// <summary>Switches the host pay run to one of its steps. Without it, the
    /// checks fixed on a step offer no button.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnStep { get; set; }

    /// <summary>Opens one of the payroll page's own tabs.</summary>
    [Parameter]
    public EventCallback<string> OnTab { get; set; }

    /// <summary>
    /// The check whose words are looked at, keyed by its words. The object
    /// itself is the recomputed fortnight's list entry, or gone with it.
    /// </summary>
    private Check? Opened => _openWhat is { } what ? Checks.FirstOrDefault(c => c.What == what) : null;

    /// <summary>
    /// True only for a Variance review check with a positive count and no server rows of its own.
    /// Shifts awaiting review fits this; Still waiting from an earlier fortnight has rows, so it
    /// lists them instead.
    /// </summary>
    private static bool ShowsQueue(Check c) => c.Fix is Fix.VarianceReview && c.Problems.Count == 0 && c.Count is > 0;

    /// <summary>
    /// Opens the drawer at once. When the queue is needed it then loads the centre; a failure is
    /// kept in _centreError and not thrown. Reopening the check after a failure tries the load
    /// again, because _apptCentre is still null.
    /// </summary>
    private async Task OpenCheckAsync(Check check)
    {
        _openWhat = check.What;
        _approved = null;

        if (ShowsQueue(check) && _apptCentre is null)
        {
            try
            {
                _apptCentre = await Api.GetAppointmentCentreAsync();
                _centreError = null;
            }
            catch (Exception e)
            {
                _centreError = e.ToUserMessage();
            }
        }
    }

    /// <summary>
    /// Clearing _openWhat makes Opened null, so the drawer is not rendered.
    /// </summary>
    private void CloseCheck() => _openWhat = null;

    /// <summary>
    /// Closing is ignored while a slide-out is open over the drawer.
    /// </summary>
    private void RequestCloseCheck()
    {
        if (_slide is null)
        {
            CloseCheck();
        }

        // A shift opened over the flyout must save or be cancelled first.
    }

    /// <summary>
    /// A full route change, used for fixes and profiles on other pages.
    /// </summary>
    private void Go(string route) => Nav.NavigateTo(route);

    /// <summary>
    /// What the check's effect button does: the pay run's own steps, the
    /// payroll page's own tabs where the host handles them, or the route whose
    /// page decides it. Null where nothing here opens the fix.
    /// </summary>
    private FixGo? FixAct(Check c) => c.Fix switch { Fix.VarianceReview => new("Variance review", () => { Go("/appointments?review=team"); return Task.CompletedTask; }), Fix.Reference => new("Admin › Reference", () => { Go("/admin?tab=reference"); return Task.CompletedTask; }), Fix.Holidays when OnTab.HasDelegate => new("the Public holidays tab", async () => { CloseCheck(); await OnTab.InvokeAsync("holidays"); }), Fix.Holidays => new("the Public holidays tab", () => { Go("/payroll?tab=holidays"); return Task.CompletedTask; }), Fix.LeaveStep when OnStep.HasDelegate => new("the Leave step", async () => { CloseCheck(); await OnStep.InvokeAsync("leave"); }), Fix.PaySauceStep when OnStep.HasDelegate => new("the In PaySauce step", async () => { CloseCheck(); await OnStep.InvokeAsync("paysauce"); }), Fix.PayRates when OnTab.HasDelegate => new("the Pay rates tab", async () => { CloseCheck(); await OnTab.InvokeAsync("rates"); }), Fix.PayRates => new("the Pay rates tab", () => { Go("/payroll?tab=rates"); return Task.CompletedTask; }), _ => null };

    /// <summary>The server's problem rows for one check.</summary>
    private IReadOnlyList<PayRunProblemDto> Of(string check) => Period.Problems.Where(p => p.Check == check).ToList();

    /// <summary>
    /// Builds a fresh list on every access from Period's counts and problem rows, so it is read
    /// only through the Checks cache. Each Problems list uses Of with the server's check key. The
    /// Leave step check counts 0 when rows were processed, 1 when none were and null when the
    /// server sent nothing; for example 12 rows gives 0, which is Clear.
    /// </summary>
    private IReadOnlyList<Check> NativeChecks => [

        new("Shifts awaiting review", Period.AcceptedNotLocked == 0 ? "Every paid shift in the fortnight is approved, by a manager or automatically, so every one is in the file." : $"These {Period.AcceptedNotLocked:N0} are over but not approved, so the file would leave them out. A manager decides each in Variance review (Approve as suggested takes the clean ones). Once the file is made the fortnight's decisions are locked, and a shift approved after that is paid late, with the next run.", Blocks: true, Count: Period.AcceptedNotLocked) { Short = "Over but not approved: the file leaves them out", Fix = Fix.VarianceReview },

        new("Shifts still to happen", "Paid shifts in the fortnight that have not ended. The file is made once the fortnight is over and they are approved.", Blocks: true, Count: Period.NotAccepted) { Short = "Not ended yet: the file is made once the fortnight is over", Fix = Fix.Wait },

        new("Paid shifts with no pay code", "Approved and paid, but no pay code applies: neither the shift's funding nor its shift type gives one, or no code is set for its public holiday or stood down case. Nobody would be paid for it. Give the shift a service line, or set the code, then generate again.", Blocks: true, Count: Period.ShiftsWithNoPayCode) { Short = "No pay code applies, so nobody would be paid", Fix = Fix.Reference, Problems = Of("no-pay-code"), Refuses = true },

        new("Public holiday marked on an ordinary day", "Marked public holiday worked or taken, on a day that is not a public holiday, so the file would pay it as one. Clear each decision on the Public holidays tab.", Blocks: true, Count: Period.HolidayOnOrdinaryDay) { Short = "The file would pay it at the holiday rate", Fix = Fix.Holidays, Problems = Of("holiday-on-ordinary-day") },

        new("Leave over a day", "Approved leave longer than a day is paid nothing as it stands, because one line would pay every hour of it. Split it a day at a time on the roster.", Blocks: true, Count: Period.LeaveOverADay) { Short = "Paid nothing until it is split a day at a time", Fix = Fix.EachShift, Problems = Of("leave-over-a-day") },

        new("Paid leave with no pay code", "Leave of a type marked paid whose type has no pay code, so the file would leave it out. Give the type a pay code, or mark the type not paid and pay it by hand in PaySauce.", Blocks: true, Count: Period.LeaveWithNoPayCode) { Short = "Its type has no pay code, so the file leaves it out", Fix = Fix.Reference, Problems = Of("leave-no-pay-code"), Refuses = true },

        new("Retired pay codes", "Pay lines that would go to PaySauce under a code that has been retired. Choose a current code for the shift type, service type or leave type that pays them.", Blocks: true, Count: Period.RetiredCodeLines) { Short = "Lines would go to PaySauce under a retired code", Fix = Fix.Reference, Problems = Of("retired-code"), Refuses = true },

        new("Duplicate pay codes", "Pay lines under a code another active code has the same name as. Both export correctly, so this does not stop the run; retire the unused one of each pair when convenient.", Blocks: false, Count: Period.DuplicateCodeLines) { Short = "Two active codes share a name; both still export", Fix = Fix.Reference, Problems = Of("duplicate-code") },

        new("Leave step processed", Period.LeaveProcessedRows is > 0 ? $"Processed{(Period.LeaveProcessedAt is { } at ? $" {at.ToString("d MMM h:mm tt", Raldalio.Core.NzCulture.Nz)}" : "")}: {Period.LeaveProcessedRows:N0} ledger rows for the fortnight, so the leave the file pays is what the balances cover." : "Not yet. Calculate, fix and process the leave on the run's Leave step first, so leave a balance does not cover is not paid as paid leave.", Blocks: true, Count: Period.LeaveProcessedRows is { } rows ? rows > 0 ? 0 : 1 : (int?)null) { Short = Period.LeaveProcessedRows is > 0 ? "Processed, so the balances cover the leave paid" : "Not yet", Fix = Fix.LeaveStep },

        new("Approved late, for this run", "Shifts from an earlier fortnight approved after its pay had started, including any booked into it since with a type that needs no check-in. The file pays one as pay arrears, in dollars, where its pay code has a PayArrears factor and its staff member has a pay rate: each row says what it pays. Key each of the others into PaySauce by hand, then tick it on the run's In PaySauce step.", Blocks: false, Count: Period.ApprovedLate) { Short = "Paid as pay arrears on the file where it can be: key the rest by hand", Fix = Fix.PaySauceStep, Problems = Of("approved-late") },

        new("Still waiting from an earlier fortnight", "Shifts from an earlier fortnight that are over and still not approved, so no file has paid them. Leaving one unapproved can be right. Approve one in Variance review, or with Approve for pay beside it, and it is paid late, listed above under Approved late. This does not hold the file back.", Blocks: false, Count: Period.WaitingFromEarlier) { Short = "Not approved, so no file has paid them", Fix = Fix.VarianceReview, Problems = Of("waiting-from-earlier") },

        new("Night One to One shifts", "Paid One to One shifts with time between 10pm and 6am. They are paid in full for those hours, unlike a sleepover, which is paid at the minimum wage, so check each one was meant to be. Each says how many hours fall in the night, and the public holiday where it runs into one. This does not hold the file back.", Blocks: false, Count: Period.NightOneToOne) { Short = "Paid in full from 10pm to 6am: check each was meant to be", Fix = Fix.EachShift, Problems = Of("night-one-to-one") },

        new("Cancelled sleepovers", "Sleepovers in the fortnight that were cancelled or stood down. A late cancellation is paid at the sleepover rate, and one cancelled with notice or redeployed is not paid. Each says what the file pays it, so check the code is the one you expect. This does not hold the file back.", Blocks: false, Count: Period.CancelledSleepovers) { Short = "Check the code each one is paid under", Fix = Fix.EachShift, Problems = Of("cancelled-sleepover") },

        new("Holiday shifts with no decision", "A paid shift on a public holiday, starting on it or running into it, with no Worked or Taken decision is paid as ordinary time, with no alternative day. Decide them on the Public holidays tab. A sleepover running into a holiday is paid as worked by rule.", Blocks: false, Count: Period.HolidayShiftsOnOrdinaryType) { Short = "Paid as ordinary time, with no alternative day", Fix = Fix.Holidays },

        new("Staff with no pay rate", "Staff paid by the hour whom Raldalio holds no pay rate for. Their hours are in the file as usual, but a shift of theirs approved late cannot go on it as pay arrears, and is keyed into PaySauce by hand. Bring the rates in from PaySauce on the Pay rates tab. This does not hold the file back.", Blocks: false, Count: Period.StaffWithNoPayRate) { Short = "A shift of theirs approved late is keyed by hand", Fix = Fix.PayRates },
        ];
}
