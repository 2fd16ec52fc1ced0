/*
 * Shows the shifts that are waiting for approval in a grid, and lets users approve, pay, remind
 * team leaders and set when approvals fall due. On start it reads the current user's permissions
 * into flags, then LoadAsync fetches the locking read through KeptLoad into _data. Rows, the
 * ticked keys and the week labels are all derived from _data. Pay and approve first stage their
 * rows in _paying or _asking, and only the matching confirm method sends the request. Each action
 * sets _busy while it runs, reports into _done and _doneWarn, and then reads the list again (due
 * settings only after a successful save). A 403 or 404 on the read hides the pane.
 */
using Raldalio.Client.Appointments;
using Raldalio.Core.Payroll;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Client;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using static EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.Payroll.PayrollLockingRowDto>;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// The shifts that have ended and are not yet approved, with the team leader who reviews each and why it waits. Open a shift
/// to decide it. Hidden on screens the read would only refuse.
/// </summary>
public partial class PayrollLockingPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only by Open, which goes to the shift's own page when the appointment centre cannot be
    /// read.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>The number of shifts awaiting review, after each read.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    /// <summary>The shell's freshness pill; absent means the pane renders without a pill.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Built on first use of Kept from the injected Provider, so it is never touched before
    /// injection has run.
    /// </summary>
    private KeptLoad _kept = default!;
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>
    /// The registration with the cascading tracker; it stays null when there is no tracker, and
    /// Dispose releases it.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// The latest successful read; null until the first one, and until then the derived members
    /// fall back to empty lists.
    /// </summary>
    private PayrollLockingDto? _data;
    /// <summary>
    /// Set when the read fails for any reason other than 403 or 404; FailureContent renders it with
    /// a retry button.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Set once a read is refused with 403 or 404; nothing here clears it again.
    /// </summary>
    private bool _hidden;
    /// <summary>
    /// Starts set so that the first render shows the loading state before any read has finished.
    /// </summary>
    private GridLoading? _loading = new("Reading the current pay");
    private bool _canApprove;
    /// <summary>
    /// An administrator or PAYROLL_APPROVE_SHIFTS; chooses PayrollApproveAsync over
    /// ApproveSuggestedAsync and widens the grid note.
    /// </summary>
    private bool _payroll;

    /// <summary>PAYROLL_RUN, or an administrator.</summary>
    private bool _canRun;
    private bool _showLeaders;

    /// <summary>The approvals due settings are open, and what they are set to while they are.</summary>
    private bool _editingDue;
    /// <summary>
    /// The day picker's value, which is only meaningful while _editingDue is set.
    /// </summary>
    private int _dueDays;
    /// <summary>
    /// Minutes after midnight, for example 570 for 09:30, which DueTime shows as "09:30".
    /// </summary>
    private int _dueMinutes;
    /// <summary>
    /// The single row and pay choice waiting for confirmation; Pay sets it and PayAsync consumes
    /// and clears it.
    /// </summary>
    private (PayrollLockingRowDto Row, PayrollApproveChoice Choice)? _paying;
    /// <summary>
    /// The ticked rows waiting for confirmation; AskBody describes them and ApproveAsync sends
    /// them.
    /// </summary>
    private List<PayrollLockingRowDto>? _asking;
    /// <summary>
    /// Keys of the ticked rows, held as object the way the grid reports them; they are pruned after
    /// each read.
    /// </summary>
    private List<object> _picked = [];
    private bool _busy;

    /// <summary>
    /// The outcome message of the last action; _doneWarn marks it as a warning.
    /// </summary>
    private string? _done;
    private bool _doneWarn;

    /// <summary>
    /// The most keys sent in one approve request; 1,200 ticked shifts go as three requests of 500,
    /// 500 and 200.
    /// </summary>
    private const int ApproveBatch = 500;
    private bool _showEarlier;

    /// <summary>
    /// A cache for Rows, together with the read it was built from and the _showEarlier value it was
    /// built with.
    /// </summary>
    private IReadOnlyList<PayrollLockingRowDto>? _rows;
    private PayrollLockingDto? _rowsFrom;
    private bool _rowsEarlier;

    /// <summary>
    /// Read on the first open and kept; a failed read leaves it null, so the next open tries again.
    /// </summary>
    private ApptCentreDto? _apptCentre;
    private RosterSlide? _slide;

    private static readonly GridSort _initialSort = new("date", false);

    /// <summary>
    /// Tiles that summarise the grid by its team leader column, ranked by count.
    /// </summary>
    private static readonly GridTiles<PayrollLockingRowDto> _tiles = new()
    {
        Column = "leader",
        Label = "Team leader",
        Rank = GridTileRank.Count,
        Noun = "a team leader",
        AllLabel = "Every team leader",
    };

    /// <summary>Now on the New Zealand clock.</summary>
    private static DateTime Now => NzClock.Now;

    /// <summary>The clock picker's current value, hh:mm.</summary>
    private string DueTime => $"{_dueMinutes / 60:00}:{_dueMinutes % 60:00}";

    private void PickDueDay(ChangeEventArgs e)
    {
        // A value that is not a whole number leaves the previous day setting in place.
        if (int.TryParse(e.Value?.ToString(), out int days)) _dueDays = days;
    }

    /// <summary>The clock picker's value, hh:mm, parsed to whole minutes (an unreadable value leaves the setting alone).</summary>
    private void SetDueTime(string? typed)
    {
        // For example, "09:30" parses to 9 h 30 min, which is stored as 570.
        if (TimeSpan.TryParse(typed, System.Globalization.CultureInfo.InvariantCulture, out var t))
            _dueMinutes = (int)t.TotalMinutes;
    }

    /// <summary>Opens the editor on the current settings.</summary>
    private void EditDue()
    {
        // Without a read there are no current settings to start from, so the editor stays closed.
        if (_data is null) return;
        _dueDays = _data.ApprovalsDueDays;
        _dueMinutes = _data.ApprovalsDueMinutes;
        _editingDue = true;
        _done = null;
    }

    /// <summary>
    /// Sends both values. A Problem in the reply is shown as a warning and keeps the editor open;
    /// otherwise the message is built from the Days and Minutes that the server returned.
    /// </summary>
    private async Task SaveDueAsync()
    {
        _busy = true;
        try
        {
            var r = await Api.UpdateApprovalsDueAsync(new PayrollApprovalsDueRequest { Days = _dueDays, Minutes = _dueMinutes });
            _done = r.Problem ?? "Approvals are now due " + ApprovalChase.SettingWords(r.Days, r.Minutes) + ".";
            _doneWarn = r.Problem is not null;
            if (r.Problem is null) _editingDue = false;
        }
        catch (Exception e)
        {
            // An ApiException carries the server's own message; any other failure shows the
            // generic connection note.
            _done = e is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
            _doneWarn = true;
        }
        finally { _busy = false; }
        // The editor closes only when the server accepted the save, so the list is read again only
        // then; a problem or an exception leaves it open and skips the reload.
        if (!_editingDue) await LoadAsync();
    }

    /// <summary>Asks the server to remind one team leader now, then reads the list again.</summary>
    private async Task RemindAsync(PayrollLockingLeaderDto leader)
    {
        // A leader without an id cannot be reminded, so no request is sent and no reload happens.
        if (leader.LeaderId is not { } leaderId) return;
        _busy = true;
        try
        {
            var r = await Api.RemindApprovalsAsync(new PayrollRemindRequest { LeaderId = leaderId });
            _done = ApprovalChaseWords.RemindDone(leader, r);
            _doneWarn = r.Problem is not null;
        }
        catch (Exception e)
        {
            _done = e is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
            _doneWarn = true;
        }
        finally { _busy = false; }
        // Reads again whether the reminder succeeded or failed, so the list shows the server's
        // current state.
        await LoadAsync();
    }

    /// <summary>True when the fortnight is the current one, or when the current one is not known.</summary>
    private bool InCurrent(DateTime fortnightStart) =>
        _data?.CurrentPayStart is { } current ? fortnightStart == current : true;

    /// <summary>The read's weeks that make up the current fortnight (see <see cref="InCurrent"/>).</summary>
    private IEnumerable<PayrollLockingWeekDto> CurrentWeeks =>
        (_data?.Weeks ?? []).Where(w => InCurrent(w.FortnightStart));

    /// <summary>The waiting shifts of earlier fortnights.</summary>
    private List<PayrollLockingRowDto> Earlier =>
        (_data?.Waiting ?? []).Where(r => !InCurrent(r.FortnightStart)).ToList();

    /// <summary>The shifts awaiting review (the rows the grid draws); earlier fortnights only when asked for.</summary>
    private IReadOnlyList<PayrollLockingRowDto> Rows
    {
        get
        {
            // The list is rebuilt when there is none yet, when a new read has replaced _data
            // (compared by reference), or when _showEarlier has changed; otherwise the same list
            // comes back on every render.
            if (_rows is null || !ReferenceEquals(_rowsFrom, _data) || _rowsEarlier != _showEarlier)
            {
                // When CurrentPayStart is unknown, InCurrent is true for every row, so all waiting
                // rows show whatever _showEarlier says.
                var shown = (_data?.Waiting ?? [])
                    .Where(r => _showEarlier || InCurrent(r.FortnightStart));
                _rows = shown.ToList();
                _rowsFrom = _data;
                _rowsEarlier = _showEarlier;
            }
            return _rows;
        }
    }

    /// <summary>Which rows can be ticked; none at all without the right to approve.</summary>
    private Func<PayrollLockingRowDto, bool>? SelectableRow =>
        _canApprove ? r => r.CanApproveTogether : null;

    /// <summary>The ticked shifts among the rows shown that can be approved together.</summary>
    private List<PayrollLockingRowDto> PickedRows =>
        Rows.Where(r => r.CanApproveTogether && _picked.Contains(r.Key)).ToList();

    /// <summary>
    /// Rows among those shown that can be approved together and also match the caller's condition.
    /// </summary>
    private List<PayrollLockingRowDto> Approvable(Func<PayrollLockingRowDto, bool> where)
        => Rows.Where(r => r.CanApproveTogether && where(r)).ToList();

    /// <summary>
    /// Counts the rows that cannot be approved directly and were accepted in Pc3.
    /// </summary>
    private static int FromPc3(IEnumerable<PayrollLockingRowDto> rows) => rows.Count(r => !r.CanApprove && r.AcceptedInPc3);
    /// <summary>
    /// Counts only rows that are not already counted by FromPc3, so no row is counted twice.
    /// </summary>
    private static int NoCheckInNow(IEnumerable<PayrollLockingRowDto> rows) => rows.Count(r => !r.CanApprove && !r.AcceptedInPc3 && r.NoCheckInNow);
    /// <summary>
    /// A row that can be approved counts its suggested hours (0 when there are none), and any other
    /// row counts its paid hours; one row suggesting 7.5 plus one paying 4 gives 11.5.
    /// </summary>
    private string AskBody => _asking is { } a ? LockingWords.ApproveBody(a.Count, a.Sum(r => r.CanApprove ? r.SuggestedHours ?? 0 : r.PaidHours), FromPc3(a), NoCheckInNow(a)) : string.Empty;

    /// <summary>
    /// Payroll users get the wording about paying as rostered, other approvers get the wording that
    /// only their own reviews can be ticked, and everyone else gets the base note only.
    /// </summary>
    private string GridNote =>
        "Each shift that has ended and is not yet approved, with the team leader who reviews it and why it waits, in Variance review's words. Open a shift to decide it. Why it waits and the suggested decision are the staff member's record: they show to people who can open the staff member, and a reason about the place to the people who review them."
        + (_payroll
            ? " Tick shifts with a suggestion to approve them as suggested, and shifts the old system had accepted or needing no check-in now to pay them as rostered; any other shift with no suggestion is paid as rostered, or to its check-out, from its menu. Your own shifts are approved by someone else."
            : _canApprove
                ? " Tick shifts with a suggestion to approve them as suggested; only the shifts you review can be ticked."
                : "");

    /// <summary>The error shown when the read failed, with a button to read again.</summary>
    private RenderFragment? FailureContent => _failure is null ? null : (RenderFragment)(builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The shifts awaiting review did not load");
        builder.AddComponentParameter(2, "Message", _failure);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "button");
            content.AddAttribute(1, "class", "pctl");
            content.AddAttribute(2, "type", "button");
            // The callback is bound to this component, so the pane renders again after the retried
            // read.
            content.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            content.AddContent(4, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    });

    protected override async Task OnInitializedAsync()
    {
        // Registers the pill's refresh callback once; with no tracker cascaded this stays null.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        try
        {
            // If this read fails, every permission flag stays false, but the locking read below
            // still runs.
            UserPermissionsDto me = await Api.GetCurrentUserPermissionsAsync();
            bool admin = me.IsAdministrator;
            _payroll = admin || me.HasPermission("PAYROLL_APPROVE_SHIFTS");
            // Payroll rights include the right to approve.
            _canApprove = _payroll || me.HasPermission("APPOINTMENTS_REVIEW_DECIDE");
            _canRun = admin || me.HasPermission("PAYROLL_RUN");
        }
        catch
        {
            // Without the permissions read, nothing can be approved from here.
        }
        await LoadAsync();
    }

    /// <summary>
    /// Called by the pill outside the component's own events, so the re-render goes through
    /// InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Stops the tracker from calling back into a pane that has been disposed.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        // Clears any earlier error so that a retry starts clean.
        _failure = null;
        // Brings back the loading marker on later reads, after an earlier read has cleared it.
        _loading ??= new("Reading the current pay");
        try
        {
            // Runs under the key "payroll.locking". The first callback takes in the data, and the
            // last one clears the loading marker and renders.
            await Kept.RunAsync("payroll.locking", () => Api.GetPayrollLockingAsync(), async data =>
            {
                _data = data;
                // Keeps only the ticked keys that are still in the read and still approvable
                // together, so a shift that was decided elsewhere cannot stay ticked.
                var still = _data.Waiting.Where(r => r.CanApproveTogether).Select(r => (object)r.Key).ToHashSet();
                _picked = _picked.Where(still.Contains).ToList();
                _freshnessSource?.Loaded();
                // Reports every waiting row, including earlier fortnights that the grid is not
                // showing.
                await CountChanged.InvokeAsync(_data.Waiting.Count);
            }, () =>
            {
                _loading = null;
                StateHasChanged();
            });
        }
        catch (ApiException e) when ((int)e.StatusCode is 403 or 404)
        {
            // A refusal or a missing endpoint hides the pane instead of showing an error.
            _hidden = true;
        }
        catch (Exception e)
        {
            _failure = e is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
        }
        finally { _loading = null; }
    }

    /// <summary>
    /// Replaces the ticked keys with the grid's current selection.
    /// </summary>
    private void Picked(IReadOnlyList<object> keys) => _picked = keys.ToList();

    /// <summary>Opens the shift in the slide, or on its own page when the appointment centre cannot be read.</summary>
    private async Task Open(PayrollLockingRowDto r)
    {
        try
        {
            _apptCentre ??= await Api.GetAppointmentCentreAsync();
        }
        catch (Exception)
        {
            // Falls back to the shift's own page when the appointment centre cannot be read.
            Nav.NavigateTo(RosterLinks.Shift(r.Key));
            return;
        }
        // Opens the slide with the shift's key only.
        _slide = new VisitSlide(r.Key, null, VisitStart.None, null);
    }

    private async Task OpenFromMenuAsync(PayrollLockingRowDto r)
    {
        // The menu item starts this without awaiting it, so a render is requested explicitly once
        // the slide is set.
        await Open(r);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>A row's menu: open the shift, and pay it where it can be paid.</summary>
    private IReadOnlyList<GridMenuItem> RowActs(PayrollLockingRowDto r)
    {
        // Open is always offered; the pay entries are added only where the row allows them.
        List<GridMenuItem> its =
        [
            new("Open the shift", () => { OpenFromMenuAsync(r); }),
        ];
        if (r.CanPayAsRostered) its.Add(new(LockingWords.PayLabel(PayrollApproveChoice.AsRostered), () => Pay(r, PayrollApproveChoice.AsRostered)));
        if (r.CanPayToCheckOut) its.Add(new(LockingWords.PayLabel(PayrollApproveChoice.ToCheckOut), () => Pay(r, PayrollApproveChoice.ToCheckOut)));
        return its;
    }

    private void Pay(PayrollLockingRowDto r, PayrollApproveChoice choice)
    {
        // Only stages the confirmation; nothing is sent until PayAsync.
        _done = null;
        _paying = (r, choice);
        StateHasChanged();
    }

    private async Task PayAsync()
    {
        // With no payment staged there is nothing to send.
        if (_paying is not var (r, choice)) return;
        _busy = true;
        try
        {
            // Sends the single key together with the version of it that was read.
            var r2 = await Api.PayrollApproveAsync(new PayrollApproveRequest { Keys = [r.Key], Versions = new() { [r.Key] = r.Version }, Choice = choice });
            _done = LockingWords.Done(r2.Approved.Count, r2.Refused, choice);
            // The message is a warning when the server refused the shift.
            _doneWarn = r2.Refused.Count > 0;
        }
        catch (Exception e)
        {
            _done = e is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
            _doneWarn = true;
        }
        finally { _paying = null; _busy = false; }
        // Reads again after both success and failure; _paying was already cleared in finally.
        await LoadAsync();
    }

    /// <summary>Asks before the ticked shifts are approved together.</summary>
    private void Ask(List<PayrollLockingRowDto> rows)
    {
        // An empty selection opens no confirmation.
        if (rows.Count == 0) return;
        _done = null;
        _asking = rows;
    }

    private async Task ApproveAsync()
    {
        // Nothing is staged, or the staged list is empty.
        if (_asking is not { Count: > 0 } quick) return;
        // Shifts rostered together are approved whole; otherwise the shifts are approved as suggested.
        PayrollApproveChoice choice = quick.Any(r => r.RosteredTogether) ? PayrollApproveChoice.WholeShift : PayrollApproveChoice.AsSuggested;
        _busy = true;
        try
        {
            // Totals gathered across all the batches.
            int approved = 0;
            var refused = new List<string>();
            // Approved in batches, to keep each request a manageable size.
            foreach (var batch in quick.DistinctBy(r => r.Key).Chunk(ApproveBatch))
            {
                // Keys are made distinct before chunking, so each key appears once in its batch's
                // Versions dictionary. Payroll users send the chosen mode; other approvers use the
                // suggested-approval endpoint, which takes no choice.
                var result = _payroll
                    ? await Api.PayrollApproveAsync(new PayrollApproveRequest
                    {
                        Keys = [.. batch.Select(r => r.Key)],
                        Versions = batch.ToDictionary(r => r.Key, r => r.Version),
                        Choice = choice,
                    })
                    : await Api.ApproveSuggestedAsync(new ApptApproveSuggestedRequest
                    {
                        Keys = [.. batch.Select(r => r.Key)],
                        Versions = batch.ToDictionary(r => r.Key, r => r.Version),
                    });
                approved += result.Approved.Count;
                refused.AddRange(result.Refused);
            }
            // For example, batches that approve 480 and 200 with 20 refusals report 680 approved
            // and the 20 refused.
            _done = LockingWords.Done(approved, refused, choice);
            _doneWarn = refused.Count > 0;
            // The ticks are cleared only after every batch has succeeded; a failure keeps them for
            // another try.
            _picked.Clear();
        }
        catch (Exception e)
        {
            _done = e is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
            _doneWarn = true;
        }
        finally { _asking = null; _busy = false; }
        // Reads again in every case so the grid matches the server.
        await LoadAsync();
    }

    /// <summary>Week labels keyed by the week's first day, from the read.</summary>
    private Dictionary<DateTime, string> WeekLabels => (_data?.Weeks ?? [])
        .GroupBy(w => w.First)
        .ToDictionary(g => g.Key, g => LockingWords.Week(g.First().First, g.First().Last));

    /// <summary>
    /// WeekLabels keeps the first week of each start day, so duplicate starts do not break the
    /// dictionary. A week missing from the read falls back to a plain day label.
    /// </summary>
    private string WeekOf(PayrollLockingRowDto r) => WeekLabels.TryGetValue(r.Week, out var week) ? week : LockingWords.Day(r.Week);

    /// <summary>
    /// The columns are built once on first use; their delegates read the current _data each time
    /// they are called.
    /// </summary>
    private IReadOnlyList<GridColumn<PayrollLockingRowDto>>? _columnsBuilt;
    /// <summary>
    /// Start sorts by time of day alone, so shifts on different days order by clock, while End
    /// sorts by the full date and time. Hours are summed as decimal and shown as hours text.
    /// </summary>
    private IReadOnlyList<GridColumn<PayrollLockingRowDto>> _columns => _columnsBuilt ??= [
            new() { Key = "week", FilterSection = "When", Label = "Week", Rank = 11, Width = "minmax(140px,0.8fr)", Value = WeekOf, SortValue = r => r.Week, Filter = true, Groupable = true, Noun = "week", AllLabel = "Every week" },
            new() { Key = "date", FilterSection = "When", Label = "Date", Rank = 1, Width = "100px", Value = r => LockingWords.Day(r.Start), SortValue = r => r.Start, SortLabels = ("oldest first", "newest first"), Noun = "date" },
            new() { Key = "start", Label = "Start", Rank = 7, Width = "72px", Mono = true, Value = r => RosterView.Clock(r.Start), SortValue = r => r.Start.TimeOfDay, Noun = "start" },
            new() { Key = "end", Label = "End", Rank = 8, Width = "72px", Mono = true, Value = r => RosterView.Clock(r.End), SortValue = r => r.End, Noun = "end" },
            new() { Key = "hours", Label = "Hours", Rank = 4, Width = "72px", Align = "end", Mono = true, Value = r => RosterView.HoursText(r.PaidHours), SortValue = r => r.PaidHours, Sum = true, SumValue = r => (decimal)r.PaidHours, SumFormat = v => RosterView.HoursText((double)v), Noun = "hours" },
            new() { Key = "staff", FilterSection = "Who", Label = "Staff", Rank = 2, Width = "minmax(130px,1fr)", Value = r => r.StaffName, Filter = true, Groupable = true, Noun = "staff member", AllLabel = "Every staff member" },
            new() { Key = "client", FilterSection = "Who", Label = "Client", Rank = 3, Width = "minmax(130px,1fr)", Tone = "muted", Value = LockingWords.Clients, Noun = "client" },
            new() { Key = "leader", FilterSection = "Who", Label = "Team leader", Rank = 9, Width = "minmax(130px,1fr)", Value = LockingWords.Leader, Filter = true, Groupable = true, Noun = "team leader", AllLabel = "Every team leader" },
            new() { Key = "kind", FilterSection = "What", Label = "Shift type", Rank = 10, Width = "minmax(110px,0.8fr)", Tone = "muted", Value = r => r.Kind, Filter = true, Groupable = true, Noun = "shift type", AllLabel = "Every shift type" },
            new() { Key = "why", FilterSection = "What", Label = "Why it waits", Rank = 5, Width = "minmax(140px,1fr)", Value = r => r.Why, Sub = LockingWords.WhySub, Filter = true, Groupable = true, Noun = "reason", AllLabel = "Every reason" },
            new() { Key = "suggested", FilterSection = "What", Label = "Suggested decision", Rank = 6, Width = "minmax(150px,1fr)", Value = LockingWords.Suggested, Filter = true, Groupable = true, Noun = "suggestion", AllLabel = "Every suggestion" },
            RecordId(r => r.ShiftId),
        ];

}
